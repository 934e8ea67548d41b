/*
 * Builds the minion side of the battle scene: enemy ammo appended to the ammo manager, minion
 * prefabs with their effects and dropped-ammo pickup, the battle manager's waves, and each
 * aircraft's boss minion groups. Every prefab is registered in the shared pooling list, and waves
 * find their prefab there by name, so prefabs must be pooled before any wave refers to them.
 * Prefab creation is guarded so repeated calls from each aircraft and from the scene build it once
 * per list. The ammo step looks up hit, abort and muzzle effects by name, so those must already be
 * in the list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Hosting;

/// <summary>Scene 1's minions: the minion prefabs (shooter, dragger, body-hitter, last straw, missile), their ammo, the dropped ammo, the waves and the boss's own minion groups.</summary>
public static partial class BattleScene
{
    /// <summary>
    /// These names are both the prefab names given at creation and the keys that Wave looks up in
    /// the pooling list. ShooterMinion also serves as the marker that the prefabs already exist.
    /// </summary>
    private const string ShooterMinion = "ShooterMinion";
    private const string DragMinion = "DragMinion";
    private const string SuicideMinion = "SuicideMinion";
    private const string LastStrawMinion = "LastStrawMinion";
    private const string MissileMinion = "MissileMinion";

    static partial void AddMinions(GameObject gameManager, BattleManager battleManager, List<PoolingManager.PoolingItems> pooling, Transform center)
    {
        // Appends to whatever configurations the ammo manager already holds, so that array must be
        // set first.
        MinionAmmo(gameManager.GetComponent<AmmoManager>(), pooling);
        // When aircraft were built earlier with the same list, the prefabs already exist and this
        // returns at once.
        MinionPrefabs(pooling);

        // Four spawn points 7 units from the centre at 90° steps, each facing outward. i = 0 gives
        // an offset of (0, 0, 7), i = 1 gives (7, 0, 0), i = 2 gives (0, 0, -7) and i = 3 gives
        // (-7, 0, 0).
        Transform[] spawns = new Transform[4];
        for (int i = 0; i < spawns.Length; i++)
        {
            Quaternion around = Quaternion.Euler(0f, 90f * i, 0f);
            spawns[i] = new GameObject("MinionSpawn" + i).transform;
            spawns[i].SetPositionAndRotation(center.position + around * new Vector3(0f, 0f, 7f), around);
        }

        // A single group replaces the empty array set by the scene. Each Wave line passes prefab
        // name, spawn points, delay, interval, maximum count and ammo drop probability, and "with"
        // copies the built configuration and overrides the named fields.
        battleManager.minionGroupCfgs = new[]
        {
            new BattleManager.MinionGroupCfg
            {
                spawnAreaRadiusFactor = 3f,
                minionCfgs = new[]
                {
                    Wave(pooling, ShooterMinion, new[] { spawns[0] }, 0f, 5f, 2, 1f),
                    Wave(pooling, DragMinion, new[] { spawns[3] }, 2f, 6f, 1, 1f),
                    Wave(pooling, SuicideMinion, new[] { spawns[2], spawns[3] }, 1f, 3f, 3, 0.5f) with { variableSpeed = 2.5f },
                    Wave(pooling, LastStrawMinion, new[] { spawns[1] }, 3f, 5f, 2, 1f) with { fixedSpeed = 0.8f },
                },
            },
        };
    }

    /// <summary>
    /// Runs once per aircraft, so each aircraft prefab gets its own pair of spawn children and its
    /// own group array.
    /// </summary>
    static partial void AddBossMinions(GameObject aircraftPrefab, PlayerMinion playerMinion, List<PoolingManager.PoolingItems> pooling)
    {
        MinionPrefabs(pooling);

        // The spawn children sit at local (-3, 0, -4) and (3, 0, -4), left and right behind the
        // aircraft. Because they are parented before the aircraft is pooled, they are part of the
        // prefab and move with it.
        Transform[] sides = new Transform[2];
        for (int i = 0; i < sides.Length; i++)
        {
            sides[i] = new GameObject(i == 0 ? "MinionSpawnLeft" : "MinionSpawnRight").transform;
            sides[i].SetParent(aircraftPrefab.transform, false);
            sides[i].localPosition = new Vector3(i == 0 ? -3f : 3f, 0f, -4f);
        }

        // Three groups keyed by hpRatio 0.75, 0.5 and 0.25. The middle one fires up to 3 missile
        // minions from both sides every 0.4 s with no ammo drop.
        playerMinion.playerMinionGroupCfgs = new[]
        {
            new PlayerMinion.PlayerMinionGroupCfg
            {
                hpRatio = 0.75f,
                spawnAreaRadiusFactor = 8f,
                minionCfgs = new[] { Wave(pooling, ShooterMinion, sides, 0f, 3f, 1, 1f) },
            },
            new PlayerMinion.PlayerMinionGroupCfg
            {
                hpRatio = 0.5f,
                spawnAreaRadiusFactor = 5f,
                minionCfgs = new[] { Wave(pooling, MissileMinion, sides, 0f, 0.4f, 3, 0f) with { fixedSpeed = 14f, variableHorizontal = 4f, isMissile = true } },
            },
            new PlayerMinion.PlayerMinionGroupCfg
            {
                hpRatio = 0.25f,
                spawnAreaRadiusFactor = 8f,
                minionCfgs = new[]
                {
                    Wave(pooling, DragMinion, new[] { sides[0] }, 0f, 4f, 1, 1f),
                    Wave(pooling, SuicideMinion, sides, 1f, 2f, 2, 0.5f) with { variableSpeed = 3f },
                },
            },
        };
    }

    /// <summary>One minion kind of a group: which prefab, where, its delay, interval, count and ammo probability.</summary>
    private static BattleManager.MinionCfg Wave(List<PoolingManager.PoolingItems> pooling, string minion, Transform[] spawnTrans, float delay, float interval, int maxCount, float outputAmmoProb)
    {
        // The prefab is resolved by name here, when the configuration is built, so the named
        // prefab must already be in the pooling list.
        return new BattleManager.MinionCfg
        {
            minion = Pooled(pooling, minion),
            spawnTrans = spawnTrans,
            delay = delay,
            interval = interval,
            maxCount = maxCount,
            outputAmmoProb = outputAmmoProb,
        };
    }

    private static GameObject Pooled(List<PoolingManager.PoolingItems> pooling, string name)
    {
        // Returns the first item whose prefab has this name, so prefab names in the list need to
        // be unique for the lookup to pick the intended one.
        return pooling.Find(item => item.prefab.name == name).prefab;
    }

    /// <summary>The minions' own ammo, DEFAULT: weak straight shots (rank 1) and a homing burst (rank 2, the last straw); its projectiles are tagged BossProjectile and hurt players.</summary>
    private static void MinionAmmo(AmmoManager ammoManager, List<PoolingManager.PoolingItems> pooling)
    {
        // Enemy projectile factory: it sets the BossProjectile tag and layer, adds a trigger box,
        // shares the scene's pooled hit and abort effects, and lasts 2 s. The homing variant
        // searches the Player layer within 25 units in every direction, re-aims every 0.2 s and
        // lasts 3 s. Each result is pooled 8 times.
        GameObject Projectile(string name, int damage, bool homing)
        {
            GameObject go = new GameObject(name);
            go.tag = "BossProjectile";
            go.layer = LayerMask.NameToLayer("BossProjectile");
            go.AddComponent<BoxCollider>().isTrigger = true;
            Projectile p = go.AddComponent<Projectile>();
            p.hitFX = Pooled(pooling, "HitFX");
            p.abortFX = Pooled(pooling, "AbortFX");
            Tags(p);
            p.damage = damage;
            p.duration = 2f;
            if (homing)
            {
                p.homingLayer = LayerMask.GetMask("Player");
                p.homingRadius = 25f;
                p.homingAngle = 360f;
                p.homingInterval = 0.2f;
                p.rotLerpFactor = 3f;
                p.dummyLookAt = new GameObject("DummyLookAt").transform;
                p.dummyLookAt.SetParent(go.transform, false);
                p.duration = 3f;
            }
            Engine.Current.AsPrefab(go);
            pooling.Add(new PoolingManager.PoolingItems { prefab = go, amount = 8 });
            return go;
        }

        // Spreads the muzzle points 25° apart around zero, all at offset (0, 0.8). With points =
        // 3, i - 1 gives angles of -25°, 0° and 25°; with points = 1 the single angle is 0°.
        AmmoManager.AmmoLevel Level(GameObject projectile, int points, float speed, float interval, float reloadTime, int clip)
        {
            AmmoManager.AmmoLevelPoint[] levelPoints = new AmmoManager.AmmoLevelPoint[points];
            for (int i = 0; i < points; i++)
                levelPoints[i] = new AmmoManager.AmmoLevelPoint { pointOffset = new Vector2(0f, 0.8f), angleOffset = (i - (points - 1) * 0.5f) * 25f };
            return new AmmoManager.AmmoLevel { projectile = projectile, muzzleFX = Pooled(pooling, "MuzzleFX"), ammoLevelPoints = levelPoints, speed = speed, interval = interval, reloadTime = reloadTime, clip = clip };
        }

        // The existing configurations are copied into a list so the DEFAULT entry lands after
        // them, and the array is written back as a whole.
        List<AmmoManager.AmmoCfg> cfgs = new List<AmmoManager.AmmoCfg>(ammoManager.ammoCfgs);
        cfgs.Add(new AmmoManager.AmmoCfg
        {
            type = AmmoType.DEFAULT,
            ammoLevels = new[]
            {
                Level(Projectile("MinionProjectile", 2, false), 1, 15f, 0.5f, 3f, 3),
                Level(Projectile("MinionHomingProjectile", 5, true), 3, 10f, 0.1f, 5f, 1),
            },
        });
        ammoManager.ammoCfgs = cfgs.ToArray();
    }

    /// <summary>The minion prefabs, the dropped ammo and the minions' effects, made once a scene (the aircraft ask first).</summary>
    private static void MinionPrefabs(List<PoolingManager.PoolingItems> pooling)
    {
        // Any call after the first with the same list returns here, so the prefabs and their pool
        // entries are made only once.
        if (pooling.Exists(item => item.prefab.name == ShooterMinion))
            return;

        GameObject Pool(GameObject go, int amount)
        {
            Engine.Current.AsPrefab(go);
            pooling.Add(new PoolingManager.PoolingItems { prefab = go, amount = amount });
            return go;
        }

        GameObject Child(GameObject parent, string name)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go;
        }

        // Non-looping particle effect whose Recycle duration equals its particle duration, pooled
        // 4 times.
        GameObject Effect(string name, float duration)
        {
            GameObject go = new GameObject(name);
            ParticleSystem.MainModule main = go.AddComponent<ParticleSystem>().main;
            main.loop = false;
            main.duration = duration;
            main.startLifetime = 0.5f;
            go.AddComponent<Recycle>().duration = duration;
            return Pool(go, 4);
        }

        GameObject explosionFX = Effect("MinionExplosionFX", 1.5f);
        AudioSource boom = explosionFX.AddComponent<AudioSource>();
        // 44100 samples at 44100 Hz make a one-second mono clip with no sample data written.
        boom.clip = AudioClip.Create("MinionExplosion", 44100, 1, 44100, false);
        GameObject consumeFX = Effect("AmmoConsumeFX", 1f);

        GameObject ammoGo = new GameObject("DroppedAmmo");
        ammoGo.layer = LayerMask.NameToLayer("Ammo");
        BoxCollider ammoCol = ammoGo.AddComponent<BoxCollider>();
        ammoCol.isTrigger = true;
        ammoCol.size = new Vector3(1.5f, 1.5f, 1.5f);
        Ammo ammo = ammoGo.AddComponent<Ammo>();
        // Two text faces, the second turned 180° about Y, so the label is visible from both sides.
        // Each face gets its own material instance.
        ammo.textMeshs = new TextMesh[2];
        for (int i = 0; i < ammo.textMeshs.Length; i++)
        {
            GameObject face = Child(ammoGo, i == 0 ? "AmmoTextFront" : "AmmoTextBack");
            face.transform.localRotation = Quaternion.Euler(0f, 180f * i, 0f);
            face.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("AmmoText"));
            ammo.textMeshs[i] = face.AddComponent<TextMesh>();
        }
        ammo.consumeFX = consumeFX;
        ammo.compatibleColor = new Color(0.2f, 1f, 0.3f, 1f);
        ammo.incompatibleColor = new Color(0.6f, 0.6f, 0.6f, 1f);
        ammo.bossText = "Boss";
        ammo.playerText = "Player";
        ammo.colorName = "_Color";
        ammo.rotateSpeed = 90f;
        ammo.speed = 3f;
        ammo.bounceRadius = 18f;
        ammo.bounceInterval = 0.5f;
        ammo.bounceIntervalEx = 1f;
        Pool(ammoGo, 8);

        // Builds a kinematic, gravity-free minion with motion, HP, AI and attack components and
        // returns the attack so callers can specialise it. aims and dodges switch the Player and
        // PlayerProjectile masks on; false leaves an empty mask of 0. Every minion starts with
        // ammo type None, which the shooter and last straw then override.
        MinionAttack Minion(string name, int hp, float duration, float motionLerp, float dodgeSmooth, bool aims, bool dodges)
        {
            GameObject go = new GameObject(name);
            go.tag = "Minion";
            go.layer = LayerMask.NameToLayer("Minion");
            go.AddComponent<BoxCollider>().size = new Vector3(1.5f, 1f, 1.5f);
            Rigidbody body = go.AddComponent<Rigidbody>();
            body.useGravity = false;
            body.isKinematic = true;

            MinionMotion motion = go.AddComponent<MinionMotion>();
            motion.dummyLookAt = Child(go, "DummyLookAt").transform;
            motion.motionLerpFactor = motionLerp;
            motion.dodgeSmoothTime = dodgeSmooth;

            MinionHP minionHP = go.AddComponent<MinionHP>();
            // Every minion refers to the same dropped-ammo prefab and the same shared explosion
            // effect made above.
            minionHP.ammo = ammoGo;
            minionHP.explosionFX = explosionFX.GetComponent<ParticleSystem>();
            minionHP.ammoText = "Ammo";
            minionHP.bossText = "Boss";
            minionHP.duration = duration;
            minionHP.baseHP = hp;

            MinionAI ai = go.AddComponent<MinionAI>();
            ai.checkInterval = 0.4f;
            ai.checkAimLayer = aims ? LayerMask.GetMask("Player") : 0;
            ai.aimRadius = 14f;
            ai.checkDodgeLayer = dodges ? LayerMask.GetMask("PlayerProjectile") : 0;
            ai.dodgeRadius = 6f;

            MinionAttack attack = go.AddComponent<MinionAttack>();
            attack.dummyMuzzle = Child(go, "DummyMuzzle").transform;
            attack.minionAmmoType = AmmoType.None;
            attack.minionAttackDelay = 1f;
            attack.attackText = "Attack";
            attack.playerText = "Player";
            return attack;
        }

        // Arguments after the name are HP, duration, motion lerp factor and dodge smooth time,
        // followed by the aim and dodge flags. The shooter is the only kind with both aiming and
        // dodging.
        MinionAttack shooter = Minion(ShooterMinion, 25, 40f, 4f, 0.4f, true, true);
        shooter.minionAmmoType = AmmoType.DEFAULT;
        shooter.minionAmmoRank = 1;

        // The dragger gets a looping drag effect that does not start on its own, a two-second clip
        // (88200 samples at 44100 Hz), and drag settings aimed at the Player layer within 12
        // units.
        MinionAttack dragger = Minion(DragMinion, 25, 30f, 2f, 0f, true, false);
        dragger.damage = 5;
        GameObject dragBody = Child(dragger.gameObject, "Body");
        dragger.dragAnimator = dragBody.AddComponent<Animator>();
        ParticleSystem dragFX = Child(dragger.gameObject, "DragFX").AddComponent<ParticleSystem>();
        ParticleSystem.MainModule dragMain = dragFX.main;
        dragMain.loop = true;
        dragMain.playOnAwake = false;
        dragger.dragFX = dragFX;
        dragger.dragAudioSource = dragger.gameObject.AddComponent<AudioSource>();
        dragger.dragAudioSource.clip = AudioClip.Create("Drag", 88200, 1, 44100, false);
        dragger.dragAudioSource.playOnAwake = false;
        dragger.checkDragLayer = LayerMask.GetMask("Player");
        dragger.dragRadius = 12f;
        dragger.dragDuration = 3f;
        dragger.dragActiveInterval = 0.5f;
        dragger.dragForce = 30f;
        dragger.dragAnimSpeed = 3f;
        dragger.dragSmoothTime = 0.3f;
        dragger.maxDragAmt = 4;

        // Suicide and missile minions both set isSuicide with a damage value, 25 and 20
        // respectively.
        MinionAttack suicide = Minion(SuicideMinion, 8, 25f, 3f, 0f, true, false);
        suicide.damage = 25;
        suicide.isSuicide = true;

        MinionAttack lastStraw = Minion(LastStrawMinion, 10, 40f, 0f, 0f, false, false);
        lastStraw.minionAmmoType = AmmoType.DEFAULT;
        lastStraw.minionAmmoRank = 2;
        lastStraw.isLastStraw = true;

        MinionAttack missile = Minion(MissileMinion, 5, 4f, 0f, 0f, false, true);
        missile.damage = 20;
        missile.isSuicide = true;

        // Missile minions get 6 pool entries because their group spawns them quickly; every other
        // kind gets 4.
        foreach (MinionAttack minion in new[] { shooter, dragger, suicide, lastStraw, missile })
            Pool(minion.gameObject, minion == missile ? 6 : 4);
    }
}

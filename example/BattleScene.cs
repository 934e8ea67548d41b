/*
 * Builds the whole battle scene in code. A single Build call creates the effects, projectile
 * prefabs and ten ammo configurations, the game manager with its battle, ammo, pooling and UI
 * components, four aircraft prefabs, spawn points around a centre, and the terrain, ocean, camera,
 * audio and UI. The local helpers share one pooling list. Every prefab goes into it, and the list
 * is copied into the pooling manager only after the aircraft and minion partial methods have added
 * theirs. Effects are made first because the projectile and aircraft factories capture them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.UI;

/// <summary>Scene 1, the battle: GameManager (battle, ammo, pool, UI), spawn points, centre, terrain, camera, effects, audio, ocean and the battle prefabs.</summary>
public static partial class BattleScene
{
    /// <summary>
    /// Selects which projectile settings ProjectilePrefab applies. Straight gets none beyond the
    /// shared defaults, and Beam and Flame are also treated as "solo" by Level and Config.
    /// </summary>
    private enum Kind { Straight, Homing, Zigzag, Beam, Flame, Bounce }

    /// <summary>The minion waves, their projectiles, dropped ammo and effects (the minions' own file). Ammo J is the enemy ammo: its projectiles are tagged BossProjectile and hurt players.</summary>
    static partial void AddMinions(GameObject gameManager, BattleManager battleManager, List<PoolingManager.PoolingItems> pooling, Transform center);

    /// <summary>The boss's own minion groups of an aircraft, before it becomes a prefab.</summary>
    static partial void AddBossMinions(GameObject aircraftPrefab, PlayerMinion playerMinion, List<PoolingManager.PoolingItems> pooling);

    /// <summary>The tags a projectile compares, as the project names them.</summary>
    private static void Tags(Projectile p)
    {
        p.bossText = "Boss";
        p.playerText = "Player";
        p.minionText = "Minion";
        p.playerProjectileText = "PlayerProjectile";
        p.bossProjectileText = "BossProjectile";
    }

    public static void Build(Settings settings)
    {
        // playerLayer is a layer index for assigning to a GameObject, while the two masks are bit
        // masks for searches. enemyMask combines the Boss and Minion layers.
        int playerLayer = LayerMask.NameToLayer("Player");
        int playerMask = LayerMask.GetMask("Player");
        int enemyMask = LayerMask.GetMask("Boss", "Minion");
        // Collects every prefab with its pool size. It becomes the pooling manager's array only
        // near the end of Build, so anything pooled after that copy would be left out.
        List<PoolingManager.PoolingItems> pooling = new List<PoolingManager.PoolingItems>();

        GameObject Pool(GameObject go, int amount)
        {
            Engine.Current.AsPrefab(go);
            pooling.Add(new PoolingManager.PoolingItems { prefab = go, amount = amount });
            return go;
        }

        // With a null parent the object stays at the root and the local position is its world
        // position. Otherwise the position is relative to the parent.
        GameObject Child(GameObject parent, string name, Vector3 position)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent == null ? null : parent.transform, false);
            go.transform.localPosition = position;
            return go;
        }

        // A duration of zero or less means a looping effect with a one-second cycle. Recycle still
        // receives the raw value, so "BeamMuzzleFX" with 0 loops and gets a Recycle duration of 0,
        // while "HitFX" with 0.5 plays once for 0.5 s.
        GameObject Effect(string name, float duration)
        {
            GameObject go = new GameObject(name);
            ParticleSystem.MainModule main = go.AddComponent<ParticleSystem>().main;
            main.loop = duration <= 0f;
            main.duration = duration > 0f ? duration : 1f;
            main.startLifetime = 0.5f;
            go.AddComponent<Recycle>().duration = duration;
            return Pool(go, 3);
        }

        // Silent mono clip at 44.1 kHz, length seconds long. For example, 1 s gives 44100 samples
        // and 120 s gives 5,292,000.
        AudioClip Clip(string name, float length)
        {
            return AudioClip.Create(name, (int)(length * 44100), 1, 44100, false);
        }

        GameObject hitFX = Effect("HitFX", 0.5f);
        GameObject abortFX = Effect("AbortFX", 0.5f);
        GameObject muzzleFX = Effect("MuzzleFX", 0.3f);
        GameObject beamMuzzleFX = Effect("BeamMuzzleFX", 0f);
        GameObject beamImpactFX = Effect("BeamImpactFX", 0f);
        GameObject flameMuzzleFX = Effect("FlameMuzzleFX", 0f);
        GameObject lowHPFX = Effect("LowHPFX", 0f);
        GameObject crashFX = Effect("CrashFX", 3f);
        AudioSource crashAudio = crashFX.AddComponent<AudioSource>();
        crashAudio.clip = Clip("Crash", 1f);
        crashAudio.playOnAwake = false;
        // The crash sound does not play on awake; AudioDelay is given the source and a 0.5 s
        // delay.
        AudioDelay crashDelay = crashFX.AddComponent<AudioDelay>();
        crashDelay.audioSource = crashAudio;
        crashDelay.delay = 0.5f;
        GameObject bossCrashFX = Effect("BossCrashFX", 3f);
        GameObject healingFX = Effect("HealingFX", 0f);
        GameObject healingBondFX = Effect("HealingBondFX", 0f);
        healingBondFX.AddComponent<LineRenderer>().sharedMaterial = new Material(Shader.Find("HealingBond"));
        HealingBond bond = healingBondFX.AddComponent<HealingBond>();
        bond.textureScrollSpeed = 2f;
        bond.bondMaxHeight = 14f;
        bond.linePosAmount = 9;
        GameObject bossShowOffFX = Effect("BossShowOffFX", 3f);

        // The layer is looked up by the tag string, so the BossProjectile and PlayerProjectile
        // layers must exist under exactly those names. Targets are always the other side: enemy
        // projectiles seek players, and player projectiles seek bosses and minions.
        GameObject ProjectilePrefab(string name, Kind kind, int damage, bool enemy)
        {
            GameObject go = new GameObject(name);
            go.tag = enemy ? "BossProjectile" : "PlayerProjectile";
            go.layer = LayerMask.NameToLayer(go.tag);
            Projectile p = go.AddComponent<Projectile>();
            p.hitFX = hitFX;
            p.abortFX = abortFX;
            Tags(p);
            p.damage = damage;
            p.duration = 2.5f;
            // A beam has no collider; it uses a LineRenderer and the Beam component with a 20-unit
            // range, replaces the hit effect with the beam impact effect, and returns early with
            // only 3 pool entries.
            if (kind == Kind.Beam)
            {
                go.AddComponent<LineRenderer>().sharedMaterial = new Material(Shader.Find("Beam"));
                p.beam = go.AddComponent<Beam>();
                p.beam.beamLayerMask = enemy ? playerMask : enemyMask;
                p.beam.beamEndOffset = 0.2f;
                p.beam.textureScrollSpeed = 2f;
                p.beam.textureLengthScale = 0.5f;
                p.beam.maxRange = 20f;
                p.hitFX = beamImpactFX;
                p.checkBeamInterval = 0.25f;
                p.duration = 10f;
                return Pool(go, 3);
            }
            BoxCollider col = go.AddComponent<BoxCollider>();
            col.isTrigger = true;
            col.size = new Vector3(0.6f, 0.6f, 1.2f);
            if (kind == Kind.Homing)
            {
                p.homingLayer = enemy ? playerMask : enemyMask;
                p.homingRadius = 30f;
                p.homingAngle = 360f;
                p.homingInterval = 0.2f;
                p.homingDelay = 0.1f;
                p.rotLerpFactor = 4f;
                p.acceleration = 10f;
                p.maxSpeed = 25f;
                p.dummyLookAt = Child(go, "DummyLookAt", Vector3.zero).transform;
                p.duration = 4f;
            }
            else if (kind == Kind.Zigzag)
            {
                p.horizontalAcceleration = 20f;
                p.horizontalMaxSpeed = 6f;
            }
            else if (kind == Kind.Bounce)
            {
                p.bounceRadius = 22f;
                p.bounceInterval = 0.3f;
                p.duration = 6f;
            }
            else if (kind == Kind.Flame)
            {
                // The flame's trigger box is moved 1 unit forward and widened to 2 × 1 × 2, and
                // the same collider is handed to Flame.
                col.center = new Vector3(0f, 0f, 1f);
                col.size = new Vector3(2f, 1f, 2f);
                ParticleSystem.MainModule main = go.AddComponent<ParticleSystem>().main;
                main.startLifetime = 0.5f;
                p.flame = go.AddComponent<Flame>();
                p.flame.flameCollider = col;
                p.flame.speed = 10f;
                p.flame.distance = 6f;
                p.checkFlameInterval = 0.3f;
                p.flameDestroyDelay = 0.5f;
                p.duration = 10f;
            }
            // Flames are pooled 3 times and every other collider-based kind 6 times.
            return Pool(go, kind == Kind.Flame ? 3 : 6);
        }

        // points must be 1 to 3, the size of the offset and angle tables. One point uses the
        // centre slot (0, 1). Two use the left and right slots at (±0.6, 0.5), and three use all
        // three slots. Only three-point levels that are neither beam nor flame fan out by -10°,
        // 10° and 0°.
        AmmoManager.AmmoLevel Level(AmmoType type, int rank, Kind kind, int points, int damage, bool enemy = false)
        {
            Vector2[] offsets = { new Vector2(-0.6f, 0.5f), new Vector2(0.6f, 0.5f), new Vector2(0f, 1f) };
            float[] angles = { -10f, 10f, 0f };
            AmmoManager.AmmoLevelPoint[] levelPoints = new AmmoManager.AmmoLevelPoint[points];
            for (int i = 0; i < points; i++)
            {
                levelPoints[i].pointOffset = points == 1 ? offsets[2] : offsets[i];
                levelPoints[i].angleOffset = points == 3 && kind != Kind.Beam && kind != Kind.Flame ? angles[i] : 0f;
            }
            // For example, Level(D, 2, Beam, 2, 3) gives two points at (±0.6, 0.5) with angle 0,
            // speed 0, a 3 s reload, a 0.2 s interval, a clip of 15 and a new "D2BeamProjectile"
            // prefab.
            bool solo = kind == Kind.Beam || kind == Kind.Flame;
            return new AmmoManager.AmmoLevel
            {
                projectile = ProjectilePrefab(type.ToString() + rank + kind + "Projectile", kind, damage, enemy),
                muzzleFX = kind == Kind.Beam ? beamMuzzleFX : kind == Kind.Flame ? flameMuzzleFX : muzzleFX,
                ammoLevelPoints = levelPoints,
                reloadTime = solo ? 3f : 1.5f,
                speed = solo ? 0f : kind == Kind.Homing ? 12f : 25f,
                horizontalSpeed = kind == Kind.Zigzag ? 6f : 0f,
                interval = solo ? 0.2f : 0.25f,
                clip = solo ? 15 : 8,
            };
        }

        AmmoManager.AmmoCfg Config(AmmoType type, params AmmoManager.AmmoLevel[] levels)
        {
            // Solo and attached are decided from the rank-1 projectile only. A mixed set such as H
            // (zigzag, homing, bounce) is judged by its zigzag first level.
            Projectile first = levels[0].projectile.GetComponent<Projectile>();
            bool solo = first.beam != null || first.flame != null;
            return new AmmoManager.AmmoCfg { type = type, ammoLevels = levels, isAttached = solo, isSolo = solo, isBossOffsetX = type == AmmoType.J };
        }

        // Each entry builds three levels, so thirty projectile prefabs are created here. Only J's
        // levels pass enemy = true, which makes them BossProjectile shots aimed at players; the
        // aircraft use J as their boss ammo type.
        AmmoManager.AmmoCfg[] ammoCfgs =
        {
            Config(AmmoType.A, Level(AmmoType.A, 1, Kind.Straight, 1, 5), Level(AmmoType.A, 2, Kind.Straight, 2, 5), Level(AmmoType.A, 3, Kind.Straight, 3, 6)),
            Config(AmmoType.B, Level(AmmoType.B, 1, Kind.Homing, 1, 6), Level(AmmoType.B, 2, Kind.Homing, 2, 6), Level(AmmoType.B, 3, Kind.Homing, 3, 7)),
            Config(AmmoType.C, Level(AmmoType.C, 1, Kind.Zigzag, 2, 4), Level(AmmoType.C, 2, Kind.Zigzag, 2, 5), Level(AmmoType.C, 3, Kind.Zigzag, 3, 5)),
            Config(AmmoType.D, Level(AmmoType.D, 1, Kind.Beam, 1, 3), Level(AmmoType.D, 2, Kind.Beam, 2, 3), Level(AmmoType.D, 3, Kind.Beam, 3, 4)),
            Config(AmmoType.E, Level(AmmoType.E, 1, Kind.Flame, 1, 4), Level(AmmoType.E, 2, Kind.Flame, 2, 4), Level(AmmoType.E, 3, Kind.Flame, 3, 5)),
            Config(AmmoType.F, Level(AmmoType.F, 1, Kind.Bounce, 1, 5), Level(AmmoType.F, 2, Kind.Bounce, 2, 5), Level(AmmoType.F, 3, Kind.Bounce, 3, 6)),
            Config(AmmoType.G, Level(AmmoType.G, 1, Kind.Straight, 3, 3) with { variableAngle = 8, variableHorizontal = 30 },
                Level(AmmoType.G, 2, Kind.Straight, 3, 4) with { variableAngle = 8, variableVertical = 30 },
                Level(AmmoType.G, 3, Kind.Homing, 3, 4) with { variableAngle = 15 }),
            Config(AmmoType.H, Level(AmmoType.H, 1, Kind.Zigzag, 1, 5), Level(AmmoType.H, 2, Kind.Homing, 2, 5), Level(AmmoType.H, 3, Kind.Bounce, 3, 5)),
            Config(AmmoType.I, Level(AmmoType.I, 1, Kind.Straight, 1, 5) with { certainAngle = 12, isAlternateClip = true },
                Level(AmmoType.I, 2, Kind.Straight, 2, 5) with { radius = 1f, certainAngle = 6 },
                Level(AmmoType.I, 3, Kind.Bounce, 2, 6) with { certainHorizontal = 20, certainVertical = 10, isAlternateClip = true }),
            Config(AmmoType.J, Level(AmmoType.J, 1, Kind.Homing, 1, 10, true), Level(AmmoType.J, 2, Kind.Straight, 2, 10, true), Level(AmmoType.J, 3, Kind.Bounce, 3, 10, true)),
        };

        GameObject gameManager = new GameObject("GameManager");
        BattleManager battleManager = gameManager.AddComponent<BattleManager>();
        AmmoManager ammoManager = gameManager.AddComponent<AmmoManager>();
        PoolingManager poolingManager = gameManager.AddComponent<PoolingManager>();
        UIManager uiManager = gameManager.AddComponent<UIManager>();
        // Set here so that the minion step can copy this array and append the DEFAULT enemy ammo
        // after it.
        ammoManager.ammoCfgs = ammoCfgs;

        // The centre sits 10 units up. Each spawn point is 12 units from it along a rotated -Z at
        // yaw 45° + 90°·i and keeps that rotation, so it faces the centre. For i = 0 the position
        // is about (-8.49, 10, -8.49), facing (0.71, 0, 0.71).
        Transform center = Child(null, "Center", new Vector3(0f, 10f, 0f)).transform;
        Transform[] spawnPoints = new Transform[4];
        for (int i = 0; i < spawnPoints.Length; i++)
        {
            Quaternion around = Quaternion.Euler(0f, 45f + 90f * i, 0f);
            spawnPoints[i] = Child(null, "SpawnPoint" + i, center.position + around * new Vector3(0f, 0f, -12f)).transform;
            spawnPoints[i].rotation = around;
        }

        // Builds one aircraft prefab holding both its player and its boss setup. The small player
        // collider is enabled, while the large boss collider, boss body and boss aura start
        // disabled or inactive, and PlayerMotion receives both sets. Height and rotation are
        // frozen on the rigidbody.
        GameObject Aircraft(string name, AmmoType particular)
        {
            GameObject go = new GameObject(name);
            go.tag = "Player";
            go.layer = playerLayer;
            Rigidbody body = go.AddComponent<Rigidbody>();
            body.useGravity = false;
            body.drag = 2f;
            body.constraints = RigidbodyConstraints.FreezePositionY | RigidbodyConstraints.FreezeRotation;
            BoxCollider playerCol = go.AddComponent<BoxCollider>();
            playerCol.size = new Vector3(2f, 1f, 2f);
            BoxCollider bossCol = go.AddComponent<BoxCollider>();
            bossCol.size = new Vector3(6f, 2f, 6f);
            bossCol.enabled = false;
            GameObject bossBody = Child(go, "BossBody", Vector3.zero);
            bossBody.SetActive(false);
            GameObject bossAura = Child(go, "BossAura", Vector3.zero);
            bossAura.AddComponent<ParticleSystem>();
            bossAura.SetActive(false);
            go.AddComponent<PlayerInfo>();

            PlayerMotion motion = go.AddComponent<PlayerMotion>();
            motion.playerCols = new[] { playerCol };
            motion.bossCols = new[] { bossCol };
            motion.playerFXS = new[] { Child(go, "PlayerTrail", new Vector3(0f, 0f, -1f)).AddComponent<ParticleSystem>() };
            motion.bossFXS = new[] { bossAura.GetComponent<ParticleSystem>() };
            motion.playerBodyTF = Child(go, "PlayerBody", Vector3.zero).transform;
            motion.bossBodyTF = bossBody.transform;
            motion.dummyLookAt = Child(go, "DummyLookAt", Vector3.zero).transform;
            motion.bossText = "Boss";
            motion.moveSpeed = 8f;
            motion.sendMotionInterval = 0.1f;
            motion.maxRotationSpeed = 90f;
            motion.activityRadius = 25f;
            motion.inactivityRadiusBase = 1.5f;
            motion.activityForce = 40f;
            motion.scaleSmoothTime = 0.5f;
            motion.mutateDoneDelay = 0.5f;

            PlayerAttack attack = go.AddComponent<PlayerAttack>();
            attack.dummyMuzzle = Child(go, "DummyMuzzle", Vector3.zero).transform;
            // particular is the aircraft's own ammo type, and every aircraft shares J as its boss
            // ammo.
            attack.particularAmmoType = particular;
            attack.bossAmmoType = AmmoType.J;
            attack.regularBossAtkPointOffset = new Vector2(1.5f, 1f);
            attack.attackText = "Attack";
            attack.bossText = "Boss";
            attack.switchAmmoInterval = 1f;
            attack.maxSoloProjectileAmount = 3;

            PlayerHP hp = go.AddComponent<PlayerHP>();
            hp.playerLowHPFX = lowHPFX.GetComponent<ParticleSystem>();
            hp.crashFX = crashFX.GetComponent<ParticleSystem>();
            hp.bossCrashFX = bossCrashFX.GetComponent<ParticleSystem>();
            hp.playerText = "Player";
            hp.bossText = "Boss";
            hp.terrainText = "Terrain";
            hp.sendHPInterval = 0.1f;
            hp.lowHPFXThreshold = 30f;
            hp.baseHP = 100;
            hp.healingBondFX = healingBondFX;
            hp.healingFX = healingFX;
            hp.healingLayerMask = playerMask;
            hp.checkHealingInterval = 1f;
            hp.checkHealingRadius = 6f;
            hp.preHealingInterval = 2f;
            hp.healingInterval = 1f;
            hp.healingHP = 5;

            // Starts with an empty group array that AddBossMinions then replaces. Pooling the
            // aircraft after that call keeps the boss spawn children inside the prefab, and each
            // aircraft gets 2 pool entries.
            PlayerMinion minion = go.AddComponent<PlayerMinion>();
            minion.playerMinionGroupCfgs = new PlayerMinion.PlayerMinionGroupCfg[0];
            AddBossMinions(go, minion, pooling);
            return Pool(go, 2);
        }

        // Four aircraft with own ammo types A, C, D and E, each built and pooled in this order.
        battleManager.characterPrefabs = new[] { Aircraft("Hornet", AmmoType.A), Aircraft("Falcon", AmmoType.C), Aircraft("Raptor", AmmoType.D), Aircraft("Phantom", AmmoType.E) };
        battleManager.spawnPointTrans = spawnPoints;
        battleManager.centerTrans = center;
        battleManager.minionText = "Minion";
        battleManager.ammoText = "Ammo";
        battleManager.determineBossDelay = 15f;
        battleManager.firstMinionDelay = 8f;
        battleManager.bossShowOffFX = bossShowOffFX;
        battleManager.bossScale = 3f;
        battleManager.bossMoveSpeed = 6f;
        battleManager.bossMinRotationSpeed = 30f;
        battleManager.bossMaxRotationSpeed = 120f;
        battleManager.bossRotationSmoothTime = 0.5f;
        battleManager.bossActivityRadius = 20f;
        battleManager.bossHPFactor = 1f;
        battleManager.bossMutateDelay = 2f;
        // Empty by default; AddMinions replaces it with the scene's wave group.
        battleManager.minionGroupCfgs = new BattleManager.MinionGroupCfg[0];
        AddMinions(gameManager, battleManager, pooling, center);
        // Copied only after the aircraft and minion steps, so their prefabs and the DEFAULT enemy
        // projectiles are included.
        poolingManager.poolingItems = pooling.ToArray();

        // A 400 × 2 × 400 box centred at y = -1 puts the terrain's top surface at y = 0, just
        // below the ocean plane at 0.1.
        GameObject terrain = Child(null, "Terrain", new Vector3(0f, -1f, 0f));
        terrain.tag = "Terrain";
        terrain.layer = LayerMask.NameToLayer("Terrain");
        terrain.AddComponent<BoxCollider>().size = new Vector3(400f, 2f, 400f);

        GameObject ocean = Child(null, "Ocean", new Vector3(0f, 0.1f, 0f));
        ocean.layer = LayerMask.NameToLayer("Water");
        ocean.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Ocean"));
        OceanAnim oceanAnim = ocean.AddComponent<OceanAnim>();
        oceanAnim.texture1Speed = new Vector2(0.02f, 0.01f);
        oceanAnim.texture2Speed = new Vector2(-0.01f, 0.02f);
        oceanAnim.bumpMap1Speed = new Vector2(0.03f, 0f);
        oceanAnim.bumpMap2Speed = new Vector2(0f, -0.03f);
        oceanAnim.distortSpeed = new Vector2(0.05f, 0.05f);

        // At (18, 25, 18) with pitch 45° and yaw 225°, the camera looks down and back toward the
        // origin along (-0.71, 0, -0.71).
        GameObject cameraGo = Child(null, "Main Camera", new Vector3(18f, 25f, 18f));
        cameraGo.tag = "MainCamera";
        cameraGo.transform.rotation = Quaternion.Euler(45f, 225f, 0f);
        cameraGo.AddComponent<Camera>();
        FollowingCamera followingCamera = cameraGo.AddComponent<FollowingCamera>();
        followingCamera.centerTrans = center;
        followingCamera.bossCamPos = new Vector3(25f, 35f, 25f);
        followingCamera.bossText = "Boss";
        followingCamera.followSmoothTime = 0.3f;
        followingCamera.lerpDistance = 5f;
        followingCamera.lerpSqrFactor = 0.002f;
        followingCamera.bossLerpDistance = 8f;
        followingCamera.bossLerpAngleFactor = 0.01f;

        GameObject audioManagerGo = new GameObject("AudioManager");
        AudioManager audioManager = audioManagerGo.AddComponent<AudioManager>();
        audioManager.bgmSource = audioManagerGo.AddComponent<AudioSource>();
        audioManager.bgmSource.loop = true;
        audioManager.bgmSource.playOnAwake = false;
        // Three silent looping-music slots of 120, 150 and 90 seconds, each with its own volume.
        audioManager.audioInfos = new[]
        {
            new AudioManager.AudioInfo { audioClip = Clip("BattleBGM1", 120f), volume = 0.8f },
            new AudioManager.AudioInfo { audioClip = Clip("BattleBGM2", 150f), volume = 0.7f },
            new AudioManager.AudioInfo { audioClip = Clip("BattleBGM3", 90f), volume = 0.9f },
        };

        GameObject canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.layer = LayerMask.NameToLayer("UI");

        // Creates a RectTransform child on the canvas's layer, attached without keeping world
        // position, and returns the requested component.
        T Ui<T>(string name, Transform parent) where T : Component
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.layer = canvas.layer;
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        Image screenHurtImage = Ui<Image>("ScreenHurtFX", canvas.transform);
        screenHurtImage.material = new Material(Shader.Find("ScreenHurt"));
        ScreenHurt screenHurt = screenHurtImage.gameObject.AddComponent<ScreenHurt>();
        screenHurt.opacityPowerName = "_OpacityPower";
        screenHurt.maxPower = 1f;
        screenHurt.minPower = 0.3f;
        screenHurt.hpGapFactor = 0.01f;
        screenHurt.smoothTime = 0.4f;
        screenHurt.powerThreshold = 0.01f;

        // The object names "AttackButton" and "Joystick" are the names the battle commands look
        // up.
        AttackButton attackButton = Ui<AttackButton>("AttackButton", canvas.transform);
        attackButton.gameObject.AddComponent<Image>();
        attackButton.pressThreshold = 0.2f;

        ScrollCircle joystick = Ui<ScrollCircle>("Joystick", canvas.transform);
        ((RectTransform)joystick.transform).sizeDelta = new Vector2(200f, 200f);
        joystick.gameObject.AddComponent<Image>();
        // The handle image becomes the joystick's content, whose anchored position the "move"
        // command uses as the drag start.
        joystick.content = Ui<Image>("JoystickHandle", joystick.transform).rectTransform;

        // Three ammo labels named AmmoText1 to AmmoText3.
        Text[] ammoTexts = new Text[3];
        for (int i = 0; i < ammoTexts.Length; i++)
            ammoTexts[i] = Ui<Text>("AmmoText" + (i + 1), canvas.transform);

        // The boss panel starts hidden; its HP text and slider are children, so they show and hide
        // with it.
        GameObject bossPanel = Ui<Image>("BossPanel", canvas.transform).gameObject;
        bossPanel.SetActive(false);

        uiManager.attackButton = attackButton;
        uiManager.joystick = joystick;
        uiManager.ammoTexts = ammoTexts;
        uiManager.bossPanel = bossPanel;
        uiManager.bossHPText = Ui<Text>("BossHPText", bossPanel.transform);
        uiManager.bossHPSlider = Ui<Slider>("BossHPSlider", bossPanel.transform);

        // A separate object holds the fps and rtt labels, which are placed on the same canvas.
        OtherManager otherManager = new GameObject("OtherManager").AddComponent<OtherManager>();
        otherManager.fps = Ui<Text>("fpsText", canvas.transform);
        otherManager.rtt = Ui<Text>("rttText", canvas.transform);
    }
}

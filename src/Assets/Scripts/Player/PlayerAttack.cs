/*
 * Tracks one player's ammo slots (rank, clip, reload timer and load-queue position) and turns
 * attack input into networked attack messages, then spawns the pooled projectiles when an attack
 * arrives back through SetAttack. Start builds one AmmoAttr per AmmoManager config, so index i
 * always refers to the same slot in ammoAttrs and ammoCfgs. AddAmmo raises ranks and starts
 * reloads, Update counts reloads down and pushes finished slots onto the load queue with SortLoad,
 * and Attack draws from the queue and removes an emptied slot with SortReload. A player tagged
 * with bossText fires from the front of the queue; other players fire only their particular ammo
 * type. Start must run before the other members, since they index ammoAttrs and soloProjectiles.
 */
using UnityEngine;

public class PlayerAttack : MonoBehaviour
{
    /// <summary>
    /// Spawn frame for projectiles, moved to the synced muzzle pose on every received attack.
    /// </summary>
    public Transform dummyMuzzle;
    public AmmoType particularAmmoType;
    public AmmoType bossAmmoType;
    public Vector2 regularBossAtkPointOffset;
    /// <summary>
    /// Method name used with InvokeRepeating, IsInvoking and CancelInvoke; whether it is invoking
    /// tells the class a held attack is running.
    /// </summary>
    public string attackText;
    /// <summary>
    /// Tag that marks this player as the boss; it switches ammo selection, rank mirroring and the
    /// ammo-switch delay.
    /// </summary>
    public string bossText;
    /// <summary>
    /// Seconds a boss must wait after emptying a clip before it may attack again, measured by
    /// timer.
    /// </summary>
    public float switchAmmoInterval;
    /// <summary>
    /// Size of soloProjectiles, so it must be at least the largest point count of any solo ammo
    /// level.
    /// </summary>
    public int maxSoloProjectileAmount;

    private ZMNetworkManager zmNetworkManager;
    private AmmoManager ammoManager;
    private PoolingManager poolingManager;
    private AmmoAttr[] ammoAttrs;         // array length depends on AmmoManager's ammoCfgs array length
    private Transform playerTrans;
    private PlayerMotion playerMotion;
    private PlayerInfo playerInfo;
    /// <summary>
    /// Seconds since the last emptied clip; only advanced for the local player.
    /// </summary>
    private float timer;
    /// <summary>
    /// Total rank added while the boss is undecided; sent over the network by the local player and
    /// written by SetAmmo on remote copies.
    /// </summary>
    private int ammoSum;
    /// <summary>
    /// Live projectiles of the current solo attack, indexed by attack point; a non-null entry
    /// blocks new solo spawns until SetCancelAttack clears it.
    /// </summary>
    private GameObject[] soloProjectiles;

    public int AmmoSum { get { return ammoSum; } }

    /// <summary>
    /// Finds the managers by GameObject name, builds the slot array parallel to the ammo configs,
    /// and ends by granting rank 1 of the particular ammo so the player starts with something to
    /// fire.
    /// </summary>
    private void Start()
    {
        // Network Manager
        GameObject cacheGo = GameObject.Find("ZMNetworkManager");
        if (cacheGo != null)
            zmNetworkManager = cacheGo.GetComponent<ZMNetworkManager>();

        // Ammo Manager and Pooling Manager
        cacheGo = GameObject.Find("GameManager");
        if (cacheGo != null)
        {
            ammoManager = cacheGo.GetComponent<AmmoManager>();
            poolingManager = cacheGo.GetComponent<PoolingManager>();
        }

        // Init ammo attributes
        ammoAttrs = new AmmoAttr[ammoManager.ammoCfgs.Length];
        for (int i = 0; i < ammoManager.ammoCfgs.Length; ++i)
        {
            ammoAttrs[i] = new AmmoAttr();
            ammoAttrs[i].InitDefault(ammoManager.ammoCfgs[i].type);
        }

        playerTrans = transform;
        playerMotion = GetComponent<PlayerMotion>();
        playerInfo = GetComponent<PlayerInfo>();
        timer = 0.0f;
        ammoSum = 0;
        soloProjectiles = new GameObject[maxSoloProjectileAmount];

        // Load the particular ammo
        AddAmmo(particularAmmoType, 1, out _);
    }

    /// <summary>
    /// Only the local player runs reloads. A slot with rank 0 is not owned and one with
    /// curReloadTime 0 is loaded; any positive time counts down, and when it reaches zero the clip
    /// is refilled from the level for the current rank and the slot joins the end of the load
    /// queue.
    /// </summary>
    private void Update()
    {
        if (zmNetworkManager == null || !zmNetworkManager.CheckLocalPlayer(name))
            return;

        timer += Time.deltaTime;

        for (int i = 0; i < ammoAttrs.Length; ++i)
        {
            // rank equal 0: not got
            if (ammoAttrs[i].rank <= 0)
                continue;

            // curReloadTime equal 0: in clip
            if (ammoAttrs[i].curReloadTime == 0.0f)
                continue;

            // curReloadTime larger than 0: reloading
            if (ammoAttrs[i].curReloadTime > 0.0f)
                ammoAttrs[i].curReloadTime -= Time.deltaTime;

            // reloaded
            if (ammoAttrs[i].curReloadTime <= 0.0f)
            {
                // Levels are stored from rank 1 upward, so rank r reads ammoLevels[r - 1].
                if (ammoAttrs[i].rank <= ammoManager.ammoCfgs[i].ammoLevels.Length)
                    ammoAttrs[i].curClip = ammoManager.ammoCfgs[i].ammoLevels[ammoAttrs[i].rank - 1].clip;
                ammoAttrs[i].curReloadTime = 0.0f;

                SortLoad(i);
            }
        }
    }

    /// <summary>
    /// Raises the rank of every slot of type at, and also of the boss ammo (for a boss) or the
    /// particular ammo (for others) when another type is picked up, so that ammo rises in step. A
    /// slot going from rank 0 gets a 0.01 s reload, which the next Update finishes, loading it
    /// almost at once. Returns early with isFull when a matching slot is already at max rank,
    /// skipping the network messages.
    /// </summary>
    public void AddAmmo(AmmoType at, int addRank, out bool isFull, int consumeIndex = -1)
    {
        isFull = false;
        if (!zmNetworkManager.CheckLocalPlayer(name))
            return;

        for (int i = 0; i < ammoAttrs.Length; ++i)
        {
            if (ammoAttrs[i].type == at)
            {
                if (ammoAttrs[i].rank == ammoManager.ammoCfgs[i].ammoLevels.Length)
                {
                    isFull = true;
                    Debug.Log("Ammo is full. AmmoType is: " + at);
                    return;
                }

                // if not get, startup reload
                if (ammoAttrs[i].rank == 0)
                    ammoAttrs[i].curReloadTime = 0.01f;

                // The clamp keeps the rank between its current value and the level count, e.g.
                // rank 2 plus 3 with 4 levels gives 4.
                ammoAttrs[i].rank = Mathf.Clamp(ammoAttrs[i].rank + addRank, ammoAttrs[i].rank, ammoManager.ammoCfgs[i].ammoLevels.Length);
                Debug.Log("Ammo added. AmmoType is: " + at + ",add rank is: " + addRank + ",current rank is: " + ammoAttrs[i].rank);
            }

            if (CompareTag(bossText))
            {
                if (ammoAttrs[i].type == bossAmmoType && at != bossAmmoType)
                {
                    // if not get, startup reload
                    if (ammoAttrs[i].rank == 0)
                        ammoAttrs[i].curReloadTime = 0.01f;

                    ammoAttrs[i].rank = Mathf.Clamp(ammoAttrs[i].rank + addRank, ammoAttrs[i].rank, ammoManager.ammoCfgs[i].ammoLevels.Length);
                }
            }
            else
            {
                if (ammoAttrs[i].type == particularAmmoType && at != particularAmmoType)
                {
                    // if not get, startup reload
                    if (ammoAttrs[i].rank == 0)
                        ammoAttrs[i].curReloadTime = 0.01f;

                    ammoAttrs[i].rank = Mathf.Clamp(ammoAttrs[i].rank + addRank, ammoAttrs[i].rank, ammoManager.ammoCfgs[i].ammoLevels.Length);
                }
            }
        }

        // A non-negative consumeIndex tells the network which pickup was used.
        if (consumeIndex >= 0)
            zmNetworkManager.SendAmmoConsume(consumeIndex);

        // ammoSum grows by the requested addRank, not by the clamped increase, and only until the
        // boss is decided.
        if (!playerInfo.IsBossDetermined)
        {
            ammoSum += addRank;
            zmNetworkManager.SendAmmo(ammoSum);
        }
    }

    /// <summary>
    /// Remote copies take the synced sum; the local player keeps the value built in AddAmmo.
    /// </summary>
    public void SetAmmo(int sum)
    {
        if (!zmNetworkManager.CheckLocalPlayer(name))
            ammoSum = sum;
    }

    /// <summary>
    /// Single shot. It is ignored while a held attack is repeating, and a boss must wait
    /// switchAmmoInterval after emptying a clip.
    /// </summary>
    public void OnAttackBtnClick()
    {
        // no attack
        if (IsInvoking(attackText))
            return;

        // switch ammo check
        if (CompareTag(bossText) && timer < switchAmmoInterval)
            return;

        Attack();
    }

    /// <summary>
    /// Holding starts a repeating attack whose first call is immediate and whose period is the
    /// interval of the next loaded ammo's current level; releasing stops it and tells the network.
    /// </summary>
    public void OnAttackBtnPress(bool isPressed)
    {
        if (isPressed)
        {
            // no attack
            if (IsInvoking(attackText))
                return;

            // switch ammo check
            if (CompareTag(bossText) && timer < switchAmmoInterval)
                return;

            int i = GetNextLoadedAmmo();
            if (i < 0)
                return;

            if (ammoAttrs[i].rank <= ammoManager.ammoCfgs[i].ammoLevels.Length)
                InvokeRepeating(attackText, 0.0f, ammoManager.ammoCfgs[i].ammoLevels[ammoAttrs[i].rank - 1].interval);
        }
        else
        {
            if (IsInvoking(attackText))
            {
                zmNetworkManager.SendCancelAttack();
                CancelInvoke(attackText);
            }
        }
    }

    /// <summary>
    /// Fires one shot from the next loaded slot. It works out the random or patterned offsets and
    /// the homing target locally and sends them, so every client spawns the same projectiles
    /// through SetAttack. It stops a running repeat if the object was deactivated.
    /// </summary>
    private void Attack()
    {
        if (!gameObject.activeSelf)
        {
            if (IsInvoking(attackText))
            {
                zmNetworkManager.SendCancelAttack();
                CancelInvoke(attackText);
            }
            return;
        }

        int i = GetNextLoadedAmmo();
        if (i < 0)
            return;

        // avoid over damage
        if (ammoManager.ammoCfgs[i].isSolo && !IsInvoking(attackText))
            return;

        // instantiate ammo
        zmNetworkManager.SendAttack(playerTrans, i, ammoAttrs[i].rank, GetProjectileHorizontal(i),
                                    GetProjectileVertical(i), GetProjectileAngle(i), GetHomingTargetName(i));

        // count ammo clip
        ammoAttrs[i].curClip -= 1;
        // An empty clip leaves the queue and starts its reload; timer is reset, which starts the
        // boss's switch delay.
        if (ammoAttrs[i].curClip <= 0)
        {
            SortReload(i);
            // The repeat is stopped only when the reload lasts longer than 0.01 s; shorter reloads
            // let held fire continue onto the next loaded ammo.
            if (IsInvoking(attackText) && ammoManager.ammoCfgs[i].ammoLevels[ammoAttrs[i].rank - 1].reloadTime > 0.01f)
            {
                zmNetworkManager.SendCancelAttack();
                CancelInvoke(attackText);
            }
            timer = 0.0f;
        }
    }

    /// <summary>
    /// Entry point for an attack received from the network, including this player's own.
    /// </summary>
    public void SetAttack(string ownerName, Vector3 syncPos, Vector3 syncRot, int index, int rank, int varHorizontal, int varVertical, int varAngle, string homingName)
    {
        RegularAmmo(ownerName, syncPos, syncRot, index, rank, varHorizontal, varVertical, varAngle, homingName);
    }

    /// <summary>
    /// Spawns one projectile per attack point of the given level at the synced muzzle pose. The
    /// muzzle is detached from the player first so it holds that pose and does not follow the
    /// player. Solo ammo spawns nothing while any earlier solo projectile is still tracked, and
    /// stores each new projectile in soloProjectiles under its point index.
    /// </summary>
    private void RegularAmmo(string ownerName, Vector3 syncPos, Vector3 syncRot, int index, int rank, int varHorizontal, int varVertical, int varAngle, string homingName)
    {
        // set muzzle transform
        if (dummyMuzzle.IsChildOf(playerTrans))
            dummyMuzzle.SetParent(null);
        Quaternion syncQuat = Quaternion.identity;
        syncQuat.eulerAngles = syncRot;
        dummyMuzzle.SetPositionAndRotation(syncPos, syncQuat);

        // do instantiation
        AmmoManager.AmmoCfg ammoCfg = ammoManager.ammoCfgs[index];
        // Rank is checked against the level count here because it arrives over the network.
        if (rank > ammoCfg.ammoLevels.Length)
        {
            Debug.LogError("Rank is out of level length!");
            return;
        }

        // homing target name
        GameObject homingTarget = (homingName != string.Empty) ? GameObject.Find(homingName) : null;

        // boss attack point offset
        Vector2 bossOffset = Vector2.zero;
        // Each axis of the boss offset applies only if the ammo config enables it.
        bossOffset.Set((ammoCfg.isBossOffsetX ? regularBossAtkPointOffset.x : 0.0f), (ammoCfg.isBossOffsetY ? regularBossAtkPointOffset.y : 0.0f));

        // single
        if (ammoCfg.isSolo)
        {
            // One tracked solo projectile is enough to skip the whole attack.
            for (int j = 0; j < soloProjectiles.Length; ++j)
            {
                if (soloProjectiles[j] != null)
                    return;
            }
        }

        for (int j = 0; j < ammoCfg.ammoLevels[rank - 1].ammoLevelPoints.Length; ++j)
        {
            // Even-numbered points fire on the left and odd ones on the right; the right side
            // mirrors the horizontal variation, the boss x offset and the angle variation.
            bool isLeftFire = ((j % 2) == 0);

            // attack point offset
            Vector2 cacheVec = ammoCfg.ammoLevels[rank - 1].ammoLevelPoints[j].pointOffset;
            // Variations arrive in hundredths. For example varHorizontal 50, pointOffset.x 0.2 and
            // no boss offset give 0.7 along right for a left point and -0.3 for a right point;
            // pointOffset itself is not mirrored.
            Vector3 projectionPos = ((isLeftFire ? varHorizontal : -varHorizontal) * 0.01f + cacheVec.x + (isLeftFire ? bossOffset.x : -bossOffset.x)) * dummyMuzzle.right
                + (varVertical * 0.01f + cacheVec.y + bossOffset.y) * dummyMuzzle.forward;

            // projection circle
            Vector3 projectionCircle = (ammoCfg.ammoLevels[rank - 1].radius > 0.0f)
                ? Quaternion.Euler(0, varAngle, 0) * dummyMuzzle.forward * ammoCfg.ammoLevels[rank - 1].radius
                : Vector3.zero;

            // final position
            Vector3 pos = dummyMuzzle.position + projectionPos + projectionCircle;

            // fixed rotation match forward -z
            float angleCorrect = ammoCfg.ammoLevels[rank - 1].ammoLevelPoints[j].angleOffset;
            Quaternion pjRotation = Quaternion.identity;
            Vector3 cacheEulerAngles = Vector3.zero;
            // Projectile yaw is the muzzle yaw plus the point's angleOffset plus or minus
            // varAngle; pitch and roll follow the muzzle.
            cacheEulerAngles.Set(dummyMuzzle.eulerAngles.x, dummyMuzzle.eulerAngles.y + angleCorrect + (isLeftFire ? varAngle : -varAngle), dummyMuzzle.eulerAngles.z);
            pjRotation.eulerAngles = cacheEulerAngles;

            // instantiate
            GameObject pjGo = poolingManager.InstantiatePM(ammoCfg.ammoLevels[rank - 1].projectile.name, pos, pjRotation, (ammoCfg.isAttached) ? playerTrans : null);
            if (pjGo == null)
                continue;

            // projectile attributes
            Projectile pjCode = pjGo.GetComponent<Projectile>();
            if (pjCode == null)
                continue;
            // Attached ammo is parented to the player in the InstantiatePM call above. The
            // projectile receives the pool, the homing target, the side and the player's center
            // position.
            pjCode.SetInit(ownerName, ammoCfg.ammoLevels[rank - 1].speed, ammoCfg.ammoLevels[rank - 1].horizontalSpeed, poolingManager, homingTarget, isLeftFire, playerMotion.CenterPosition);

            // instantiate muzzle fx
            if (ammoCfg.ammoLevels[rank - 1].muzzleFX != null)
            {
                // The muzzle effect shares the projectile's pose, returns to the pool through
                // Recycle, and is linked to the projectile through SetExtension.
                GameObject fxGo = poolingManager.InstantiatePM(ammoCfg.ammoLevels[rank - 1].muzzleFX.name, pos, pjRotation);
                if (fxGo != null)
                {
                    Recycle fxCode = fxGo.GetComponent<Recycle>();
                    if (fxCode != null)
                        fxCode.SetRecycle(poolingManager);
                    pjCode.SetExtension(fxGo);
                }
            }

            // single attack
            if (ammoCfg.isSolo)
                soloProjectiles[j] = pjGo;
        }
    }

    /// <summary>
    /// Aborts each tracked solo projectile and empties its slot, which lets the next solo attack
    /// spawn.
    /// </summary>
    public void SetCancelAttack()
    {
        for (int i = 0; i < soloProjectiles.Length; ++i)
        {
            if (soloProjectiles[i] != null)
            {
                Projectile projectile = soloProjectiles[i].GetComponent<Projectile>();
                if (projectile != null)
                    projectile.ProjectileAbort();
                soloProjectiles[i] = null;
            }
        }
    }

    // no loaded ammo -> return -1
    private int GetNextLoadedAmmo()
    {
        // A boss takes the slot at the front of the queue (loadIndex 1); others take their
        // particular ammo at any queue position. The first match in array order wins.
        for (int i = 0; i < ammoAttrs.Length; ++i)
        {
            if (CompareTag(bossText))
            {
                if (ammoAttrs[i].loadIndex == 1)
                    return i;
            }
            else
            {
                if (ammoAttrs[i].type == particularAmmoType && ammoAttrs[i].loadIndex > 0)
                    return i;
            }
        }

        // no ammo
        return -1;
    }

    /// <summary>
    /// UI query by queue position. Outputs stay at their defaults when nothing matches, and because
    /// ammoIndex 0 is also a real slot, callers should read a miss from rank or at.
    /// </summary>
    public void GetLoadedAmmoInfo(int index, out AmmoType at, out int rank, out int ammoIndex, out int clip, out int loadIndexForUI)
    {
        at = AmmoType.DEFAULT;
        rank = 0;
        ammoIndex = 0;
        clip = 0;
        loadIndexForUI = 0;
        if (ammoAttrs == null)
            return;
        for (int i = 0; i < ammoAttrs.Length; ++i)
        {
            if (CompareTag(bossText))
            {
                if (ammoAttrs[i].loadIndex == index)
                {
                    at = ammoAttrs[i].type;
                    rank = ammoAttrs[i].rank;
                    ammoIndex = i;
                    clip = ammoAttrs[i].curClip;
                    loadIndexForUI = ammoAttrs[i].loadIndex;
                    break;
                }
            }
            else
            {
                // Non-boss players show only their particular ammo, and only in position 1.
                if (index == 1 && ammoAttrs[i].type == particularAmmoType && ammoAttrs[i].loadIndex > 0)
                {
                    at = ammoAttrs[i].type;
                    rank = ammoAttrs[i].rank;
                    ammoIndex = i;
                    clip = ammoAttrs[i].curClip;
                    loadIndexForUI = 1;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// UI query by ammo type.
    /// </summary>
    public void GetLoadedAmmoInfo(AmmoType type, out AmmoType at, out int rank, out int ammoIndex, out int clip, out int loadIndexForUI)
    {
        at = AmmoType.DEFAULT;
        rank = 0;
        ammoIndex = 0;
        clip = 0;
        loadIndexForUI = 0;
        if (ammoAttrs == null)
            return;
        for (int i = 0; i < ammoAttrs.Length; ++i)
        {
            if (CompareTag(bossText))
            {
                // For a boss any slot of that type matches, loaded or not, and loadIndexForUI
                // gives its real queue position (0 while reloading or not owned).
                if (ammoAttrs[i].type == type)
                {
                    at = ammoAttrs[i].type;
                    rank = ammoAttrs[i].rank;
                    ammoIndex = i;
                    clip = ammoAttrs[i].curClip;
                    loadIndexForUI = ammoAttrs[i].loadIndex;
                    break;
                }
            }
            else
            {
                if (type == particularAmmoType && ammoAttrs[i].type == particularAmmoType && ammoAttrs[i].loadIndex > 0)
                {
                    at = ammoAttrs[i].type;
                    rank = ammoAttrs[i].rank;
                    ammoIndex = i;
                    clip = ammoAttrs[i].curClip;
                    loadIndexForUI = 1;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Picks the horizontal offset for the next shot, in hundredths.
    /// </summary>
    private int GetProjectileHorizontal(int i)
    {
        int variableHorizontal = 0;
        AmmoManager.AmmoLevel ammoLevel = ammoManager.ammoCfgs[i].ammoLevels[ammoAttrs[i].rank - 1];
        // Random.Range with int arguments excludes the upper bound, so the +1 makes the range -v
        // to v inclusive.
        if (ammoLevel.variableHorizontal > 0)
            variableHorizontal = Random.Range(-ammoLevel.variableHorizontal, ammoLevel.variableHorizontal + 1);
        else if (ammoLevel.certainHorizontal != 0)
        {
            // certainCount is the number of shots already fired from this clip; Attack calls this
            // before decrementing curClip. With clip 5 and curClip 3 the count is 2, giving 2 ×
            // certainHorizontal, or -certainHorizontal in alternate mode, where odd counts give +
            // and even counts give -. The first shot of a clip gives 0, or -certainHorizontal when
            // alternating.
            int certainCount = Mathf.Clamp(ammoLevel.clip - ammoAttrs[i].curClip, 0, ammoLevel.clip);
            variableHorizontal = ammoLevel.certainHorizontal * (!ammoLevel.isAlternateClip ? certainCount : ((certainCount % 2) != 0 ? 1 : -1));
        }

        return variableHorizontal;
    }

    /// <summary>
    /// Same rule as GetProjectileHorizontal, applied to the vertical offset.
    /// </summary>
    private int GetProjectileVertical(int i)
    {
        int variableVertical = 0;
        AmmoManager.AmmoLevel ammoLevel = ammoManager.ammoCfgs[i].ammoLevels[ammoAttrs[i].rank - 1];
        if (ammoLevel.variableVertical > 0)
            variableVertical = Random.Range(-ammoLevel.variableVertical, ammoLevel.variableVertical + 1);
        else if (ammoLevel.certainVertical != 0)
        {
            int certainCount = Mathf.Clamp(ammoLevel.clip - ammoAttrs[i].curClip, 0, ammoLevel.clip);
            variableVertical = ammoLevel.certainVertical * (!ammoLevel.isAlternateClip ? certainCount : ((certainCount % 2) != 0 ? 1 : -1));
        }

        return variableVertical;
    }

    /// <summary>
    /// Same rule as GetProjectileHorizontal, applied to the angle in degrees.
    /// </summary>
    private int GetProjectileAngle(int i)
    {
        int variableAngle = 0;
        AmmoManager.AmmoLevel ammoLevel = ammoManager.ammoCfgs[i].ammoLevels[ammoAttrs[i].rank - 1];
        if (ammoLevel.variableAngle > 0)
            variableAngle = Random.Range(-ammoLevel.variableAngle, ammoLevel.variableAngle + 1);
        else if (ammoLevel.certainAngle != 0)
        {
            int certainCount = Mathf.Clamp(ammoLevel.clip - ammoAttrs[i].curClip, 0, ammoLevel.clip);
            variableAngle = ammoLevel.certainAngle * (!ammoLevel.isAlternateClip ? certainCount : ((certainCount % 2) != 0 ? 1 : -1));
        }

        return variableAngle;
    }

    /// <summary>
    /// Chooses a homing target for the current level's projectile prefab and returns its name;
    /// receivers resolve it with GameObject.Find, which returns the first object with that name.
    /// </summary>
    private string GetHomingTargetName(int i)
    {
        AmmoManager.AmmoLevel ammoLevel = ammoManager.ammoCfgs[i].ammoLevels[ammoAttrs[i].rank - 1];

        Projectile projectile = ammoLevel.projectile.GetComponent<Projectile>();
        // A prefab without Projectile or with an empty homing mask gets no target.
        if (projectile == null || projectile.homingLayer.value == 0)
            return string.Empty;

        float minDistance = float.MaxValue;
        int nearestIndex = -1;

        Collider[] overlaps = Physics.OverlapSphere(playerTrans.position, projectile.homingRadius, projectile.homingLayer);
        for (int l = 0; l < overlaps.Length; ++l)
        {
            Vector3 distance = overlaps[l].transform.position - playerTrans.position;
            // Targets must lie within half of homingAngle of the player's forward direction; 360
            // skips the cone test.
            if (projectile.homingAngle == 360.0f
                || Vector3.Angle(playerTrans.forward, distance) <= (projectile.homingAngle * 0.5f))
            {
                // Squared distance is enough to find the nearest target.
                if (distance.sqrMagnitude < minDistance)
                {
                    minDistance = distance.sqrMagnitude;
                    nearestIndex = l;
                }
            }
        }

        return (nearestIndex >= 0) ? overlaps[nearestIndex].transform.name : string.Empty;
    }

    /// <summary>
    /// Starts the slot's reload and removes it from the load queue, closing the gap: with positions
    /// 1, 2 and 3, reloading the slot at 1 turns the others into 1 and 2.
    /// </summary>
    private void SortReload(int i)
    {
        if (ammoAttrs[i].rank <= ammoManager.ammoCfgs[i].ammoLevels.Length)
            ammoAttrs[i].curReloadTime = ammoManager.ammoCfgs[i].ammoLevels[ammoAttrs[i].rank - 1].reloadTime;

        // The old position is read before it is cleared, since the shift compares against it.
        int loadIndex = ammoAttrs[i].loadIndex;

        ammoAttrs[i].loadIndex = 0;
        for (int j = 0; j < ammoAttrs.Length; ++j)
        {
            if (ammoAttrs[j].loadIndex > loadIndex)
                ammoAttrs[j].loadIndex--;
        }
    }

    /// <summary>
    /// Appends the slot to the end of the queue: positions 1 and 2 give 3, and an empty queue gives
    /// 1.
    /// </summary>
    private void SortLoad(int i)
    {
        int loadIndex = 0;
        for (int j = 0; j < ammoAttrs.Length; ++j)
        {
            if (loadIndex < ammoAttrs[j].loadIndex)
                loadIndex = ammoAttrs[j].loadIndex;
        }

        ammoAttrs[i].loadIndex = loadIndex + 1;
    }

    /// <summary>
    /// Converts the new boss's particular ammo into boss ammo. It overwrites the boss rank with the
    /// particular rank, sets the particular slot to rank 0 outside the queue, and stops any held
    /// attack. Nothing happens if either type has no slot.
    /// </summary>
    public void SetBossAmmo()
    {
        int particularIndex = -1, bossIndex = -1;
        for (int i = 0; i < ammoAttrs.Length; ++i)
        {
            if (ammoAttrs[i].type == particularAmmoType)
                particularIndex = i;
            if (ammoAttrs[i].type == bossAmmoType)
                bossIndex = i;
        }

        if (particularIndex < 0 || bossIndex < 0)
            return;

        // if not get, startup reload
        if (ammoAttrs[bossIndex].rank == 0)
            ammoAttrs[bossIndex].curReloadTime = 0.01f;

        // A boss slot that is already owned and loaded keeps its current clip.
        ammoAttrs[bossIndex].rank = ammoAttrs[particularIndex].rank;

        ResetAmmo(ammoAttrs[particularIndex].type);
        if (IsInvoking(attackText))
        {
            zmNetworkManager.SendCancelAttack();
            CancelInvoke(attackText);
        }
    }

    /// <summary>
    /// Acts on the first slot of the type only. A loaded slot leaves the queue first so the
    /// positions stay contiguous; at rank 0 Update then ignores it.
    /// </summary>
    private void ResetAmmo(AmmoType at)
    {
        for (int i = 0; i < ammoAttrs.Length; ++i)
        {
            if (ammoAttrs[i].type != at)
                continue;

            if (ammoAttrs[i].loadIndex > 0)
                SortReload(i);

            ammoAttrs[i].rank = 0;
            break;
        }
    }

    /// <summary>
    /// Only the local player checks compatibility, and only for types 1 to 10. Ammo that is not
    /// outfitted is bounced back and the method returns false, which is also the result for remote
    /// players and other types.
    /// </summary>
    public bool CheckAmmoCompatible(AmmoType at, int bounceIndex, Vector3 ammoPos, Vector3 dir)
    {
        bool isCompatible = false;

        // AmmoType is 1 to 10, -1 to get index
        if (zmNetworkManager.CheckLocalPlayer(name) && (int)at > 0 && (int)at <= 10)
        {
            isCompatible = zmNetworkManager.CheckAmmoOutfitted((int)at - 1);
            if (!isCompatible)
                BounceAmmo(bounceIndex, ammoPos, dir);
        }

        return isCompatible;
    }

    public void BounceAmmo(int bounceIndex, Vector3 ammoPos, Vector3 dir)
    {
        Vector3 vec = ammoPos - playerTrans.position;
        // vec points from the player to the ammo. Ammo moving within 90° of vec, away from the
        // player, is sent outward along vec; otherwise its direction is reflected off a surface
        // with normal vec, so something heading straight at the player goes back the way it came.
        zmNetworkManager.SendAmmoBounce(bounceIndex, (Vector3.Angle(dir, vec) < 90.0f) ? vec.normalized : Vector3.Reflect(dir, vec.normalized));
    }
}

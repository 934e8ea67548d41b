/*
 * Runs one networked battle scene on each client: it spawns a character for every occupied player
 * slot, picks and transforms one player into a boss, and spawns timed waves of minions from shared
 * spawn data. Start gathers the network, UI and pooling components and places the characters. For
 * the local player it schedules DetermineBoss and DispatchMinion. The boss flow runs
 * DetermineBoss, then a network send, then SetBoss, then a delayed MutateBoss. Minion waves flow
 * from CreateMinionSpawn on the exclusive sender, through the network, into SetMinion, and are
 * then spawned frame by frame in UpdateCreateMinion. Minions and ammo are found again by the
 * number suffix in their object names.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class BattleManager : MonoBehaviour
{
    /// <summary>
    /// Indexed by each player's character number; players whose number is out of range get no
    /// character.
    /// </summary>
    public GameObject[] characterPrefabs;
    /// <summary>
    /// Indexed by player slot, so slot i always spawns at spawnPointTrans[i].
    /// </summary>
    public Transform[] spawnPointTrans;
    public Transform centerTrans;
    /// <summary>
    /// Name prefix for spawned minions; FindMinionObj matches names made of this prefix plus the
    /// minion number.
    /// </summary>
    public string minionText;
    /// <summary>
    /// Name prefix FindAmmoObj matches, together with an ammo number.
    /// </summary>
    public string ammoText;
    public float determineBossDelay;
    public float firstMinionDelay;

    [Header("Boss Configs")]
    public GameObject bossShowOffFX;
    public float bossScale;
    public float bossMoveSpeed;
    public float bossMinRotationSpeed;
    public float bossMaxRotationSpeed;
    public float bossRotationSmoothTime;
    public float bossActivityRadius;
    public float bossHPFactor;
    public float bossMutateDelay;

    [Space(10)]
    public MinionGroupCfg[] minionGroupCfgs;

    /// <summary>
    /// One minion type within a wave: the number of minions spawned per spawn transform, and when
    /// each one appears relative to the wave's timer.
    /// </summary>
    [System.Serializable]
    public struct MinionCfg
    {
        public GameObject minion;
        public Transform[] spawnTrans;
        public float delay; // create delay from last group
        public float interval; // create interval between each minion
        public float variableSpeed; // random between 0 and variable speed
        public float fixedSpeed; // fixed speed
        public float outputAmmoProb; // output ammo probability
        public int maxCount; // how many minions are at most
        public float variableHorizontal;
        public bool isMissile;

        /// <summary>
        /// Number of spawn steps already taken for this config; UpdateCreateMinion raises it once
        /// per step, and IsDone stops at maxCount.
        /// </summary>
        [HideInInspector]
        public int count;

        public bool IsDone { get { return count >= maxCount; } }
        /// <summary>
        /// Timer value the next step must exceed. For example, with delay 2 and interval 0.5 the
        /// steps fire once the timer passes 2, 2.5 and 3.
        /// </summary>
        public float CalcDelay { get { return count * interval + delay; } }
    }

    /// <summary>
    /// One wave of minion configs. spawnAreaRadiusFactor scales the random scatter around each
    /// spawn transform.
    /// </summary>
    [System.Serializable]
    public struct MinionGroupCfg
    {
        public MinionCfg[] minionCfgs;
        public float spawnAreaRadiusFactor;

        /// <summary>
        /// Seconds since this wave was dispatched; SetMinion resets it to zero when the wave's data
        /// arrives.
        /// </summary>
        [HideInInspector]
        public float timer;
    }

    /// <summary>
    /// Spawn data for the most recently dispatched wave, indexed [minion config][spawn
    /// transform][spawn step]; it stays null until SetMinion runs.
    /// </summary>
    private ZMNetworkManager.MinionMultiSpawn[] minionMultiSpawns;

    private ZMNetworkManager zmNetworkManager;
    private UIManager uiManager;
    private PoolingManager poolingManager;

    private List<GameObject> minionObjs;
    private List<GameObject> ammoObjs;

    public List<GameObject> AmmoObjs { get { return ammoObjs; } }
    
    /// <summary>
    /// Object name of the chosen boss, set in SetBoss and read by MutateBoss once its delay has
    /// passed.
    /// </summary>
    private string determinedBossName;
    /// <summary>
    /// Highest wave index received so far. At -1 no wave is active, so UpdateCreateMinion does
    /// nothing.
    /// </summary>
    private int minionGroupIndex;
    /// <summary>
    /// Running minion number used in each minion's name and as its network id; it grows by one for
    /// every minion that is created and is never reused.
    /// </summary>
    private int minionCount;
    /// <summary>
    /// Raised only when a minion's HP is initialised, so it can lag behind minionCount.
    /// </summary>
    private int ammoCount;

    /// <summary>
    /// Remembered from the first SetBackToLobby call and sent when BackToLobby fires.
    /// </summary>
    private bool isClearRoom;

    private void Start()
    {
        GameObject go = GameObject.Find("ZMNetworkManager");
        if (go != null)
            zmNetworkManager = go.GetComponent<ZMNetworkManager>();

        uiManager = GetComponent<UIManager>();
        poolingManager = GetComponent<PoolingManager>();
        // The pool is initialised before InitBattle, because InitCharacter draws the characters
        // from it.
        if (poolingManager != null)
            poolingManager.InitPool();

        minionObjs = new List<GameObject>();
        ammoObjs = new List<GameObject>();

        determinedBossName = string.Empty;

        minionGroupIndex = -1;
        minionCount = 0;
        ammoCount = 0;

        isClearRoom = false;

        InitBattle();
    }

    /// <summary>
    /// Each frame only advances the minion waves; the boss flow runs through Invoke timers.
    /// </summary>
    private void Update()
    {
        UpdateCreateMinion();
    }

    private void UpdateCreateMinion()
    {
        // Nothing spawns until SetMinion has supplied a wave index and its spawn data.
        if (minionGroupIndex < 0 || minionMultiSpawns == null) return;

        for (int i = 0; i < minionGroupCfgs.Length; i++)
        {
            // Every wave's timer advances, including waves that have not been dispatched yet;
            // SetMinion zeroes a wave's timer when it becomes active.
            minionGroupCfgs[i].timer += Time.deltaTime;

            // Waves up to and including the current index keep spawning, so an earlier wave can
            // finish while a later one runs.
            if (i > minionGroupIndex) continue;

            for (int j = 0; j < minionGroupCfgs[i].minionCfgs.Length; j++)
            {
                if (minionGroupCfgs[i].minionCfgs[j].IsDone) continue;
                // Only one step per config per frame: count rises by one, so CalcDelay moves on by
                // one interval before the next step can fire.
                if (minionGroupCfgs[i].timer <= minionGroupCfgs[i].minionCfgs[j].CalcDelay) continue;

                // One minion per spawn transform for this step, using the precomputed entry at
                // position count.
                for (int k = 0; k < minionGroupCfgs[i].minionCfgs[j].spawnTrans.Length; k++)
                {
                    // Spawn data is looked up by config index j in the latest wave's data; indices
                    // beyond it are logged and skipped.
                    if (j >= minionMultiSpawns.Length)
                    {
                        Debug.LogError("Out of minionMultiSpawns!");
                        continue;
                    }

                    if (k >= minionMultiSpawns[j].minionCountSpawns.Length)
                    {
                        Debug.LogError("Out of minionCountSpawns!");
                        continue;
                    }

                    if (minionGroupCfgs[i].minionCfgs[j].count < minionMultiSpawns[j].minionCountSpawns[k].minionSpawns.Length)
                        CreateMinion(minionGroupCfgs[i].minionCfgs[j].minion, minionMultiSpawns[j].minionCountSpawns[k].minionSpawns[minionGroupCfgs[i].minionCfgs[j].count]);
                }

                // The step counts as taken even when no minion was created, so IsDone is still
                // reached after maxCount steps.
                minionGroupCfgs[i].minionCfgs[j].count++;
            }
        }
    }

    /// <summary>
    /// Does nothing without a network manager. Empty slots are skipped, but the loop index is still
    /// passed as the slot, so spawn points stay tied to slots.
    /// </summary>
    private void InitBattle()
    {
        if (zmNetworkManager == null) return;

        ZMNetworkManager.Player[] players = zmNetworkManager.GetPlayers();

        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].IsNullPlayer()) continue;

            InitCharacter(players[i].accountID, players[i].character, i);
        }
    }

    /// <summary>
    /// characterName is the player's account id, and the spawned object is named after it so
    /// GameObject.Find can locate players by id later.
    /// </summary>
    private void InitCharacter(string characterName, int character, int playerIndex)
    {
        if (character >= characterPrefabs.Length) return;
        
        if (playerIndex >= spawnPointTrans.Length) return;

        GameObject go = poolingManager.InstantiatePM(characterPrefabs[character].name, spawnPointTrans[playerIndex].position, spawnPointTrans[playerIndex].rotation);
        if (go == null) return;

        go.name = characterName;

        ZMNetworkManager.Player[] players = zmNetworkManager.GetPlayers();
        if (players[playerIndex].IsNullPlayer()) return;

        players[playerIndex].playerTrans = go.transform;

        // A player who already left still gets a character, set to zero HP and marked as having
        // left.
        if (players[playerIndex].isLeave)
        {
            PlayerHP playerHP = go.GetComponent<PlayerHP>();
            if (playerHP == null)
            {
                Debug.LogError("Player who is left doesn't found PlayerHP!");
                return;
            }

            playerHP.SetHP(0);
            playerHP.IsLeave = true;
        }

        SetCenter(go);

        // Only the local player's character drives the camera, the UI and the battle timers.
        if (zmNetworkManager.CheckLocalPlayer(characterName))
        {
            SetFollowingCam(go);
            uiManager.SetPlayerUI(go);

            // Any pending call is cancelled first, so only one DetermineBoss and one
            // DispatchMinion are ever scheduled.
            if (IsInvoking("DetermineBoss"))
                CancelInvoke("DetermineBoss");
            Invoke("DetermineBoss", determineBossDelay);

            if (IsInvoking("DispatchMinion"))
                CancelInvoke("DispatchMinion");
            Invoke("DispatchMinion", firstMinionDelay);
        }
    }

    private void SetFollowingCam(GameObject go)
    {
        FollowingCamera followingCam = Camera.main.GetComponent<FollowingCamera>();
        if (followingCam != null)
            followingCam.SetFollow(go.transform);
    }

    private void SetCenter(GameObject go)
    {
        PlayerMotion playerMotion = go.GetComponent<PlayerMotion>();
        if (playerMotion != null)
            playerMotion.CenterPosition = centerTrans.position;
    }

    /// <summary>
    /// Each client picks the living player with the largest ammo sum. The comparison is strict, so
    /// on a tie the earliest slot wins, and a player with zero ammo is never chosen. Only the
    /// client whose own player is chosen makes it invincible and sends the boss choice.
    /// </summary>
    private void DetermineBoss()
    {
        int maxAmmo = 0;
        string determinedBossID = string.Empty;

        PlayerInfo playerInfo = null;

        ZMNetworkManager.Player[] players = zmNetworkManager.GetPlayers();

        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].IsNullPlayer()) continue;

            // playerTrans is the transform InitCharacter assigned for this slot.
            PlayerAttack playerAttack = players[i].playerTrans.GetComponent<PlayerAttack>();
            PlayerHP playerHP = players[i].playerTrans.GetComponent<PlayerHP>();

            if (playerAttack != null && playerHP != null && maxAmmo < playerAttack.AmmoSum && playerHP.IsHPRemain)
            {
                maxAmmo = playerAttack.AmmoSum;
                determinedBossID = players[i].accountID;
                playerInfo = players[i].playerTrans.GetComponent<PlayerInfo>();
            }
        }

        if (string.Equals(determinedBossID, zmNetworkManager.GetLocalPlayerID()))
        {
            if (playerInfo != null)
                playerInfo.IsInvincible = true;

            zmNetworkManager.SendBoss();
        }
    }

    /// <summary>
    /// Receives the boss's object name. The local PlayerInfo flag makes only the first call per
    /// client take effect; later calls just clear invincibility and return.
    /// </summary>
    public void SetBoss(string bossName)
    {
        GameObject localGo = GameObject.Find(zmNetworkManager.GetLocalPlayerID());
        if (localGo == null) return;

        PlayerInfo localPlayerInfo = localGo.GetComponent<PlayerInfo>();
        if (localPlayerInfo != null && localPlayerInfo.IsBossDetermined)
        {
            localPlayerInfo.IsInvincible = false;
            Debug.Log("Boss has already determined.");
            return;
        }

        GameObject go = GameObject.Find(bossName);
        if (go == null) return;

        // The show-off effect is parented to the boss, and its Recycle component is given the
        // pool.
        GameObject showOffFX = poolingManager.InstantiatePM(bossShowOffFX.name, go.transform.position, go.transform.rotation, go.transform);

        if (showOffFX != null)
        {
            Recycle recycle = showOffFX.GetComponent<Recycle>();
            if (recycle != null)
                recycle.SetRecycle(poolingManager);
        }

        if (localPlayerInfo != null)
            localPlayerInfo.IsBossDetermined = true;

        determinedBossName = bossName;

        // Reschedules so that only one MutateBoss is pending, and it uses the newest boss name.
        if (IsInvoking("MutateBoss"))
            CancelInvoke("MutateBoss");
        Invoke("MutateBoss", bossMutateDelay);
    }
    
    /// <summary>
    /// Runs on every client. The visual changes, the tag, the layer and the minion link are applied
    /// everywhere. Movement stats, HP, ammo and minion setup apply only on the boss's own client,
    /// which then sends its HP to the others.
    /// </summary>
    private void MutateBoss()
    {
        GameObject localGo = GameObject.Find(zmNetworkManager.GetLocalPlayerID());
        if (localGo == null) return;

        PlayerInfo localPlayerInfo = localGo.GetComponent<PlayerInfo>();

        GameObject bossGo = GameObject.Find(determinedBossName);
        if (bossGo == null) return;

        PlayerMotion playerMotion = bossGo.GetComponent<PlayerMotion>();
        if (playerMotion != null)
        {
            // bossScale becomes a uniform scale; for example, 2 gives (2, 2, 2).
            playerMotion.BossScale = bossScale * Vector3.one;
            playerMotion.SetMutate();
        }

        PlayerHP playerHP = bossGo.GetComponent<PlayerHP>();
        if (playerHP != null && playerHP.CurLowHPFX != null)
        {
            Recycle lowHPFXRecycle = playerHP.CurLowHPFX.GetComponent<Recycle>();
            if (lowHPFXRecycle != null)
                lowHPFXRecycle.SetRecycle();
            // The boss's low-HP effect is handed to its Recycle and the reference is cleared.
            playerHP.CurLowHPFX = null;
        }

        PlayerMinion playerMinion = bossGo.GetComponent<PlayerMinion>();
        if (playerMinion != null)
            playerMinion.BattleMgr = this;

        // The tag and layer change let CheckSoloAlivePlayers, and any layer-based checks, tell the
        // boss apart from ordinary players.
        bossGo.tag = "Boss";
        bossGo.layer = LayerMask.NameToLayer("Boss");

        if (zmNetworkManager.CheckLocalPlayer(determinedBossName))
        {
            if (playerMotion != null)
            {
                playerMotion.moveSpeed = bossMoveSpeed;
                playerMotion.MinRotationSpeed = bossMinRotationSpeed;
                playerMotion.maxRotationSpeed = bossMaxRotationSpeed;
                playerMotion.RotationSmoothTime = bossRotationSmoothTime;
                playerMotion.activityRadius = bossActivityRadius;
            }

            if (playerHP != null)
            {
                // Boss HP grows with the player count. For example, 4 players, baseHP 100 and
                // factor 1.5 give RoundToInt(600) = 600.
                playerHP.CurHP = Mathf.RoundToInt(zmNetworkManager.GetPlayerAmount() * playerHP.baseHP * bossHPFactor);
                zmNetworkManager.SendHP(playerHP.CurHP);
            }

            PlayerAttack playerAttack = bossGo.GetComponent<PlayerAttack>();
            if (playerAttack != null)
                playerAttack.SetBossAmmo();

            if (playerMinion != null)
                playerMinion.SetPlayerMinionInit(playerHP.CurHP, centerTrans);

            uiManager.ResetAmmoUIs();
        }

        // Every client's own player is pointed at the boss and loses any invincibility set by
        // DetermineBoss.
        PlayerMotion localPlayerMotion = localGo.GetComponent<PlayerMotion>();
        if (localPlayerMotion != null)
            localPlayerMotion.LookAtBoss = bossGo.transform;

        if (localPlayerInfo != null)
            localPlayerInfo.IsInvincible = false;

        FollowingCamera followingCam = Camera.main.GetComponent<FollowingCamera>();
        if (followingCam != null)
            followingCam.SetBoss(bossGo.transform);

        uiManager.SetBossUI(bossGo.transform);
    }

    /// <summary>
    /// Only the exclusive sender builds wave 0's random spawn data, so all clients receive the same
    /// data through SetMinion.
    /// </summary>
    private void DispatchMinion()
    {
        if (zmNetworkManager.CheckExclusiveSender())
            zmNetworkManager.SendMinion(0, CreateMinionSpawn(0), false);
    }

    /// <summary>
    /// Accepts only wave indices above the current one; out-of-range, repeated or older indices are
    /// logged and ignored.
    /// </summary>
    public void SetMinion(int index, ZMNetworkManager.MinionMultiSpawn[] mmss)
    {
        if (index >= minionGroupCfgs.Length)
        {
            Debug.LogError("Out of minions!");
            return;
        }

        if (index <= minionGroupIndex)
        {
            Debug.Log("Minion has already dispatched.");
            return;
        }

        minionGroupIndex = index;
        minionGroupCfgs[index].timer = 0.0f;

        // Replaces the previous wave's spawn data, which UpdateCreateMinion then indexes for every
        // active wave.
        minionMultiSpawns = mmss;
    }
    
    /// <summary>
    /// Builds every spawn of one wave up front: one entry per config, spawn transform and step,
    /// each with a position, a yaw, a speed, an ammo yaw and an ammo type. Returns null for an
    /// index out of range.
    /// </summary>
    private ZMNetworkManager.MinionMultiSpawn[] CreateMinionSpawn(int index)
    {
        if (index >= minionGroupCfgs.Length)
        {
            Debug.LogError("Out of minions!");
            return null;
        }

        // This local variable hides the field of the same name; the result is only returned and is
        // not stored here.
        ZMNetworkManager.MinionMultiSpawn[] minionMultiSpawns = new ZMNetworkManager.MinionMultiSpawn[minionGroupCfgs[index].minionCfgs.Length];

        for (int i = 0; i < minionGroupCfgs[index].minionCfgs.Length; i++)
        {
            minionMultiSpawns[i] = new ZMNetworkManager.MinionMultiSpawn();

            minionMultiSpawns[i].minionCountSpawns = new ZMNetworkManager.MinionCountSpawn[minionGroupCfgs[index].minionCfgs[i].spawnTrans.Length];

            for (int j = 0; j < minionGroupCfgs[index].minionCfgs[i].spawnTrans.Length; j++)
            {
                minionMultiSpawns[i].minionCountSpawns[j] = new ZMNetworkManager.MinionCountSpawn();

                minionMultiSpawns[i].minionCountSpawns[j].minionSpawns = new ZMNetworkManager.MinionSpawn[minionGroupCfgs[index].minionCfgs[i].maxCount];

                for (int k = 0; k < minionGroupCfgs[index].minionCfgs[i].maxCount; k++)
                {
                    Vector2 pos2D = Random.insideUnitCircle;
                    // The random point in the unit circle is scaled and laid on the transform's
                    // right/forward plane. For example, factor 3 and point (0.5, -0.2) give 1.5
                    // units right and 0.6 units back.
                    Vector3 dr = minionGroupCfgs[index].spawnAreaRadiusFactor * pos2D.x * minionGroupCfgs[index].minionCfgs[i].spawnTrans[j].right;
                    Vector3 df = minionGroupCfgs[index].spawnAreaRadiusFactor * pos2D.y * minionGroupCfgs[index].minionCfgs[i].spawnTrans[j].forward;

                    Vector3 pos = minionGroupCfgs[index].minionCfgs[i].spawnTrans[j].position + dr + df;

                    Quaternion rot = Random.rotation;

                    // A positive variableSpeed gives a random speed between 0 and that value;
                    // otherwise fixedSpeed is used.
                    float speed = minionGroupCfgs[index].minionCfgs[i].variableSpeed > 0.0f ? Random.Range(0, minionGroupCfgs[index].minionCfgs[i].variableSpeed) : minionGroupCfgs[index].minionCfgs[i].fixedSpeed;
                    Quaternion ammoRot = Random.rotation;
                    // With probability outputAmmoProb the minion carries an ammo type from 1 to 10
                    // (the int Range excludes 11); otherwise the type is 0.
                    int type = Random.value <= minionGroupCfgs[index].minionCfgs[i].outputAmmoProb ? Random.Range(1, 11) : 0;

                    minionMultiSpawns[i].minionCountSpawns[j].minionSpawns[k] = new ZMNetworkManager.MinionSpawn();
                    minionMultiSpawns[i].minionCountSpawns[j].minionSpawns[k].posX = pos.x;
                    minionMultiSpawns[i].minionCountSpawns[j].minionSpawns[k].posY = pos.y;
                    minionMultiSpawns[i].minionCountSpawns[j].minionSpawns[k].posZ = pos.z;
                    // Only the yaw of the random rotations is kept, so the minion stays upright.
                    minionMultiSpawns[i].minionCountSpawns[j].minionSpawns[k].rotY = rot.eulerAngles.y;
                    minionMultiSpawns[i].minionCountSpawns[j].minionSpawns[k].speed = speed;
                    minionMultiSpawns[i].minionCountSpawns[j].minionSpawns[k].ammoRotY = ammoRot.eulerAngles.y;
                    minionMultiSpawns[i].minionCountSpawns[j].minionSpawns[k].type = type;
                }
            }
        }

        return minionMultiSpawns;
    }

    /// <summary>
    /// Spawns one minion from the pool and names it from minionCount, which is the id the network
    /// messages and FindMinionObj use. It then initialises the minion's motion, HP, AI and attack
    /// components.
    /// </summary>
    private void CreateMinion(GameObject go, ZMNetworkManager.MinionSpawn ms)
    {
        Vector3 pos = Vector3.zero;
        pos.Set(ms.posX, ms.posY, ms.posZ);

        Quaternion rot = Quaternion.identity;
        Vector3 rotEuler = Vector3.zero;
        // Only the yaw is applied, matching the single angle stored in MinionSpawn.
        rotEuler.Set(0, ms.rotY, 0);
        rot.eulerAngles = rotEuler;

        GameObject minion = poolingManager.InstantiatePM(go.name, pos, rot);
        if (minion == null) return;
        minionObjs.Add(minion);

        minion.name = minionText + minionCount.ToString();

        MinionMotion minionMotion = minion.GetComponent<MinionMotion>();
        if (minionMotion != null)
            minionMotion.InitMotion(ms.speed);

        MinionHP minionHP = minion.GetComponent<MinionHP>();
        if (minionHP != null)
        {
            // HP, and the ammo index with it, is set up only when the local player exists and has
            // a PlayerAttack; otherwise ammoCount does not advance.
            GameObject localGo = GameObject.Find(zmNetworkManager.GetLocalPlayerID());
            PlayerAttack playerAttack = localGo != null ? localGo.GetComponent<PlayerAttack>() : null;
            if (playerAttack != null)
                minionHP.InitHP((AmmoType)ms.type, ms.ammoRotY, centerTrans.position, ammoCount++, minionCount, this, poolingManager);
        }

        MinionAI minionAI = minion.GetComponent<MinionAI>();
        if (minionAI != null)
            minionAI.InitMinionAI(this, minionCount);

        MinionAttack minionAttack = minion.GetComponent<MinionAttack>();
        if (minionAttack != null)
            minionAttack.InitMinionAttack();

        minionCount++;
    }

    /// <summary>
    /// Aim, dodge and death reports are forwarded only by the exclusive sender, so each event is
    /// sent once.
    /// </summary>
    public void MinionAim(Vector3 pos, int mIndex, int aIndex)
    {
        if (zmNetworkManager.CheckExclusiveSender())
            zmNetworkManager.SendMinionAim(pos, mIndex, aIndex);
    }

    public void MinionDodge(Vector3 pos, int mIndex, int aIndex)
    {
        if (zmNetworkManager.CheckExclusiveSender())
            zmNetworkManager.SendMinionDodge(pos, mIndex, aIndex);
    }

    public void MinionDie(int index)
    {
        if (zmNetworkManager.CheckExclusiveSender())
            zmNetworkManager.SendMinionDie(index);
    }

    /// <summary>
    /// Sends the death without the exclusive-sender check, but only when isOnlySend is true.
    /// </summary>
    public void MinionDie(int index, bool isOnlySend)
    {
        if (isOnlySend)
            zmNetworkManager.SendMinionDie(index);
    }

    /// <summary>
    /// Applies a received aim to the minion with network id mIndex; an unknown id is ignored.
    /// </summary>
    public void SetMinionAim(Vector3 pos, int mIndex, int aIndex)
    {
        int arrayIndex = FindMinionObj(mIndex);
        if (arrayIndex < 0) return;

        GameObject go = minionObjs[arrayIndex];
        if (go != null)
        {
            MinionAI minionAI = go.GetComponent<MinionAI>();
            if (minionAI != null)
                minionAI.MinionAIAim(pos, aIndex);
        }
    }

    public void SetMinionDodge(Vector3 pos, int mIndex, int aIndex)
    {
        int index = FindMinionObj(mIndex);
        if (index < 0) return;

        GameObject go = minionObjs[index];
        if (go != null)
        {
            MinionAI minionAI = go.GetComponent<MinionAI>();
            if (minionAI != null)
                minionAI.MinionAIDodge(pos, aIndex);
        }
    }

    /// <summary>
    /// A last-straw attack fires before the death handling. The minion is then taken out of the
    /// list and returned to the pool.
    /// </summary>
    public void SetMinionDie(int index)
    {
        int arrayIndex = FindMinionObj(index);
        if (arrayIndex < 0) return;

        GameObject go = minionObjs[arrayIndex];
        if (go != null)
        {
            MinionAttack minionAttack = go.GetComponent<MinionAttack>();
            if (minionAttack != null && minionAttack.isLastStraw)
                minionAttack.LastStrawAIAttack();

            MinionHP minionHP = go.GetComponent<MinionHP>();
            if (minionHP != null)
                minionHP.MinionHPDie();

            minionObjs.RemoveAt(arrayIndex);

            poolingManager.DestroyPM(go);
        }
    }

    /// <summary>
    /// Every client marks the ammo as expired and removes it. Only the client whose player name
    /// matches applies the consume effect.
    /// </summary>
    public void SetAmmoConsume(int index, string name)
    {
        int arrayIndex = FindAmmoObj(index);
        if (arrayIndex < 0) return;

        GameObject go = ammoObjs[arrayIndex];
        if (go != null)
        {
            Ammo ammo = go.GetComponent<Ammo>();
            if (ammo != null)
            {
                ammo.IsExpired = true;
                if (zmNetworkManager.CheckLocalPlayer(name))
                    ammo.SetConsume(poolingManager);
            }
            
            ammoObjs.RemoveAt(arrayIndex);
            
            poolingManager.DestroyPM(go);
        }
    }

    public void SetAmmoBounce(int index, Vector3 dir)
    {
        int arrayIndex = FindAmmoObj(index);
        if (arrayIndex < 0) return;

        GameObject go = ammoObjs[arrayIndex];
        if (go != null)
        {
            Ammo ammo = go.GetComponent<Ammo>();
            if (ammo != null)
                ammo.SetBounce(dir);
        }
    }

    /// <summary>
    /// Reports the result with the count of players still active, boss included.
    /// </summary>
    public void BattleOver(bool isWin, bool isBoss)
    {
        zmNetworkManager.SendBattleGain(isWin, isBoss, GetAlivePlayersAmount());
    }

    /// <summary>
    /// The first call starts an 8-second delay and fixes isClearRoom. Calls made while it is
    /// pending are ignored, including their flag.
    /// </summary>
    public void SetBackToLobby(bool isClearRm)
    {
        if (!IsInvoking("BackToLobby"))
        {
            Invoke("BackToLobby", 8.0f);
            isClearRoom = isClearRm;
        }
    }
    
    private void BackToLobby()
    {
        zmNetworkManager.SendBackToLobby(isClearRoom);
    }

    /// <summary>
    /// True when a boss is alive and no Player-tagged character is, or when there is no boss and
    /// exactly one player is alive. For example, boss plus 0 players gives true, boss plus 1 gives
    /// false, and no boss with 1 player gives true.
    /// </summary>
    public bool CheckSoloAlivePlayers()
    {
        int playerCount = 0;
        bool haveBoss = false;

        string playerTag = "Player";
        string bossTag = "Boss";

        ZMNetworkManager.Player[] players = zmNetworkManager.GetPlayers();

        for (int i = 0; i < players.Length; i++)
        {
            // Empty slots, slots without a character and inactive characters count as dead.
            if (players[i].IsNullPlayer() || players[i].playerTrans == null || !players[i].playerTrans.gameObject.activeSelf) continue;

            if (players[i].playerTrans.CompareTag(playerTag))
                playerCount++;
            else if (!haveBoss && players[i].playerTrans.CompareTag(bossTag))
                haveBoss = true;
        }

        return (haveBoss && playerCount <= 0) || (!haveBoss && playerCount == 1);
    }

    private int GetAlivePlayersAmount()
    {
        int aliveAmount = 0;

        ZMNetworkManager.Player[] players = zmNetworkManager.GetPlayers();

        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].IsNullPlayer() || players[i].playerTrans == null || !players[i].playerTrans.gameObject.activeSelf) continue;

            aliveAmount++;
        }

        return aliveAmount;
    }

    /// <summary>
    /// Removes a minion and returns it to the pool without the last-straw attack or HP death
    /// handling.
    /// </summary>
    public void MinionObjOver(int index)
    {
        int arrayIndex = FindMinionObj(index);
        if (arrayIndex < 0) return;

        GameObject minionObj = minionObjs[arrayIndex];
        if (minionObj != null)
        {
            minionObjs.RemoveAt(arrayIndex);
            poolingManager.DestroyPM(minionObj);
        }
    }

    /// <summary>
    /// Linear search by full name, prefix plus id; returns the list position, or -1 when absent.
    /// </summary>
    private int FindMinionObj(int index)
    {
        for (int i = 0; i < minionObjs.Count; i++)
        {
            if (string.Equals(minionObjs[i].name, minionText + index.ToString()))
                return i;
        }

        return -1;
    }

    private int FindAmmoObj(int index)
    {
        for (int i = 0; i < ammoObjs.Count; i++)
        {
            if (string.Equals(ammoObjs[i].name, ammoText + index.ToString()))
                return i;
        }

        return -1;
    }

    /// <summary>
    /// Lets outside code spawn a minion through the same path, so it shares the minion numbering
    /// and the list.
    /// </summary>
    public void CreatePlayerMinion(GameObject go, ZMNetworkManager.MinionSpawn ms)
    {
        CreateMinion(go, ms);
    }

    /// <summary>
    /// False when there is no network manager.
    /// </summary>
    public bool CheckAmmoCompatibleFrom(int index)
    {
        return zmNetworkManager != null && zmNetworkManager.CheckAmmoOutfitted(index);
    }
}

/*
 * Spawns waves of minions for the object it is attached to when that object's HP crosses
 * configured fractions. SetPlayerMinionInit turns each group's hpRatio into an absolute threshold
 * and fixes the centre used for spawn positions. CheckPlayerMinion, called from PlayerHP.Hurt for
 * the boss, builds randomized spawn data for the first crossed group and sends it through
 * ZMNetworkManager. SetPlayerMinion stores a group's data and restarts its timer, and
 * UpdateCreateMinion then releases minions each frame through BattleManager as each config's delay
 * passes. BattleMgr must be assigned and SetPlayerMinionInit called before these steps run.
 */
using UnityEngine;

/// <summary>
/// Player's minion
/// </summary>
public class PlayerMinion : MonoBehaviour
{
    #region Sub Structure

    [System.Serializable]
    public struct PlayerMinionGroupCfg
    {
        //Minion configurations
        public BattleManager.MinionCfg[] minionCfgs;

        //The ratio of radius of spawned area
        public float spawnAreaRadiusFactor;

        //The HP ratio threshold for creating minions
        public float hpRatio;

        /// <summary>
        /// Seconds since the group was dispatched; reset by SetPlayerMinion and advanced for every
        /// group each frame once any group has been dispatched.
        /// </summary>
        [HideInInspector]
        public float timer;

        /// <summary>
        /// Absolute HP level computed by SetPlayerMinionInit from hpRatio.
        /// </summary>
        [HideInInspector]
        public int hpThreshold;
    }

    #endregion

    #region Inspector

    public PlayerMinionGroupCfg[] playerMinionGroupCfgs;

    #endregion

    private ZMNetworkManager.MinionMultiSpawn[][] playerMinionMultiSpawns; //spawn data of each dispatched group

    private ZMNetworkManager zmNetworkManager;

    private BattleManager battleManager;

    private Transform playerTrans;

    private Transform centerTrans;

    /// <summary>
    /// Highest group dispatched so far; -1 until the first one.
    /// </summary>
    private int playerMinionGroupIndex;

    public BattleManager BattleMgr
    {
        set { battleManager = value; }
    }

    #region Unity Function

    // Use this for initialization
    void Start()
    {
        GameObject netWorkManager = GameObject.Find("ZMNetworkManager");

        if (netWorkManager != null)
        {
            zmNetworkManager = netWorkManager.GetComponent<ZMNetworkManager>();
        }

        playerTrans = transform;
        playerMinionGroupIndex = -1;
        // One slot per group, null until that group's spawn data is stored.
        playerMinionMultiSpawns = new ZMNetworkManager.MinionMultiSpawn[playerMinionGroupCfgs.Length][];
    }

    // Update is called once per frame
    void Update()
    {
        UpdateCreateMinion();
    }

    #endregion

    void UpdateCreateMinion()
    {
        // Nothing runs before the first group is dispatched.
        if (playerMinionGroupIndex < 0 || playerMinionMultiSpawns == null)
        {
            return;
        }

        for (int i = 0; i < playerMinionGroupCfgs.Length; i++)
        {
            playerMinionGroupCfgs[i].timer += Time.deltaTime;

            // Only dispatched groups, up to the current index, that have spawn data release
            // minions.
            if (i > playerMinionGroupIndex || playerMinionMultiSpawns[i] == null)
            {
                continue;
            }

            for (int j = 0; j < playerMinionGroupCfgs[i].minionCfgs.Length; j++)
            {
                if (playerMinionGroupCfgs[i].minionCfgs[j].IsDone)
                {
                    continue;
                }

                // Once a config's CalcDelay has passed, it releases one minion per spawn transform
                // from slot count, then count advances so the next frame uses the next slot.
                if (playerMinionGroupCfgs[i].timer > playerMinionGroupCfgs[i].minionCfgs[j].CalcDelay)
                {
                    for (int k = 0; k < playerMinionGroupCfgs[i].minionCfgs[j].spawnTrans.Length; k++)
                    {
                        // Spawn data shorter than the config is logged and skipped instead of
                        // throwing.
                        if (j >= playerMinionMultiSpawns[i].Length)
                        {
                            Debug.LogError("Out of playerMinionMultiSpawns!");
                            continue;
                        }

                        if (k >= playerMinionMultiSpawns[i][j].minionCountSpawns.Length)
                        {
                            Debug.LogError("Out of playerMinionCountSpawns!");
                            continue;
                        }

                        if (playerMinionGroupCfgs[i].minionCfgs[j].count < playerMinionMultiSpawns[i][j].minionCountSpawns[k].minionSpawns.Length)
                        {
                            // For missiles, the stored posX is a lateral offset. It becomes a
                            // world position that far to the player's right and
                            // spawnAreaRadiusFactor behind the player, with the player's yaw, and
                            // is written back into the slot. E.g. posX 3 and factor 10 place the
                            // missile 3 units right and 10 units back.
                            if (playerMinionGroupCfgs[i].minionCfgs[j].isMissile)
                            {
                                Vector3 vec3X = playerMinionMultiSpawns[i][j].minionCountSpawns[k].minionSpawns[playerMinionGroupCfgs[i].minionCfgs[j].count].posX * playerTrans.right;
                                Vector3 vec3Z = playerMinionGroupCfgs[i].spawnAreaRadiusFactor * -playerTrans.forward;
                                Vector3 vec3 = playerTrans.position + vec3X + vec3Z;

                                playerMinionMultiSpawns[i][j].minionCountSpawns[k].minionSpawns[playerMinionGroupCfgs[i].minionCfgs[j].count].posX = vec3.x;
                                playerMinionMultiSpawns[i][j].minionCountSpawns[k].minionSpawns[playerMinionGroupCfgs[i].minionCfgs[j].count].posY = vec3.y;
                                playerMinionMultiSpawns[i][j].minionCountSpawns[k].minionSpawns[playerMinionGroupCfgs[i].minionCfgs[j].count].posZ = vec3.z;
                                playerMinionMultiSpawns[i][j].minionCountSpawns[k].minionSpawns[playerMinionGroupCfgs[i].minionCfgs[j].count].rotY = playerTrans.eulerAngles.y;
                            }

                            battleManager.CreatePlayerMinion(playerMinionGroupCfgs[i].minionCfgs[j].minion, playerMinionMultiSpawns[i][j].minionCountSpawns[k].minionSpawns[playerMinionGroupCfgs[i].minionCfgs[j].count]);
                        }
                    }

                    playerMinionGroupCfgs[i].minionCfgs[j].count++;
                }
            }
        }
    }

    public void SetPlayerMinionInit(int hp, Transform centerTF)
    {
        centerTrans = centerTF;

        for (int i = 0; i < playerMinionGroupCfgs.Length; i++)
        {
            // E.g. hp 1000 and hpRatio 0.25 give a threshold of 250.
            playerMinionGroupCfgs[i].hpThreshold = Mathf.RoundToInt(hp * playerMinionGroupCfgs[i].hpRatio);
        }
    }

    public void CheckPlayerMinion(int hp, int dmg)
    {
        for (int i = 0; i < playerMinionGroupCfgs.Length; i++)
        {
            // A group fires only on the hit that takes HP from at or above its threshold to below
            // it. The first such group in array order wins, so one hit sends at most one group.
            // E.g. with thresholds 750 and 500, hp 800 and dmg 400 cross both, but only group 0 is
            // sent.
            if (hp >= playerMinionGroupCfgs[i].hpThreshold && hp - dmg < playerMinionGroupCfgs[i].hpThreshold)
            {
                zmNetworkManager.SendMinion(i, CreatePlayerMinionSpawn(i), true);
                break;
            }
        }
    }

    public void SetPlayerMinion(int index, ZMNetworkManager.MinionMultiSpawn[] mmss)
    {
        if (index >= playerMinionGroupCfgs.Length)
        {
            Debug.LogError("Out of player minions!");
            return;
        }

        // Groups dispatch only in rising order; a lower or repeated index is ignored, so a lower
        // group skipped by a bigger hit never runs.
        if (index <= playerMinionGroupIndex)
        {
            Debug.Log("Player minion has already dispatched.");
            return;
        }

        playerMinionGroupIndex = index;
        playerMinionGroupCfgs[index].timer = 0f;
        playerMinionMultiSpawns[index] = mmss;
    }

    ZMNetworkManager.MinionMultiSpawn[] CreatePlayerMinionSpawn(int index)
    {
        if (index >= playerMinionGroupCfgs.Length)
        {
            Debug.LogError("Out of player minions!");
            return null;
        }

        // Builds one entry per minion config, with one entry per spawn transform, each holding
        // maxCount spawn slots.
        ZMNetworkManager.MinionMultiSpawn[] mmss = new ZMNetworkManager.MinionMultiSpawn[playerMinionGroupCfgs[index].minionCfgs.Length];

        for (int i = 0; i < playerMinionGroupCfgs[index].minionCfgs.Length; i++)
        {
            mmss[i] = new ZMNetworkManager.MinionMultiSpawn();
            mmss[i].minionCountSpawns = new ZMNetworkManager.MinionCountSpawn[playerMinionGroupCfgs[index].minionCfgs[i].spawnTrans.Length];

            for (int j = 0; j < playerMinionGroupCfgs[index].minionCfgs[i].spawnTrans.Length; j++)
            {
                mmss[i].minionCountSpawns[j] = new ZMNetworkManager.MinionCountSpawn();
                mmss[i].minionCountSpawns[j].minionSpawns = new ZMNetworkManager.MinionSpawn[playerMinionGroupCfgs[index].minionCfgs[i].maxCount];

                for (int k = 0; k < playerMinionGroupCfgs[index].minionCfgs[i].maxCount; k++)
                {
                    // Positions are random within a circle of radius spawnAreaRadiusFactor around
                    // centerTrans, on its right/forward plane. For missiles, x is replaced by a
                    // random offset within ±variableHorizontal, which UpdateCreateMinion later
                    // applies relative to the player.
                    Vector2 v2 = Random.insideUnitCircle;
                    Vector3 vec3X = playerMinionGroupCfgs[index].spawnAreaRadiusFactor * v2.x * centerTrans.right;
                    Vector3 vec3Z = playerMinionGroupCfgs[index].spawnAreaRadiusFactor * v2.y * centerTrans.forward;
                    Vector3 vec3 = centerTrans.position + vec3X + vec3Z;

                    if (playerMinionGroupCfgs[index].minionCfgs[i].isMissile)
                    {
                        vec3.x = Random.Range(-playerMinionGroupCfgs[index].minionCfgs[i].variableHorizontal, playerMinionGroupCfgs[index].minionCfgs[i].variableHorizontal);
                    }

                    Quaternion quaternion = Random.rotation;
                    // Speed is random up to variableSpeed when that is positive, otherwise
                    // fixedSpeed. With probability outputAmmoProb the type is an integer from 1 to
                    // 10, since integer Random.Range excludes 11; otherwise it is 0.
                    float speed = (playerMinionGroupCfgs[index].minionCfgs[i].variableSpeed > 0f) ? Random.Range(0f, playerMinionGroupCfgs[index].minionCfgs[i].variableSpeed) : playerMinionGroupCfgs[index].minionCfgs[i].fixedSpeed;
                    Quaternion quaternionAmmo = Random.rotation;
                    int type = (Random.value <= playerMinionGroupCfgs[index].minionCfgs[i].outputAmmoProb) ? Random.Range(1, 11) : 0;

                    mmss[i].minionCountSpawns[j].minionSpawns[k] = new ZMNetworkManager.MinionSpawn();
                    mmss[i].minionCountSpawns[j].minionSpawns[k].posX = vec3.x;
                    mmss[i].minionCountSpawns[j].minionSpawns[k].posY = vec3.y;
                    mmss[i].minionCountSpawns[j].minionSpawns[k].posZ = vec3.z;
                    mmss[i].minionCountSpawns[j].minionSpawns[k].rotY = quaternion.eulerAngles.y;
                    mmss[i].minionCountSpawns[j].minionSpawns[k].speed = speed;
                    mmss[i].minionCountSpawns[j].minionSpawns[k].ammoRotY = quaternionAmmo.eulerAngles.y;
                    mmss[i].minionCountSpawns[j].minionSpawns[k].type = type;
                }
            }
        }

        return mmss;
    }
}

/*
 * Tracks one aircraft's hit points and runs a two-party healing bond between nearby players.
 * Damage and healing change HP only on the local player's object, which reports it through
 * throttled ZMNetworkManager.SendHP calls. SetHP overwrites the value only on non-local copies,
 * then updates the low-HP effect and calls Die at zero. Healing is a small state machine in
 * UpdateHealing: CheckHealing picks the weakest living neighbour, a range-and-delay check sends
 * SendHealing, and SetHealing and SetCancelHealing spawn and recycle the pooled bond and healing
 * effects. Terrain collisions run Crash, which returns the object to the pool and decides whether
 * the battle ends.
 */
using UnityEngine;

/// <summary>
/// Player HP
/// </summary>
public class PlayerHP : MonoBehaviour
{
    #region Enumeration

    /// <summary>
    /// Healing bond states. READY means idle or still searching. OTHER is set when this object
    /// starts a bond with SendHealing. ME is set on the partner by SetHealing when the partner is
    /// the local player. BREAK means a cancel was sent; SetCancelHealing or a failed SetHealing
    /// later resets it to READY.
    /// </summary>
    public enum HealingState
    {
        READY   = 0,
        ME      = 1,
        OTHER   = 2,
        BREAK   = 3,
    }

    #endregion

    #region Inspector

    public ParticleSystem playerLowHPFX;
    public ParticleSystem crashFX;
    public ParticleSystem bossCrashFX;

    /// <summary>
    /// Tags checked with CompareTag: playerText marks players, bossText marks the boss, and
    /// terrainText marks ground whose contact runs Crash.
    /// </summary>
    public string playerText;
    public string bossText;
    public string terrainText;

    //The interval between SendHP
    public float sendHPInterval;

    //Low HP FX threshold
    public float lowHPFXThreshold;

    //Base HP
    public int baseHP;

    [Header ("Healing Configs")]
    public GameObject healingBondFX;
    public GameObject healingFX;
    /// <summary>
    /// Filters the OverlapSphere in CheckHealing, so only colliders on these layers can become
    /// healing targets.
    /// </summary>
    public LayerMask healingLayerMask;

    //The time interval between checking healing
    public float checkHealingInterval;

    //The healing detection range
    public float checkHealingRadius;

    //The pre-healing time interval
    public float preHealingInterval;

    //The healing time interval
    public float healingInterval;

    //Healing HP
    public int healingHP;

    #endregion

    /// <summary>
    /// Looked up by name in Awake; every HP report and healing message goes through it.
    /// </summary>
    private ZMNetworkManager zmNetworkManager;

    private PoolingManager poolingManager;

    private ScreenHurt screenHurt;

    //Current healing bond object
    private GameObject curHealingBondObj = null;

    //Current healing object
    private GameObject curHealingObj = null;

    //Current Low HP FX Object
    private GameObject curLowHPFX = null;

    private Transform playerTrans;

    //The position of healing bond
    private Transform healingBondTrans;

    //The script of healing bond
    private PlayerHP healingBondPH;

    private PlayerMinion playerMinion;

    private PlayerInfo playerInfo;

    //Current Healing State
    private HealingState curHealingState;

    /// <summary>
    /// Seconds since the last SendHP; Hurt and Heal send only after it exceeds sendHPInterval.
    /// </summary>
    private float timer;

    //The time interval between checking healing 
    private float checkHealingTimer;

    //The timer of preparing healing
    private float preHealingTimer;

    //The timer of healing
    private float healingTimer;

    //current HP
    private int curHP;

    //The HP which should be checked before healing
    private int checkHealingHP;

    //Is the user leave?
    private bool isLeave = false;

    #region GetterSetter

    public int CurHP
    {
        get { return curHP; }

        set { curHP = value; }
    }

    public bool IsHPRemain
    {
        get { return curHP > 0; }
    }

    public bool IsHPFull
    {
        get { return curHP >= baseHP; }
    }

    public bool IsLeave
    {
        set { isLeave = value; }
    }

    /// <summary>
    /// HealingBondTrans, HealingBondPH and CurHealingState are set by SetHealing on the partner's
    /// component, so a bond started by another object points back at it.
    /// </summary>
    public Transform HealingBondTrans
    {
        set { healingBondTrans = value; }
    }

    public PlayerHP HealingBondPH
    {
        set { healingBondPH = value; }
    }

    public HealingState CurHealingState
    {
        set { curHealingState = value; }
    }

    public GameObject CurHealingBondObj
    {
        get { return curHealingBondObj; }
    }

    public GameObject CurHealingObj
    {
        get { return curHealingObj; }

        set { curHealingObj = value; }
    }

    public GameObject CurLowHPFX
    {
        get { return curLowHPFX; }

        set { curLowHPFX = value; }
    }

    #endregion

    #region Unity Function

    // Use this for initialization
    void Awake ()
    {
        // Scene managers are found by object name; any that are missing leave their reference
        // null.
        GameObject netWorkManager = GameObject.Find("ZMNetworkManager");

        if (netWorkManager != null)
        {
            zmNetworkManager = netWorkManager.GetComponent<ZMNetworkManager>();
        }
        
        GameObject gameManager = GameObject.Find("GameManager");

        if (gameManager != null)
        {
            poolingManager = gameManager.GetComponent<PoolingManager>();
        }

        GameObject screenHurtFX = GameObject.Find("ScreenHurtFX");

        if (screenHurtFX != null)
        {
            screenHurt = screenHurtFX.GetComponent<ScreenHurt>();
        }

        // HP starts full and healing starts idle.
        playerTrans = transform;
        playerMinion = GetComponent<PlayerMinion>();
        playerInfo = GetComponent<PlayerInfo>();
        curHealingState = HealingState.READY;
        timer = 0f;
        checkHealingTimer = 0f;
        preHealingTimer = 0f;
        healingTimer = 0f;
        curHP = baseHP;
    }

    // Update is called once per frame
    void Update ()
    {
        // timer throttles SendHP; healingTimer paces healing ticks and is reset by each tick and
        // by Hurt.
        timer += Time.deltaTime;
        healingTimer += Time.deltaTime;

        UpdateHealing();
    }

    void UpdateHealing()
    {
        // Only the local player's object runs healing logic; remote copies change only through
        // SetHealing and SetCancelHealing.
        if (!zmNetworkManager.CheckLocalPlayer(gameObject.name))
        {
            return;
        }

        // An object without the player tag, such as the boss, cannot heal. Any active bond is
        // cancelled once, and the move to BREAK keeps this from repeating on later frames.
        if (!CompareTag(playerText))
        {
            if (curHealingState == HealingState.OTHER || curHealingState == HealingState.ME)
            {
                curHealingState = HealingState.BREAK;
                zmNetworkManager.SendCancelHealing(healingBondTrans.name, false);
            }

            return;
        }

        // Active bond: every healingInterval seconds, while the partner is alive, this object adds
        // healingHP to its own HP. Once it is full, it sends a cancel flagged to check HP.
        if (curHealingState == HealingState.OTHER || curHealingState == HealingState.ME)
        {
            if (healingTimer >= healingInterval && healingBondPH != null && healingBondPH.IsHPRemain)
            {
                healingTimer = 0f;
                Heal(healingHP);

                if (IsHPFull)
                {
                    zmNetworkManager.SendCancelHealing(healingBondTrans.name, true);
                }
            }
        }

        // At zero HP only an OTHER bond is broken; an object in ME keeps its state, and the rest
        // of the method is skipped.
        if (!IsHPRemain)
        {
            if (curHealingState == HealingState.OTHER)
            {
                curHealingState = HealingState.BREAK;
                zmNetworkManager.SendCancelHealing(healingBondTrans.name, false);
            }

            return;
        } else
        {
            // While this object is alive, an OTHER bond breaks as soon as the partner dies.
            if (curHealingState == HealingState.OTHER && healingBondPH != null && !healingBondPH.IsHPRemain)
            {
                curHealingState = HealingState.BREAK;
                zmNetworkManager.SendCancelHealing(healingBondTrans.name, false);

                return;
            }
        }

        // With a chosen target, the bond is requested only after the target stays within
        // checkHealingRadius, alive and not below checkHealingHP for preHealingInterval seconds of
        // accumulated frame time. Distances are compared squared, so radius 5 is checked against
        // 25.
        if (healingBondTrans != null)
        {
            if (Vector3.SqrMagnitude(playerTrans.position - healingBondTrans.position) < checkHealingRadius * checkHealingRadius && healingBondPH != null && healingBondPH.IsHPRemain && healingBondPH.CurHP >= checkHealingHP)
            {
                if (curHealingState == HealingState.READY)
                {
                    preHealingTimer += Time.deltaTime;

                    if (preHealingTimer >= preHealingInterval)
                    {
                        preHealingTimer = 0f;
                        curHealingState = HealingState.OTHER;
                        zmNetworkManager.SendHealing(healingBondTrans.name);
                    }
                }
            } else
            {
                // Losing range or the target's eligibility breaks an OTHER bond. A READY search
                // drops the target so CheckHealing scans again, and BREAK and ME are left
                // unchanged.
                if (curHealingState == HealingState.OTHER)
                {
                    curHealingState = HealingState.BREAK;
                    zmNetworkManager.SendCancelHealing(healingBondTrans.name, false);
                }
                else if (curHealingState == HealingState.READY)
                {
                    healingBondTrans = null;
                }
            }
        } else
        {
            // With no target, scan for one every checkHealingInterval seconds.
            checkHealingTimer += Time.deltaTime;

            if (checkHealingTimer >= checkHealingInterval)
            {
                checkHealingTimer = 0f;
                CheckHealing();
            }
        }
    }

    void OnCollisionEnter(Collision collision)
    {
        // A boss collision is lethal only for a player, and only once the boss's PlayerMotion
        // reports IsMutateDone; terrain contact crashes any object.
        if (collision.collider.CompareTag(bossText) && CompareTag(playerText))
        {
            PlayerMotion playerMotion = collision.collider.GetComponent<PlayerMotion>();
            if (playerMotion != null && playerMotion.IsMutateDone)
            {
                LethalHurt();
            }
        }

        if (collision.collider.CompareTag(terrainText))
        {
            Crash();
        }
    }

    #endregion

    /// <summary>
    /// Deals exactly the remaining HP, so Hurt reaches zero and always sends the final value.
    /// </summary>
    public void LethalHurt()
    {
        Hurt(curHP);
    }

    public void Hurt(int dmg)
    {
        // Damage applies only on the local player's object and is ignored while
        // PlayerInfo.IsInvincible is set.
        if (!zmNetworkManager.CheckLocalPlayer(gameObject.name) || playerInfo.IsInvincible)
        {
            return;
        }

        // Taking damage breaks an active bond and restarts the healing tick.
        if (curHealingState == HealingState.ME || curHealingState == HealingState.OTHER)
        {
            healingTimer = 0f;
            curHealingState = HealingState.BREAK;
            zmNetworkManager.SendCancelHealing(healingBondTrans.name, false);
        }

        // Both effects see HP before this hit. The boss passes HP and dmg so PlayerMinion can
        // detect a crossed threshold. A player's screen effect gets total damage including this
        // hit, e.g. baseHP 100, curHP 70 and dmg 10 give 40.
        if (CompareTag(bossText))
        {
            playerMinion.CheckPlayerMinion(curHP, dmg);
        }
        else if (CompareTag(playerText))
        {
            screenHurt.SetScreenHurt(baseHP - curHP + dmg);
        }
        
        // HP is clamped at zero rather than going negative.
        curHP -= dmg;

        if (curHP <= 0)
        {
            curHP = 0;
        }

        // Reports are throttled to one per sendHPInterval, except a hit that reaches zero, which
        // is always sent. Hurt changes curHP directly; the low-HP effect and Die run only when
        // SetHP is called.
        if (timer > sendHPInterval || curHP == 0)
        {
            timer = 0f;
            zmNetworkManager.SendHP(curHP);
            Debug.Log("Hurt and send current HP: " + curHP);
        }
    }

    public void Heal(int health)
    {
        if (!zmNetworkManager.CheckLocalPlayer(gameObject.name))
        {
            return;
        }

        // HP is clamped at baseHP; the new value is sent only once the throttle interval has
        // passed, with no exception for reaching full.
        curHP += health;

        if (curHP > baseHP)
        {
            curHP = baseHP;
        }

        if (timer > sendHPInterval)
        {
            timer = 0f;
            zmNetworkManager.SendHP(curHP);
            Debug.Log("Heal and send current HP: " + curHP);
        }
    }

    public void SetHP(int hp)
    {
        // Only non-local copies take the passed value; the local object keeps the curHP that Hurt
        // and Heal computed but still refreshes effects and checks for death. GetNetworkManager
        // fills the reference if it is still null.
        if (!GetNetworkManager().CheckLocalPlayer(gameObject.name))
        {
            curHP = hp;
        }

        if (CompareTag(playerText))
        {
            // Below lowHPFXThreshold, one pooled effect is parented to the player. At or above it,
            // the effect goes back to the pool and the reference is cleared so it can be spawned
            // again.
            if (curHP < lowHPFXThreshold)
            {
                //Add Low HP FX
                if (curLowHPFX == null && playerLowHPFX != null)
                {
                    curLowHPFX = poolingManager.InstantiatePM(playerLowHPFX.name, playerTrans.position, playerTrans.rotation, playerTrans);

                    if (curLowHPFX != null)
                    {
                        Recycle recycle = curLowHPFX.GetComponent<Recycle>();

                        if (recycle != null)
                        {
                            recycle.SetRecycle(poolingManager);
                        }
                    }
                }
            } else
            {
                if (curLowHPFX != null)
                {
                    Recycle recycle = curLowHPFX.GetComponent<Recycle>();

                    if (recycle != null)
                    {
                        recycle.SetRecycle();
                    }

                    curLowHPFX = null;
                }
            }
        }

        if (curHP <= 0)
        {
            Die();
        }
    }

    void Die()
    {
        // Only the local player's PlayerInfo is marked dead; on every copy the rigidbody is
        // unconstrained and given gravity so the wreck falls.
        if (zmNetworkManager.CheckLocalPlayer(gameObject.name))
        {
            playerInfo.IsDead = true;
        }

        Rigidbody rigidbody = GetComponent<Rigidbody>();

        if (rigidbody != null)
        {
            rigidbody.constraints = RigidbodyConstraints.None;
            rigidbody.useGravity = true;
        }
    }

    void Crash()
    {
        if (!gameObject.activeSelf)
        {
            return;
        }

        bool isBoss = CompareTag("Boss");
        bool isPlayer = CompareTag("Player");
        bool isOtherDie = false;

        // The crash effect spawns at the current position before this object is handed to the
        // pool; the boss uses its own effect.
        if (isBoss)
        {
            if (bossCrashFX != null)
            {
                GameObject bossCrashObj = poolingManager.InstantiatePM(bossCrashFX.name, transform.position, transform.rotation);

                if (bossCrashObj != null)
                {
                    Recycle recycle = bossCrashObj.GetComponent<Recycle>();

                    if (recycle != null)
                    {
                        recycle.SetRecycle(poolingManager);
                    }
                }
            }
        }
        else
        {
            if (crashFX != null)
            {
                GameObject crashObj = poolingManager.InstantiatePM(crashFX.name, transform.position, transform.rotation);

                if (crashObj != null)
                {
                    Recycle recycle = crashObj.GetComponent<Recycle>();

                    if (recycle != null)
                    {
                        recycle.SetRecycle(poolingManager);
                    }
                }
            }
        }

        poolingManager.DestroyPM(gameObject);

        // The local player's own crash ends the battle with false. A remote boss's crash ends it
        // with true only if that boss's user left. A remote player's crash ends it with true only
        // when CheckSoloAlivePlayers agrees.
        if (zmNetworkManager.CheckLocalPlayer(gameObject.name))
        {
            BattleManager battleManager = GetBattleManager();

            if (battleManager != null)
            {
                battleManager.BattleOver(false, isBoss);
            }
        }
        else
        {
            if (isBoss)
            {
                if (isLeave)
                {
                    BattleManager battleManager = GetBattleManager();

                    if (battleManager != null)
                    {
                        battleManager.BattleOver(true, isBoss);
                    }
                }
            }
            else if (isPlayer)
            {
                isOtherDie = true;
            }

        }

        if (isOtherDie)
        {
            BattleManager battleManager = GetBattleManager();

            if (battleManager != null && battleManager.CheckSoloAlivePlayers())
            {
                battleManager.BattleOver(true, isBoss);
            }
        }
    }

    BattleManager GetBattleManager()
    {
        // Looked up on every call by object name; returns null when GameManager is absent.
        GameObject gameManager = GameObject.Find("GameManager");

        if (gameManager == null)
        {
            return null;
        }

        return gameManager.GetComponent<BattleManager>();
    }

    ZMNetworkManager GetNetworkManager()
    {
        // Fills the cached reference lazily if Awake did not find it.
        if (zmNetworkManager == null)
        {
            GameObject netWorkManager = GameObject.Find("ZMNetworkManager");

            if (netWorkManager != null)
            {
                zmNetworkManager = netWorkManager.GetComponent<ZMNetworkManager>();
            }
        }

        return zmNetworkManager;
    }

    void CheckHealing()
    {
        // The search starts from this object at its own baseHP, so a neighbour qualifies only with
        // HP strictly below that and above zero; the lowest wins, and ties keep the first found.
        // E.g. baseHP 100 and neighbours at 60, 40 and 0 select the one at 40.
        Collider[] colliders = Physics.OverlapSphere(playerTrans.position, checkHealingRadius, healingLayerMask);
        PlayerHP lowestHPHealingBond = this;
        int hp = baseHP;

        for (int i = 0; i < colliders.Length; i++)
        {
            PlayerHP tempHealingBond = colliders[i].GetComponent<PlayerHP>();

            if (tempHealingBond != null && tempHealingBond.CurHP < hp && tempHealingBond.IsHPRemain)
            {
                lowestHPHealingBond = tempHealingBond;
                hp = tempHealingBond.CurHP;
            }
        }

        // If the winner is this object itself, matched by name, no target is set and the scan
        // repeats later.
        if (name == lowestHPHealingBond.name)
        {
            return;
        }

        // Records the target's HP as the floor that UpdateHealing checks, and restarts the
        // pre-healing delay.
        checkHealingHP = lowestHPHealingBond.CurHP;
        preHealingTimer = 0f;
        healingBondTrans = lowestHPHealingBond.transform;
        healingBondPH = lowestHPHealingBond;
    }

    public void SetHealing(string bondName)
    {
        // The partner is found by object name; if it is missing, nothing changes.
        GameObject bondObj = GameObject.Find(bondName);

        if (bondObj == null)
        {
            return;
        }

        PlayerHP tempHealingBond = bondObj.GetComponent<PlayerHP>();

        // A partner that already has a bond or healing effect is taken. The local initiator then
        // resets to READY and forgets the target so it searches again.
        if (tempHealingBond == null || tempHealingBond.CurHealingBondObj != null || tempHealingBond.CurHealingObj != null)
        {
            if (zmNetworkManager.CheckLocalPlayer(gameObject.name))
            {
                healingBondTrans = null;
                curHealingState = HealingState.READY;
            }

            return;
        }

        // Spawns a bond effect linking this object to the partner, a healing effect parented to
        // the partner, and one on this object only if it is not full. Each pooled effect is given
        // the pool for recycling.
        if (healingBondFX != null)
        {
            curHealingBondObj = poolingManager.InstantiatePM(healingBondFX.name);

            if (curHealingBondObj != null)
            {
                HealingBond healingBond = curHealingBondObj.GetComponent<HealingBond>();

                if (healingBond != null)
                {
                    healingBond.SetInit(playerTrans, bondObj.transform);
                }

                Recycle recycle = curHealingBondObj.GetComponent<Recycle>();

                if (recycle != null)
                {
                    recycle.SetRecycle(poolingManager);
                }
            }
        }

        if (healingFX != null)
        {
            tempHealingBond.CurHealingObj = poolingManager.InstantiatePM(healingFX.name, bondObj.transform.position, bondObj.transform.rotation, bondObj.transform);

            if (tempHealingBond.CurHealingObj != null)
            {
                Recycle recycle = tempHealingBond.CurHealingObj.GetComponent<Recycle>();

                if (recycle != null)
                {
                    recycle.SetRecycle(poolingManager);
                }
            }
        }

        if (!IsHPFull)
        {
            curHealingObj = poolingManager.InstantiatePM(healingFX.name, playerTrans.position, playerTrans.rotation, playerTrans);

            if (curHealingObj != null)
            {
                Recycle recycle = curHealingObj.GetComponent<Recycle>();

                if (recycle != null)
                {
                    recycle.SetRecycle(poolingManager);
                }
            }
        }

        // If the partner is the local player, its component is linked back to this object and put
        // in ME, so its own UpdateHealing heals it too.
        if (zmNetworkManager.CheckLocalPlayer(bondObj.name))
        {
            tempHealingBond.HealingBondTrans = playerTrans;
            tempHealingBond.HealingBondPH = this;
            tempHealingBond.CurHealingState = HealingState.ME;
        }
    }

    public void SetCancelHealing(bool isCheckHP, string bondName = "")
    {
        // This object's healing effect is always removed, even when the bond itself stays.
        if (curHealingObj != null)
        {
            Recycle recycle = curHealingObj.GetComponent<Recycle>();

            if (recycle != null)
            {
                recycle.SetRecycle();
            }

            curHealingObj = null;
        }

        bool isHPFull = false;

        // With a partner name, the partner's fullness decides the outcome. When not checking HP,
        // or when the partner is full, the partner's side is cancelled too through a nameless call
        // with isCheckHP false.
        if (!string.IsNullOrEmpty(bondName))
        {
            GameObject bondObj = GameObject.Find(bondName);

            if (bondObj != null)
            {
                PlayerHP tempBondPH = bondObj.GetComponent<PlayerHP>();

                if (tempBondPH != null)
                {
                    isHPFull = tempBondPH.IsHPFull;

                    if (!isCheckHP || isHPFull)
                    {
                        tempBondPH.SetCancelHealing(false);
                    }
                }
            }
        }

        // The bond effect and local state are cleared only when not checking HP or the named
        // partner is full. E.g. isCheckHP true with a partner below baseHP, or with no name,
        // removes only this object's healing effect and keeps the bond.
        if (!isCheckHP || isHPFull)
        {
            if (curHealingBondObj != null)
            {
                Recycle recycle = curHealingBondObj.GetComponent<Recycle>();

                if (recycle != null)
                {
                    recycle.SetRecycle();
                }

                curHealingBondObj = null;
            }

            if (zmNetworkManager.CheckLocalPlayer(gameObject.name))
            {
                healingBondTrans = null;
                curHealingState = HealingState.READY;
            }
        }
    }

    public bool CheckPlayerHPLocalPlayer()
    {
        return zmNetworkManager.CheckLocalPlayer(gameObject.name);
    }
}

/*
 * Tracks a minion's health and death for BattleManager. InitHP stores spawn data and resets
 * health, and it can schedule MinionOver after duration. Hurt clamps health at zero and reports
 * the death to BattleManager only once, cancelling the timeout. The LethalHurt overloads deal
 * exactly the remaining health. MinionHPDie spawns the death effect and, when an ammo type was
 * assigned, a pooled ammo pickup registered with BattleManager.
 */
using UnityEngine;

public class MinionHP : MonoBehaviour
{
    public GameObject ammo;
    public ParticleSystem explosionFX;
    public string ammoText;
    public string bossText;
    public float duration;
    public int baseHP;

    private BattleManager battleManager;
    private PoolingManager poolingManager;
    private MinionAI minionAI;
    private AmmoType ammoType;
    /// <summary>
    /// Passed by InitHP, read by MinionAttack as a projectile argument and handed to the dropped
    /// ammo.
    /// </summary>
    private Vector3 centerPosition;
    private float ammoRotationAngle;
    private int curHP;
    private int minionIndex;
    private int ammoIndex;
    private bool isDead;

    public Vector3 CenterPosition
    {
        get
        {
            return centerPosition;
        }
    }

    private void StartHP()
    {
        minionAI = GetComponent<MinionAI>();
        curHP = baseHP;
        isDead = false;

        // Any earlier timeout is cancelled first, so re-initializing a pooled minion does not
        // schedule MinionOver twice.
        if (duration > 0.0F)
        {
            if (IsInvoking("MinionOver"))
            {
                CancelInvoke("MinionOver");
            }
            Invoke("MinionOver", duration);
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // Touching an object tagged bossText kills the minion, but only when its MinionAI has an
        // empty checkDodgeLayer mask.
        if(collision.collider.CompareTag(bossText) && minionAI.checkDodgeLayer.value==0)
        {
            LethalHurt();
        }
    }

    public void LethalHurt()
    {
        Hurt(curHP);
    }

    public void LethalHurt(bool isOnlySend)
    {
        Hurt(curHP, isOnlySend);
    }

    public void Hurt(int dmg)
    {
        curHP -= dmg;
        if (curHP <= 0)
        {
            curHP = 0;
        }

        // The isDead flag makes MinionDie fire once, even if more damage arrives while health is
        // already 0.
        if (curHP == 0)
        {
            if (!isDead)
            {
                isDead = true;
                if (IsInvoking("MinionOver"))
                {
                    CancelInvoke("MinionOver");
                }

                battleManager.MinionDie(minionIndex);
            }
        }
    }

    /// <summary>
    /// Same as Hurt(int), but isOnlySend is passed through to MinionDie.
    /// </summary>
    public void Hurt(int dmg, bool isOnlySend)
    {
        curHP -= dmg;
        if (curHP <= 0)
        {
            curHP = 0;
        }

        if (curHP == 0)
        {
            if (!isDead)
            {
                isDead = true;
                if (IsInvoking("MinionOver"))
                {
                    CancelInvoke("MinionOver");
                }

                battleManager.MinionDie(minionIndex, isOnlySend);
            }
        }
    }

    public void MinionHPDie()
    {
        //Death FX
        Quaternion targetRotation = Quaternion.identity;
        Vector3 targetEuler = Vector3.zero;
        // The explosion keeps the minion's yaw and roll with pitch zeroed.
        targetEuler.Set(0, transform.eulerAngles.y, transform.eulerAngles.z);
        targetRotation.eulerAngles = targetEuler;

        if (explosionFX != null)
        {
            GameObject explosionObj = poolingManager.InstantiatePM(explosionFX.name, transform.position, targetRotation);
            if (explosionObj != null)
            {
                Recycle recycle = explosionObj.GetComponent<Recycle>();
                if (recycle != null)
                {
                    recycle.SetRecycle(poolingManager);
                }
            }
        }

        if (ammoType == AmmoType.None)
        {
            return;
        }

        targetEuler.Set(0, ammoRotationAngle, 0);
        targetRotation.eulerAngles = targetEuler;

        GameObject droppingAmmo = poolingManager.InstantiatePM(ammo.name, transform.position, targetRotation);
        if (droppingAmmo != null)
        {
            // The pickup is added to BattleManager.AmmoObjs and named ammoText plus ammoIndex, so
            // it can be told apart by name.
            battleManager.AmmoObjs.Add(droppingAmmo);
            droppingAmmo.name = ammoText + ammoIndex.ToString();
            Ammo droppedAmmo = droppingAmmo.GetComponent<Ammo>();
            if (droppedAmmo != null)
            {
                droppedAmmo.InitAmmo(ammoType, centerPosition, ammoIndex, battleManager);
            }
        }
    }

    private void MinionOver()
    {
        battleManager.MinionObjOver(minionIndex);
    }

    public void InitHP(AmmoType at, float angle, Vector3 center, int aIndex, int mIndex, BattleManager bm, PoolingManager pm)
    {
        ammoType = at;
        ammoRotationAngle = angle;
        centerPosition = center;
        ammoIndex = aIndex;
        minionIndex = mIndex;
        battleManager = bm;
        poolingManager = pm;

        StartHP();
    }
}

/*
 * Every checkInterval seconds, a minion finds the nearest collider within aimRadius on
 * checkAimLayer and the nearest collider within dodgeRadius on checkDodgeLayer that faces it. It
 * reports an aim point and a sidestep point to BattleManager with its minionIndex and a rising
 * order number. MinionAIAim and MinionAIDodge apply an order only if its number is above the last
 * applied one, turning the minion or setting its dodge target. InitMinionAI must run first: it
 * sets battleManager, which gates Update, and it caches the transform and components.
 */
using UnityEngine;

public class MinionAI : MonoBehaviour
{
    public float checkInterval;

    [Header("Aim Configs")]
    public LayerMask checkAimLayer;
    public float aimRadius;

    [Header("Dodge Configs")]
    public LayerMask checkDodgeLayer;
    public float dodgeRadius;

    private BattleManager battleManager;
    private MinionMotion minionMotion;
    private MinionAttack minionAttack;

    private Transform minionTrans;

    private float checkTimer;
    private int minionIndex;
    private int curAIIndex; // the last order applied
    private int sendAIIndex; // the last order sent

    private void StartAI()
    {
        minionTrans = transform;
        minionMotion = GetComponent<MinionMotion>();
        minionAttack = GetComponent<MinionAttack>();

        checkTimer = 0.0F;
        curAIIndex = 0;
        sendAIIndex = 0;
    }

    private void Update()
    {
        if (battleManager == null) return;

        // With checkInterval at 0 or below, every frame runs the checks; the timer is reset before
        // the drag test, so a dragging minion waits a full interval again.
        checkTimer += Time.deltaTime;
        if(checkTimer>=checkInterval)
        {
            checkTimer = 0.0F;

            // a dragging minion holds its heading and its place
            if (minionAttack != null && minionAttack.IsDraging) return;

            CheckAim();
            CheckDodge();
        }
    }

    private void CheckAim()
    {
        // An empty layer mask skips the search.
        if (checkAimLayer.value == 0) return;

        float squareTargetDistance = float.MaxValue;
        int nearestIndex = -1;
        // Squared distances compare the same way as distances, without needing a square root.
        Collider[] targets = Physics.OverlapSphere(minionTrans.position, aimRadius, checkAimLayer.value);
        for (int i = 0; i < targets.Length; i++)
        {
            Vector3 vectorToTarget = targets[i].transform.position - minionTrans.position;
            if (vectorToTarget.sqrMagnitude < squareTargetDistance)
            {
                squareTargetDistance = vectorToTarget.sqrMagnitude;
                nearestIndex = i;
            }
        }
        if (nearestIndex < 0) return;

        battleManager.MinionAim(targets[nearestIndex].transform.position, minionIndex, GetNextAIIndex());
    }

    private void CheckDodge()
    {
        if (checkDodgeLayer.value == 0) return;

        float squareThreatDistance = float.MaxValue;
        int nearestIndex = -1;
        Collider[] threats = Physics.OverlapSphere(minionTrans.position, dodgeRadius, checkDodgeLayer.value);
        for (int i = 0; i < threats.Length; i++)
        {
            Vector3 vectorToMinion = minionTrans.position - threats[i].transform.position;
            // only a projectile coming at the minion
            if (Vector3.Dot(threats[i].transform.forward, vectorToMinion) <= 0.0F) continue;

            if (vectorToMinion.sqrMagnitude < squareThreatDistance)
            {
                squareThreatDistance = vectorToMinion.sqrMagnitude;
                nearestIndex = i;
            }
        }
        if (nearestIndex < 0) return;

        // sidestep off the projectile's line, to the side the minion is already on
        Transform threatTrans = threats[nearestIndex].transform;
        // The cross product of up and the threat's forward gives the threat's horizontal right; an
        // offset of exactly 0 keeps that side.
        Vector3 side = Vector3.Cross(Vector3.up, threatTrans.forward).normalized;
        float offset = Vector3.Dot(minionTrans.position - threatTrans.position, side);
        if(offset<0.0F)
        {
            side = -side;
            offset = -offset;
        }

        // The minion moves sideways until its lateral distance equals dodgeRadius: with
        // dodgeRadius 3 and offset 1, the dodge point is 2 units further out.
        battleManager.MinionDodge(minionTrans.position + (dodgeRadius - offset) * side, minionIndex, GetNextAIIndex());
    }

    private int GetNextAIIndex()
    {
        // The number rises above both the last sent order and the last applied order: with 5 sent
        // and 7 applied, the next is 8.
        sendAIIndex = Mathf.Max(sendAIIndex, curAIIndex) + 1;
        return sendAIIndex;
    }

    // an order older than the last one applied is ignored
    private bool CheckAIIndex(int aIndex)
    {
        if (aIndex <= curAIIndex) return false;

        curAIIndex = aIndex;
        return true;
    }

    public void MinionAIAim(Vector3 pos, int aIndex)
    {
        if (!CheckAIIndex(aIndex)) return;

        if(minionMotion!=null)
        {
            minionMotion.LookAt = pos;
        }
        if(minionAttack!=null)
        {
            minionAttack.AIAttack();
        }
    }

    public void MinionAIDodge(Vector3 pos, int aIndex)
    {
        if (!CheckAIIndex(aIndex)) return;

        if(minionMotion!=null)
        {
            minionMotion.DodgeAt = pos;
        }
    }

    public void InitMinionAI(BattleManager bm, int mIndex)
    {
        battleManager = bm;
        minionIndex = mIndex;

        StartAI();
    }
}

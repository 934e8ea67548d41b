/*
 * Moves a minion in a straight line and eases it toward a dodge point and a look target each
 * frame. InitMotion fixes the speed and travel direction at the current forward, then sets the
 * starting targets. LookAt and DodgeAt can be changed later by other code. Rotation is computed by
 * posing a detached helper transform at the minion and aiming it at the target.
 */
using UnityEngine;

public class MinionMotion : MonoBehaviour
{
    public Transform dummyLookAt;
    public float motionLerpFactor;
    public float dodgeSmoothTime;

    private Transform minionTrans;

    private Vector3 lookAt;
    private Vector3 dodgeAt;
    private Vector3 direction;
    private Vector3 dodgeSmoothVelocity;

    private float moveSpeed;

    public Vector3 LookAt
    {
        set
        {
            lookAt = value;
        }
    }

    public Vector3 DodgeAt
    {
        set
        {
            dodgeAt = value;
        }
    }

    private void StartMotion()
    {
        minionTrans = transform;
        lookAt = transform.forward + transform.position;
        dodgeAt = transform.position;
    }

    private void Update()
    {
        UpdateMotion();
    }

    private void UpdateMotion()
    {
        if(moveSpeed>0)
        {
            // Direction is captured once in InitMotion, so later turning does not change the path.
            minionTrans.Translate(moveSpeed * Time.deltaTime*direction, Space.World);
        }

        // With dodgeSmoothTime positive, the position eases toward dodgeAt after the straight-line
        // move. A value of 0 or less leaves the position unchanged.
        Vector3 targetPos = dodgeSmoothTime <= 0 ? minionTrans.position : Vector3.SmoothDamp(minionTrans.position, dodgeAt, ref dodgeSmoothVelocity, dodgeSmoothTime);
        Quaternion targetRot = motionLerpFactor <= 0 ? minionTrans.rotation : UpdateMinionRotation();

        if(motionLerpFactor>0 || dodgeSmoothTime>0)
        {
            minionTrans.SetPositionAndRotation(targetPos, targetRot);
        }
    }

    private Quaternion UpdateMinionRotation()
    {
        if(dummyLookAt.IsChildOf(minionTrans))
        {
            dummyLookAt.SetParent(null);
        }
        dummyLookAt.SetPositionAndRotation(minionTrans.position, minionTrans.rotation);
        dummyLookAt.LookAt(lookAt);

        // Lerp uses factor times deltaTime. Example: factor 5 at 60 fps covers about 8% of the
        // remaining turn per frame.
        return Quaternion.Lerp(minionTrans.rotation, dummyLookAt.rotation, motionLerpFactor * Time.deltaTime);
    }

    public void InitMotion(float sp)
    {
        moveSpeed = sp;
        direction = transform.forward;
        StartMotion();
    }

}

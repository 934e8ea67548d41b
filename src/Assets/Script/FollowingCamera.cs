/*
 * Moves the camera toward a point near the followed transform in each LateUpdate, smoothing with
 * SmoothDamp and keeping the camera's rotation. That point starts at the followed position and is
 * pulled ahead along its forward direction by a weight from 0 to 1; the camera's starting
 * position, or bossCamPos in boss mode, is then added as an offset. In boss mode the weight is 1
 * minus bossLerpAngleFactor times the angle between forward and the lerp axis. In normal mode it
 * is lerpSqrFactor times the squared length of the vector from the followed object to the boss or
 * centerTrans, projected onto that axis.
 */
using UnityEngine;

//following Camera
public class FollowingCamera : MonoBehaviour {

    //center Trans
    public Transform centerTrans;
    //bossCamPos
    public Vector3 bossCamPos;
    //bossText
    public string bossText;
    //followSmoothTime
    public float followSmoothTime;
    //lerpDistance
    public float lerpDistance;
    //lerpSqrFactor
    public float lerpSqrFactor;
    //bossLerpDistance
    public float bossLerpDistance;
    //factor
    public float bossLerpAngleFactor;

    //cameraTrans
    Transform cameraTrans;
    //followingTrans
    Transform followTrans;
    //bossTrans
    Transform bossTrans;
    //originalPos
    Vector3 originalCamPos;
    //default axis
    Vector3 defaultLerpAxis;
    //followSmoothVelocity
    Vector3 followSmoothVelocity;

    // Use this for initialization
    void Start() {

        //set value
        cameraTrans = transform;
        // Normal mode adds this starting position to the followed position, so the camera keeps
        // its initial displacement from the target.
        originalCamPos = cameraTrans.position;
        // With the Set call below this becomes (1, 0, 1); whenever a projection onto it points the
        // opposite way, Vector3.Angle reports about 180 degrees and the look-ahead weight drops to
        // zero.
        defaultLerpAxis = Vector3.zero;
        //lerp value
        defaultLerpAxis.Set(1f,defaultLerpAxis.y,1f);
    }

    // Update is called once per frame
    void LateUpdate() {

        //without followingTrans
        if(followTrans == null) {
            // Nothing moves until SetFollow supplies a target.
            return;
        }

        //boss mode
        if(followTrans.CompareTag(bossText)) {

            //smoothTrans
            //followTrans.forward -> 自機が向いている方向
            Vector3 smoothTrans = bossLerpDistance * followTrans.forward + followTrans.position;

            //difTrans
            Vector3 difTrans = Vector3.Project(followTrans.forward,defaultLerpAxis);
            //difFactor
            float difFactor = Vector3.Angle(difTrans,defaultLerpAxis) < 1f ? Mathf.Clamp(1f - bossLerpAngleFactor * Vector3.Angle(followTrans.forward,defaultLerpAxis),0f,1f) : 0f;

            //set camPos
            cameraTrans.SetPositionAndRotation(Vector3.SmoothDamp(cameraTrans.position,Vector3.Lerp(followTrans.position,smoothTrans,difFactor) + bossCamPos,ref followSmoothVelocity,followSmoothTime),cameraTrans.rotation);

        //normal
        }else {

            //smoothTrans
            //followTrans.forward -> 自機が向いている方向
            Vector3 smoothTrans = lerpDistance * followTrans.forward + followTrans.position;

            //difTrans
            Vector3 difTrans = Vector3.Project((bossTrans == null ? centerTrans.position : bossTrans.position) - followTrans.position,defaultLerpAxis);
            //difFactor
            float difFactor = Vector3.Angle(difTrans,defaultLerpAxis) < 1f ? Mathf.Clamp(lerpSqrFactor * difTrans.sqrMagnitude,0f,1f) : 0f;

            //set camPos
            cameraTrans.SetPositionAndRotation(Vector3.SmoothDamp(cameraTrans.position,Vector3.Lerp(followTrans.position,smoothTrans,difFactor) + originalCamPos,ref followSmoothVelocity,followSmoothTime),cameraTrans.rotation);
        }
    }

    //followTrans
    public void SetFollow(Transform trans) {
        // The target's tag also chooses the mode: a tag equal to bossText selects the boss offset
        // and angle weighting.
        followTrans = trans;
    }

    //bossTrans
    public void SetBoss(Transform trans) {
        // While this stays null, normal mode measures from centerTrans instead, so centerTrans
        // must then be assigned.
        bossTrans = trans;
    }
}

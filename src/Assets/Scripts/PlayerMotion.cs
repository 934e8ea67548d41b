/*
 * Moves a networked avatar either as a player or as the boss, which is the object whose tag equals
 * bossText. A player keeps its body facing the boss or the center and moves toward the joystick
 * direction. The boss turns toward a joystick-set look point at a speed that ramps up and down,
 * then moves forward. SetMotion calls store the look point and the moving flag, and Update steers
 * only the local instance, sending its transform through ZMNetworkManager at intervals.
 * FixedUpdate keeps the rigidbody inside an activity circle around CenterPosition. SetMutate
 * starts a timed chain, SetMutateOver then SetMutateDone, that swaps player body, colliders and
 * effects for the boss ones.
 */
using UnityEngine;

public class PlayerMotion : MonoBehaviour {
    private ZMNetworkManager zmNetworkManager;
    private Transform playerTrans;
    private PlayerInfo playerInfo;
    private PlayerAttack playerAttack;
    private Transform lookAtBoss;
    private Rigidbody rigidBody;
    private Vector3 lookAt;
    private Vector3 centerPosition;
    private Vector3 bossScale;
    private Vector3 scaleSmoothVelocity;
    /// <summary>
    /// Diagonal XZ axes, (1,0,-1) and (1,0,1), set in Start; SetMotion(Vector2) projects joystick
    /// input onto them.
    /// </summary>
    private Vector3 defaultAxisX;
    private Vector3 defaultAxisZ;
    /// <summary>
    /// Seconds accumulated since the last SendMotion; compared against sendMotionInterval.
    /// </summary>
    private float timer;
    private float minRotationSpeed;
    private float curRotationSpeed;
    private float rotationSmoothTime;
    private float rotationSmoothVelocity;
    private bool isMoving;
    private bool isLastBackward;
    private bool isMutateDone;
    public BoxCollider[] playerCols;
    public BoxCollider[] bossCols;
    public ParticleSystem[] playerFXS;
    public ParticleSystem[] bossFXS;
    public Transform playerBodyTF;
    public Transform bossBodyTF;
    public Transform dummyLookAt;
    public string bossText;
    public float moveSpeed;
    public float sendMotionInterval;
    public float maxRotationSpeed;
    public float activityRadius;
    public float inactivityRadiusBase; //threshold when player's not boss candidate, the distance of each player's ammo from the boss
    public float activityForce;
    public float scaleSmoothTime;
    public float mutateDoneDelay;

    public Transform LookAtBoss {
        set { lookAtBoss = value; }
    }

    public Vector3 CenterPosition {
        get { return centerPosition; }
        set { centerPosition = value; }
    }

    public Vector3 BossScale {
        set { bossScale = value; }
    }

    public float MinRotationSpeed {
        set { minRotationSpeed = value; }
    }

    public float RotationSmoothTime {
        set { rotationSmoothTime = value; }
    }

    public bool IsMutateDone {
        get { return isMutateDone; }
    }

    // Use this for initialization
    void Start() {
        // If no object has this name, zmNetworkManager stays null, and Update, FixedUpdate and
        // SetDragged then skip all local motion.
        GameObject networkGo = GameObject.Find("ZMNetworkManager");
        if (networkGo != null) {
            zmNetworkManager = networkGo.GetComponent<ZMNetworkManager>();
        }

        playerTrans = transform;
        playerInfo = GetComponent<PlayerInfo>();
        playerAttack = GetComponent<PlayerAttack>();
        lookAtBoss = null;
        rigidBody = GetComponent<Rigidbody>();
        // Starts one unit ahead of the avatar, so until joystick input arrives the target
        // direction matches the current facing. SetMotion never changes its y.
        lookAt = transform.forward + transform.position;
        bossScale = Vector3.one;
        timer = 0f;
        isMoving = false;
        isLastBackward = false;
        isMutateDone = false;

        defaultAxisX = Vector3.zero;
        // defaultAxisX.y is 0 here, so this yields (1, 0, -1).
        defaultAxisX.Set(1.0f, defaultAxisX.y, -1.0f);
        defaultAxisZ = Vector3.zero;
        defaultAxisZ.Set(1.0f, defaultAxisZ.y, 1.0f);
    }//Start

    // Update is called once per frame
    void Update() {
        // Motion runs only for the instance the network manager reports as local. The boss scale
        // runs for any instance with the boss tag, local or not.
        if (zmNetworkManager != null && zmNetworkManager.CheckLocalPlayer(name)) {
            UpdateMotion();
        }
        if (CompareTag(bossText)) {
            UpdateBossScale();
        }
    }//Update

    void FixedUpdate() {
        //activity area control
        if (zmNetworkManager != null && zmNetworkManager.CheckLocalPlayer(name) && centerPosition != Vector3.zero) {
            FixedUpdateActivityArea();
        }
    }//FixedUpdate

    void UpdateMotion() {
        //boss
        bool isBossAvatar = CompareTag(bossText);
        // A boss turns only while the joystick is held; when idle, UpdateBossRotationSpeed(false)
        // only decays the stored speed.
        if (isBossAvatar) {
            if (isMoving) {
                UpdateBossRotation();
            } else {
                UpdateBossRotationSpeed(false);
            }
        } else {
            //player
            UpdatePlayerLookAt();
            if (!playerInfo.IsDead) {
                if (lookAtBoss == null) {
                    playerTrans.LookAt(centerPosition);
                } else {
                    playerTrans.LookAt(lookAtBoss);
                }
            }
        }

        if (isMoving && !playerInfo.IsDead) {
            // The boss moves along its own forward after turning. A player moves along
            // dummyLookAt.forward, the joystick direction, while its body keeps facing the boss or
            // the center.
            playerTrans.Translate(moveSpeed * Time.deltaTime * (isBossAvatar ? playerTrans.forward : dummyLookAt.forward), Space.World);
        }

        //send
        timer += Time.deltaTime;
        if (timer > sendMotionInterval) {
            timer = 0f;
            zmNetworkManager.SendMotion(playerTrans);
        }
    }//UpdateMotion

    void UpdateBossRotation() {
        if (playerInfo.IsDead) {
            return;
        }

        // Detached so that dummyLookAt is a free helper whose world pose is overwritten here each
        // frame; as a child it would be carried along by the avatar's own rotation.
        if (dummyLookAt.IsChildOf(playerTrans)) {
            dummyLookAt.SetParent(null);
        }
        dummyLookAt.SetPositionAndRotation(playerTrans.position, playerTrans.rotation);
        dummyLookAt.LookAt(lookAt);
        // Both angles lie in [0, 360), so the yaw gap lies in (-360, 360).
        float diffRotationY = playerTrans.localEulerAngles.y - dummyLookAt.localEulerAngles.y;
        float diffAbs = Mathf.Abs(diffRotationY);
        // Picks the shorter way round. For example, yaw 355 toward target 5 gives a gap of 350, so
        // the direction is not plus and yaw rotates positively past 360 to 5. A gap of 30 is plus
        // and rotates negatively.
        bool isPlusDirection = (diffRotationY < -180.0f || (diffRotationY >= 0.0f && diffRotationY < 180.0f)); //+ direction special condition
        // Accelerates only while more than 1 degree off target; otherwise speed keeps its ramp. A
        // change of direction restarts the ramp from the minimum.
        UpdateBossRotationSpeed((diffAbs > 1.0f), isPlusDirection);
        // Per-frame turn cap. For example, 180 degrees per second at 60 fps allows 3 degrees; a
        // smaller remaining gap is used as is.
        float frameRotateMax = curRotationSpeed * Time.deltaTime;
        Vector3 rotateMove = Vector3.zero;
        rotateMove.Set(rotateMove.x, (diffAbs < frameRotateMax) ? diffAbs : frameRotateMax, rotateMove.z);
        rotateMove.Set(rotateMove.x, isPlusDirection ? -rotateMove.y : rotateMove.y, rotateMove.z);
        playerTrans.Rotate(rotateMove, Space.Self);

        //fine adjustment (for high level in method, floating point error) (is climbing if in accumulate)
        if (playerTrans.position.y != centerPosition.y || playerTrans.localEulerAngles.x != 0.0f || playerTrans.localEulerAngles.z != 0.0f) {
            Vector3 newPosition = playerTrans.position;
            newPosition.Set(newPosition.x, centerPosition.y, newPosition.z);
            Quaternion newRotation = Quaternion.identity;
            Vector3 newEuler = Vector3.zero;
            newEuler.Set(0.0f, playerTrans.eulerAngles.y, 0.0f);
            newRotation.eulerAngles = newEuler;
            playerTrans.SetPositionAndRotation(newPosition, newRotation);
        }
    }//UpdateBossRotation

    /// <summary>
    /// Speeding up resets to minRotationSpeed, with velocity cleared, when below it or when the
    /// direction flipped, then SmoothDamps toward maxRotationSpeed. Slowing down SmoothDamps toward
    /// 0 at 0.35 times the smooth time (1 s becomes 0.35 s), floors at the minimum, and stops once
    /// there. minRotationSpeed is 0 unless set through MinRotationSpeed.
    /// </summary>
    void UpdateBossRotationSpeed(bool isSpeedUp, bool isBackward = false) { //new interpolation method
        if (isSpeedUp) {
            if (curRotationSpeed < minRotationSpeed || isLastBackward != isBackward) {
                curRotationSpeed = minRotationSpeed;
                rotationSmoothVelocity = 0.0f;
            }
            curRotationSpeed = Mathf.SmoothDamp(curRotationSpeed, maxRotationSpeed, ref rotationSmoothVelocity, rotationSmoothTime);
            isLastBackward = isBackward;
        } else {
            if (curRotationSpeed == minRotationSpeed) {
                return;
            }
            curRotationSpeed = Mathf.SmoothDamp(curRotationSpeed, 0.0f, ref rotationSmoothVelocity, rotationSmoothTime * 0.35f);
            if (curRotationSpeed < minRotationSpeed) {
                curRotationSpeed = minRotationSpeed;
                rotationSmoothVelocity = 0.0f;
            }
        }
    }//UpdateBossRotationSpeed

    /// <summary>
    /// Only aims dummyLookAt at the joystick point; UpdateMotion turns the body itself.
    /// </summary>
    void UpdatePlayerLookAt() {
        if (playerInfo.IsDead) {
            return;
        }

        if (dummyLookAt.IsChildOf(playerTrans)) {
            dummyLookAt.SetParent(null);
        }
        dummyLookAt.SetPositionAndRotation(playerTrans.position, playerTrans.rotation);
        dummyLookAt.LookAt(lookAt);

        //fine adjustment (for high level in method, floating point error) (is climbing if in accumulate)
        if (playerTrans.position.y != centerPosition.y || playerTrans.localEulerAngles.x != 0.0f || playerTrans.localEulerAngles.z != 0.0f) {
            Vector3 newPosition = playerTrans.position;
            newPosition.Set(newPosition.x, centerPosition.y, newPosition.z);
            Quaternion newRotation = Quaternion.identity;
            Vector3 newEuler = Vector3.zero;
            newEuler.Set(0.0f, playerTrans.eulerAngles.y, 0.0f);
            newRotation.eulerAngles = newEuler;
            playerTrans.SetPositionAndRotation(newPosition, newRotation);
        }
    }//UpdatePlayerLookAt

    void UpdateBossScale() {
        // Eases toward the value set through BossScale; scaleSmoothTime also sets the delay before
        // SetMutateOver.
        bossBodyTF.localScale = Vector3.SmoothDamp(bossBodyTF.localScale, bossScale, ref scaleSmoothVelocity, scaleSmoothTime);
    }//UpdateBossScale

    void FixedUpdateActivityArea() {
        if (playerInfo.IsDead) {
            return;
        }

        Vector3 dirToCenter = centerPosition - playerTrans.position;
        Vector3 dirFromCenter = playerTrans.position - centerPosition;
        //activity area freeze
        if (Vector3.SqrMagnitude(dirToCenter) >= activityRadius * activityRadius) {
            rigidBody.AddForce(activityForce * Time.fixedDeltaTime * dirToCenter);
        } else if (!playerInfo.IsBossDetermined) { //body force, block area activity until boss determined
            // For example, AmmoSum 3, inactivityRadiusBase 2 and activityRadius 10 give a radius
            // of 4, capped at 8. Inside it the outward push is multiplied by 7 - 3 = 4, within 1
            // to 5. AmmoSum 1 or less gives radius 0, so there is no push.
            float initRadius = Mathf.Clamp((playerAttack.AmmoSum - 1) * inactivityRadiusBase, 0.0f, activityRadius * 0.8f);
            if (Vector3.SqrMagnitude(dirFromCenter) < initRadius * initRadius) {
                rigidBody.AddForce(activityForce * Mathf.Clamp(7 - playerAttack.AmmoSum, 1, 5) * Time.fixedDeltaTime * dirFromCenter);
            }
        }
    }//FixedUpdateActivityArea

    public void SetMotion(Vector2 pos) { //joystick goes XZ plane
        if (playerInfo.IsDead) {
            return;
        }

        //to snap to XZ Axis
        Vector3 normPos = Vector3.zero;
        normPos.Set(pos.x, normPos.y, pos.y);
        Vector3 axisXPos = Vector3.Project(normPos, defaultAxisX);
        Vector3 axisZPos = Vector3.Project(normPos, defaultAxisZ);
        // Projecting onto (1,0,1) and (1,0,-1) gives offsets of -(x+z)/2 on x and (x-z)/2 on z.
        // For example, joystick (1,0) puts lookAt at (-0.5, +0.5) from the avatar, and (0,1) puts
        // it at (-0.5, -0.5).
        lookAt.Set(playerTrans.position.x - axisZPos.x, lookAt.y, playerTrans.position.z - axisXPos.z); //lookAt direction is opposite to normPos (but still normPos is relative to avatar)
    }//SetMotion

    /// <summary>
    /// Ignored while dead, so isMoving keeps its last value until the avatar is alive again.
    /// </summary>
    public void SetMotion(bool isBegin) {
        if (playerInfo.IsDead) {
            return;
        }

        isMoving = isBegin;
    }//SetMotion

    /// <summary>
    /// Hides the player body, shows the boss body, and clears, stops and deactivates the player
    /// effects. Any pending SetMutateOver is cancelled, so repeated calls restart the delay.
    /// bossScale is not changed here.
    /// </summary>
    public void SetMutate() {
        if (playerBodyTF != null && playerBodyTF.gameObject.activeSelf) {
            playerBodyTF.gameObject.SetActive(false);
        }
        if (bossBodyTF != null && !bossBodyTF.gameObject.activeSelf) {
            bossBodyTF.gameObject.SetActive(true);
        }
        for (int i = 0; i < playerFXS.Length; i++) {
            playerFXS[i].Clear();
            playerFXS[i].Stop();
            playerFXS[i].gameObject.SetActive(false);
        }
        if (IsInvoking("SetMutateOver")) {
            CancelInvoke("SetMutateOver");
        }
        Invoke("SetMutateOver", scaleSmoothTime); //on after player "body"'s scale down (player position may change, so can't use lateUpdate for continuous cooperation)
    }//SetMutate

    /// <summary>
    /// Swaps collider sets and turns on boss effects. IsMutateDone becomes true scaleSmoothTime +
    /// mutateDoneDelay seconds after SetMutate, and nothing here sets it back to false.
    /// </summary>
    void SetMutateOver() {
        for (int i = 0; i < playerCols.Length; i++) {
            playerCols[i].enabled = false;
        }
        for (int i = 0; i < bossCols.Length; i++) {
            bossCols[i].enabled = true;
        }
        for (int i = 0; i < bossFXS.Length; i++) {
            bossFXS[i].gameObject.SetActive(true);
        }
        if (IsInvoking("SetMutateDone")) {
            CancelInvoke("SetMutateDone");
        }
        Invoke("SetMutateDone", mutateDoneDelay); //delay transmitFXS to align shrink effect
    }//SetMutateOver

    void SetMutateDone() {
        isMutateDone = true;
    }//SetMutateDone

    /// <summary>
    /// Pulls the local, living avatar toward dragPos with a force that grows with distance. It
    /// always scales by fixedDeltaTime, whatever frame type the caller runs in.
    /// </summary>
    public void SetDragged(Vector3 dragPos, float force) {
        if (zmNetworkManager != null && zmNetworkManager.CheckLocalPlayer(name) && !playerInfo.IsDead) {
            Vector3 dragDirection = dragPos - playerTrans.position;
            rigidBody.AddForce(force * Time.fixedDeltaTime * dragDirection);
        }
    }//SetDragged
}//PlayerMotion

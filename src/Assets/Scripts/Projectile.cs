/*
 * Runs a pooled projectile with optional acceleration, a sideways swing, periodic homing,
 * reflection off a circular boundary, and damage on trigger contact, plus optional Beam or Flame
 * attachments. SetInit must be called first: it sets owner, speeds, pool, homing target and
 * center. StartProjectile then primes the timers and schedules ProjectileOver after duration,
 * which returns the object to the pool. A hit expires the projectile at once, or, with a flame,
 * repeats damage every checkFlameInterval. Beam hits arrive through BeamHit. ProjectileAbort ends
 * it early, delaying the pool return for flames.
 */
using UnityEngine;

public class Projectile : MonoBehaviour
{
    #region Inspector
    public GameObject hitFX = null;
    public GameObject abortFX = null;
    public string bossText;
    public string playerText;
    public string minionText;
    public string playerProjectileText;
    public string bossProjectileText;
    public Transform dummyLookAt = null;
    public float duration;
    public float acceleration = 0f;
    public float horizontalAcceleration = 0f;
    public float maxSpeed;
    public float horizontalMaxSpeed;
    public float rotLerpFactor;
    public int damage;
    [Header("Homing Configs")]
    public LayerMask homingLayer = default;
    public float homingRadius;
    public float homingAngle;
    public float homingInterval;
    public float homingDelay = 0f;
    [Header("Beam Configs")]
    public Beam beam = null;
    public float checkBeamInterval;
    [Header("Flame Configs")]
    public Flame flame = null;
    public float checkFlameInterval;
    public float flameDestroyDelay;
    [Header("Bounce Configs")]
    public float bounceRadius;
    public float bounceInterval;
    #endregion
    #region 멤버변수
    /** 투사체 관리 */
    PoolingManager poolingManager = null;
    /** 투사체 이동 */
    Transform projectileTrans = null;
    Transform homingTrans = null;
    Transform flameTargetTrans = null;
    Vector3 lookAt = Vector3.zero;
    Vector3 centerPosition = Vector3.zero;
    /// <summary>
    /// Name of the shooter; contacts with a collider of exactly this name are ignored.
    /// </summary>
    string owner;
    /** 투사체 스탯 */
    float speed = 0f;
    float horizontalSpeed = 0f;
    float timer = 0f;
    float beamTimer = 0f;
    float flameTimer = 0f;
    float bounceTimer = 0f;
    bool isExpired = false;
    /// <summary>
    /// Chooses the sideways swing's starting side and the direction horizontalSpeed is pushed
    /// toward.
    /// </summary>
    bool isEven = false;
    #endregion
    #region 함수
    /** 초기화 */
    void StartProjectile()
    {
        projectileTrans = transform;
        // Until the first homing update, the aim point sits five homing radii ahead on the current
        // heading, so the turn toward it is negligible.
        lookAt = homingRadius * 5f * transform.forward + transform.position;
        // Starting at homingInterval minus homingDelay puts the first retarget homingDelay seconds
        // in; interval 0.5 and delay 1.5 start at -1.0 and retarget after 1.5 s.
        timer = homingInterval - homingDelay;
        beamTimer = checkBeamInterval;
        flameTimer = checkFlameInterval;
        bounceTimer = bounceInterval;
        isExpired = false;

        // Cancelling first keeps a re-initialised pooled projectile from also carrying its
        // previous timeout.
        if (IsInvoking("ProjectileOver")) CancelInvoke("ProjectileOver");
        Invoke("ProjectileOver", duration);
    }
    /** 갱신 */
    void Update()
    {
        if (isExpired) return;
        if (homingTrans != null)
        {
            timer += Time.deltaTime;
            // The target position is sampled only every homingInterval seconds, while the rotation
            // eases toward the last sample every frame.
            if (timer >= homingInterval)
            {
                timer = 0;
                lookAt = homingTrans.position;
            }
            Quaternion rotation = UpdateProjectileRotation();
            projectileTrans.SetPositionAndRotation(projectileTrans.position, rotation);
            // Homing stops for good once the target is inactive, and the projectile keeps its
            // current heading.
            if (!homingTrans.gameObject.activeSelf) homingTrans = null;
        }

        if (beam != null) beamTimer += Time.deltaTime;
        if (flame != null) flameTimer += Time.deltaTime;
        // Speed keeps rising while at or below maxSpeed, so it can exceed maxSpeed by up to one
        // frame's increment.
        if (acceleration > 0f && speed <= maxSpeed) speed += acceleration * Time.deltaTime;
        // SetInit starts horizontalSpeed on the side opposite to where it is pushed here, so the
        // sideways drift crosses over once and then holds at the limit.
        if (horizontalAcceleration > 0f)
        {
            // 지그재그 패턴 왕복 운동
            if (!isEven && horizontalSpeed > -horizontalMaxSpeed) horizontalSpeed -= horizontalAcceleration * Time.deltaTime;
            else if (isEven && horizontalSpeed < horizontalMaxSpeed) horizontalSpeed += horizontalAcceleration * Time.deltaTime;
        }
        // Motion uses the current forward and right axes in world space, so homing and bounce
        // turns redirect both components.
        projectileTrans.Translate(speed * Time.deltaTime * projectileTrans.forward + horizontalSpeed * Time.deltaTime * projectileTrans.right, Space.World);
    }
    /** 물리 갱신 */
    void FixedUpdate()
    {
        if (isExpired) return;
        if (bounceRadius > 0f)
        {
            bounceTimer += Time.fixedDeltaTime;
            FixedUpdateBounce();
        }
    }
    /** 트리거 진입 */
    void OnTriggerEnter(Collider other)
    {
        if (isExpired) return;
        if (string.Equals(other.name, owner)) return;
        // Player projectiles react only to boss- or minion-tagged colliders, and boss projectiles
        // only to player-tagged ones.
        if (!(CompareTag(playerProjectileText) && (other.CompareTag(bossText) || other.CompareTag(minionText))) &&
            !(CompareTag(bossProjectileText) && other.CompareTag(playerText))) return;

        if (flame != null)
        {
            // Each qualifying contact snaps the flame collider back to its start, and damage is
            // limited to once per checkFlameInterval.
            flame.ResumeFlame();
            if (flameTimer < checkFlameInterval) return;
            flameTimer = 0f;
        }
        PlayerHP player = other.GetComponent<PlayerHP>();
        MinionHP minion = other.GetComponent<MinionHP>();
        // PlayerHP takes precedence; a collider with neither component still gets the hit effect
        // and ends a non-flame projectile.
        if (player != null) player.Hurt(damage);
        else if (minion != null) minion.Hurt(damage);

        if (hitFX != null)
        {
            GameObject go = poolingManager.InstantiatePM(hitFX.name, projectileTrans.position, projectileTrans.rotation);
            if (go != null)
            {
                Recycle recycle = go.GetComponent<Recycle>();
                if (recycle != null) recycle.SetRecycle(poolingManager);
            }
        }
        // A non-flame projectile expires on its first hit and returns to the pool at once, with
        // its scheduled timeout cancelled.
        if (flame == null)
        {
            isExpired = true;
            if (IsInvoking("ProjectileOver")) CancelInvoke("ProjectileOver");
            ProjectileOver();
        }
    }
    /** 방향 갱신 */
    Quaternion UpdateProjectileRotation()
    {
        // dummyLookAt is detached so it can be positioned and aimed independently as a helper for
        // computing the target rotation.
        if (dummyLookAt.IsChildOf(projectileTrans)) dummyLookAt.SetParent(null);
        dummyLookAt.SetPositionAndRotation(projectileTrans.position, projectileTrans.rotation);
        dummyLookAt.LookAt(lookAt);
        // Lerping by rotLerpFactor times frame time turns only part of the way each frame; factor
        // 5 at 60 fps covers about 8% of the remaining angle.
        return Quaternion.Lerp(projectileTrans.rotation, dummyLookAt.rotation, rotLerpFactor * Time.deltaTime);
    }
    /** 주기적으로 튕김 판정 */
    void FixedUpdateBounce()
    {
        // A center at the world origin turns bouncing off.
        if (centerPosition == Vector3.zero) return;
        Vector3 toCenter = centerPosition - projectileTrans.position;
        if (Vector3.SqrMagnitude(toCenter) < bounceRadius * bounceRadius) return;
        if (bounceTimer < bounceInterval) return;
        bounceTimer = 0f;

        // The outward heading is mirrored about the direction toward the center, and LookAt makes
        // it the new forward.
        Vector3 direction = Vector3.Reflect(projectileTrans.forward, toCenter.normalized);
        projectileTrans.LookAt(projectileTrans.position + direction);
    }
    /** 투사체 소멸 */
    void ProjectileOver()
    {
        poolingManager.DestroyPM(gameObject);
    }
    /** 초기화 */
    public void SetInit(string ownerName, float spd, float spdHzt, PoolingManager pm, GameObject homingGO, bool even, Vector3 center)
    {
        owner = ownerName;
        speed = spd;
        horizontalSpeed = (!even) ? spdHzt : -spdHzt;
        poolingManager = pm;
        homingTrans = (homingGO != null) ? homingGO.transform : null;
        isEven = even;
        centerPosition = center;

        StartProjectile();
    }
    /** 빔, 화염 확장 설정 */
    public void SetExtension(GameObject muzzleFX)
    {
        if (beam != null && hitFX != null)
        {
            GameObject go = poolingManager.InstantiatePM(hitFX.name, projectileTrans.position, projectileTrans.rotation);
            if (go != null)
            {
                Recycle recycle = go.GetComponent<Recycle>();
                if (recycle != null) recycle.SetRecycle(poolingManager);
                // The pooled hit effect also serves as the beam's impact object, which Beam
                // repositions every frame.
                beam.SetInit(this, muzzleFX, go);
            }
        }
        if (flame != null) flame.SetInit(muzzleFX);
    }
    /** 빔 타격 */
    public void BeamHit(Collider col)
    {
        // Beam hits arrive on every frame the ray connects; this check limits damage to once per
        // checkBeamInterval seconds.
        if (beamTimer < checkBeamInterval) return;
        beamTimer = 0f;

        if (isExpired) return;
        if (string.Equals(col.name, owner)) return;
        if (!(CompareTag(playerProjectileText) && (col.CompareTag(bossText) || col.CompareTag(minionText))) &&
            !(CompareTag(bossProjectileText) && col.CompareTag(playerText))) return;

        PlayerHP player = col.GetComponent<PlayerHP>();
        MinionHP minion = col.GetComponent<MinionHP>();
        if (player != null) player.Hurt(damage);
        else if (minion != null) minion.Hurt(damage);
    }
    /** 투사체 중단 */
    public void ProjectileAbort()
    {
        isExpired = true;
        if (IsInvoking("ProjectileOver")) CancelInvoke("ProjectileOver");

        if (abortFX != null)
        {
            GameObject go = poolingManager.InstantiatePM(abortFX.name, projectileTrans.position, projectileTrans.rotation);
            if (go != null)
            {
                Recycle recycle = go.GetComponent<Recycle>();
                if (recycle != null) recycle.SetRecycle(poolingManager);
            }
        }
        // A beam projectile leaves at once after its effects are recycled; a flame stops emitting
        // and waits flameDestroyDelay seconds before returning to the pool.
        if (beam != null)
        {
            beam.SetBeamOver();
            ProjectileOver();
        }
        else if (flame != null)
        {
            flame.SetFlameOver();
            Invoke("ProjectileOver", flameDestroyDelay);
        }
        else ProjectileOver();
    }
    #endregion
}

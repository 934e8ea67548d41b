/*
 * Grows a flame's box collider forward along local z at speed until it reaches distance, then
 * snaps it back to its starting center to sweep again while the particles play. SetInit stores the
 * muzzle effect and runs StartFlame, which records the starting center, enables the collider and
 * starts the particles. After SetFlameOver stops emission, the collider finishes its current sweep
 * and is disabled once the particles have stopped.
 */
using UnityEngine;

public class Flame : MonoBehaviour
{
    #region Inspector
    public BoxCollider flameCollider = null;
    public float speed = 0f;
    public float distance = 0f;
    #endregion
    #region 멤버변수
    GameObject flameMuzzle = null;
    ParticleSystem flamePS = null;
    Vector3 defaultCenter = Vector3.zero;
    #endregion
    #region 함수
    /** 초기화 */
    void StartFlame()
    {
        // The first center seen is kept as defaultCenter, so a later init restores it rather than
        // wherever the last sweep left the collider.
        if (defaultCenter == Vector3.zero) defaultCenter = flameCollider.center;
        flameCollider.center = defaultCenter;
        if (!flameCollider.enabled) flameCollider.enabled = true;

        if (flamePS == null) flamePS = GetComponent<ParticleSystem>();
        if (flamePS != null && flamePS.isStopped) flamePS.Play();
    }
    /** 갱신 */
    void Update()
    {
        UpdateFlame();
    }
    /** 화염 갱신 */
    void UpdateFlame()
    {
        if (!flameCollider.enabled || flamePS == null) return;

        Vector3 center = flameCollider.center;
        // 화염 범위 초과
        if (center.z >= distance)
        {
            // Once the particles have stopped, a full-length sweep is the last one: the collider
            // is switched off, and from then on UpdateFlame returns at its first check.
            if (flamePS.isStopped)
            {
                flameCollider.enabled = false;
                return;
            }
            ResumeFlame();
        }
        Vector3 movedCenter = flameCollider.center;
        // Clamping keeps z between the start and distance. With start 0, speed 4 and distance 2, z
        // reaches 2 after half a second and then resets on the next frame.
        movedCenter.z = Mathf.Clamp(movedCenter.z + speed * Time.deltaTime, defaultCenter.z, distance);
        flameCollider.center = movedCenter;
    }
    /** 화염 범위 초기화 */
    public void ResumeFlame()
    {
        if (defaultCenter != Vector3.zero) flameCollider.center = defaultCenter;
    }
    /** 화염 종료 */
    public void SetFlameOver()
    {
        if (flamePS != null) flamePS.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        if (flameMuzzle != null)
        {
            Recycle recycle = flameMuzzle.GetComponent<Recycle>();
            if (recycle != null) recycle.SetRecycle();
        }
    }
    /** 화염 제작 */
    public void SetInit(GameObject muzzleFX)
    {
        flameMuzzle = muzzleFX;
        StartFlame();
    }
    #endregion
}

/*
 * Draws a two-point LineRenderer beam from this object along its forward axis, stopping at the
 * first collider in beamLayerMask within maxRange. Each frame it also places the muzzle and impact
 * effect objects at the two ends. SetInit must run before the first Update, because it supplies
 * the owning Projectile and both effects and caches the LineRenderer. Every raycast hit is
 * reported to Projectile.BeamHit, which applies its own damage interval. SetBeamOver hands both
 * effect objects back through their Recycle components.
 */
using UnityEngine;

public class Beam : MonoBehaviour
{
    #region Inspector
    public LayerMask beamLayerMask = default;
    public float beamEndOffset = 0f;
    public float textureScrollSpeed = 0f;
    public float textureLengthScale = 0f;
    public float maxRange;
    #endregion
    #region 멤버변수
    GameObject beamMuzzle = null;
    GameObject beamImpact = null;
    /** 빔 타격 좌표 갱신 */
    Transform beamTrans = null;
    LineRenderer line = null;
    /** 빔 텍스쳐 스크롤 설정 */
    Vector2 textureScroll = Vector2.zero;
    Vector2 textureLength = Vector2.zero;
    Projectile projectile = null;
    #endregion
    #region 함수
    /** 초기화 */
    void StartBeam()
    {
        beamTrans = transform;
        line = GetComponent<LineRenderer>();
        textureScroll = Vector2.zero;
        textureLength = Vector2.zero;
        line.positionCount = 0;
    }
    /** 갱신 */
    void Update()
    {
        UpdateBeam();
    }
    /** 빔 갱신 */
    void UpdateBeam()
    {
        line.positionCount = 2;
        line.SetPosition(0, beamTrans.position);
        beamMuzzle.transform.SetPositionAndRotation(beamTrans.position, beamTrans.rotation);

        Vector3 hitPosition = Vector3.zero;
        RaycastHit hit;
        // 빔 타격 좌표 갱신
        if (Physics.Raycast(line.GetPosition(0), beamTrans.forward, out hit, maxRange, beamLayerMask))
        {
            // Pulling the end point back by beamEndOffset along the beam keeps the line end and
            // the impact effect just in front of the hit surface.
            hitPosition = hit.point - beamEndOffset * beamTrans.forward;
            projectile.BeamHit(hit.collider);
        }
        else hitPosition = line.GetPosition(0) + maxRange * beamTrans.forward;
        line.SetPosition(1, hitPosition);

        // 빔 텍스쳐 설정
        Quaternion impactRotation = beamTrans.rotation;
        // Negating every Euler angle gives the impact effect the opposite rotation to the beam.
        impactRotation.eulerAngles = -impactRotation.eulerAngles;
        beamImpact.transform.SetPositionAndRotation(hitPosition, impactRotation);

        float beamLength = Vector3.Distance(line.GetPosition(0), line.GetPosition(1));
        // Tiling grows with length so the texture keeps a constant density; a 20-unit beam with
        // textureLengthScale 0.5 tiles 10 times.
        textureLength.Set(beamLength * textureLengthScale, 1f);
        line.sharedMaterial.mainTextureScale = textureLength;

        textureScroll.Set(textureScrollSpeed * Time.deltaTime, 0f);
        // The offset is lowered every frame to scroll the texture; this changes sharedMaterial, so
        // every renderer sharing that material scrolls too.
        line.sharedMaterial.mainTextureOffset -= textureScroll;
    }
    /** 빔 제작 */
    public void SetInit(Projectile pjt, GameObject muzzleFX, GameObject impactFX)
    {
        projectile = pjt;
        beamMuzzle = muzzleFX;
        beamImpact = impactFX;

        StartBeam();
    }
    /** 빔 종료 */
    public void SetBeamOver()
    {
        if (beamMuzzle != null)
        {
            Recycle recycle = beamMuzzle.GetComponent<Recycle>();
            if (recycle != null) recycle.SetRecycle();
        }
        if (beamImpact != null)
        {
            Recycle recycle = beamImpact.GetComponent<Recycle>();
            if (recycle != null) recycle.SetRecycle();
        }
    }
    #endregion
}

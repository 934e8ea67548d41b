/*
 * Moves an ammo pickup in a straight line inside a circular area, tumbling it as it goes. When it
 * drifts past bounceRadius it reflects back toward a center point and steps to the next AmmoType.
 * InitAmmo must run first: it sets type, center, heading and index, then StartAmmo caches the
 * transform and primes both timers. Update moves and rotates the pickup, FixedUpdate advances the
 * timers and checks the boundary, and OnTriggerEnter offers the ammo to a PlayerAttack on a tagged
 * collider. Every TextMesh label and color is refreshed whenever the type changes.
 */
using UnityEngine;

public class Ammo : MonoBehaviour
{
    #region Inspector
    public TextMesh[] textMeshs = null;
    public GameObject consumeFX = null;
    public Color compatibleColor;
    public Color incompatibleColor;
    public string bossText;
    public string playerText;
    public string colorName;
    public float rotateSpeed;
    public float speed;
    public float bounceRadius;
    public float bounceInterval;
    /// <summary>
    /// Cooldown in seconds after a pickup bounce or a rejected contact, during which OnTriggerEnter
    /// ignores further touches.
    /// </summary>
    public float bounceIntervalEx;
    #endregion
    #region 멤버변수
    BattleManager battleManager = null;
    /** 탄약 움직임 */
    Transform ammoTrans = null;
    Vector3 direction = Vector3.zero;
    Vector3 tumbleAxis = Vector3.zero;
    Vector3 centerPosition = Vector3.zero;
    AmmoType type;
    float timer = 0f;
    float bounceTimer = 0f;
    /// <summary>
    /// Passed unchanged to each PlayerAttack call made in OnTriggerEnter.
    /// </summary>
    int ammoIndex = 0;
    /** 탄약 만료 - 더 이상 움직이지 않음 */
    bool isExpired = false;
    /// <summary>
    /// Write-only; setting it true freezes the ammo, because Update, FixedUpdate and OnTriggerEnter
    /// all return early while it is set.
    /// </summary>
    public bool IsExpired
    {
        set { isExpired = value; }
    }
    #endregion
    #region 함수
    /** 초기화 */
    void StartAmmo()
    {
        ammoTrans = transform;
        // Starting each timer at its full interval, not zero, lets the first bounce and the first
        // pickup happen on the first qualifying step.
        timer = bounceInterval;
        bounceTimer = bounceIntervalEx;
        isExpired = false;
    }
    /** 갱신 */
    void Update()
    {
        if (isExpired) return;
        ammoTrans.Translate(speed * Time.deltaTime * direction, Space.World);
        ammoTrans.Rotate(tumbleAxis, rotateSpeed * Time.deltaTime);
    }
    /** 물리 갱신 */
    void FixedUpdate()
    {
        if (isExpired) return;
        timer += Time.fixedDeltaTime;
        bounceTimer += Time.fixedDeltaTime;
        FixedUpdateBounce();
    }
    /** 트리거 진입 */
    void OnTriggerEnter(Collider other)
    {
        if (isExpired) return;
        // Only colliders tagged with bossText or playerText are considered.
        if (!other.CompareTag(bossText) && !other.CompareTag(playerText)) return;
        if (bounceTimer < bounceIntervalEx) return;
        PlayerAttack player = other.GetComponent<PlayerAttack>();
        if (player != null)
        {
            // A rejected type also restarts the cooldown in the else branch, so another contact
            // within bounceIntervalEx is ignored.
            bool isCompatible = player.CheckAmmoCompatible(type, ammoIndex, ammoTrans.position, direction);
            if (isCompatible)
            {
                bool canBounce = false;
                // AddAmmo reports through canBounce whether to bounce; if it does, PlayerAttack
                // performs the bounce and the cooldown restarts.
                player.AddAmmo(type, 1, out canBounce, ammoIndex);
                if (canBounce)
                {
                    player.BounceAmmo(ammoIndex, ammoTrans.position, direction);
                    bounceTimer = 0f;
                }
            }
            else bounceTimer = 0f;
        }
    }
    /** 주기적으로 튕김 판정 */
    void FixedUpdateBounce()
    {
        Vector3 toCenter = centerPosition - ammoTrans.position;
        // Nothing happens inside the circle, and comparing squared lengths avoids a square root.
        // For example, bounceRadius 10 with the ammo 12 units out gives 144 ≥ 100, so it may
        // reflect.
        if (Vector3.SqrMagnitude(toCenter) < bounceRadius * bounceRadius) return;
        // Outside the circle, reflection still waits for bounceInterval since the last one, so the
        // ammo does not flip back and forth while still past the edge.
        if (timer < bounceInterval) return;
        timer = 0f;

        // Mirroring about the normalized vector toward the center turns outward motion inward; a
        // heading pointing straight out comes back straight in.
        direction = Vector3.Reflect(direction, toCenter.normalized);
        SwitchToNextType();
    }
    /** 초기화 */
    public void InitAmmo(AmmoType at, Vector3 center, int index, BattleManager bm)
    {
        type = at;
        centerPosition = center;
        // The spawn transform's forward becomes the travel direction and its up the tumble axis.
        direction = transform.forward;
        tumbleAxis = transform.up;
        ammoIndex = index;
        battleManager = bm;

        SetTextMesh();
        StartAmmo();
    }
    /** 탄약 타입 전환 */
    void SwitchToNextType()
    {
        // Types advance in enum order and wrap from J back to A.
        if (type == AmmoType.J) type = AmmoType.A;
        else type++;
        SetTextMesh();
    }
    /** 소멸 제작 */
    public void SetConsume(PoolingManager pm)
    {
        if (consumeFX != null)
        {
            // The effect is requested from the pool by prefab name and, if it has a Recycle
            // component, given the pool to return to.
            GameObject go = pm.InstantiatePM(consumeFX.name, transform.position, transform.rotation);
            if (go != null)
            {
                Recycle recycle = go.GetComponent<Recycle>();
                if (recycle != null) recycle.SetRecycle(pm);
            }
        }
    }
    /** 강제 튕김 제작 */
    public void SetBounce(Vector3 dir)
    {
        direction = dir;
    }
    /** 탄약 텍스트 메시 */
    void SetTextMesh()
    {
        // 탄약 텍스트 및 색상 설정
        for (int i = 0; i < textMeshs.Length; ++i)
        {
            textMeshs[i].text = type.ToString();
            bool isCompatible = false;
            // Without a BattleManager, every label gets incompatibleColor.
            if (battleManager != null) isCompatible = battleManager.CheckAmmoCompatibleFrom((int)type - 1);
            textMeshs[i].color = (isCompatible) ? compatibleColor : incompatibleColor;
            // The same color goes into the material property named by colorName; reading
            // Renderer.material gives that renderer its own material instance.
            textMeshs[i].GetComponent<Renderer>().material.SetColor(colorName, (isCompatible) ? compatibleColor : incompatibleColor);
        }
    }
    #endregion     
}

/*
 * Draws an arched line between two transforms with a LineRenderer and scrolls its texture. SetInit
 * stores both ends and sets up the renderer. Update then rebuilds every point each frame, spacing
 * the points evenly between the ends and lifting the middle toward bondMaxHeight. The scroll
 * changes the shared material, so every renderer using that material moves with it.
 */
using UnityEngine;

//Healingで起こるエフェクト
public class HealingBond : MonoBehaviour {

    //textureScrollSpeed
    public float textureScrollSpeed;
    //bondMaxHeight
    public float bondMaxHeight;
    //linePosAmount
    public int linePosAmount;

    //fromTF
    Transform fromTF;
    //toTF
    Transform toTF;
    //lineRenderer
    LineRenderer lineRenderer;
    //textureOffsetValue
    Vector2 textureOffsetValue;

    //length
    float length;
    //height
    float height;

    //Init
    void StartHealingBond() {

        //set value
        lineRenderer = GetComponent<LineRenderer>();
        textureOffsetValue = Vector2.zero;
        lineRenderer.positionCount = 0;
        // Fraction of the path between points: 5 points give 0.25, so i * length runs 0, 0.25 … 1
        // and the last point lands on toTF.
        length = 1f / (linePosAmount - 1);
        // Twice the path step, so i * height reaches 1 at the middle point; the loop folds values
        // above 1 back as 2 minus the value, giving weights 0, 0.5, 1, 0.5, 0 for 5 points.
        height = length * 2f;
    }

	// Update is called once per frame
    void Update() {
        UpdateHealingBond();
    }

    //UpdateHealingBond
    void UpdateHealingBond() {

        //without toTF
        if(toTF == null) {
            
            // The line is cleared only when it still has points, which hides it while there is no
            // target.
            if(lineRenderer.positionCount > 0) {
                lineRenderer.positionCount = 0;
            }

            return;
        }

        //linePosAmount
        lineRenderer.positionCount = linePosAmount;

        // Each point is placed along the straight path, and then only its y is pulled toward
        // bondMaxHeight.
        for(int i = 0; i < lineRenderer.positionCount; i++) {
            
            //calcPos
            Vector3 calcPos = Vector3.Lerp(fromTF.position,toTF.position,i * length);
            
            //calcHeight
            float calcHeight = i * height;
            
            //set pos
            calcPos.Set(calcPos.x,Mathf.Lerp(calcPos.y,bondMaxHeight,calcHeight > 1f ? 2f - calcHeight : calcHeight),calcPos.z);

            //set calcPos
            lineRenderer.SetPosition(i,calcPos);
        }

        //set textureOffset
        textureOffsetValue.Set(textureScrollSpeed * Time.deltaTime,0f);

        //scroll animation
        lineRenderer.sharedMaterial.mainTextureOffset -= textureOffsetValue;

    }

    //Init
    public void SetInit(Transform fromTrans,Transform toTrans) {
        fromTF = fromTrans;
        toTF = toTrans;

        // Renderer setup runs after both ends are stored, once per SetInit call.
        StartHealingBond();
    }
}

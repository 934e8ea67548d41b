using UnityEngine;
using UnityEngine.UI;

public class ScreenHurt : MonoBehaviour
{
    private Image image;
    private Material mat;
    private float power;
    private float currentVelocity;
    public string opacityPowerName;
    public float maxPower;
    public float minPower; //add this power even if hp gap is 0
    public float hpGapFactor;
    public float smoothTime;
    public float powerThreshold;

    // Start is called before the first frame update
    void Start()
    {
        image = GetComponent<Image>();
        if (image != null && image.material != null) {
            mat = image.material;
        }
    }//Start

    // Update is called once per frame
    void Update()
    {
        //going to safety
        if (power == 0.0f) {
            if (image.enabled) {
                image.enabled = false;
            }
            return;
        }
        power = Mathf.SmoothDamp(power, 0.0f, ref currentVelocity, smoothTime);
        if (power < powerThreshold) {
            power = 0.0f;
        }
        // Written after the snap, so the material receives 0 before the image is disabled on the
        // next frame.
        mat.SetFloat(opacityPowerName, power);
    }//Update

    public void SetScreenHurt(float hpGap) {
        if (!image.enabled) {
            image.enabled = true;
        }
        // With minPower 0.2, hpGapFactor 0.01 and hpGap 30, power is 0.5, capped at maxPower. This
        // replaces the current power rather than adding to it.
        power = Mathf.Clamp(minPower + hpGap * hpGapFactor, minPower, maxPower);
    }//SetScreenHurt
}//ScreenHurt

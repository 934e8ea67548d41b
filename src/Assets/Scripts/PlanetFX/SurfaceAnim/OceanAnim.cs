/*
 * Scrolls five texture layers of this object's material by setting each layer's offset every frame
 * to elapsed time multiplied by that layer's speed, so the layers drift independently. Start
 * caches the renderer. Update recomputes every offset from Time.time instead of adding to the last
 * value, so each offset depends only on the time since start-up and the current speed.
 */
using UnityEngine;

public class OceanAnim : MonoBehaviour {
    private Renderer render;
    private Vector2 texture1UV;
    private Vector2 texture2UV;
    private Vector2 bumpMap1UV;
    private Vector2 bumpMap2UV;
    private Vector2 distortUV;
    public Vector2 texture1Speed;
    public Vector2 texture2Speed;
    public Vector2 bumpMap1Speed;
    public Vector2 bumpMap2Speed;
    public Vector2 distortSpeed;
    /// <summary>
    /// Property names passed to SetTextureOffset; each must match a texture property of the
    /// material's shader.
    /// </summary>
    public string texture1Text = "_Texture1";
    public string texture2Text = "_Texture2";
    public string bumpMap1Text = "_BumpMap1";
    public string bumpMap2Text = "_BumpMap2";
    public string distortionMapText = "_DistortionMap";

    // Use this for initialization
    void Start() {
        render = GetComponent<Renderer>();
        texture1UV = Vector2.zero;
        texture2UV = Vector2.zero;
        bumpMap1UV = Vector2.zero;
        bumpMap2UV = Vector2.zero;
        distortUV = Vector2.zero;
    }

    // Update is called once per frame
    void Update() {
        // The offset is absolute, not incremented. For example, speed (0.1, 0) at Time.time 5
        // gives offset (0.5, 0), so changing a speed at runtime makes the offset jump.
        texture1UV.x = Time.time * texture1Speed.x;
        texture1UV.y = Time.time * texture1Speed.y;
        texture2UV.x = Time.time * texture2Speed.x;
        texture2UV.y = Time.time * texture2Speed.y;
        bumpMap1UV.x = Time.time * bumpMap1Speed.x;
        bumpMap1UV.y = Time.time * bumpMap1Speed.y;
        bumpMap2UV.x = Time.time * bumpMap2Speed.x;
        bumpMap2UV.y = Time.time * bumpMap2Speed.y;
        distortUV.x = Time.time * distortSpeed.x;
        distortUV.y = Time.time * distortSpeed.y;
        // Reading Renderer.material gives this renderer its own material instance, so only this
        // object's surface scrolls.
        render.material.SetTextureOffset(texture1Text, texture1UV);
        render.material.SetTextureOffset(texture2Text, texture2UV);
        render.material.SetTextureOffset(bumpMap1Text, bumpMap1UV);
        render.material.SetTextureOffset(bumpMap2Text, bumpMap2UV);
        render.material.SetTextureOffset(distortionMapText, distortUV);
    }//Update
}//OceanAnim

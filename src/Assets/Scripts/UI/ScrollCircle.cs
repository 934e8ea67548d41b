/*
 * Joystick built on ScrollRect. Drag begin and end switch the local PlayerMotion's moving flag.
 * Each drag keeps the content inside a circle of radius half the rect width and forwards its
 * position to SetMotion(Vector2).
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ScrollCircle : ScrollRect {
    private PlayerMotion localPlayerMotion;
    private float radius;

    protected override void Start() {
        base.Start();
        // For example, a width of 200 gives a radius of 100.
        radius = 0.5f * (transform as RectTransform).sizeDelta.x;
    }

    public override void OnBeginDrag(PointerEventData eventData) {
        base.OnBeginDrag(eventData);

        if (localPlayerMotion != null) {
            localPlayerMotion.SetMotion(true);
        }
    }//OnBeginDrag

    public override void OnDrag(PointerEventData eventData) {
        base.OnDrag(eventData);

        //circular boundary
        Vector2 newPos = content.anchoredPosition;
        // Beyond the circle the content is pulled back onto it along the same direction. For
        // example, (120, 160), of length 200, becomes (60, 80) for radius 100.
        if (newPos.sqrMagnitude > radius * radius) {
            newPos = radius * newPos.normalized;
            SetContentAnchoredPosition(newPos);
        }

        if (localPlayerMotion != null) {
            localPlayerMotion.SetMotion(newPos);
        }
    }//OnDrag

    public override void OnEndDrag(PointerEventData eventData) {
        base.OnEndDrag(eventData);

        if (localPlayerMotion != null) {
            localPlayerMotion.SetMotion(false);
        }
    }//OnEndDrag

    /// <summary>
    /// Drag input reaches no player until this is called.
    /// </summary>
    public void SetLocalPlayerMotion(GameObject go) {
        localPlayerMotion = go.GetComponent<PlayerMotion>();
    }
}//ScrollCircle

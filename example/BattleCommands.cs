/*
 * Turns text verbs into synthetic pointer events on the battle's joystick and attack button, which
 * are found by name. The method returns true only when the control exists and the verb was
 * applied. "move" drags the joystick, "stop" ends the drag, and "fire", "hold" and "release"
 * press, keep or lift the attack button.
 */
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>The battle's commands: the joystick (move X Y, stop) and the attack button (fire, hold, release).</summary>
public static partial class Commands
{
    private static bool Battle(string verb, string arg)
    {
        switch (verb)
        {
            case "move":
            {
                ScrollCircle joystick = Control<ScrollCircle>("Joystick");
                string[] xy = arg.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
                float x, y;
                // Exactly two numbers are required, parsed with the invariant culture, so "move
                // 0.5 -1" reads the same in any locale; a missing, extra or non-numeric value
                // rejects the command.
                if (joystick == null || joystick.content == null || xy.Length != 2
                    || !float.TryParse(xy[0], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                    || !float.TryParse(xy[1], NumberStyles.Float, CultureInfo.InvariantCulture, out y))
                    return false;
                // The drag begins where the handle currently sits and then jumps straight to the
                // given point, so "move 40 -30" ends with the pointer at (40, -30).
                joystick.OnBeginDrag(new PointerEventData { position = joystick.content.anchoredPosition });
                joystick.OnDrag(new PointerEventData { position = new Vector2(x, y) });
                return true;
            }
            case "stop":
            {
                ScrollCircle joystick = Control<ScrollCircle>("Joystick");
                if (joystick == null)
                    return false;
                joystick.OnEndDrag(new PointerEventData());
                return true;
            }
            case "fire":
            case "hold":
            case "release":
            {
                AttackButton button = Control<AttackButton>("AttackButton");
                if (button == null || !button.interactable)
                    return false;
                PointerEventData pointer = new PointerEventData();
                // "fire" sends down, up and click, "hold" sends only down so the button stays
                // pressed, and "release" sends only up.
                if (verb != "release")
                    button.OnPointerDown(pointer);
                if (verb != "hold")
                    button.OnPointerUp(pointer);
                if (verb == "fire")
                    button.OnPointerClick(pointer);
                return true;
            }
        }
        return false;
    }
}

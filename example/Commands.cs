using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Hosting;
using UnityEngine.UI;

/// <summary>Typed commands, one a line: each does what a touch on the named control does.</summary>
public static partial class Commands
{
    public static string Run(Engine engine, string line)
    {
        line = line.Trim();
        if (line.Length == 0)
            return null;
        int space = line.IndexOf(' ');
        string verb = space < 0 ? line : line.Substring(0, space);
        string arg = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
        if (verb == "quit")
        {
            // a client leaves the game's own way; a server has no connection to close
            engine.Run(() => GameObject.Find("ZMNetworkManager").GetComponent<ZMNetworkManager>().SendDisconnect());
            if (!engine.QuitRequested)
                engine.Run(() => Application.Quit());
            return null;
        }
        if (verb == "screen")
            return engine.Run(() => Look());
        bool done = engine.Run(() => Lobby(verb, arg) || Battle(verb, arg));
        return done ? null : "unknown or unavailable command: " + line;
    }

    /// <summary>The active control of that name with that component, as a finger would find it on the screen.</summary>
    private static T Control<T>(string name) where T : Component
    {
        GameObject go = GameObject.Find(name);
        return go == null ? null : go.GetComponent<T>();
    }

    private static bool Click(string name)
    {
        Button button = Control<Button>(name);
        if (button == null || !button.interactable)
            return false;
        button.OnPointerClick(new PointerEventData());
        return true;
    }

    /// <summary>The stand-in for looking at the screen: the active panels (an animated one while shown) and what their texts, sliders and buttons show.</summary>
    private static string Look()
    {
        StringBuilder sb = new StringBuilder();
        foreach (GameObject root in Engine.Current.Objects.Where(o => o.transform.parent == null && o.activeInHierarchy))
            Look(root.transform, 0, sb);
        return sb.ToString().TrimEnd();
    }

    private static void Look(Transform t, int depth, StringBuilder sb)
    {
        if (!t.gameObject.activeInHierarchy)
            return;
        Animator animator = t.GetComponent<Animator>();
        if (animator != null && LoginUIManager.instance != null && !animator.GetBool(LoginUIManager.instance.msgAnimParamText))
            return;
        Text text = t.GetComponent<Text>();
        Slider slider = t.GetComponent<Slider>();
        Button button = t.GetComponent<Button>();
        string line = null;
        if (text != null && text.enabled && !string.IsNullOrEmpty(text.text))
            line = t.name + ": " + text.text;
        else if (slider != null)
            line = t.name + ": " + slider.value.ToString("0.##");
        else if (button != null)
            line = t.name + (button.interactable ? " [button]" : " [button, disabled]");
        else if (t.name.EndsWith("Panel") || t.name.EndsWith("Display") || t.name == "Messager")
            line = "[" + t.name + "]";
        if (line != null)
            sb.Append(' ', depth * 2).AppendLine(line);
        foreach (Transform child in t)
            Look(child, line != null ? depth + 1 : depth, sb);
    }
}

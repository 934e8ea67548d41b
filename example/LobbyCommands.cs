using System;
using UnityEngine.UI;

/// <summary>The lobby's commands (scene 0): each touches the named control of the login panel, the lobby or the Messager.</summary>
public static partial class Commands
{
    private static bool Lobby(string verb, string arg)
    {
        switch (verb)
        {
            case "login":
                string[] words = arg.Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
                return Fill("AccountInput", words.Length > 0 ? words[0] : string.Empty)
                    && Fill("PasswordInput", words.Length > 1 ? words[1] : string.Empty)
                    && Click("LoginButton");
            case "logout": return Click("LogoutButton");
            case "confirm": return Click("ConfirmButton");
            case "cancel": return Click("CancelButton");
            case "prev": return Click("PreviousButton");
            case "next": return Click("NextButton");
            case "ready": return Click("MainButton");
            case "battle": return Click("BattleButton");
            case "ammo": return Click("AmmoButton");
            case "close": return Click("CloseAmmoButton");
            case "buy": return Click("AmmoPanel" + AmmoLetter(arg));
            case "buycraft": return Click("CraftPurchasePanel");
            case "exchange": return Fill("ExchangeInput", arg) && Click("ExchangeButton");
            case "chat": return Fill("ChatInput", arg);
            case "resolution": return NextResolution();
            default: return false;
        }
    }

    /// <summary>Types into an active, enabled and interactable input field: focus, the text, end of edit.</summary>
    private static bool Fill(string name, string text)
    {
        InputField field = Control<InputField>(name);
        if (field == null || !field.IsActive() || !field.interactable)
            return false;
        field.ActivateInputField();
        field.text = text;
        field.DeactivateInputField();
        return true;
    }

    /// <summary>Ammo N, 0-based (0..9), or its letter A..J.</summary>
    private static string AmmoLetter(string arg)
    {
        int index;
        if (arg.Length == 1 && char.IsLetter(arg[0]))
            return char.ToUpperInvariant(arg[0]).ToString();
        return int.TryParse(arg, out index) && index >= 0 && index < 26 ? ((char)('A' + index)).ToString() : "?";
    }

    /// <summary>Selects the next resolution, as a touch on the dropdown's next option.</summary>
    private static bool NextResolution()
    {
        Dropdown dropdown = Control<Dropdown>("ResolutionDropdown");
        if (dropdown == null || !dropdown.IsActive() || !dropdown.interactable || dropdown.options.Count == 0)
            return false;
        dropdown.value = (dropdown.value + 1) % dropdown.options.Count;
        return true;
    }
}

/*
 * Confirmation dialog. SetMessager stores a type and purchase indices, fills the texts and shows
 * the panel. Confirm hands the stored values to LoginUIManager.SetMessagerActivity, closes the
 * panel and plays sound 1, while Cancel closes it and plays sound 2.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Stored by SetMessager and passed back unchanged on confirm so LoginUIManager can act on it.
/// </summary>
public enum MessagerType {
    DEFAULT,
    PURCHASE_AMMO,
    PURCHASE_AIRCRAFT,
    PURCHASE_SLOT,
    LOGOUT_WARNING,
    XPCharge,
    PTCharge
}//MessagerType

public class Messager : MonoBehaviour {
    public string[] messagerTexts;
    public LoginUIManager loginUIManager;
    public Text messagerTitle;
    public Text messagerDesc;
    private MessagerType messagerType;
    private int ammoPurchaseIndex;
    private int aircraftPurchaseIndex;
    private int ammoSlotPurchaseIndex;

    /// <summary>
    /// The stored values are forwarded before closing, while they are still set.
    /// </summary>
    public void ClickMessagerConfirm() {
        if (loginUIManager != null) {
            loginUIManager.SetMessagerActivity(messagerType, ammoPurchaseIndex, aircraftPurchaseIndex, ammoSlotPurchaseIndex);
        }
        CloseMessager();
        if (loginUIManager != null) {
            loginUIManager.PlayAudio(1);
        }
    }//ClickMessagerConfirm

    public void ClickMessagerCancel() {
        CloseMessager();
        if (loginUIManager != null) {
            loginUIManager.PlayAudio(2);
        }
    }//ClickMessagerCancel

    /// <summary>
    /// An index of -1 means that kind of purchase does not apply.
    /// </summary>
    public void SetMessager(MessagerType type, string title, string desc, int ammoIndex = -1, int aircraftIndex = -1, int slotIndex = -1) {
        messagerType = type;
        // Turning the panel off and on again makes it go through disable and enable even when
        // already open, with the new content replacing the old.
        if (gameObject.activeSelf) {
            gameObject.SetActive(false);
        }
        messagerTitle.text = title;
        messagerDesc.text = desc;
        ammoPurchaseIndex = ammoIndex;
        aircraftPurchaseIndex = aircraftIndex;
        ammoSlotPurchaseIndex = slotIndex;
        gameObject.SetActive(true);
    }//SetMessager

    public void CloseMessager() {
        if (gameObject.activeSelf) {
            gameObject.SetActive(false);
        }
    }//CloseMessager
}//Messager

/*
 * One shop entry for either an ammo type or an aircraft. The SetPurchasePanel methods store which
 * index applies, setting the other to -1, and fill the visuals. ClickPurchase then either toggles
 * outfitting for owned ammo or hands an ammo or aircraft purchase to LoginUIManager.
 */
using UnityEngine;
using UnityEngine.UI;

public class PurchasePanel : MonoBehaviour {
    public LoginUIManager loginUIManager;
    public Button purchaseButton;
    public Image fillImg;
    public RawImage purchaseImg;
    public RawImage purchasePTIcon;
    public RawImage purchaseXpIcon;
    public RawImage purchaseCornerImg;
    public RawImage outfitImg;
    public RawImage outfitIcon;
    public Text purchaseText;
    public Text purchaseAmmoText;
    public Text purchaseCornerText;
    public Text purchasePriceText;
    public Text outfitText;
    public string outfitDesc;
    public string outfittedDesc;
    private int ammoPurchaseIndex;
    private int aircraftPurchaseIndex;

    public void ClickPurchase() {
        if (loginUIManager == null) {
            return;
        }

        //ammo outfit
        int audioIndex = 1;
        // An active outfitImg marks owned ammo, so this branch takes priority over the purchase
        // branches.
        if (outfitImg != null && outfitImg.gameObject.activeSelf) {
            // Unequipping is always allowed. Equipping needs CheckSetAmmoSlotPurchaseForMessager
            // to return false; otherwise nothing changes and sound 1 still plays.
            if (outfitIcon.gameObject.activeSelf || !loginUIManager.CheckSetAmmoSlotPurchaseForMessager()) {
                outfitText.text = outfitIcon.gameObject.activeSelf ? outfittedDesc : outfitDesc;
                outfitIcon.gameObject.SetActive(!outfitIcon.gameObject.activeSelf);
                loginUIManager.SetAmmoOutfitTo(ammoPurchaseIndex);
                loginUIManager.SetAmmoDisplay(true);
                // Read after the toggle: sound 1 when the icon is now shown, 2 when it was hidden.
                audioIndex = outfitIcon.gameObject.activeSelf ? 1 : 2;
            }
        } else if (ammoPurchaseIndex >= 0) {
            //ammo purchase
            loginUIManager.SetAmmoPurchaseForMessager(ammoPurchaseIndex);
        } else if (aircraftPurchaseIndex >= 0) {
            //aircraft purchase
            loginUIManager.SetAircraftPurchaseForMessager(aircraftPurchaseIndex);
        }
        // Runs on every path past the null check, including when neither index is set.
        loginUIManager.PlayAudio(audioIndex);
    }//ClickPurchase

    /// <summary>
    /// The aircraft index is set to -1 so ClickPurchase takes an ammo path. Only the owned case
    /// changes visibility: purchase visuals are hidden, the fill is full, and the outfit state is
    /// shown.
    /// </summary>
    public void SetPurchasePanelForAmmo(int index, string name, int price, bool isXPPrice, Color color, bool isPossession, bool isOutfitted) {
        ammoPurchaseIndex = index;
        aircraftPurchaseIndex = -1;
        // Toggles only the Image component; SetActive on its GameObject, as used below, is
        // separate.
        purchaseXpIcon.enabled = isXPPrice;
        purchaseAmmoText.text = name;
        purchaseCornerText.text = name;
        purchasePriceText.text = price.ToString();
        purchasePriceText.color = color;
        outfitImg.gameObject.SetActive(isPossession);
        if (isPossession) {
            purchaseImg.gameObject.SetActive(false);
            purchasePTIcon.gameObject.SetActive(false);
            purchaseXpIcon.gameObject.SetActive(false);
            purchaseCornerImg.gameObject.SetActive(false);
            purchaseText.gameObject.SetActive(false);
            purchasePriceText.gameObject.SetActive(false);
            fillImg.fillAmount = 1.0f;
            outfitText.text = isOutfitted ? outfittedDesc : outfitDesc;
            outfitIcon.gameObject.SetActive(isOutfitted);
        }
    }//SetPurchasePanelForAmmo

    /// <summary>
    /// The ammo index is set to -1, so ClickPurchase reaches the aircraft branch only while
    /// outfitImg is null or inactive.
    /// </summary>
    public void SetPurchasePanelForAircraft(int index, int price, bool isXPPrice, Color color) {
        ammoPurchaseIndex = -1;
        aircraftPurchaseIndex = index;
        purchaseXpIcon.enabled = isXPPrice;
        purchasePriceText.text = price.ToString();
        purchasePriceText.color = color;
    }//SetPurchasePanelForAircraft

    /// <summary>
    /// The same outfit toggle as ClickPurchase, without the slot check or sound.
    /// </summary>
    public void SetAutoOutfit() {
        if (loginUIManager == null) {
            return;
        }
        outfitText.text = outfitIcon.gameObject.activeSelf ? outfittedDesc : outfitDesc;
        outfitIcon.gameObject.SetActive(!outfitIcon.gameObject.activeSelf);
        loginUIManager.SetAmmoOutfitTo(ammoPurchaseIndex);
        loginUIManager.SetAmmoDisplay(true);
    }//SetAutoOutfit
}//PurchasePanel

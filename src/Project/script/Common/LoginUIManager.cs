/*
 * Drives the login, lobby and loading screens and passes the player's clicks on to the shared
 * ZMNetworkManager. Awake publishes the static instance. When a manager from an earlier scene is
 * found, Awake adopts it and opens either the login form (after a kick-off) or the lobby. Lobby
 * refreshes read the network manager's current character, pricing tables, possession checks and
 * resources to fill the aircraft display, ammo panels and purchase panels. Purchases and logout go
 * through the messager, whose type is turned back into a network request in SetMessagerActivity.
 * Update eases the loading bar and reports readiness once.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class LoginUIManager : MonoBehaviour
{
    /// <summary>
    /// A popup line for SetMessage: the text, the seconds before it hides (0 or less keeps it up)
    /// and the icon's x position (0 or less hides the icon).
    /// </summary>
    [Serializable]
    public struct DialogInfo
    {
        public string text;
        public float duration;
        public float posX;
    }
    /// <summary>
    /// Lobby entry for one aircraft, indexed by character number: the model to activate, its shown
    /// name and the four values for the stat sliders.
    /// </summary>
    [Serializable]
    public struct DisplayInfo
    {
        public GameObject displayCraft;
        public string name;
        public float dps;
        public float acc;
        public float mag;
        public float cd;
    }

    // Data
    public ZMNetworkManager zmNetworkManager;
    /// <summary>
    /// Indexed by the numbers passed to SetMessage; an index at or past the end only logs a
    /// warning.
    /// </summary>
    public DialogInfo[] dialogs;
    public Animator msgAnim;
    public Text msgText;
    public RectTransform msgIconTF;
    public AudioSource audioSource;
    public AudioClip pressBtnASFX;
    public AudioClip pressBtnBSFX;
    public AudioClip nextBtnSFX;
    public AudioClip enterLobbySFX;
    public AudioClip enterLoadingSFX;
    public AudioClip resolutionSFX;
    public AudioClip roomerSFX;
    public AudioClip exchangeSFX;
    public AudioClip shoppingSFX;
    public AudioClip errorSFX;
    /// <summary>
    /// Name of the bool parameter used for msgAnim, loginModuleAnim and roomerAmtAnim alike, so
    /// each of those animators needs a parameter of this name.
    /// </summary>
    public string msgAnimParamText;

    // Login panel
    [Header("Login Panel Configs")]
    public GameObject loginPanel;
    public Animator loginModuleAnim;
    public InputField inputAccount;
    public InputField inputPassword;
    public Button loginBtn;

    // Lobby panel
    [Header("Lobby Panel Configs")]
    public DisplayInfo[] displayCrafts;
    public PurchasePanel[] purchasePanelsForAmmo;
    public GameObject lobbyPanel;
    public GameObject craftDisplay;
    public GameObject lockedPanel;
    public GameObject ammoDisplayPanel;
    public RectTransform ptPanelTrans;
    public RectTransform xpPanelTrans;
    public Animator roomerAmtAnim;
    public Button previousBtn;
    public Button nextBtn;
    public Button battleBtn;
    public Button ammoDisplayBtn;
    public Button mainBtn;
    public Button logoutBtn;
    public Text mainBtnText;
    public Text displayName;
    public Text roomerAmtText;
    public Text ptText;
    public Text xpText;
    public Text ptGainText;
    public Text xpGainText;
    public Slider dpsSlider;
    public Slider accSlider;
    public Slider magSlider;
    public Slider cdSlider;
    public Color gainTextColor;
    public Color payTextColor;
    public PurchasePanel purchasePanelForAircraft;
    /// <summary>
    /// readyText and unreadyText also hold the lobby state: SetRoom writes one of them into the
    /// main button label, and ClickMain compares the label with them to pick an action.
    /// </summary>
    public string readyText;
    public string unreadyText;
    /// <summary>
    /// Format string that receives the room's player count as {0} and maxRoomPlayers as {1}.
    /// </summary>
    public string roomerText;

    // Loading panel
    [Header("Loading Panel Configs")]
    public GameObject loadingPanel;
    public Slider loadingBar;
    /// <summary>
    /// Smoothing time passed to Mathf.SmoothDamp for the loading bar.
    /// </summary>
    public float progressSmoothTime;

    // Messager
    [Header("Messager Configs")]
    public Messager messager;
    private ResolutionManager resolutionManager;
    private AsyncOperation loadingAsyncOperation;
    /// <summary>
    /// Velocity that SmoothDamp carries from one frame to the next.
    /// </summary>
    private float progressSmoothVelocity;
    /// <summary>
    /// Set once SendBattleLoadReady has been sent; only Start sets it back to false, so this
    /// component sends the ready message at most once.
    /// </summary>
    private bool isLoadingCompleted;

    // Instance
    public static LoginUIManager instance;

    // Property
    public AsyncOperation LoadingAsyncOperation
    {
        // Set by outside code when a scene load starts; UpdateLoadingUI does nothing while it is
        // null.
        get { return loadingAsyncOperation; }
        set { loadingAsyncOperation = value; }
    }

    public ZMNetworkManager ZMNetworkManager { get { return zmNetworkManager; } }

    // Event function
    private void Awake()
    {
        // Other scripts reach this UI through the static instance, so it is set before anything
        // else.
        instance = this;

        // Panels are chosen here only when an earlier manager replaced ours; on a first start the
        // panels stay as the scene set them up.
        if (CheckZMNetworkManagerExist())
        {
            if (zmNetworkManager.IsKickedOff)
            {
                // After a kick-off: show dialog 9, hide loading and lobby, and reopen the login
                // form with emptied fields.
                SetMessage(9);
                SetLoading(false);
                SetLobby(false);
                SetLogin(true, true);
            }
            else
            {
                SetLoading(false);
                SetLobby(true);
            }            
        }
    }

    private void Start()
    {
        // Optional; OnSelectedResolution does nothing without it.
        resolutionManager = GetComponent<ResolutionManager>();
        isLoadingCompleted = false;
    }

    private void Update()
    {
        UpdateLoadingUI();
    }

    // Update functions
    private void UpdateLoadingUI()
    {
        if (loadingAsyncOperation == null || loadingAsyncOperation.isDone)
            return;

        // Unity reports a scene load's progress as 0.9 until the scene activates, so reaching 0.9
        // counts as loaded here and the bar's target becomes 1.
        bool isDone = loadingAsyncOperation.progress >= 0.9f;

        // Example: progress 0.45 eases the bar toward 0.45; progress 0.9 eases it toward 1 over
        // roughly progressSmoothTime seconds.
        loadingBar.value = Mathf.SmoothDamp(loadingBar.value, isDone ? 1f : loadingAsyncOperation.progress, ref progressSmoothVelocity, progressSmoothTime);

        if(isDone && !isLoadingCompleted)
        {
            zmNetworkManager.SendBattleLoadReady();
            isLoadingCompleted = true;
        }
    }

    public void ClickLogin()
    {
        // Sends the typed account and password unchanged; the button sound plays only when the
        // request could be sent.
        if (zmNetworkManager != null && inputAccount != null && inputPassword != null)
        {
            zmNetworkManager.SendLogin(inputAccount.text, inputPassword.text);
            PlayAudio(pressBtnASFX);
        }  
    }

    public void ClickPrevious()
    {
        // The index is kept in range only because SetDisplay disables the previous button at
        // character 0.
        if(zmNetworkManager != null)
            zmNetworkManager.SetLocalCharacter(zmNetworkManager.GetLocalCharacter() - 1);
        SetDisplay();
        PlayAudio(nextBtnSFX);
    }

    public void ClickNext()
    {
        // The index is kept in range only because SetDisplay disables the next button at the last
        // displayCrafts entry.
        if (zmNetworkManager != null)
            zmNetworkManager.SetLocalCharacter(zmNetworkManager.GetLocalCharacter() + 1);
        SetDisplay();
        PlayAudio(nextBtnSFX);
    }

    public void ClickBattle()
    {
        // The battle button is shown only while SetRoom reports a single player in the room.
        if (zmNetworkManager != null)
            zmNetworkManager.SendBattle();
        PlayAudio(pressBtnBSFX);
    }

    public void ClickAmmoDisplay()
    {
        SetAmmoDisplay(true);
        PlayAudio(pressBtnASFX);
    }

    public void ClickCloseAmmoDisplay()
    {
        SetAmmoDisplay(false);
        PlayAudio(pressBtnBSFX);
    }

    public void ClickMain()
    {
        // The label decides the action: readyText starts matching and shows dialog 6, unreadyText
        // cancels matching and shows dialog 7, and any other label does nothing.
        if (mainBtnText.text.Equals(readyText))
        {
            if (zmNetworkManager != null)
            {
                zmNetworkManager.SendMatching();
                SetMessage(6);
                PlayAudio(pressBtnASFX);
            }
        }
        else if(mainBtnText.text.Equals(unreadyText))
        {
            if (zmNetworkManager != null)
                zmNetworkManager.SendUnmatching();
            SetMessage(7);
            PlayAudio(pressBtnBSFX);
        }
    }

    public void ClickLogout()
    {
        if (zmNetworkManager != null)
        {
            // This only opens a warning; the logout request itself is sent by SetMessagerActivity
            // for LOGOUT_WARNING. The three -1 values mean no purchase index.
            messager.SetMessager(MessagerType.LOGOUT_WARNING, messager.messagerTexts[2], messager.messagerTexts[3], -1, -1, -1);
            PlayAudio(pressBtnASFX);
        }
    }

    public void OnSelectedResolution()
    {
        if (resolutionManager != null)
        {
            resolutionManager.SetResolution();
            PlayAudio(resolutionSFX);
        }
    }

    // Functions to check the ZMNetworkManager
    bool CheckZMNetworkManagerExist()
    {
        // Returns true only when a tagged ZMNetwork object holds a ZMNetworkManager other than
        // ours. Ours is then destroyed and the first such manager is adopted. With zero or one
        // tagged object nothing changes.
        bool isReplaced = false;

        GameObject[] zmNetworkObjs = GameObject.FindGameObjectsWithTag("ZMNetwork");
        if (zmNetworkObjs.Length == 1)
            return isReplaced;

        for (int i = 0; i < zmNetworkObjs.Length; i++)
        {
            ZMNetworkManager existingManager = zmNetworkObjs[i].GetComponent<ZMNetworkManager>();
            if (existingManager == null)
                continue;
            if (existingManager == zmNetworkManager)
                continue;
            Destroy(zmNetworkManager.gameObject);
            zmNetworkManager = existingManager;
            isReplaced = true;
            break;
        }

        return isReplaced;
    }

    // An access function to control the message animation
    public void SetMessage(int i)
    {
        // Example: a dialog with duration 3 and posX 120 shows its text, places the icon at x 120
        // and hides after 3 seconds. With duration 0 it stays up until SetMessageOut or MessageOut
        // runs.
        if(i >= dialogs.Length)
        {
            Debug.LogWarning("Out of Dialog!");
            return;
        }
        
        msgAnim.SetBool(msgAnimParamText, true);
        msgText.text = dialogs[i].text;
        msgIconTF.gameObject.SetActive(dialogs[i].posX > 0);
        // Only x changes; the icon keeps its current y.
        Vector2 temp = Vector2.zero;
        temp.Set(dialogs[i].posX, msgIconTF.anchoredPosition.y);
        msgIconTF.anchoredPosition = temp;

        if (dialogs[i].duration > 0)
        {
            SetMessageOut(dialogs[i].duration);
        }
    }

    // An access function to control the message animation
    public void SetMessageOut(float delay)
    {
        // A pending hide is cancelled first, so only the latest delay counts.
        if (IsInvoking("MessageOut"))
            CancelInvoke("MessageOut");
        Invoke("MessageOut", delay);
    }

    // A function to out the message
    void MessageOut()
    {
        // Cancels a hide that is still queued, so an early call is not followed by a second one.
        if (IsInvoking("MessageOut"))
            CancelInvoke("MessageOut");
        msgAnim.SetBool(msgAnimParamText, false);
    }

    // An access function to control the login module
    public void SetLogin(bool isShow, bool isClearText = false)
    {
        // The animator flag is cleared before the panel is deactivated and raised after it is
        // activated, so the panel is active at each change.
        if(!isShow)
            loginModuleAnim.SetBool(msgAnimParamText, isShow);
        loginPanel.SetActive(isShow);
        if (isShow)
            loginModuleAnim.SetBool(msgAnimParamText, isShow);
        inputAccount.interactable = isShow;
        inputPassword.interactable = isShow;
        loginBtn.interactable = isShow;

        // Clearing is optional; Awake asks for it after a kick-off.
        if (isClearText)
        {
            inputAccount.text = string.Empty;
            inputPassword.text = string.Empty;
        }      
    }

    // An access function to control lobby module
    public void SetLobby(bool isShow)
    {
        // Hiding first leaves the room state, which puts readyText back on the main button and
        // hides the battle button.
        if (!isShow)
            SetRoom(false, 0);
        lobbyPanel.SetActive(isShow);
        craftDisplay.SetActive(isShow);
        if (isShow)
        {
            SetDisplay();
            SetResources();
            PlayAudio(enterLobbySFX);
        }
        else
        {
            // SetDisplay may have shown these for the current aircraft, so they are hidden along
            // with the lobby.
            lockedPanel.SetActive(false);
            purchasePanelForAircraft.gameObject.SetActive(false);
        }
    }

    // A function to display current aircraft
    public void SetDisplay()
    {
        if (zmNetworkManager == null)
            return;

        int currentCharacter = zmNetworkManager.GetLocalCharacter();
        for (int i = 0; i < displayCrafts.Length; i++)
        {
            // Only the current character's model stays active.
            displayCrafts[i].displayCraft.SetActive(i == currentCharacter);
            if (i == currentCharacter)
            {
                displayName.text = displayCrafts[i].name;
                dpsSlider.value = displayCrafts[i].dps;
                accSlider.value = displayCrafts[i].acc;
                magSlider.value = displayCrafts[i].mag;
                cdSlider.value = displayCrafts[i].cd;

                // A character with no pricing entry keeps the locked panel, purchase panel and
                // main button as they were.
                if(i < zmNetworkManager.aircraftPricings.Length)
                {
                    // Both prices at zero mark an aircraft that cannot be bought: it is shown
                    // locked and cannot be readied.
                    if(zmNetworkManager.aircraftPricings[i].exchangePrice == 0 && zmNetworkManager.aircraftPricings[i].currencyPrice == 0)
                    {
                        lockedPanel.SetActive(true);
                        purchasePanelForAircraft.gameObject.SetActive(false);
                        mainBtn.interactable = false;
                    }
                    else
                    {
                        bool isPossession = zmNetworkManager.CheckAircraftPossession(currentCharacter);
                        lockedPanel.SetActive(false);
                        purchasePanelForAircraft.gameObject.SetActive(!isPossession);
                        mainBtn.interactable = isPossession;

                        if(!isPossession)
                        {
                            // A positive currency price takes precedence over the exchange price.
                            // Example: currencyPrice 0 and exchangePrice 500 shows 500 in the pt
                            // color; currencyPrice 30 shows 30 in the xp color.
                            bool isCurrency = zmNetworkManager.aircraftPricings[i].currencyPrice > 0;
                            purchasePanelForAircraft.SetPurchasePanelForAircraft(currentCharacter, !isCurrency?zmNetworkManager.aircraftPricings[i].exchangePrice:zmNetworkManager.aircraftPricings[i].currencyPrice, isCurrency, !isCurrency?ptText.color:xpText.color);
                        }
                    }
                }
            }
        }
        // Navigation stops at the first and last display entries.
        previousBtn.interactable = (currentCharacter != 0);
        nextBtn.interactable = (currentCharacter != displayCrafts.Length - 1);
    }

    public void SetAmmoDisplay(bool isShow)
    {
        if (zmNetworkManager == null)
            return;

        // The panel is turned off first and, when showing, refilled and turned back on, so a show
        // call also refreshes a panel that is already open.
        if (ammoDisplayPanel.activeSelf)
            ammoDisplayPanel.SetActive(false);
        if (isShow)
        {
            for (int i = 0; i < purchasePanelsForAmmo.Length; i++)
            {
                // Panels that have no matching pricing entry are left as they were.
                if (i >= zmNetworkManager.ammoPricings.Length)
                    continue;
                bool isPossession = zmNetworkManager.CheckAmmoPossession(i);
                bool isOutfit = zmNetworkManager.CheckAmmoOutfitted(i);
                bool isCurrency = zmNetworkManager.ammoPricings[i].currencyPrice > 0;
                purchasePanelsForAmmo[i].SetPurchasePanelForAmmo(i, zmNetworkManager.ammoPricings[i].name, !isCurrency ? zmNetworkManager.ammoPricings[i].exchangePrice : zmNetworkManager.ammoPricings[i].currencyPrice, isCurrency, !isCurrency ? ptText.color : xpText.color, isPossession, isOutfit);
            }
            ammoDisplayPanel.SetActive(true);
        }
    }

    // 유저가 Ready를 누르고 난 뒤 다른 유저가 들어오기를 기다릴 때 나오는 UI
    public void SetRoom(bool isShow, int amt)
    {
        // amt is the number of players in the room. While waiting, logout, aircraft navigation and
        // the ammo panel are locked.
        if (zmNetworkManager == null)
            return;

        roomerAmtAnim.SetBool(msgAnimParamText, isShow);

        if (isShow)
        {
            roomerAmtText.text = string.Format(roomerText, amt, zmNetworkManager.maxRoomPlayers);
            mainBtnText.text = unreadyText;
            logoutBtn.interactable = false;
            previousBtn.interactable = false;
            nextBtn.interactable = false;
            ammoDisplayBtn.interactable = false;
            // The battle button appears when amt is 1, meaning this player is alone; leaving the
            // room hides it.
            if (amt == 1 && !battleBtn.gameObject.activeSelf)
                battleBtn.gameObject.SetActive(true);
            PlayAudio(roomerSFX);
        }
        else
        {
            mainBtnText.text = readyText;
            logoutBtn.interactable = true;
            int currentCharacter = zmNetworkManager.GetLocalCharacter();
            // Navigation comes back with the same end checks that SetDisplay uses.
            previousBtn.interactable = (currentCharacter != 0);
            nextBtn.interactable = (currentCharacter != displayCrafts.Length - 1);
            ammoDisplayBtn.interactable = true;
            if (battleBtn.gameObject.activeSelf)
                battleBtn.gameObject.SetActive(false);
        }
    }

    // An access function to control the loading module
    public void SetLoading(bool isShow)
    {
        loadingPanel.SetActive(isShow);
        if (isShow)
            PlayAudio(enterLoadingSFX);
    }

    private void PlayAudio(AudioClip ac)
    {
        // One shared AudioSource: a new clip stops the one playing and replaces it. Without an
        // audioSource every sound call does nothing.
        if (audioSource == null)
            return;
        if (audioSource.isPlaying)
            audioSource.Stop();
        audioSource.clip = ac;
        audioSource.Play();
    }

    public void PlayAudio(int type)
    {
        // Number-based entry for callers outside this class: 1 and 2 are the two button sounds, 3
        // exchange, 4 shopping, 5 error; any other number logs a warning.
        switch (type)
        {
            case 1:
                PlayAudio(pressBtnASFX);
                break;
            case 2:
                PlayAudio(pressBtnBSFX);
                break;
            case 3:
                PlayAudio(exchangeSFX);
                break;
            case 4:
                PlayAudio(shoppingSFX);
                break;
            case 5:
                PlayAudio(errorSFX);
                break;
            default:
                Debug.LogWarning("No audio clip found!");
                break;
        }
    }

    public void SetResources()
    {
        if (zmNetworkManager == null)
            return;

        // pt shows the exchange amount and xp shows the currency amount.
        ptText.text = zmNetworkManager.CurExchange.ToString();
        xpText.text = zmNetworkManager.CurCurrency.ToString();

        Vector2 temp = Vector2.zero;
        // Each panel's width is set to its text's preferred width, and its height is kept.
        temp.Set(ptText.preferredWidth, ptPanelTrans.sizeDelta.y);
        ptPanelTrans.sizeDelta = temp;
        temp = Vector2.zero;
        temp.Set(xpText.preferredWidth, xpPanelTrans.sizeDelta.y);
        xpPanelTrans.sizeDelta = temp;

        // Switching the panels off and back on runs their OnDisable and OnEnable handlers again
        // after the resize.
        ptPanelTrans.gameObject.SetActive(false);
        xpPanelTrans.gameObject.SetActive(false);
        ptPanelTrans.gameObject.SetActive(true);
        xpPanelTrans.gameObject.SetActive(true);

        // Example: GainExchange 50 shows +50 in gainTextColor, -200 shows -200 in payTextColor,
        // and 0 clears the text.
        if (zmNetworkManager.GainExchange > 0)
        {
            ptGainText.text = "+" + zmNetworkManager.GainExchange;
            ptGainText.color = gainTextColor;
        }
        else if(zmNetworkManager.GainExchange < 0)
        {
            ptGainText.text = zmNetworkManager.GainExchange.ToString();
            ptGainText.color = payTextColor;
        }
        else
            ptGainText.text = string.Empty;
        // Reset after display, so a gain appears only on the next refresh.
        zmNetworkManager.GainExchange = 0;

        if (zmNetworkManager.GainCurrency > 0)
        {
            xpGainText.text = "+" + zmNetworkManager.GainCurrency;
            xpGainText.color = gainTextColor;
        }
        else if (zmNetworkManager.GainCurrency < 0)
        {
            xpGainText.text = zmNetworkManager.GainCurrency.ToString();
            xpGainText.color = payTextColor;
        }
        else
            xpGainText.text = string.Empty;
        zmNetworkManager.GainCurrency = 0;
    }

    public void SetAmmoPurchaseForMessager(int index)
    {
        if (index < zmNetworkManager.ammoPricings.Length)
        {
            // Non-positive prices are left out, and " or " appears only when both prices are set.
            // Example: currencyPrice 100 and exchangePrice 500 give 100xp or 500pt; 0 and 500 give
            // 500pt.
            string currencyText = zmNetworkManager.ammoPricings[index].currencyPrice <= 0 ? string.Empty : zmNetworkManager.ammoPricings[index].currencyPrice + "xp";
            string andText = zmNetworkManager.ammoPricings[index].currencyPrice <= 0 || zmNetworkManager.ammoPricings[index].exchangePrice <= 0 ? string.Empty : " or ";
            string exchangeText = zmNetworkManager.ammoPricings[index].exchangePrice <= 0 ? string.Empty : zmNetworkManager.ammoPricings[index].exchangePrice + "pt";
            string priceText = currencyText + andText + exchangeText;

            // The title is messagerTexts[0] followed by the ammo name; the index goes in the first
            // of the messager's three index slots.
            messager.SetMessager(MessagerType.PURCHASE_AMMO, messager.messagerTexts[0] + zmNetworkManager.ammoPricings[index].name, string.Format(messager.messagerTexts[1], priceText), index, -1, -1);
        }
    }

    public void SetAircraftPurchaseForMessager(int index)
    {
        if (index < zmNetworkManager.aircraftPricings.Length)
        {
            // Same price line as the ammo version, but the title is only the aircraft name and the
            // index goes in the second slot.
            string currencyText = zmNetworkManager.aircraftPricings[index].currencyPrice <= 0 ? string.Empty : zmNetworkManager.aircraftPricings[index].currencyPrice + "xp";
            string andText = zmNetworkManager.aircraftPricings[index].currencyPrice <= 0 || zmNetworkManager.aircraftPricings[index].exchangePrice <= 0 ? string.Empty : " or ";
            string exchangeText = zmNetworkManager.aircraftPricings[index].exchangePrice <= 0 ? string.Empty : zmNetworkManager.aircraftPricings[index].exchangePrice + "pt";
            string priceText = currencyText + andText + exchangeText;

            messager.SetMessager(MessagerType.PURCHASE_AIRCRAFT, zmNetworkManager.aircraftPricings[index].name, string.Format(messager.messagerTexts[1], priceText), -1, index, -1);
        }
    }
     
    public void SetMessagerActivity(MessagerType type, int ammoPurchaseIndex, int aircraftPurchaseIndex, int ammoSlotPurchaseIndex)
    {
        // Turns a messager type into its request: shopping category 1 is ammo, 2 aircraft and 3
        // ammo slot, each sent with its own index; DEFAULT sends nothing.
        switch(type)
        {
            case MessagerType.DEFAULT:
                break;
            case MessagerType.PURCHASE_AMMO:
                zmNetworkManager.SendShopping(1, ammoPurchaseIndex);
                break;
            case MessagerType.PURCHASE_AIRCRAFT:
                zmNetworkManager.SendShopping(2, aircraftPurchaseIndex);
                break;
            case MessagerType.PURCHASE_SLOT:
                zmNetworkManager.SendShopping(3, ammoSlotPurchaseIndex);
                break;
            case MessagerType.LOGOUT_WARNING:
                zmNetworkManager.SendLogout();
                break;
        }
    }

    public void CloseMessagerActivity()
    {
        messager.CloseMessager();
    }

    public void SetAmmoOutfitTo(int index)
    {
        zmNetworkManager.SetAmmoOutfit(index);
    }

    public bool CheckSetAmmoSlotPurchaseForMessager()
    {
        // Offers slot CurAmmoSlot only when no offer is flagged yet, the outfitted count has
        // reached CurAmmoSlot, and that slot has a pricing entry. Example: CurAmmoSlot 2, 2
        // outfitted and 3 slot prices offers ammoSlotPricings[2]; with only 1 outfitted it returns
        // false.
        int ammoSlot = zmNetworkManager.CurAmmoSlot;
        if (zmNetworkManager.IsAmmoSlotPurchaseMessager || zmNetworkManager.GetAmmoOutfittedAmount() < ammoSlot ||  ammoSlot >= zmNetworkManager.ammoSlotPricings.Length)
            return false;
        string currencyText = zmNetworkManager.ammoSlotPricings[ammoSlot].currencyPrice <= 0 ? string.Empty : zmNetworkManager.ammoSlotPricings[ammoSlot].currencyPrice + "xp";
        string andText = zmNetworkManager.ammoSlotPricings[ammoSlot].currencyPrice <= 0 || zmNetworkManager.ammoSlotPricings[ammoSlot].exchangePrice <= 0 ? string.Empty : " or ";
        string exchangeText = zmNetworkManager.ammoSlotPricings[ammoSlot].exchangePrice <= 0 ? string.Empty : zmNetworkManager.ammoSlotPricings[ammoSlot].exchangePrice + "pt";
        string priceText = currencyText + andText + exchangeText;
        messager.SetMessager(MessagerType.PURCHASE_SLOT, zmNetworkManager.ammoSlotPricings[ammoSlot].name, string.Format(messager.messagerTexts[1], priceText), -1, -1, ammoSlot);
        // The flag keeps the offer from showing again until IsAmmoSlotPurchaseMessager is set back
        // to false.
        zmNetworkManager.IsAmmoSlotPurchaseMessager = true;
        return true;
    }

    public void SetAmmoAutoOutfit(int autoOutfitIndex)
    {
        // Refreshes one ammo panel the same way SetAmmoDisplay does, then marks it for
        // auto-outfit; the index must also lie within ammoPricings.
        if (autoOutfitIndex >= purchasePanelsForAmmo.Length)
            return;
        bool isPossession = zmNetworkManager.CheckAmmoPossession(autoOutfitIndex);
        bool isOutfit = zmNetworkManager.CheckAmmoOutfitted(autoOutfitIndex);
        bool isCurrency = zmNetworkManager.ammoPricings[autoOutfitIndex].currencyPrice > 0;
        purchasePanelsForAmmo[autoOutfitIndex].SetPurchasePanelForAmmo(autoOutfitIndex, zmNetworkManager.ammoPricings[autoOutfitIndex].name, !isCurrency ? zmNetworkManager.ammoPricings[autoOutfitIndex].exchangePrice : zmNetworkManager.ammoPricings[autoOutfitIndex].currencyPrice, isCurrency, !isCurrency ? ptText.color : xpText.color, isPossession, isOutfit);
        purchasePanelsForAmmo[autoOutfitIndex].SetAutoOutfit();
    }
}

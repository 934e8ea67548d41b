/*
 * Builds the lobby scene from code, filling in what would be inspector values. It creates the
 * network manager first, then one LoginManager root that holds the login, chat, resolution and
 * audio managers, and hangs every panel, label and button under that root. Every UI object comes
 * from Node, so each has a RectTransform and sits on the UI layer. The login, lobby, loading, ammo
 * display and Messager panels start inactive. The control names here are the names the typed
 * commands look up with GameObject.Find, which finds only active objects, so renaming a control or
 * hiding its parent changes which commands work.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>Scene 0, the lobby: the network manager, the login and lobby UI with their managers, the Messager and the purchase panels.</summary>
public static class LobbyScene
{
    /// <summary>
    /// Index 5 of Game.LayerNames, the "UI" layer; Node puts every object it makes on this layer.
    /// </summary>
    private const int UiLayer = 5;

    public static void Build(Settings settings)
    {
        // Built first because its ammoPricings length sizes the ammo panels further down, and the
        // login manager keeps a reference to it.
        ZMNetworkManager network = Network(settings);

        // A null parent makes this a scene root; the four managers share this object, and its
        // transform is the parent of the rest of the UI.
        GameObject manager = Node("LoginManager", null);
        LoginUIManager login = manager.AddComponent<LoginUIManager>();
        ChatManager chat = manager.AddComponent<ChatManager>();
        ResolutionManager resolution = manager.AddComponent<ResolutionManager>();
        AudioManager music = manager.AddComponent<AudioManager>();
        Transform root = manager.transform;

        login.zmNetworkManager = network;
        login.audioSource = Source(manager, false);
        // Each clip from Clip is silent, mono and half a second long: 22050 samples at 44100 Hz.
        login.pressBtnASFX = Clip("PressA");
        login.pressBtnBSFX = Clip("PressB");
        login.nextBtnSFX = Clip("Next");
        login.enterLobbySFX = Clip("EnterLobby");
        login.enterLoadingSFX = Clip("EnterLoading");
        login.resolutionSFX = Clip("Resolution");
        login.roomerSFX = Clip("Roomer");
        login.exchangeSFX = Clip("Exchange");
        login.shoppingSFX = Clip("Shopping");
        login.errorSFX = Clip("Error");
        // Commands.Look reads this Animator bool on each animated object, and while it is false it
        // skips that object and all its children.
        login.msgAnimParamText = "isShow";
        // Each entry holds a text, its shown seconds and an icon x; the waiting messages have
        // duration 0 with the icon at 160, and the results last 2 or 3 seconds with the icon at 0.
        login.dialogs = new[]
        {
            Dialog("Connecting to the server...", 0f, 160f),
            Dialog("Logging in...", 0f, 160f),
            Dialog("Please enter an account and a password", 2f, 0f),
            Dialog("A new account is registered", 2f, 0f),
            Dialog("Wrong password", 2f, 0f),
            Dialog("This account was logged in elsewhere: log in again", 3f, 0f),
            Dialog("Matching...", 0f, 160f),
            Dialog("Leaving the room...", 0f, 160f),
            Dialog("Logging out...", 0f, 160f),
            Dialog("Your account was logged in from another device", 3f, 0f),
            Dialog("Not enough funds", 2f, 0f),
            Dialog("You already own it", 2f, 0f),
        };

        GameObject box = Node("MessageBox", root);
        login.msgAnim = box.AddComponent<Animator>();
        login.msgText = Label("msgText", box.transform);
        // The cast holds because Node always creates its object with a RectTransform; the icon
        // starts hidden.
        login.msgIconTF = (RectTransform)Add<RawImage>("msgIcon", box.transform, false).transform;

        // Login panel: hidden until connected.
        login.loginPanel = Node("LoginPanel", root, false);
        GameObject module = Node("LoginModule", login.loginPanel.transform);
        login.loginModuleAnim = module.AddComponent<Animator>();
        login.inputAccount = Add<InputField>("AccountInput", module.transform);
        login.inputPassword = Add<InputField>("PasswordInput", module.transform);
        // The "login" command fills AccountInput and PasswordInput and then clicks this button,
        // finding all three by these names.
        login.loginBtn = Press("LoginButton", module.transform, login.ClickLogin);

        // The aircraft on show: a blank 3D object each.
        login.craftDisplay = new GameObject("CraftDisplay");
        // A plain GameObject, so it has no RectTransform and stays on the default layer; it and
        // each craft under it start inactive.
        login.craftDisplay.SetActive(false);
        // Four crafts with dps, acc, mag and cd values, using the same names in the same order as
        // aircraftPricings in Network.
        login.displayCrafts = new[]
        {
            Craft(login.craftDisplay.transform, "Hornet", 0.5f, 0.6f, 0.5f, 0.4f),
            Craft(login.craftDisplay.transform, "Falcon", 0.7f, 0.5f, 0.4f, 0.6f),
            Craft(login.craftDisplay.transform, "Raptor", 0.6f, 0.8f, 0.7f, 0.5f),
            Craft(login.craftDisplay.transform, "Phantom", 0.9f, 0.9f, 0.9f, 0.9f),
        };

        // Lobby panel: hidden until logged in.
        login.lobbyPanel = Node("LobbyPanel", root, false);
        Transform lobby = login.lobbyPanel.transform;
        login.displayName = Label("displayName", lobby);
        login.dpsSlider = Add<Slider>("dpsSlider", lobby);
        login.accSlider = Add<Slider>("accSlider", lobby);
        login.magSlider = Add<Slider>("magSlider", lobby);
        login.cdSlider = Add<Slider>("cdSlider", lobby);
        login.previousBtn = Press("PreviousButton", lobby, login.ClickPrevious);
        login.nextBtn = Press("NextButton", lobby, login.ClickNext);
        login.lockedPanel = Node("LockedPanel", lobby, false);
        Label("lockedText", login.lockedPanel.transform, "Locked");
        // Purchase takes no active flag, so the panel is hidden on the next line; while it is
        // hidden, "buycraft" cannot find it and is reported as unavailable.
        login.purchasePanelForAircraft = Purchase("CraftPurchasePanel", lobby, login, false);
        login.purchasePanelForAircraft.gameObject.SetActive(false);

        login.ptPanelTrans = (RectTransform)Node("PtPanel", lobby).transform;
        login.ptText = Label("ptText", login.ptPanelTrans);
        login.ptText.color = new Color(0.3f, 0.8f, 1f);
        login.ptGainText = Label("ptGainText", login.ptPanelTrans);
        login.xpPanelTrans = (RectTransform)Node("XpPanel", lobby).transform;
        login.xpText = Label("xpText", login.xpPanelTrans);
        login.xpText.color = new Color(1f, 0.8f, 0.2f);
        login.xpGainText = Label("xpGainText", login.xpPanelTrans);
        login.gainTextColor = Color.green;
        login.payTextColor = Color.red;

        // The "ready" command clicks this button; its label starts as readyText.
        login.mainBtn = Press("MainButton", lobby, login.ClickMain);
        login.readyText = "Ready";
        login.unreadyText = "Unready";
        login.mainBtnText = Label("mainBtnText", login.mainBtn.transform, login.readyText);
        // Created inactive, so "battle" fails until something shows this button.
        login.battleBtn = Press("BattleButton", lobby, login.ClickBattle, false);
        GameObject roomer = Node("RoomerPanel", lobby);
        login.roomerAmtAnim = roomer.AddComponent<Animator>();
        login.roomerAmtText = Label("roomerAmtText", roomer.transform);
        // A composite format with two slots; for example, string.Format with 1 and 2 gives "1/2".
        login.roomerText = "{0}/{1}";
        login.logoutBtn = Press("LogoutButton", lobby, login.ClickLogout);

        // Ammo display: the ten ammo purchase panels.
        login.ammoDisplayBtn = Press("AmmoButton", lobby, login.ClickAmmoDisplay);
        // The close button and the ammo panels sit under this hidden panel, so "close" and "buy"
        // work only while it is shown.
        login.ammoDisplayPanel = Node("AmmoDisplayPanel", lobby, false);
        Press("CloseAmmoButton", login.ammoDisplayPanel.transform, login.ClickCloseAmmoDisplay);
        // One panel per ammo price, named by letter from A: with ten prices they are AmmoPanelA to
        // AmmoPanelJ, the names that Commands.AmmoLetter builds from 0..9 or from a letter.
        login.purchasePanelsForAmmo = new PurchasePanel[network.ammoPricings.Length];
        for (int i = 0; i < login.purchasePanelsForAmmo.Length; i++)
            login.purchasePanelsForAmmo[i] = Purchase("AmmoPanel" + (char)('A' + i), login.ammoDisplayPanel.transform, login, true);

        // Exchange points: N typed, then the button.
        InputField exchange = Add<InputField>("ExchangeInput", lobby);
        // The typed text is read at click time, and text that does not parse as an int sends
        // nothing.
        Press("ExchangeButton", lobby, () =>
        {
            int gain;
            if (int.TryParse(exchange.text, out gain))
                login.ZMNetworkManager.SendExchange(gain);
        });

        // Chat: a view with its content, the input, the item prefab.
        GameObject view = Node("ChatView", lobby);
        ((RectTransform)view.transform).sizeDelta = new Vector2(400f, 200f);
        chat.chatViewTrans = view.transform;
        chat.chatContentTrans = Node("ChatContent", view.transform).transform;
        ((RectTransform)chat.chatContentTrans).sizeDelta = new Vector2(400f, 0f);
        chat.chatInputField = Add<InputField>("ChatInput", lobby);
        // Ending an edit of the chat input hands the text to ChatManager.OnChatEndEdit.
        chat.chatInputField.onEndEdit.AddListener(chat.OnChatEndEdit);
        // The chat item is built as a root object and then handed to the engine as a prefab, which
        // is stored as chatItemInstance.
        chat.chatItemInstance = ChatItemPrefab();
        chat.interval = 1f;
        chat.smoothTm = 0.1f;
        chat.maxSpeed = 2000f;
        chat.smoothDuration = 0.5f;

        // Loading panel.
        login.loadingPanel = Node("LoadingPanel", root, false);
        Label("loadingText", login.loadingPanel.transform, "Loading...");
        login.loadingBar = Add<Slider>("loadingBar", login.loadingPanel.transform);
        login.progressSmoothTime = 0.1f;

        // Messager: the confirm dialog.
        Messager messager = Add<Messager>("Messager", root, false);
        // Four texts: a purchase title, a price format with one slot, a logout title and the
        // logout question.
        messager.messagerTexts = new[] { "Purchase ", "Price: {0}", "Log out", "Do you want to log out?" };
        messager.loginUIManager = login;
        messager.messagerTitle = Label("messagerTitle", messager.transform);
        messager.messagerDesc = Label("messagerDesc", messager.transform);
        Press("ConfirmButton", messager.transform, messager.ClickMessagerConfirm);
        Press("CancelButton", messager.transform, messager.ClickMessagerCancel);
        login.messager = messager;

        // Resolution: a dropdown of the resolutions.
        resolution.resolutions = new[] { Size(1280, 720), Size(1920, 1080), Size(960, 540), Size(2560, 1440) };
        resolution.resolutionDropdown = Add<Dropdown>("ResolutionDropdown", root);
        resolution.resolutionDropdown.captionText = Label("resolutionText", resolution.resolutionDropdown.transform);
        List<string> options = new List<string>();
        foreach (ResolutionManager.ResolutionInfo r in resolution.resolutions)
            options.Add(r.width + "x" + r.height);
        resolution.resolutionDropdown.AddOptions(options);
        // Each value change calls OnSelectedResolution, including the wrap-around step of the
        // "resolution" command, which goes from 3 back to 0 with these four options.
        resolution.resolutionDropdown.onValueChanged.AddListener(value => login.OnSelectedResolution());

        // Lobby music.
        music.bgmSource = Source(new GameObject("BGM"), true);
        music.bgmSource.transform.SetParent(root, false);
        music.audioInfos = new[] { Music("LobbyTheme", 0.8f), Music("HangarTheme", 0.6f) };

        // Frame rate and round trip.
        OtherManager other = Add<OtherManager>("OtherManager", root);
        other.fps = Label("fpsText", other.transform);
        other.rtt = Label("rttText", other.transform);
    }

    /// <summary>The network manager with its inspector values: keywords, prices, channels, address, room size and buffers.</summary>
    private static ZMNetworkManager Network(Settings settings)
    {
        // The "quit" command finds this object by the name "ZMNetworkManager", so that name must
        // stay.
        GameObject go = new GameObject("ZMNetworkManager");
        go.tag = "ZMNetwork";
        ZMNetworkManager network = go.AddComponent<ZMNetworkManager>();
        network.accountKey = "_password";
        network.accountCharacter = "_character";
        network.accountCurrency = "_currency";
        network.accountExchange = "_exchange";
        network.accountAmmo = "_ammo";
        network.accountAircraft = "_aircraft";
        network.accountAmmoOutfit = "_outfit";
        network.accountAmmoSlot = "_slot";
        network.localAccountKey = "localAccount";
        network.localPasswordKey = "localPassword";
        network.baseGain = 10;
        // Price(name, xp, pt) stores xp as currencyPrice and pt as exchangePrice, so Ammo C costs
        // 50 and 5; the length of this array, ten, also sets the ammo panel count.
        network.ammoPricings = new[]
        {
            Price("Ammo A", 50, 0), Price("Ammo B", 0, 5), Price("Ammo C", 50, 5), Price("Ammo D", 100, 0), Price("Ammo E", 0, 10),
            Price("Ammo F", 150, 15), Price("Ammo G", 200, 0), Price("Ammo H", 0, 20), Price("Ammo I", 250, 25), Price("Ammo J", 300, 30),
        };
        // The same four names, in the same order, as the display crafts; Phantom has both prices
        // at 0.
        network.aircraftPricings = new[] { Price("Hornet", 100, 0), Price("Falcon", 200, 0), Price("Raptor", 0, 30), Price("Phantom", 0, 0) };
        network.ammoSlotPricings = new[]
        {
            Price("Slot 1", 0, 0), Price("Slot 2", 0, 0), Price("Slot 3", 0, 0),
            Price("Slot 4", 0, 20), Price("Slot 5", 200, 40), Price("Slot 6", 500, 0),
        };
        network.channelInfos = new[]
        {
            Channel(QosType.ReliableSequenced), Channel(QosType.Reliable), Channel(QosType.StateUpdate),
            Channel(QosType.Unreliable), Channel(QosType.ReliableFragmented),
        };
        // Both values come from the command line, with their defaults set in Settings.
        network.serverAddress = settings.ServerAddress;
        network.port = settings.Port;
        network.motionSmoothFactor = 0.1f;
        network.motionLerpFactor = 10f;
        network.maxConnections = 16;
        network.maxRoomPlayers = 2;
        // Buffer sizes of 1, 4, 16 and 64 KiB.
        network.smallBufferSize = 1024;
        network.regularBufferSize = 4096;
        network.moderateBufferSize = 16384;
        network.maximumBufferSize = 65536;
        network.isDebugLogEnabled = true;
        return network;
    }

    /// <summary>A purchase panel: price, icons and name for sale; the outfit mark once owned. The whole panel is its button.</summary>
    private static PurchasePanel Purchase(string name, Transform parent, LoginUIManager login, bool outfit)
    {
        // The Button goes on the panel's own object, and Commands.Click finds it by the panel's
        // name, for example "AmmoPanelC".
        PurchasePanel panel = Add<PurchasePanel>(name, parent);
        Transform t = panel.transform;
        panel.loginUIManager = login;
        panel.purchaseButton = panel.gameObject.AddComponent<Button>();
        panel.purchaseButton.onClick.AddListener(panel.ClickPurchase);
        panel.fillImg = Add<Image>("fill", t);
        panel.purchaseImg = Add<RawImage>("purchaseImg", t);
        panel.purchasePTIcon = Add<RawImage>("ptIcon", t);
        panel.purchaseXpIcon = Add<RawImage>("xpIcon", t);
        panel.purchaseCornerImg = Add<RawImage>("cornerImg", t);
        panel.purchaseText = Label("purchaseText", t, "Buy");
        panel.purchaseAmmoText = Label("nameText", t);
        panel.purchaseCornerText = Label("cornerText", t);
        panel.purchasePriceText = Label("priceText", t);
        // Only the ammo panels get outfit parts; the aircraft panel leaves outfitImg, outfitIcon
        // and outfitText unset.
        if (outfit)
        {
            // The outfit mark starts hidden, and the icon and label under it stay unseen until it
            // is shown.
            panel.outfitImg = Add<RawImage>("outfitImg", t, false);
            panel.outfitIcon = Add<RawImage>("outfitIcon", panel.outfitImg.transform, false);
            panel.outfitText = Label("outfitText", panel.outfitImg.transform);
            panel.outfitDesc = "Equip";
            panel.outfittedDesc = "Equipped";
        }
        return panel;
    }

    private static GameObject ChatItemPrefab()
    {
        // A null parent keeps the item out of the UI tree before AsPrefab turns it into the stored
        // template.
        ChatItem item = Add<ChatItem>("ChatItem", null);
        ((RectTransform)item.transform).sizeDelta = new Vector2(320f, 30f);
        item.text = Label("chatText", item.transform);
        item.layoutElement = item.gameObject.AddComponent<LayoutElement>();
        item.layoutElement.preferredWidth = 300f;
        item.limitWidth = 320f;
        item.limitHeight = 30f;
        item.widthOffset = 20f;
        return UnityEngine.Hosting.Engine.Current.AsPrefab(item.gameObject);
    }

    private static LoginUIManager.DisplayInfo Craft(Transform parent, string name, float dps, float acc, float mag, float cd)
    {
        GameObject craft = new GameObject(name);
        craft.transform.SetParent(parent, false);
        craft.SetActive(false);
        // The craft object is created inactive and paired with its name and stats.
        return new LoginUIManager.DisplayInfo { displayCraft = craft, name = name, dps = dps, acc = acc, mag = mag, cd = cd };
    }

    private static LoginUIManager.DialogInfo Dialog(string text, float duration, float iconX)
    {
        return new LoginUIManager.DialogInfo { text = text, duration = duration, posX = iconX };
    }

    private static ZMNetworkManager.PricingInfo Price(string name, int xp, int pt)
    {
        return new ZMNetworkManager.PricingInfo { name = name, currencyPrice = xp, exchangePrice = pt };
    }

    private static ZMNetworkManager.ChannelInfo Channel(QosType qos)
    {
        return new ZMNetworkManager.ChannelInfo { qosType = qos };
    }

    private static ResolutionManager.ResolutionInfo Size(int width, int height)
    {
        return new ResolutionManager.ResolutionInfo { width = width, height = height };
    }

    private static AudioManager.AudioInfo Music(string name, float volume)
    {
        return new AudioManager.AudioInfo { audioClip = Clip(name), volume = volume };
    }

    private static AudioClip Clip(string name)
    {
        return AudioClip.Create(name, 22050, 1, 44100, false);
    }

    private static AudioSource Source(GameObject go, bool loop)
    {
        AudioSource source = go.AddComponent<AudioSource>();
        // No source plays on its own at start; the caller chooses whether it loops.
        source.playOnAwake = false;
        source.loop = loop;
        return source;
    }

    /// <summary>A UI object on the UI layer, under its parent.</summary>
    private static GameObject Node(string name, Transform parent, bool active = true)
    {
        // Creating the object with typeof(RectTransform) replaces the plain Transform, which the
        // RectTransform casts elsewhere depend on; SetParent with false keeps local values, and a
        // null parent leaves the object at the scene root.
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.layer = UiLayer;
        go.transform.SetParent(parent, false);
        // An inactive node hides its whole subtree, including children added to it later with
        // active set to true.
        go.SetActive(active);
        return go;
    }

    private static T Add<T>(string name, Transform parent, bool active = true) where T : Component
    {
        return Node(name, parent, active).AddComponent<T>();
    }

    private static Text Label(string name, Transform parent, string text = "")
    {
        Text label = Add<Text>(name, parent);
        label.text = text;
        return label;
    }

    private static Button Press(string name, Transform parent, UnityAction onClick, bool active = true)
    {
        Button button = Add<Button>(name, parent, active);
        // Each button gets its single listener at build time; a click from Commands.Click reaches
        // this listener through OnPointerClick when the button is interactable.
        button.onClick.AddListener(onClick);
        return button;
    }
}

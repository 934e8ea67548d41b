using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Networking.Match;

/// <summary>
/// The role is fixed once in StartNetworkTransport; conns is only allocated on the server and
/// players only on the client, so each Msg* handler touches only the table of its own branch.
/// </summary>
public class ZMNetworkManager : MonoBehaviour
{
    /// <summary>
    /// Server-side record for one transport connection slot; an aliveConnectionID of 0 marks a free
    /// slot and a room of -1 marks a connection that is not in any room.
    /// </summary>
    public struct Conn
    {
        /// <summary>
        /// Transport connection ID bound to this slot; AllocateConnection looks for 0 and
        /// GetConnection matches incoming events against this value.
        /// </summary>
        public int aliveConnectionID;
        public string accountID;
        public int character;
        public int currency;
        public int exchange;
        /// <summary>
        /// Possession and outfit strings hold one '0' or '1' character per item index, and are read
        /// with int.Parse on single characters, so they must contain only digits.
        /// </summary>
        public string ammoPossession;
        public string aircraftPossession;
        public string ammoOutfit;
        public int ammoSlot;
        /// <summary>
        /// Room index assigned by MsgMatch; -1 means no room, and every room scan compares against
        /// this value, so free slots never match a real room.
        /// </summary>
        public int room;
        public bool isBattleLoadReady;
        public bool isInBattle;

        /// <summary>
        /// A default Conn has every int at 0, which would put it in room 0; setting -1 here keeps
        /// unused slots out of room counts and broadcasts.
        /// </summary>
        public void InitDefault()
        {
            room = -1;
        }

        public void Init(int connID)
        {
            aliveConnectionID = connID;
        }

        /// <summary>
        /// Save persists the account and then blanks it, so the caller must read any field it still
        /// needs before this call. On logout the connection ID is kept so the slot stays bound to
        /// the live connection and can still receive the reply or log in again; on disconnect it is
        /// zeroed to free the slot.
        /// </summary>
        public void Close(string acharacter, string acurrency, string aexchange, string aammo, string aaircraft, string aoutfit, string aslot, bool isLogout)
        {
            Save(acharacter, acurrency, aexchange, aammo, aaircraft, aoutfit, aslot);

            if (!isLogout)
            {
                aliveConnectionID = 0;
            }
        }

        /// <summary>
        /// Each PlayerPrefs key is the account ID followed by a configured keyword, for example
        /// "bob" + accountCurrency. Keys that are missing get defaults (balances 0, three ammo
        /// items and one aircraft owned, three ammo outfitted, 3 slots), so a new ID is registered
        /// here. The password argument is only stored when no password key exists; an existing
        /// password is never overwritten here.
        /// </summary>
        public void InitAccount(string aid, string apw, string akey, string acharacter, string acurrency, string aexchange, string aammo, string aaircraft, string aoutfit, string aslot)
        {
            if (!PlayerPrefs.HasKey(aid + akey))
            {
                SetPassword(aid + akey, apw);
            }
            if (!PlayerPrefs.HasKey(aid + acharacter))
            {
                PlayerPrefs.SetInt(aid + acharacter, 0);
            }
            if (!PlayerPrefs.HasKey(aid + acurrency))
            {
                PlayerPrefs.SetInt(aid + acurrency, 0);
            }
            if (!PlayerPrefs.HasKey(aid + aexchange))
            {
                PlayerPrefs.SetInt(aid + aexchange, 0);
            }
            if (!PlayerPrefs.HasKey(aid + aammo))
            {
                PlayerPrefs.SetString(aid + aammo, "111");
            }
            if (!PlayerPrefs.HasKey(aid + aaircraft))
            {
                PlayerPrefs.SetString(aid + aaircraft, "1");
            }
            if (!PlayerPrefs.HasKey(aid + aoutfit))
            {
                PlayerPrefs.SetString(aid + aoutfit, "111");
            }
            if (!PlayerPrefs.HasKey(aid + aslot))
            {
                PlayerPrefs.SetInt(aid + aslot, 3);
            }

            // Loading back from PlayerPrefs after the defaults are written means a new and an
            // existing account take the same path into the struct.
            accountID = aid;
            character = PlayerPrefs.GetInt(aid + acharacter);
            currency = PlayerPrefs.GetInt(aid + acurrency);
            exchange = PlayerPrefs.GetInt(aid + aexchange);
            ammoPossession = PlayerPrefs.GetString(aid + aammo);
            aircraftPossession = PlayerPrefs.GetString(aid + aaircraft);
            ammoOutfit = PlayerPrefs.GetString(aid + aoutfit);
            ammoSlot = PlayerPrefs.GetInt(aid + aslot);
            room = -1;
            isBattleLoadReady = false;
            isInBattle = false;
        }

        /// <summary>
        /// Returns at once when no account is bound, so a second Close on an already saved slot
        /// writes nothing.
        /// </summary>
        public void Save(string acharacter, string acurrency, string aexchange, string aammo, string aaircraft, string aoutfit, string aslot)
        {
            if (string.IsNullOrEmpty(accountID))
            {
                return;
            }

            // Only keys that already exist are written; InitAccount created all of them, so for a
            // logged-in slot every field is saved.
            if (PlayerPrefs.HasKey(accountID + acharacter))
            {
                PlayerPrefs.SetInt(accountID + acharacter, character);
            }
            if (PlayerPrefs.HasKey(accountID + acurrency))
            {
                PlayerPrefs.SetInt(accountID + acurrency, currency);
            }
            if (PlayerPrefs.HasKey(accountID + aexchange))
            {
                PlayerPrefs.SetInt(accountID + aexchange, exchange);
            }
            if (PlayerPrefs.HasKey(accountID + aammo))
            {
                PlayerPrefs.SetString(accountID + aammo, ammoPossession);
            }
            if (PlayerPrefs.HasKey(accountID + aaircraft))
            {
                PlayerPrefs.SetString(accountID + aaircraft, aircraftPossession);
            }
            if (PlayerPrefs.HasKey(accountID + aoutfit))
            {
                PlayerPrefs.SetString(accountID + aoutfit, ammoOutfit);
            }
            if (PlayerPrefs.HasKey(accountID + aslot))
            {
                PlayerPrefs.SetInt(accountID + aslot, ammoSlot);
            }
            // PlayerPrefs.Save flushes to disk so the account survives a server crash after this
            // point.
            PlayerPrefs.Save();

            // Clearing the account and room makes the slot invisible to KickOff's account match
            // and to every room scan, even while the connection itself stays alive after a logout.
            accountID = string.Empty;
            character = 0;
            currency = 0;
            exchange = 0;
            ammoPossession = string.Empty;
            aircraftPossession = string.Empty;
            ammoOutfit = string.Empty;
            ammoSlot = 0;
            room = -1;
            isBattleLoadReady = false;
            isInBattle = false;
        }

        // A password is kept as a salted hash, its salt under the same key + "Salt"; one saved in plain before that is hashed at its next login
        private static void SetPassword(string key, string pw)
        {
            // A fresh 16-byte random salt per password means two accounts with the same password
            // get different stored hashes.
            byte[] salt = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
            {
                rng.GetBytes(salt);
            }
            PlayerPrefs.SetString(key + "Salt", Convert.ToBase64String(salt));
            PlayerPrefs.SetString(key, HashPassword(pw, salt));
        }

        /// <summary>
        /// Verification recomputes the hash with the stored salt and compares the Base64 strings.
        /// When no salt key exists, the stored value is compared as given and, on a match, rehashed
        /// through SetPassword, so a later call takes the salted path.
        /// </summary>
        public static bool CheckPassword(string key, string pw)
        {
            if (!PlayerPrefs.HasKey(key + "Salt"))
            {
                if (!string.Equals(PlayerPrefs.GetString(key), pw))
                    return false;
                SetPassword(key, pw);
                return true;
            }
            return string.Equals(PlayerPrefs.GetString(key), HashPassword(pw, Convert.FromBase64String(PlayerPrefs.GetString(key + "Salt"))));
        }

        private static string HashPassword(string pw, byte[] salt)
        {
            // PBKDF2 with HMAC-SHA-256 and 10000 iterations; the 32 derived bytes become a
            // 44-character Base64 string.
            using (Rfc2898DeriveBytes kdf = new Rfc2898DeriveBytes(pw, salt, 10000, HashAlgorithmName.SHA256))
            {
                return Convert.ToBase64String(kdf.GetBytes(32));
            }
        }

        /// <summary>
        /// Pads with '0' until the index exists, then overwrites that character with '1'. Example:
        /// "111" with index 5 becomes "111000" and then "111001"; an index already inside the
        /// string only flips that one character.
        /// </summary>
        public void SetAmmoPossession(int index)
        {
            while(index >= ammoPossession.Length)
            {
                ammoPossession += "0";
            }

            ammoPossession = ammoPossession.Remove(index, 1);
            ammoPossession = ammoPossession.Insert(index, "1");
        }

        /// <summary>
        /// Same padding and flag setting as SetAmmoPossession, applied to the aircraft string.
        /// </summary>
        public void SetAircraftPossession(int index)
        {
            while (index >= aircraftPossession.Length)
            {
                aircraftPossession += "0";
            }

            aircraftPossession = aircraftPossession.Remove(index, 1);
            aircraftPossession = aircraftPossession.Insert(index, "1");
        }
    }

    /// <summary>
    /// Client-side entry for one room member, filled from the BATTLE message; handlers find a
    /// member's scene object by comparing playerTrans.name with the account ID in each message.
    /// </summary>
    public struct Player
    {
        public string accountID;
        public int character;
        public Transform playerTrans;
        /// <summary>
        /// lastPos and lastRot are the last received sample, and forecastPos and forecastRot are
        /// the extrapolated targets that UpdateForecastMotion moves the transform toward.
        /// </summary>
        public Vector3 lastPos;
        public Vector3 forecastPos;
        public Vector3 lastRot;
        public Vector3 forecastRot;
        public Vector3 posSmoothVelocity;
        /// <summary>
        /// Time of the last motion sample; 0 means no sample yet, and UpdateForecastMotion skips
        /// such players.
        /// </summary>
        public float lastForecastTime;
        public float interval;
        /// <summary>
        /// -1 means idle. MsgHP sets it to 3 when HP reaches 0, UpdateForecastMotion counts it down
        /// in seconds and clamps it at 0, and at 0 smoothing stops for that player.
        /// </summary>
        public float countDowntimer;
        public bool isLeave;

        /// <summary>
        /// InitDefault leaves accountID empty; MsgBattle sets the account afterwards, and only then
        /// does the entry count as a real player.
        /// </summary>
        public void InitDefault()
        {
            interval = 1f;
            countDowntimer = -1;
        }

        /// <summary>
        /// Restores the same state as a fresh InitDefault entry with no account, so IsNullPlayer
        /// becomes true and every per-player loop skips it.
        /// </summary>
        public void Clear()
        {
            accountID = string.Empty;
            character = 0;
            playerTrans = null;
            lastPos = Vector3.zero;
            forecastPos = Vector3.zero;
            lastRot = Vector3.zero;
            forecastRot = Vector3.zero;
            posSmoothVelocity = Vector3.zero;
            lastForecastTime = 0f;
            interval = 1f;
            countDowntimer = -1f;
            isLeave = false;
        }

        public bool IsNullPlayer()
        {
            return string.IsNullOrEmpty(accountID);
        }
    }

    /// <summary>
    /// Channels are added in array order, so an entry's position is its channel number; handlers
    /// use entries 0, 1, 2 and 4, so at least five must be configured.
    /// </summary>
    [Serializable]
    public struct ChannelInfo
    {
        public QosType qosType;
        [HideInInspector]
        public int channelID;
    }

    /// <summary>
    /// A price of 0 means the item cannot be bought with that resource, because MsgShopping only
    /// tries a resource whose price is above 0.
    /// </summary>
    [Serializable]
    public struct PricingInfo
    {
        public string name;
        public int currencyPrice;
        public int exchangePrice;
    }

    /// <summary>
    /// The numeric value of this enum travels in each message, so client and server must be built
    /// with the same declaration order.
    /// </summary>
    public enum NetworkMsgType
    {
        NONE, LOGIN, LOGOUT, MATCH, UNMATCH, BATTLE, BATTLE_LOAD_READY, BATTLE_GAIN, LOBBY, LEAVE,
        MOTION, ATTACK, CANCEL_ATTACK, HP, BOSS, MINION, MINION_AIM, MINION_DODGE, MINION_DIE,
        AMMO, AMMO_CONSUME, AMMO_BOUNCE, HEALING, CANCEL_HEALING, CHAT, EXCHANGE, SHOPPING,
    }

    /// <summary>
    /// obj is null for LOGOUT and BATTLE_LOAD_READY; for the other types ParseNetworkMsg casts it
    /// to the payload struct matching type, so a sender must pair them exactly as the dispatch
    /// does.
    /// </summary>
    [Serializable]
    public struct NetworkMsg
    {
        public NetworkMsgType type;
        public object obj;
    }

    /// <summary>
    /// result codes: -1 failed, 0 logged in, 1 registered, 2 wrong password, 3 the account was live
    /// on another connection (that one was kicked), 4 sent to the connection being kicked. The
    /// server echoes id and pw back, and the client stores them for automatic login.
    /// </summary>
    [Serializable]
    public struct AccountInfo
    {
        public int result;
        public string id;
        public string pw;
        public int character;
        public int currency;
        public int exchange;
        public string ammoPss;
        public string aircraftPss;
        public string ammoOf;
        public int ammoSt;
    }

    /// <summary>
    /// result is -1 failed, 0 accepted, or 1 no change (already in a room for MATCH, not in a room
    /// for UNMATCH); amount is the room head count the server reports.
    /// </summary>
    [Serializable]
    public struct MatchInfo
    {
        public string accountID;
        public int result;
        public int amount;
        public int character;
        public int sceneIndex;
        public string ammoOf;
    }

    [Serializable]
    public struct PlayerData
    {
        public string accountID;
        public int character;
    }

    /// <summary>
    /// playerDatas always has maxRoomPlayers entries; unused ones keep a null accountID and so
    /// become empty Player entries on the client.
    /// </summary>
    [Serializable]
    public struct BattleInfo
    {
        public PlayerData[] playerDatas;
        public int sceneIndex;
    }

    /// <summary>
    /// gain is set only by the server, from amount (players in the battle) and alive, through
    /// CalcBattleGain.
    /// </summary>
    [Serializable]
    public struct BattleGainInfo
    {
        public int gain;
        public int amount;
        public int alive;
        public bool isWin;
        public bool isBoss;
    }

    [Serializable]
    public struct LobbyInfo
    {
        public int currency;
        public int exchange;
        public bool isClearRoom;
    }

    [Serializable]
    public struct EventInfo
    {
        public string accountID;
    }

    [Serializable]
    public struct UnitMotion
    {
        public string accountID;
        public float posX;
        public float posY;
        public float posZ;
        public float rotX;
        public float rotY;
        public float rotZ;
    }

    [Serializable]
    public struct AttackInfo
    {
        public string accountID;
        public float posX;
        public float posY;
        public float posZ;
        public float rotX;
        public float rotY;
        public float rotZ;
        public int index;
        public int rank;
        public int horizontal;
        public int vertical;
        public int angle;
        public string homingName;
    }

    [Serializable]
    public struct AmountInfo
    {
        public string accountID;
        public int amount;
    }

    [Serializable]
    public struct MinionSpawn
    {
        public float posX;
        public float posY;
        public float posZ;
        public float rotY;
        public float speed;
        public float ammoRotY;
        public int type;
    }

    [Serializable]
    public struct MinionCountSpawn
    {
        public MinionSpawn[] minionSpawns;
    }

    [Serializable]
    public struct MinionMultiSpawn
    {
        public MinionCountSpawn[] minionCountSpawns;
    }

    /// <summary>
    /// An empty accountID routes the spawn to the battle manager; a set one routes it to that
    /// player's PlayerMinion.
    /// </summary>
    [Serializable]
    public struct MinionInfo
    {
        public string accountID;
        public int minionGroupIndex;
        public MinionMultiSpawn[] minionMultiSpawns;
    }

    [Serializable]
    public struct MinionAIInfo
    {
        public float posX;
        public float posY;
        public float posZ;
        public int minionIndex;
        public int aiIndex;
    }

    [Serializable]
    public struct AmmoBounceInfo
    {
        public int index;
        public float dirX;
        public float dirY;
        public float dirZ;
    }

    [Serializable]
    public struct IndexInfo
    {
        public int index;
    }

    [Serializable]
    public struct HealInfo
    {
        public string accountID;
        public string name;
        public bool isCheckHP;
    }

    [Serializable]
    public struct DialogInfo
    {
        public string accountID;
        public string dialog;
    }

    [Serializable]
    public struct ExchangeInfo
    {
        public int gain;
        public int exchange;
    }

    /// <summary>
    /// shoppingType 1 is ammo, 2 aircraft and 3 an extra ammo slot. result is -1 not handled, 0
    /// bought, 1 insufficient resources, 2 already owned or slots at maximum. gainCurr and gainExch
    /// carry the amounts spent as negative deltas.
    /// </summary>
    [Serializable]
    public struct ShoppingInfo
    {
        public int result;
        public int shoppingType;
        public int index;
        public int gainCurr;
        public int gainExch;
        public int currency;
        public int exchange;
        public string ammoPss;
        public string aircraftPss;
        public int ammoSt;
    }

    /// <summary>
    /// Limits what deserialization may build to types declared inside ZMNetworkManager, or arrays
    /// of them; any other type name throws SerializationException and the message is never
    /// dispatched.
    /// </summary>
    private sealed class NetworkMsgBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Type names are resolved only in this class's own assembly; nested types appear there
            // as "ZMNetworkManager+Name", which is why DeclaringType identifies them.
            Type type = typeof(ZMNetworkManager).Assembly.GetType(typeName);
            Type elementType = (type != null && type.IsArray) ? type.GetElementType() : type;
            if (elementType == null || elementType.DeclaringType != typeof(ZMNetworkManager))
            {
                throw new SerializationException("Unexpected type in network message: " + typeName);
            }

            return type;
        }
    }

    /// <summary>
    /// Suffixes appended to an account ID to form its PlayerPrefs keys on the server; accountKey +
    /// "Salt" holds the salt. localAccountKey and localPasswordKey are the client's
    /// remembered-login keys.
    /// </summary>
    [Header("Keywords Configs")]
    public string accountKey;
    public string accountCharacter;
    public string accountCurrency;
    public string accountExchange;
    public string accountAmmo;
    public string accountAircraft;
    public string accountAmmoOutfit;
    public string accountAmmoSlot;
    public string localAccountKey;
    public string localPasswordKey;

    [Header("Resources Configs")]
    public int baseGain;

    [Header("Pricing Configs")]
    public PricingInfo[] ammoPricings;
    public PricingInfo[] aircraftPricings;
    public PricingInfo[] ammoSlotPricings;

    public ChannelInfo[] channelInfos;
    /// <summary>
    /// Compared with this machine's local and external IP at start; a match makes this instance the
    /// server.
    /// </summary>
    public string serverAddress;
    public float motionSmoothFactor;
    /// <summary>
    /// Fraction per second used by UpdateForecastMotion; each fixed step moves motionLerpFactor
    /// times fixedDeltaTime of the remaining distance.
    /// </summary>
    public float motionLerpFactor;
    public int port;
    public int maxConnections;
    /// <summary>
    /// Room capacity on the server, and the size of the client's players array.
    /// </summary>
    public int maxRoomPlayers;

    /// <summary>
    /// Size hints pick the smallest pool that fits in GetSuitableBuffer, so these should be
    /// configured in ascending order; maximumBufferSize also bounds each receive.
    /// </summary>
    public int smallBufferSize;
    public int regularBufferSize;
    public int moderateBufferSize;
    public int maximumBufferSize;
    public bool isDebugLogEnabled;

    /// <summary>
    /// players exists only on the client and conns only on the server; the other one stays null.
    /// </summary>
    private Player[] players;
    private Conn[] conns;
    /// <summary>
    /// Buffers are shared and reused by every send; maximumBuffer also receives every incoming
    /// message, so a send that picks it overwrites the message just received.
    /// </summary>
    private byte[] smallBuffer;
    private byte[] regularBuffer;
    private byte[] moderateBuffer;
    private byte[] maximumBuffer;
    /// <summary>
    /// Client copy of its own account, filled from the login reply and updated by lobby, exchange
    /// and shopping replies.
    /// </summary>
    private string curAccountID;
    private string curAmmoPossession;
    private string curAircraftPossession;
    private string curAmmoOutfit;
    /// <summary>
    /// socketID is the host opened at start. connectionID is the client's link to the server; on
    /// the server it stays 0 and is only passed as an ignored target in room broadcasts.
    /// </summary>
    private int socketID;
    private int connectionID;
    private int curCharacter;
    private int curCurrency;
    private int curExchange;
    private int curAmmoSlot;
    /// <summary>
    /// Running totals of currency and exchange gained or spent since the client started, read and
    /// reset through the public properties.
    /// </summary>
    private int gainCurrency;
    private int gainExchange;
    /// <summary>
    /// Count of data events handled in the current drain; Update keeps receiving while it is above
    /// 0, and an empty receive resets it.
    /// </summary>
    private int msgSize;
    private bool isRunningAsServer;
    /// <summary>
    /// Set only when a kick-off arrives while no login UI is present, in which case the client
    /// returns to scene 0.
    /// </summary>
    private bool isKickedOff;
    private bool isAmmoSlotPurchaseMessager;
    private BattleManager battleManager;
    private LoginUIManager loginUIManager;
    private ChatManager chatManager;

    public bool IsKickedOff
    {
        get
        {
            return isKickedOff;
        }
    }

    public bool IsAmmoSlotPurchaseMessager
    {
        get
        {
            return isAmmoSlotPurchaseMessager;
        }
        set
        {
            isAmmoSlotPurchaseMessager = value;
        }
    }

    public int CurCurrency
    {
        get
        {
            return curCurrency;
        }
    }

    public int CurExchange
    {
        get
        {
            return curExchange;
        }
    }

    public int CurAmmoSlot
    {
        get
        {
            return curAmmoSlot;
        }
    }

    public int GainCurrency
    {
        get
        {
            return gainCurrency;
        }
        set
        {
            gainCurrency = value;
        }
    }

    public int GainExchange
    {
        get
        {
            return gainExchange;
        }
        set
        {
            gainExchange = value;
        }
    }

    /// <summary>
    /// The transport must exist before StartGameInitiation; a client also starts connecting inside
    /// StartNetworkTransport.
    /// </summary>
    private void Start()
    {
        Debug.unityLogger.logEnabled = isDebugLogEnabled;

        Debug.Log("ZMNetwork Begin!");

        StartNetworkTransport();
        StartGameInitiation();
    }

    /// <summary>
    /// Each UpdateReceive handles one event, and the loop goes on while data events keep arriving.
    /// Example: data, data, nothing gives msgSize 1, 2 and then 0, which is three receives in one
    /// frame. A connect or disconnect event leaves msgSize unchanged, so if it is 0 the remaining
    /// events wait for the next frame.
    /// </summary>
    private void Update()
    {
        do
        {
            UpdateReceive();

            // Logs only in frames with more than three data messages.
            if(msgSize > 3)
            {
                Debug.Log("MsgSize is " + msgSize);
            }
        }
        while(msgSize > 0);

        // Runs once per frame after the drain.
        UpdateNetworkInfo();
    }

    /// <summary>
    /// Remote player smoothing is stepped in fixed time so its lerp fraction does not depend on
    /// frame rate.
    /// </summary>
    private void FixedUpdate()
    {
        UpdateForecastMotion();
    }

    /// <summary>
    /// DontDestroyOnLoad keeps this manager and its connection alive across the battle scene loads
    /// and the return to scene 0.
    /// </summary>
    private void StartGameInitiation()
    {
        DontDestroyOnLoad(gameObject);

        // Even if the application is in the background, it continues to run.
        Application.runInBackground = true;

        // Essential if a mobile app is intended to have stable connection
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    private void StartNetworkTransport()
    {
        // The role depends only on whether the configured address equals this machine's local or
        // external IP.
        isRunningAsServer = serverAddress == Network.player.ipAddress || serverAddress == Network.player.externalIP;

        ConnectionConfig conCon = new ConnectionConfig();
        conCon.DisconnectTimeout = 6000;
        conCon.NetworkDropThreshold = 50;
        conCon.OverflowDropThreshold = 10;
        conCon.PacketSize = 1470;
        conCon.PingTimeout = 1250;
        conCon.AckDelay = 100;
        conCon.AcksType = ConnectionAcksType.Acks64;
        conCon.InitialBandwidth = 1536 * 1000;
        conCon.MaxSentMessageQueueSize = 128;

        // Channel IDs are stored back into the inspector entries so later sends can use
        // channelInfos[n].channelID; channels must be added before the topology is built from the
        // config.
        for (int i = 0; i < channelInfos.Length; i++)
        {
            channelInfos[i].channelID = conCon.AddChannel(channelInfos[i].qosType);
        }

        // The server accepts up to maxConnections peers; a client needs only its single link to
        // the server.
        HostTopology hostTop = new HostTopology(conCon, isRunningAsServer ? maxConnections : 1);

        NetworkTransport.Init();
        // Both roles open their host on the same configured port.
        socketID = NetworkTransport.AddHost(hostTop, port);
        smallBuffer = new byte[smallBufferSize];
        regularBuffer = new byte[regularBufferSize];
        moderateBuffer = new byte[moderateBufferSize];
        maximumBuffer = new byte[maximumBufferSize];

        if (isRunningAsServer)
        {
            conns = new Conn[maxConnections];

            // Every slot starts free with room -1, so AllocateConnection and room scans work from
            // the first event.
            for (int i = 0; i < conns.Length; i++)
            {
                conns[i] = new Conn();
                conns[i].InitDefault();
            }
        }
        else
        {
            players = new Player[maxRoomPlayers];
        }

        Debug.Log("Socket Open. SocketID is: " + socketID);

        // A client connects at once; the resulting ConnectEvent leads to MsgConnect and automatic
        // login.
        if (!isRunningAsServer)
        {
            SendConnect();
        }
    }

    private void UpdateReceive()
    {
        // Receives at most one event, writing its payload into maximumBuffer, which
        // ParseNetworkMsg then reads from the start.
        NetworkEventType recNetEvent = NetworkTransport.Receive(out int recHostID, out int recConnectionID, out int channelID, maximumBuffer, maximumBufferSize, out int dataSize, out byte error);

        switch (recNetEvent)
        {
            case NetworkEventType.Nothing:
                msgSize = 0;
                break;

            case NetworkEventType.ConnectEvent:
                // With every slot taken the connection is not recorded; its later data events find
                // no slot in GetConnection and are ignored.
                if (isRunningAsServer)
                {
                    int curIndex = AllocateConnection();
                    if (curIndex < 0)
                    {
                        Debug.LogError("ConnectEventError: Connections are full!");
                        return;
                    }

                    // Adding a new connection
                    conns[curIndex].Init(recConnectionID);

                    Debug.Log("Incoming connection event received");
                }
                else
                {
                    // On a client the connect event means the link to the server is up, so login
                    // can start.
                    MsgConnect();
                }
                break;

            case NetworkEventType.DataEvent:
                // Data from a connection that never got a slot is dropped here, because the lookup
                // returns -1.
                if (isRunningAsServer)
                {
                    int curIndex = GetConnection(recConnectionID);
                    if (curIndex >= 0)
                    {
                        ParseNetworkMsg(dataSize, curIndex);
                    }
                }
                else
                {
                    ParseNetworkMsg();
                }

                msgSize++;
                break;

            case NetworkEventType.DisconnectEvent:
                // Account, room and battle flags are copied before Close, because Close saves and
                // then blanks them; Leave needs the old values to notify the room.
                if (isRunningAsServer)
                {
                    int curIndex = GetConnection(recConnectionID);
                    if (curIndex >= 0)
                    {
                        string conAccountID = conns[curIndex].accountID;
                        int conRoom = conns[curIndex].room;
                        bool conIsInBattle = conns[curIndex].isInBattle;
                        bool conIsBattleLoadReady = conns[curIndex].isBattleLoadReady;
                        conns[curIndex].Close(accountCharacter, accountCurrency, accountExchange, accountAmmo, accountAircraft, accountAmmoOutfit, accountAmmoSlot, false);
                        Leave(conAccountID, conRoom, conIsInBattle, conIsBattleLoadReady);
                    }
                    Debug.Log("Remote client event disconnected");
                }
                else
                {
                    // Resetting connectionID lets SendConnect try again.
                    connectionID = 0;
                }
                break;
        }
    }

    /// <summary>
    /// The dataSize argument is a hint that only picks the pooled buffer; if the serialized message
    /// is larger, the fixed-size MemoryStream cannot grow and Serialize throws
    /// NotSupportedException. The whole buffer is sent, including stale bytes after the message,
    /// and the receiver's deserializer stops at the end of the object graph.
    /// </summary>
    private void SendNetworkMsg(NetworkMsgType sendType, object sendObj, int tarConnectionID, int tarChannelID, int dataSize, bool isMultiSend = false, int roomIndex = -1)
    {
        NetworkMsg sendMsg = new NetworkMsg();
        sendMsg.type = sendType;
        sendMsg.obj = sendObj;

        byte[] sendBuffer = GetSuitableBuffer(dataSize);
        Stream stream = new MemoryStream(sendBuffer);
        BinaryFormatter formatter = new BinaryFormatter();
        formatter.Serialize(stream, sendMsg);

        // A room broadcast reaches every live connection whose room equals roomIndex, including
        // the sender, and ignores tarConnectionID; only the server uses it, since conns is null on
        // a client.
        if(isMultiSend)
        {
            for (int i = 0; i < conns.Length; i++)
            {
                if (conns[i].aliveConnectionID > 0 && conns[i].room == roomIndex) 
                {
                    NetworkTransport.Send(socketID, conns[i].aliveConnectionID, tarChannelID, sendBuffer, sendBuffer.Length, out byte error);
                }
            }
        }
        else
        {
            NetworkTransport.Send(socketID, tarConnectionID, tarChannelID, sendBuffer, sendBuffer.Length, out byte error);
        }

        stream.Close();
    }

    /// <summary>
    /// Relays the message still held in maximumBuffer unchanged, so the server forwards a client's
    /// bytes without deserializing them again. The received dataSize picks the smallest buffer at
    /// least that large, and that buffer's full length is copied, so the message always fits.
    /// Example: with sizes 256 and 512 and a 300-byte message, 512 bytes are copied into
    /// regularBuffer.
    /// </summary>
    private void SendNetworkMsg(NetworkMsgType sendType, int tarConnectionID, int tarChannelID, int dataSize, bool isMultiSend = false, int roomIndex = -1)
    {
        byte[] sendBuffer = GetSuitableBuffer(dataSize);
        if (dataSize < maximumBufferSize)
        {
            Array.Copy(maximumBuffer, sendBuffer, sendBuffer.Length);
        }
        else
        {
            sendBuffer = maximumBuffer;
        }

        if (isMultiSend)
        {
            for (int i = 0; i < conns.Length; i++)
            {
                if (conns[i].aliveConnectionID > 0 && conns[i].room == roomIndex)
                {
                    NetworkTransport.Send(socketID, conns[i].aliveConnectionID, tarChannelID, sendBuffer, sendBuffer.Length, out byte error);
                }
            }
        }
        else
        {
            NetworkTransport.Send(socketID, tarConnectionID, tarChannelID, sendBuffer, sendBuffer.Length, out byte error);
        }
    }

    /// <summary>
    /// Always reads from the start of maximumBuffer, where UpdateReceive put the last event. The
    /// server passes the received size and the sender's slot, and a client uses the defaults. NONE
    /// and any unknown type fall through with no action.
    /// </summary>
    private void ParseNetworkMsg(int dataSize = 0, int index = -1)
    {
        Stream stream = new MemoryStream(maximumBuffer);
        BinaryFormatter formatter = new BinaryFormatter();
        formatter.Binder = new NetworkMsgBinder();
        NetworkMsg msg = (NetworkMsg)formatter.Deserialize(stream);

        switch (msg.type)
        {
            case NetworkMsgType.LOGIN:
                MsgLogin((AccountInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.LOGOUT:
                MsgLogout(dataSize, index);
                break;

            case NetworkMsgType.MATCH:
                MsgMatch((MatchInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.UNMATCH:
                MsgUnmatch((MatchInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.BATTLE:
                MsgBattle((BattleInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.BATTLE_LOAD_READY:
                MsgBattleLoadReady(dataSize, index);
                break;

            case NetworkMsgType.BATTLE_GAIN:
                MsgBattleGain((BattleGainInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.LOBBY:
                MsgLobby((LobbyInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.LEAVE:
                MsgLeave((EventInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.MOTION:
                MsgMotion((UnitMotion)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.ATTACK:
                MsgAttack((AttackInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.CANCEL_ATTACK:
                MsgCancelAttack((EventInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.HP:
                MsgHP((AmountInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.BOSS:
                MsgBoss((EventInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.MINION:
                MsgMinion((MinionInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.MINION_AIM:
                MsgMinionAim((MinionAIInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.MINION_DODGE:
                MsgMinionDodge((MinionAIInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.MINION_DIE:
                MsgMinionDie((IndexInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.AMMO:
                MsgAmmo((AmountInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.AMMO_CONSUME:
                MsgAmmoConsume((AmountInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.AMMO_BOUNCE:
                MsgAmmoBounce((AmmoBounceInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.HEALING:
                MsgHealing((HealInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.CANCEL_HEALING:
                MsgCancelHealing((HealInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.CHAT:
                MsgChat((DialogInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.EXCHANGE:
                MsgExchange((ExchangeInfo)msg.obj, dataSize, index);
                break;

            case NetworkMsgType.SHOPPING:
                MsgShopping((ShoppingInfo)msg.obj, dataSize, index);
                break;
        }

        stream.Close();
    }

    /// <summary>
    /// Stored credentials from an earlier successful login are sent at once; otherwise the login
    /// panel is shown so the user can type them.
    /// </summary>
    private void MsgConnect()
    {
        if (PlayerPrefs.HasKey(localAccountKey) && PlayerPrefs.HasKey(localPasswordKey))
        {
            SendLogin(PlayerPrefs.GetString(localAccountKey), PlayerPrefs.GetString(localPasswordKey));
        }
        else
        {
            if (CheckLoginUIManager())
            {
                loginUIManager.SetMessageOut(0.5f);
                loginUIManager.SetLogin(true);
            }
        }

        Debug.Log("Connect succeed");
    }

    /// <summary>
    /// Server: a known ID with a matching password is loaded into this slot unless the account is
    /// live elsewhere, in which case the other connection is kicked and this attempt gets 3, so the
    /// user must log in again. An unknown ID is registered through InitAccount and gets 1. Every
    /// outcome is replied to the requester only.
    /// </summary>
    private void MsgLogin(AccountInfo info, int dataSize, int index)
    {
        if(isRunningAsServer)
        {
            info.result = -1;
            if (PlayerPrefs.HasKey(info.id + accountKey))
            {
                if (Conn.CheckPassword(info.id + accountKey, info.pw))
                {
                    // KickOff runs before this slot takes the account, so it only finds other
                    // connections that already hold it.
                    if (KickOff(info.id, dataSize, index))
                    {
                        info.result = 3;
                    }
                    else
                    {
                        conns[index].InitAccount(info.id, info.pw, accountKey, accountCharacter, accountCurrency, accountExchange, accountAmmo, accountAircraft, accountAmmoOutfit, accountAmmoSlot);
                        info.result = 0;
                        info.character = conns[index].character;
                        info.currency = conns[index].currency;
                        info.exchange = conns[index].exchange;
                        info.ammoPss = conns[index].ammoPossession;
                        info.aircraftPss = conns[index].aircraftPossession;
                        info.ammoOf = conns[index].ammoOutfit;
                        info.ammoSt = conns[index].ammoSlot;
                        Debug.Log("Login is done");
                    }
                }
                else
                {
                    info.result = 2;
                }
            }
            else
            {
                conns[index].InitAccount(info.id, info.pw, accountKey, accountCharacter, accountCurrency, accountExchange, accountAmmo, accountAircraft, accountAmmoOutfit, accountAmmoSlot);
                info.result = 1;
                info.character = conns[index].character;
                info.currency = conns[index].currency;
                info.exchange = conns[index].exchange;
                info.ammoPss = conns[index].ammoPossession;
                info.aircraftPss = conns[index].aircraftPossession;
                info.ammoOf = conns[index].ammoOutfit;
                info.ammoSt = conns[index].ammoSlot;
                Debug.Log("Register is done");
            }

            // The reply echoes the request with the result and, on success, the account data; a
            // wrong password returns the request with only result 2 set.
            SendNetworkMsg(NetworkMsgType.LOGIN, info, conns[index].aliveConnectionID, channelInfos[0].channelID, dataSize);
        }
        else
        {
            // Client: results 0 and 1 copy the account locally and remember the credentials, 2 and
            // 3 return to the login panel, and 4 means this client was replaced by a newer login.
            if(info.result == -1)
            {
                Debug.Log("Login failed");
            }
            else if (info.result == 0)
            {
                isKickedOff = false;
                curAccountID = info.id;
                curCharacter = info.character;
                curCurrency = info.currency;
                curExchange = info.exchange;
                curAmmoPossession = info.ammoPss;
                curAircraftPossession = info.aircraftPss;
                curAmmoOutfit = info.ammoOf;
                curAmmoSlot = info.ammoSt;

                PlayerPrefs.SetString(localAccountKey, info.id);
                PlayerPrefs.SetString(localPasswordKey, info.pw);
                if (CheckLoginUIManager())
                {
                    loginUIManager.SetMessageOut(0.5f);
                    loginUIManager.SetLogin(false);
                    loginUIManager.SetLobby(true);
                }
                Debug.Log("Login succeed");
            }
            else if (info.result == 1)
            {
                isKickedOff = false;
                curAccountID = info.id;
                curCharacter = info.character;
                curCurrency = info.currency;
                curExchange = info.exchange;
                curAmmoPossession = info.ammoPss;
                curAircraftPossession = info.aircraftPss;
                curAmmoOutfit = info.ammoOf;
                curAmmoSlot = info.ammoSt;

                PlayerPrefs.SetString(localAccountKey, info.id);
                PlayerPrefs.SetString(localPasswordKey, info.pw);
                if (CheckLoginUIManager())
                {
                    loginUIManager.SetMessage(3);
                    loginUIManager.SetLogin(false);
                    loginUIManager.SetLobby(true);
                }
                Debug.Log("Register succeed");
            }
            else if (info.result == 2)
            {
                if (CheckLoginUIManager())
                {
                    loginUIManager.SetMessage(4);
                    loginUIManager.SetLogin(true);
                    loginUIManager.PlayAudio(5);
                }
                Debug.Log("Password mismatch");
            }
            else if (info.result == 3)
            {
                if (CheckLoginUIManager())
                {
                    loginUIManager.SetMessage(5);
                    loginUIManager.SetLogin(true);
                    loginUIManager.PlayAudio(5);
                }
                Debug.Log("Account has already been Login");
            }
            else if (info.result == 4)
            {
                // After a kick-off the remembered credentials are deleted, so the next connect
                // does not log straight back in and kick the newer session.
                if (PlayerPrefs.HasKey(localAccountKey) || PlayerPrefs.HasKey(localPasswordKey))
                {
                    PlayerPrefs.DeleteKey(localAccountKey);
                    PlayerPrefs.DeleteKey(localPasswordKey);
                }

                // When the login UI is present the client is in the lobby scene and only the
                // panels change; otherwise it is in a battle, so the room table is cleared and
                // scene 0 is loaded.
                if (CheckLoginUIManager())
                {
                    loginUIManager.SetMessage(9);
                    loginUIManager.SetLoading(false);
                    loginUIManager.SetLobby(false);
                    loginUIManager.SetLogin(true, true);
                    loginUIManager.PlayAudio(5);
                }
                else
                {
                    isKickedOff = true;

                    for (int i = 0; i < players.Length; i++)
                    {
                        players[i].Clear();
                    }

                    SceneManager.LoadSceneAsync(0);
                }

                Debug.Log("Account has just tried to login otherwhere");
            }
        }
    }

    /// <summary>
    /// Server: Close with isLogout true saves and unbinds the account but keeps the connection
    /// slot, so the same connection can log in again and still receive this reply. Client: clears
    /// the remembered login and shows the login panel.
    /// </summary>
    private void MsgLogout(int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            conns[index].Close(accountCharacter, accountCurrency, accountExchange, accountAmmo, accountAircraft, accountAmmoOutfit, accountAmmoSlot, true);
            SendNetworkMsg(NetworkMsgType.LOGOUT, null, conns[index].aliveConnectionID, channelInfos[0].channelID, dataSize);
        }
        else
        {
            if (PlayerPrefs.HasKey(localAccountKey) || PlayerPrefs.HasKey(localPasswordKey))
            {
                PlayerPrefs.DeleteKey(localAccountKey);
                PlayerPrefs.DeleteKey(localPasswordKey);
            }

            if (CheckLoginUIManager())
            {
                loginUIManager.SetMessageOut(0.5f);
                loginUIManager.SetLobby(false);
                loginUIManager.SetLogin(true, true);
            }
        }
    }

    /// <summary>
    /// Server: a sender already in a room gets result 1 only. Otherwise members are counted per
    /// room, with any room in battle counted as full, and the sender joins the first room the
    /// dictionary enumerates with space, or else the lowest room index not in use.
    /// </summary>
    private void MsgMatch(MatchInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            info.result = -1;
            if (conns[index].room >= 0)
            {
                info.result = 1;
                info.amount = 0;
                SendNetworkMsg(NetworkMsgType.MATCH, info, conns[index].aliveConnectionID, channelInfos[0].channelID, dataSize);
            }
            else
            {
                Dictionary<int, int> matchLib = new Dictionary<int, int>();
                for (int i = 0; i < conns.Length; i++)
                {
                    if (conns[i].room < 0)
                        continue;

                    if (matchLib.ContainsKey(conns[i].room))
                    {
                        matchLib[conns[i].room]++;
                    }
                    else
                    {
                        matchLib.Add(conns[i].room, 1);
                    }

                    // Marking a room in battle as full keeps late joiners out of a battle that has
                    // already begun.
                    if (conns[i].isInBattle)
                    {
                        matchLib[conns[i].room] = maxRoomPlayers;
                    }
                }

                bool isRoomFound = false;
                foreach (KeyValuePair<int, int> pair in matchLib)
                {
                    if (pair.Value < maxRoomPlayers)
                    {
                        conns[index].room = pair.Key;
                        isRoomFound = true;
                        break;
                    }
                }

                if (!isRoomFound)
                {
                    // Rooms with no members are absent from matchLib, so the first missing index
                    // is free. Example: rooms 0 and 2 exist and are full, so the new room is 1.
                    int roomIndex = 0;
                    while (matchLib.ContainsKey(roomIndex))
                    {
                        roomIndex++;
                    }

                    conns[index].room = roomIndex;
                }

                // Character and ammo outfit come from the request, so what the client sent at
                // match time is what BattleBegin reports.
                conns[index].character = info.character;
                conns[index].ammoOutfit = info.ammoOf;
                // Head count including the sender. Example: maxRoomPlayers 4 and a room with 2
                // members gives 3, which is broadcast; a room with 3 gives 4, which starts the
                // battle and sends no MATCH broadcast.
                int amount = isRoomFound ? matchLib[conns[index].room] + 1 : 1;

                if (amount < maxRoomPlayers)
                {
                    info.result = 0;
                    info.amount = amount;
                    SendNetworkMsg(NetworkMsgType.MATCH, info, connectionID, channelInfos[0].channelID, dataSize, true, conns[index].room);
                }
                else
                {
                    // The joiner's random sceneIndex chooses the battle scene for the whole room.
                    BattleBegin(conns[index].room, info.sceneIndex);
                }
            }
        }
        else
        {
            if (info.result == -1)
            {
                Debug.Log("Match failed");
            }
            else if (info.result == 0)
            {
                // accountID comes back from the request, so each room member can tell whether the
                // join was its own.
                if (string.Equals(info.accountID, curAccountID))
                {
                    if (CheckLoginUIManager())
                    {
                        loginUIManager.SetMessageOut(0.5f);
                    }
                }
                if (CheckLoginUIManager())
                {
                    loginUIManager.SetRoom(true, info.amount);
                }
                Debug.Log("New roomer entered. Now amount is: " + info.amount);
            }
            else if (info.result == 1)
            {
                Debug.Log("Matched to room already");
            }
        }
    }

    /// <summary>
    /// Server: the count excludes the leaver, and the broadcast goes out before the leaver's room
    /// is cleared, so the leaver also receives it. Example: three members and one leaves, so amount
    /// 2 reaches all three.
    /// </summary>
    private void MsgUnmatch(MatchInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            info.result = -1;
            if (conns[index].room < 0)
            {
                info.result = 1;
                info.amount = 0;
                SendNetworkMsg(NetworkMsgType.UNMATCH, info, conns[index].aliveConnectionID, channelInfos[0].channelID, dataSize);
            }
            else
            {
                int roomAmount = 0;
                for (int i = 0; i < conns.Length; i++)
                {
                    if (i == index)
                        continue;

                    if (conns[i].room == conns[index].room)
                    {
                        roomAmount++;
                    }
                }

                info.result = 0;
                info.amount = roomAmount;
                SendNetworkMsg(NetworkMsgType.UNMATCH, info, connectionID, channelInfos[0].channelID, dataSize, true, conns[index].room);

                conns[index].room = -1;
            }
        }
        else
        {
            if (info.result == -1)
            {
                Debug.Log("Unmatch failed");
            }
            else if (info.result == 0)
            {
                // The leaver closes its room panel, while everyone still in the room gets the new
                // count.
                if (string.Equals(info.accountID, curAccountID))
                {
                    if (CheckLoginUIManager())
                    {
                        loginUIManager.SetMessageOut(0.5f);
                        loginUIManager.SetRoom(false, info.amount);
                    }
                }
                else
                {
                    if (CheckLoginUIManager())
                    {
                        loginUIManager.SetRoom(true, info.amount);
                    }
                }

                Debug.Log("Roomer departed. Now amount is: " + info.amount);
            }
            else if (info.result == 1)
            {
                Debug.Log("Unmatched already and no longer in room");
            }
        }
    }

    /// <summary>
    /// Server: lets a client start its room's battle before the room is full, with whatever members
    /// it has. Client: fills the room table in the server's member order, stopping at the table
    /// size, and then loads the scene with activation held back.
    /// </summary>
    private void MsgBattle(BattleInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            if (conns[index].room >= 0)
                BattleBegin(conns[index].room, info.sceneIndex);
        }
        else
        {
            for (int i = 0; i < info.playerDatas.Length; i++)
            {
                if (i >= players.Length)
                    break;

                Player p = new Player();
                p.InitDefault();
                p.accountID = info.playerDatas[i].accountID;
                p.character = info.playerDatas[i].character;
                players[i] = p;
            }

            LoadBattle(info.sceneIndex);
        }
    }

    /// <summary>
    /// index is the reporting slot; Leave passes -1 with an explicit room so a departure can
    /// complete the check. The room counts as ready only when at least one member is found and
    /// every member found is ready; then BATTLE_LOAD_READY goes to the whole room.
    /// </summary>
    private void MsgBattleLoadReady(int dataSize, int index, int roomIndex = -1)
    {
        if(isRunningAsServer)
        {
            int curRoom = index < 0 ? roomIndex : conns[index].room;
            // A departed member's slot already has room -1 after Close, so it is no longer part of
            // the check.
            if (index >= 0) { conns[index].isBattleLoadReady = true; }

            bool isEveryoneReady = false;

            for (int i = 0; i < conns.Length; i++)
            {
                if(conns[i].room != curRoom)
                {
                    continue;
                }

                if(conns[i].isBattleLoadReady)
                {
                    isEveryoneReady = true;
                }
                else
                {
                    isEveryoneReady = false;
                    break;
                }
            }

            if (isEveryoneReady)
            {
                SendNetworkMsg(NetworkMsgType.BATTLE_LOAD_READY, null, connectionID, channelInfos[0].channelID, dataSize, true, curRoom);
            }
        }
        else
        {
            // Client: releases the scene load that LoadBattle held back, so every member enters
            // the battle at once.
            if (CheckLoginUIManager())
            {
                loginUIManager.LoadingAsyncOperation.allowSceneActivation = true;
            }
        }
    }

    /// <summary>
    /// Server: a win credits the sender with the computed gain. A boss result (when not a win)
    /// relays the sender's own message back unchanged, where gain is still as SendBattleGain built
    /// it, and credits every other room member with the gain. Any other result only relays. Client:
    /// adds the gain and tells the battle manager to go back to the lobby.
    /// </summary>
    private void MsgBattleGain(BattleGainInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            if(info.isWin)
            {
                info.gain = CalcBattleGain(info.amount, info.alive);
                conns[index].currency += info.gain;
                SendNetworkMsg(NetworkMsgType.BATTLE_GAIN, info, conns[index].aliveConnectionID, channelInfos[0].channelID, dataSize);
            }
            else if(info.isBoss)
            {
                // The bare relay runs before the loop: a later object send with a large enough
                // size hint would serialize into maximumBuffer and overwrite the received bytes
                // this relay depends on.
                SendNetworkMsg(NetworkMsgType.BATTLE_GAIN, conns[index].aliveConnectionID, channelInfos[0].channelID, dataSize);
                info.gain = CalcBattleGain(info.amount, info.alive);
                for(int i = 0; i < conns.Length; i++)
                {
                    if (conns[i].room != conns[index].room)
                        continue;

                    if (i == index)
                        continue;

                    conns[i].currency += info.gain;
                    SendNetworkMsg(NetworkMsgType.BATTLE_GAIN, info, conns[i].aliveConnectionID, channelInfos[0].channelID, dataSize);
                }
            }
            else
            {
                SendNetworkMsg(NetworkMsgType.BATTLE_GAIN, conns[index].aliveConnectionID, channelInfos[0].channelID, dataSize);
            }
        }
        else
        {
            gainCurrency += info.gain;
            if(CheckBattleManager())
            {
                battleManager.SetBackToLobby(info.isWin || info.isBoss);
            }
        }
    }
    
    /// <summary>
    /// Server: replies with the current balances before resetting match state, either for the whole
    /// room or only for the sender. A sender with room -1 falls through to the single-slot reset
    /// even when isClearRoom is set. Client: takes the balances, clears the room table and loads
    /// scene 0.
    /// </summary>
    private void MsgLobby(LobbyInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            info.currency = conns[index].currency;
            info.exchange = conns[index].exchange;

            SendNetworkMsg(NetworkMsgType.LOBBY, info, conns[index].aliveConnectionID, channelInfos[0].channelID, dataSize);

            if (info.isClearRoom)
            {
                ResetMatch(index, conns[index].room);
            }
            else
            {
                ResetMatch(index);
            }
        }
        else
        {
            curCurrency = info.currency;
            curExchange = info.exchange;

            for (int i = 0; i < players.Length; i++)
            {
                players[i].Clear();
            }

            SceneManager.LoadSceneAsync(0);
        }
    }

    /// <summary>
    /// LEAVE only goes from server to client; a member that left is flagged so smoothing stops, and
    /// if its object is in the scene its HP is set to 0 and it is marked as gone.
    /// </summary>
    private void MsgLeave(EventInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
            return;

        for (int i = 0; i < players.Length; i++)
        {
            if(players[i].IsNullPlayer())
            {
                continue;
            }

            if (string.Equals(players[i].accountID, info.accountID))
            {
                players[i].isLeave = true;

                if (players[i].playerTrans == null)
                    break;

                if (string.Equals(players[i].playerTrans.name, info.accountID))
                {
                    PlayerHP hp = players[i].playerTrans.GetComponent<PlayerHP>();
                    if (hp != null)
                    {
                        hp.SetHP(0);
                        hp.IsLeave = true;
                    }

                    break;
                }
            }
        }
    }

    /// <summary>
    /// Server: relays on channel 2 to the whole room. Client: updates the forecast of the matching
    /// remote player; the local player's own echo is skipped, since it moves itself.
    /// </summary>
    private void MsgMotion(UnitMotion motion, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            SendNetworkMsg(NetworkMsgType.MOTION, connectionID, channelInfos[2].channelID, dataSize, true, conns[index].room);
        }
        else
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].IsNullPlayer())
                {
                    continue;
                }

                if (players[i].playerTrans != null && string.Equals(players[i].playerTrans.name, motion.accountID))
                {
                    if (!CheckLocalPlayer(motion.accountID))
                    {
                        Vector3 curPos = Vector3.zero;
                        Vector3 curRot = Vector3.zero;
                        curPos.Set(motion.posX, motion.posY, motion.posZ);
                        curRot.Set(motion.rotX, motion.rotY, motion.rotZ);
                        ForecastMotion(i, curPos, curRot);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Server: relays on channel 1 to the room. Client: rebuilds position and rotation and hands
    /// the attack to the matching player's PlayerAttack.
    /// </summary>
    private void MsgAttack(AttackInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            SendNetworkMsg(NetworkMsgType.ATTACK, connectionID, channelInfos[1].channelID, dataSize, true, conns[index].room);
        }
        else
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].IsNullPlayer())
                {
                    continue;
                }

                if (players[i].playerTrans != null && string.Equals(players[i].playerTrans.name, info.accountID))
                {
                    Vector3 curPos = Vector3.zero;
                    Vector3 curRot = Vector3.zero;
                    curPos.Set(info.posX, info.posY, info.posZ);
                    curRot.Set(info.rotX, info.rotY, info.rotZ);

                    PlayerAttack atk = players[i].playerTrans.GetComponent<PlayerAttack>();
                    if (atk != null)
                    {
                        atk.SetAttack(players[i].playerTrans.name, curPos, curRot, info.index, info.rank, info.horizontal, info.vertical, info.angle, info.homingName);
                    }
                    break;
                }
            }
        }
    }

    private void MsgCancelAttack(EventInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            SendNetworkMsg(NetworkMsgType.CANCEL_ATTACK, connectionID, channelInfos[0].channelID, dataSize, true, conns[index].room);
        }
        else
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].IsNullPlayer())
                {
                    continue;
                }

                if (players[i].playerTrans != null && string.Equals(players[i].playerTrans.name, info.accountID))
                {
                    PlayerAttack atk = players[i].playerTrans.GetComponent<PlayerAttack>();
                    if (atk != null)
                    {
                        atk.SetCancelAttack();
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Client: applies HP to the matching player and, the first time HP reaches 0 or below, starts
    /// a 3-second countdown after which UpdateForecastMotion stops moving that player; later
    /// zero-HP messages do not restart it.
    /// </summary>
    private void MsgHP(AmountInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            SendNetworkMsg(NetworkMsgType.HP, connectionID, channelInfos[1].channelID, dataSize, true, conns[index].room);
        }
        else
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].IsNullPlayer())
                {
                    continue;
                }

                if (players[i].playerTrans != null && string.Equals(players[i].playerTrans.name, info.accountID))
                {
                    PlayerHP hp = players[i].playerTrans.GetComponent<PlayerHP>();
                    if (hp != null)
                    {
                        hp.SetHP(info.amount);
                    }

                    if(info.amount <= 0)
                    {
                        if(players[i].countDowntimer < 0)
                        {
                            players[i].countDowntimer = 3;
                        }
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Server relays on channel 1; a client passes the amount to the matching player's
    /// PlayerAttack.
    /// </summary>
    private void MsgAmmo(AmountInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            SendNetworkMsg(NetworkMsgType.AMMO, connectionID, channelInfos[1].channelID, dataSize, true, conns[index].room);
        }
        else
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].IsNullPlayer())
                {
                    continue;
                }

                if (players[i].playerTrans != null && string.Equals(players[i].playerTrans.name, info.accountID))
                {
                    PlayerAttack atk = players[i].playerTrans.GetComponent<PlayerAttack>();
                    if (atk != null)
                    {
                        atk.SetAmmo(info.amount);
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Server relays; a client tells the battle manager which account is the boss.
    /// </summary>
    private void MsgBoss(EventInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            SendNetworkMsg(NetworkMsgType.BOSS, connectionID, channelInfos[0].channelID, dataSize, true, conns[index].room);
        }
        else
        {
            if(CheckBattleManager())
            {
                battleManager.SetBoss(info.accountID);
            }
        }
    }

    /// <summary>
    /// Server relays on channel 4; SendMinion uses the maximum size hint for these nested spawn
    /// arrays. A client sends an unowned spawn to the battle manager, which is found on the object
    /// named GameManager, and an owned one to that player's PlayerMinion.
    /// </summary>
    private void MsgMinion(MinionInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            SendNetworkMsg(NetworkMsgType.MINION, connectionID, channelInfos[4].channelID, dataSize, true, conns[index].room);
        }
        else
        {
            if (string.IsNullOrEmpty(info.accountID))
            {
                if (CheckBattleManager())
                {
                    battleManager.SetMinion(info.minionGroupIndex, info.minionMultiSpawns);
                }
                else
                {
                    Debug.LogError("GameManager not found!");
                }
            }
            else
            {
                for (int i = 0; i < players.Length; i++)
                {
                    if (players[i].IsNullPlayer())
                    {
                        continue;
                    }

                    if (players[i].playerTrans != null && string.Equals(players[i].playerTrans.name, info.accountID))
                    {
                        PlayerMinion minion = players[i].playerTrans.GetComponent<PlayerMinion>();
                        if (minion != null)
                        {
                            minion.SetPlayerMinion(info.minionGroupIndex, info.minionMultiSpawns);
                        }

                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Aim and dodge carry a target position plus minion and AI indexes, which the server relays
    /// and a client passes to the battle manager.
    /// </summary>
    private void MsgMinionAim(MinionAIInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            SendNetworkMsg(NetworkMsgType.MINION_AIM, connectionID, channelInfos[0].channelID, dataSize, true, conns[index].room);
        }
        else
        {
            if(CheckBattleManager())
            {
                Vector3 curPos = Vector3.zero;
                curPos.Set(info.posX, info.posY, info.posZ);
                battleManager.SetMinionAim(curPos, info.minionIndex, info.aiIndex);
            }
        }
    }

    private void MsgMinionDodge(MinionAIInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            SendNetworkMsg(NetworkMsgType.MINION_DODGE, connectionID, channelInfos[0].channelID, dataSize, true, conns[index].room);
        }
        else
        {
            if(CheckBattleManager())
            {
                Vector3 curPos = Vector3.zero;
                curPos.Set(info.posX, info.posY, info.posZ);
                battleManager.SetMinionDodge(curPos, info.minionIndex, info.aiIndex);
            }
        }
    }

    private void MsgMinionDie(IndexInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            SendNetworkMsg(NetworkMsgType.MINION_DIE, connectionID, channelInfos[0].channelID, dataSize, true, conns[index].room);
        }
        else
        {
            if(CheckBattleManager())
            {
                battleManager.SetMinionDie(info.index);
            }
        }
    }

    /// <summary>
    /// amount carries the index SendAmmoConsume was given, passed on with the account ID.
    /// </summary>
    private void MsgAmmoConsume(AmountInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            SendNetworkMsg(NetworkMsgType.AMMO_CONSUME, connectionID, channelInfos[0].channelID, dataSize, true, conns[index].room);
        }
        else
        {
            if(CheckBattleManager())
            {
                battleManager.SetAmmoConsume(info.amount, info.accountID);
            }
        }
    }

    private void MsgAmmoBounce(AmmoBounceInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            SendNetworkMsg(NetworkMsgType.AMMO_BOUNCE, connectionID, channelInfos[0].channelID, dataSize, true, conns[index].room);
        }
        else
        {
            if(CheckBattleManager())
            {
                Vector3 curDir = Vector3.zero;
                curDir.Set(info.dirX, info.dirY, info.dirZ);
                battleManager.SetAmmoBounce(info.index, curDir);
            }
        }
    }

    private void MsgHealing(HealInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            SendNetworkMsg(NetworkMsgType.HEALING, connectionID, channelInfos[0].channelID, dataSize, true, conns[index].room);
        }
        else
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].IsNullPlayer())
                {
                    continue;
                }

                if (players[i].playerTrans != null && string.Equals(players[i].playerTrans.name, info.accountID))
                {
                    PlayerHP hp = players[i].playerTrans.GetComponent<PlayerHP>();
                    if (hp != null)
                    {
                        hp.SetHealing(info.name);
                    }
                    break;
                }
            }
        }
    }

    private void MsgCancelHealing(HealInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            SendNetworkMsg(NetworkMsgType.CANCEL_HEALING, connectionID, channelInfos[0].channelID, dataSize, true, conns[index].room);
        }
        else
        {
            for (int i = 0; i < players.Length; i++)
            {
                if (players[i].IsNullPlayer())
                {
                    continue;
                }

                if (players[i].playerTrans != null && string.Equals(players[i].playerTrans.name, info.accountID))
                {
                    PlayerHP hp = players[i].playerTrans.GetComponent<PlayerHP>();
                    if (hp != null)
                    {
                        hp.SetCancelHealing(info.isCheckHP, info.name);
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Server relays on channel 1; a client shows the line and flags whether it was its own.
    /// </summary>
    private void MsgChat(DialogInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            SendNetworkMsg(NetworkMsgType.CHAT, connectionID, channelInfos[1].channelID, dataSize, true, conns[index].room);
        }
        else
        {
            if(CheckChatManager())
            {
                chatManager.SetChat(info.dialog, string.Equals(info.accountID, curAccountID));
            }
        }
    }

    /// <summary>
    /// Server: adds the requested gain to the stored exchange balance and returns the new total to
    /// the sender only. Client: adds the gain to its running total and shows the new balance.
    /// </summary>
    private void MsgExchange(ExchangeInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            conns[index].exchange += info.gain;
            info.exchange = conns[index].exchange;

            SendNetworkMsg(NetworkMsgType.EXCHANGE, info, conns[index].aliveConnectionID, channelInfos[0].channelID, dataSize);
        }
        else
        {
            gainExchange += info.gain;
            curExchange = info.exchange;

            if (CheckLoginUIManager())
            {
                loginUIManager.SetResources();
                loginUIManager.PlayAudio(3);
            }
        }
    }

    /// <summary>
    /// Server: result starts at -1 and is set by the branch that matches. For ammo and aircraft the
    /// index must be within the pricing table, and an owned item gives 2. Currency is tried first
    /// when its price is above 0 and affordable, then exchange when its price is above 0, and an
    /// item with both prices at 0 stays at -1. Example: prices 100 and 5, balances 80 and 10, so
    /// currency fails, exchange drops to 5, gainExch becomes -5 and result is 0.
    /// </summary>
    private void MsgShopping(ShoppingInfo info, int dataSize, int index)
    {
        if (isRunningAsServer)
        {
            info.result = -1;

            if (info.shoppingType == 1)
            {
                if (info.index < ammoPricings.Length)
                {
                    bool isOwned = false;
                    // An index past the end of the possession string counts as not owned;
                    // SetAmmoPossession pads the string when the item is bought.
                    if (info.index < conns[index].ammoPossession.Length)
                    {
                        isOwned = int.Parse(conns[index].ammoPossession[info.index].ToString()) == 1;
                    }

                    if (isOwned)
                    {
                        info.result = 2;
                    }
                    else if (ammoPricings[info.index].currencyPrice > 0 && conns[index].currency >= ammoPricings[info.index].currencyPrice)
                    {
                        conns[index].currency -= ammoPricings[info.index].currencyPrice;
                        conns[index].SetAmmoPossession(info.index);
                        info.result = 0;
                        info.gainCurr -= ammoPricings[info.index].currencyPrice;
                    }
                    else if (ammoPricings[info.index].exchangePrice > 0)
                    {
                        if (conns[index].exchange >= ammoPricings[info.index].exchangePrice)
                        {
                            conns[index].exchange -= ammoPricings[info.index].exchangePrice;
                            conns[index].SetAmmoPossession(info.index);
                            info.result = 0;
                            info.gainExch -= ammoPricings[info.index].exchangePrice;
                        }
                        else
                        {
                            info.result = 1;
                        }
                    }
                    else if (ammoPricings[info.index].currencyPrice > 0)
                    {
                        info.result = 1;
                    }
                }
            }
            else if (info.shoppingType == 2)
            {
                if (info.index < aircraftPricings.Length)
                {
                    bool isOwned = false;
                    if (info.index < conns[index].aircraftPossession.Length)
                    {
                        isOwned = int.Parse(conns[index].aircraftPossession[info.index].ToString()) == 1;
                    }

                    if (isOwned)
                    {
                        info.result = 2;
                    }
                    else if (aircraftPricings[info.index].currencyPrice > 0 && conns[index].currency >= aircraftPricings[info.index].currencyPrice)
                    {
                        conns[index].currency -= aircraftPricings[info.index].currencyPrice;
                        conns[index].SetAircraftPossession(info.index);
                        info.result = 0;
                        info.gainCurr -= aircraftPricings[info.index].currencyPrice;
                    }
                    else if (aircraftPricings[info.index].exchangePrice > 0)
                    {
                        if (conns[index].exchange >= aircraftPricings[info.index].exchangePrice)
                        {
                            conns[index].exchange -= aircraftPricings[info.index].exchangePrice;
                            conns[index].SetAircraftPossession(info.index);
                            info.result = 0;
                            info.gainExch -= aircraftPricings[info.index].exchangePrice;
                        }
                        else
                        {
                            info.result = 1;
                        }
                    }
                    else if (aircraftPricings[info.index].currencyPrice > 0)
                    {
                        info.result = 1;
                    }
                }
            }
            else if (info.shoppingType == 3)
            {
                // Slots are full once the owned count reaches the number of slot prices. The price
                // entry comes from info.index as sent by the client, not from the current slot
                // count.
                if(conns[index].ammoSlot >= ammoSlotPricings.Length)
                {
                    info.result = 2;
                }
                else if (ammoSlotPricings[info.index].currencyPrice > 0 && conns[index].currency >= ammoSlotPricings[info.index].currencyPrice)
                {
                    conns[index].currency -= ammoSlotPricings[info.index].currencyPrice;
                    conns[index].ammoSlot++;
                    info.result = 0;
                    info.gainCurr -= ammoSlotPricings[info.index].currencyPrice;
                }
                else if (ammoSlotPricings[info.index].exchangePrice > 0)
                {
                    if (conns[index].exchange >= ammoSlotPricings[info.index].exchangePrice)
                    {
                        conns[index].exchange -= ammoSlotPricings[info.index].exchangePrice;
                        conns[index].ammoSlot++;
                        info.result = 0;
                        info.gainExch -= ammoSlotPricings[info.index].exchangePrice;
                    }
                    else
                    {
                        info.result = 1;
                    }
                }
                else if (ammoSlotPricings[info.index].currencyPrice > 0)
                {
                    info.result = 1;
                }
            }

            // Balances and inventories are copied into the reply only on success; every outcome is
            // still replied to the sender.
            if (info.result == 0)
            {
                info.currency = conns[index].currency;
                info.exchange = conns[index].exchange;
                info.ammoPss = conns[index].ammoPossession;
                info.aircraftPss = conns[index].aircraftPossession;
                info.ammoSt = conns[index].ammoSlot;
            }

            SendNetworkMsg(NetworkMsgType.SHOPPING, info, conns[index].aliveConnectionID, channelInfos[0].channelID, dataSize);
        }
        else
        {
            // Client: on success updates balances, inventories, slots and the shop UI; a newly
            // bought ammo is outfitted automatically when the ammo panel is open.
            if (info.result == -1)
            {
                Debug.Log("Shopping failed");
            }
            else if (info.result == 0)
            {
                gainCurrency += info.gainCurr;
                gainExchange += info.gainExch;
                curCurrency = info.currency;
                curExchange = info.exchange;
                curAmmoPossession = info.ammoPss;
                curAircraftPossession = info.aircraftPss;

                if (info.shoppingType == 3)
                {
                    isAmmoSlotPurchaseMessager = false;
                }
                curAmmoSlot = info.ammoSt;

                if (CheckLoginUIManager())
                {
                    loginUIManager.SetDisplay();
                    loginUIManager.SetResources();

                    if (loginUIManager.ammoDisplayPanel.activeSelf)
                    {
                        if(info.shoppingType == 1)
                        {
                            loginUIManager.SetAmmoAutoOutfit(info.index);
                        }
                        else
                        {
                            loginUIManager.SetAmmoDisplay(true);
                        }
                    }

                    loginUIManager.PlayAudio(4);
                }
                Debug.Log("Shopping succeed");
            }
            else if (info.result == 1)
            {
                if (CheckLoginUIManager())
                {
                    loginUIManager.SetMessage(10);
                    loginUIManager.CloseMessagerActivity();
                    loginUIManager.PlayAudio(5);
                }
                Debug.Log("Insufficient resources");
            }
            else if (info.result == 2)
            {
                if (CheckLoginUIManager())
                {
                    loginUIManager.SetMessage(11);
                    loginUIManager.CloseMessagerActivity();
                    loginUIManager.PlayAudio(5);
                }
                Debug.Log("Item is already in your inventory");
            }
        }
    }

    /// <summary>
    /// Returns the first free slot (ID 0), or -1 when every slot is in use.
    /// </summary>
    private int AllocateConnection()
    {
        int allocateID = -1;
        for (int i = 0; i < conns.Length; i++)
        {
            if(conns[i].aliveConnectionID == 0)
            {
                allocateID = i;
                break;
            }
        }

        return allocateID;
    }

    /// <summary>
    /// Returns the slot bound to the transport connection ID, or -1 if none is.
    /// </summary>
    private int GetConnection(int connID)
    {
        int conn = -1;
        for (int i = 0; i < conns.Length; i++)
        {
            if (conns[i].aliveConnectionID == connID)
            {
                conn = i;
                break;
            }
        }

        return conn;
    }

    /// <summary>
    /// Finds another live slot (not the requester's) holding the same account, saves and unbinds it
    /// while keeping its connection open, tells its room it left, and sends it result 4. Only the
    /// first match is handled; true makes MsgLogin answer 3 to the requester.
    /// </summary>
    private bool KickOff(string id, int dataSize, int index)
    {
        for (int i = 0; i < conns.Length; i++)
        {
            if (conns[i].aliveConnectionID > 0 && string.Equals(conns[i].accountID, id) && i != index)
            {
                string conAccountID = conns[i].accountID;
                int conRoom = conns[i].room;
                bool conIsInBattle = conns[i].isInBattle;
                bool conIsBattleLoadReady = conns[i].isBattleLoadReady;
                conns[i].Close(accountCharacter, accountCurrency, accountExchange, accountAmmo, accountAircraft, accountAmmoOutfit, accountAmmoSlot, true);
                Leave(conAccountID, conRoom, conIsInBattle, conIsBattleLoadReady);

                AccountInfo msg = new AccountInfo();
                msg.result = 4;

                SendNetworkMsg(NetworkMsgType.LOGIN, msg, conns[i].aliveConnectionID, channelInfos[0].channelID, dataSize);

                Debug.Log("Kick off player: " + conAccountID);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Lists up to maxRoomPlayers members of the room in slot order and marks them in battle, which
    /// MsgMatch treats as full and Leave requires. The list goes to the whole room with the
    /// moderate size hint, and each client fills its players array in this same order.
    /// </summary>
    private void BattleBegin(int roomIndex, int sceneIndex)
    {
        int curIndex = 0;
        BattleInfo info = new BattleInfo();
        info.sceneIndex = sceneIndex;
        info.playerDatas = new PlayerData[maxRoomPlayers];

        for (int i = 0; i < conns.Length; i++)
        {
            if(conns[i].room == roomIndex)
            {
                if (curIndex >= maxRoomPlayers)
                {
                    Debug.LogError("There is extra player in this room: " + roomIndex);
                    break;
                }

                PlayerData d = new PlayerData();
                d.accountID = conns[i].accountID;
                d.character = conns[i].character;
                info.playerDatas[curIndex] = d;

                conns[i].isInBattle = true;
                curIndex++;
            }
        }

        SendNetworkMsg(NetworkMsgType.BATTLE, info, connectionID, channelInfos[0].channelID, moderateBufferSize, true, roomIndex);
    }

    /// <summary>
    /// A room index at 0 or above resets every member of that room; otherwise only the given slot
    /// goes back to no room with its battle flags cleared.
    /// </summary>
    private void ResetMatch(int index, int resetRoom = -1)
    {
        if(resetRoom >= 0)
        {
            for (int i = 0; i < conns.Length; i++)
            {
                if (conns[i].room == resetRoom)
                {
                    conns[i].room = -1;
                    conns[i].isBattleLoadReady = false;
                    conns[i].isInBattle = false;
                }
            }
        }
        else
        {
            conns[index].room = -1;
            conns[index].isBattleLoadReady = false;
            conns[index].isInBattle = false;
        }
    }

    /// <summary>
    /// Only a member that was in a battle needs announcing; anyone still in the lobby or a waiting
    /// room leaves without a message. If the leaver had not reported being loaded, the room's ready
    /// check runs again so the rest are not left waiting on it.
    /// </summary>
    private void Leave(string id, int roomIndex, bool isInBattle, bool isBattleLoadReady)
    {
        if (string.IsNullOrEmpty(id))
        {
            return;
        }

        if (roomIndex < 0)
        {
            return;
        }

        if (!isInBattle)
        {
            return;
        }

        EventInfo eInfo = new EventInfo();
        eInfo.accountID = id;

        SendNetworkMsg(NetworkMsgType.LEAVE, eInfo, connectionID, channelInfos[0].channelID, regularBufferSize, true, roomIndex);

        if (!isBattleLoadReady)
        {
            MsgBattleLoadReady(regularBufferSize, -1, roomIndex);
        }
    }

    /// <summary>
    /// The gain grows with the square of the player count and is split by survivors, using integer
    /// division. Example: baseGain 10, 3 players and 2 alive gives 90 / 2 = 45; no survivors gives
    /// 0.
    /// </summary>
    private int CalcBattleGain(int amt, int alive)
    {
        if (alive <= 0)
            return 0;

        return (baseGain * amt * amt) / alive;
    }

    /// <summary>
    /// Returns the smallest pooled buffer that holds the size hint. Example: with sizes 64, 256,
    /// 1024 and 4096, a hint of 300 returns the 1024-byte buffer. Hints above the maximum are
    /// logged and still get the maximum buffer.
    /// </summary>
    private byte[] GetSuitableBuffer(int dataSize)
    {
        if (dataSize <= smallBufferSize)
        {
            return smallBuffer;
        }
        else if (dataSize <= regularBufferSize)
        {
            return regularBuffer;
        }
        else if (dataSize <= moderateBufferSize)
        {
            return moderateBuffer;
        }
        else if (dataSize <= maximumBufferSize)
        {
            return maximumBuffer;
        }
        else
        {
            Debug.LogError("Data size is out of regularBuffer! Data size is: " + dataSize);
            return maximumBuffer;
        }
    }

    /// <summary>
    /// The scene loads in the background but stays inactive; the operation is handed to the login
    /// UI so MsgBattleLoadReady can activate it once the whole room is ready. Without a login UI
    /// nothing keeps the operation, and it is never released.
    /// </summary>
    private void LoadBattle(int sceneIndex)
    {
        AsyncOperation op = SceneManager.LoadSceneAsync(sceneIndex);
        op.allowSceneActivation = false;

        if (CheckLoginUIManager())
        {
            loginUIManager.SetMessageOut(0.0f);
            loginUIManager.SetLobby(false);
            loginUIManager.SetLoading(true);
            loginUIManager.LoadingAsyncOperation = op;
        }
    }

    /// <summary>
    /// Looks the manager up by object name the first time and caches it; Unity's overloaded null
    /// check treats a destroyed component as null, so after a scene change the lookup runs again.
    /// </summary>
    private bool CheckBattleManager()
    {
        if (battleManager != null)
        {
            return true;
        }

        GameObject obj = GameObject.Find("GameManager");
        if (obj == null)
        {
            return false;
        }

        BattleManager bm = obj.GetComponent<BattleManager>();
        if (bm == null)
        {
            return false;
        }

        battleManager = bm;

        return true;
    }

    /// <summary>
    /// Same cached lookup for the login UI, used to show messages and switch panels.
    /// </summary>
    private bool CheckLoginUIManager()
    {
        if (loginUIManager != null)
        {
            return true;
        }

        GameObject obj = GameObject.Find("LoginManager");
        if (obj == null)
        {
            return false;
        }

        LoginUIManager lm = obj.GetComponent<LoginUIManager>();
        if (lm == null)
        {
            return false;
        }

        loginUIManager = lm;

        return true;
    }

    /// <summary>
    /// The chat manager is looked up on the same LoginManager object as the login UI.
    /// </summary>
    private bool CheckChatManager()
    {
        if (chatManager != null)
        {
            return true;
        }

        GameObject obj = GameObject.Find("LoginManager");
        if (obj == null)
        {
            return false;
        }

        ChatManager cm = obj.GetComponent<ChatManager>();
        if (cm == null)
        {
            return false;
        }

        chatManager = cm;

        return true;
    }

    /// <summary>
    /// connectionID is set as soon as the request is accepted, before the ConnectEvent arrives, so
    /// repeated calls do nothing until a DisconnectEvent resets it to 0.
    /// </summary>
    public void SendConnect()
    {
        if (connectionID > 0)
        {
            Debug.Log("Connected already. ConnectionID: " + connectionID);
            return;
        }

        byte error;
        int connID = NetworkTransport.Connect(socketID, serverAddress, port, 0, out error);
        if (connID > 0)
        {
            connectionID = connID;

            if (CheckLoginUIManager())
            {
                loginUIManager.SetMessage(0);
            }

            Debug.Log("Try connected to server. ConnectionID: " + connectionID);
        }
    }

    /// <summary>
    /// A successful disconnect also quits the application.
    /// </summary>
    public void SendDisconnect()
    {
        if (NetworkTransport.Disconnect(socketID, connectionID, out byte error))
        {
            Debug.Log("Disconnected to server");
            Application.Quit();
        }
    }

    public void SendLog()
    {
    }

    public void SendMultiLog()
    {
    }

    /// <summary>
    /// Empty fields are refused locally; otherwise the password is sent as typed and the server
    /// does the salting and hashing in Conn.
    /// </summary>
    public void SendLogin(string account, string pw)
    {
        if(string.IsNullOrEmpty(account) || string.IsNullOrEmpty(pw))
        {
            if (CheckLoginUIManager())
            {
                loginUIManager.SetMessage(2);
            }
            Debug.Log("Please enter an account or password");
            return;
        }

        AccountInfo info = new AccountInfo();
        info.id = account;
        info.pw = pw;

        SendNetworkMsg(NetworkMsgType.LOGIN, info, connectionID, channelInfos[0].channelID, regularBufferSize);

        if (CheckLoginUIManager())
        {
            loginUIManager.SetMessage(1);
        }

    }

    public void SendLogout()
    {
        SendNetworkMsg(NetworkMsgType.LOGOUT, null, connectionID, channelInfos[0].channelID, regularBufferSize);

        if (CheckLoginUIManager())
        {
            loginUIManager.SetMessage(8);
        }
    }

    /// <summary>
    /// Random.Range with int bounds excludes the upper one, so the pick is any build scene except
    /// index 0, which is the lobby scene reloaded on return.
    /// </summary>
    public void SendMatching()
    {
        if (string.IsNullOrEmpty(curAccountID))
        {
            Debug.Log("You have to login first");
            return;
        }

        MatchInfo info = new MatchInfo();
        info.accountID = curAccountID;
        info.character = curCharacter;
        info.ammoOf = curAmmoOutfit;

        // The server uses this scene only if this request fills the room.
        info.sceneIndex = UnityEngine.Random.Range(1, SceneManager.sceneCountInBuildSettings);

        SendNetworkMsg(NetworkMsgType.MATCH, info, connectionID, channelInfos[0].channelID, regularBufferSize);
    }

    public void SendUnmatching()
    {
        if (string.IsNullOrEmpty(curAccountID))
        {
            Debug.Log("You have to login first");
            return;
        }

        MatchInfo info = new MatchInfo();
        info.accountID = curAccountID;

        SendNetworkMsg(NetworkMsgType.UNMATCH, info, connectionID, channelInfos[0].channelID, regularBufferSize);
    }

    /// <summary>
    /// Asks the server to start the battle for this client's current room at once, with a randomly
    /// chosen battle scene.
    /// </summary>
    public void SendBattle()
    {
        if (string.IsNullOrEmpty(curAccountID))
        {
            Debug.Log("You have to login first");
            return;
        }

        BattleInfo info = new BattleInfo();
        info.sceneIndex = UnityEngine.Random.Range(1, SceneManager.sceneCountInBuildSettings);

        SendNetworkMsg(NetworkMsgType.BATTLE, info, connectionID, channelInfos[0].channelID, regularBufferSize);
    }

    /// <summary>
    /// Motion uses channel 2 and the small size hint, so the serialized UnitMotion must fit in
    /// smallBufferSize.
    /// </summary>
    public void SendMotion(Transform trans)
    {
        UnitMotion motion = new UnitMotion();
        motion.accountID = curAccountID;
        motion.posX = trans.position.x;
        motion.posY = trans.position.y;
        motion.posZ = trans.position.z;
        motion.rotX = trans.eulerAngles.x;
        motion.rotY = trans.eulerAngles.y;
        motion.rotZ = trans.eulerAngles.z;

        SendNetworkMsg(NetworkMsgType.MOTION, motion, connectionID, channelInfos[2].channelID, smallBufferSize);
    }

    public void SendAttack(Transform trans, int index, int rank, int varHorizontal, int varVertical, int varAngle, string homingName)
    {
        AttackInfo info = new AttackInfo();
        info.accountID = curAccountID;
        info.posX = trans.position.x;
        info.posY = trans.position.y;
        info.posZ = trans.position.z;
        info.rotX = trans.eulerAngles.x;
        info.rotY = trans.eulerAngles.y;
        info.rotZ = trans.eulerAngles.z;
        info.index = index;
        info.rank = rank;
        info.horizontal = varHorizontal;
        info.vertical = varVertical;
        info.angle = varAngle;
        info.homingName = homingName;

        SendNetworkMsg(NetworkMsgType.ATTACK, info, connectionID, channelInfos[1].channelID, regularBufferSize);
    }

    public void SendCancelAttack()
    {
        EventInfo info = new EventInfo();
        info.accountID = curAccountID;

        SendNetworkMsg(NetworkMsgType.CANCEL_ATTACK, info, connectionID, channelInfos[0].channelID, regularBufferSize);
    }

    public void SendHP(int hp)
    {
        AmountInfo info = new AmountInfo();
        info.accountID = curAccountID;
        info.amount = hp;

        SendNetworkMsg(NetworkMsgType.HP, info, connectionID, channelInfos[1].channelID, regularBufferSize);
    }

    public void SendAmmo(int sum)
    {
        AmountInfo info = new AmountInfo();
        info.accountID = curAccountID;
        info.amount = sum;

        SendNetworkMsg(NetworkMsgType.AMMO, info, connectionID, channelInfos[1].channelID, regularBufferSize);
    }

    public void SendBoss()
    {
        EventInfo info = new EventInfo();
        info.accountID = curAccountID;

        SendNetworkMsg(NetworkMsgType.BOSS, info, connectionID, channelInfos[0].channelID, regularBufferSize);
    }

    /// <summary>
    /// A null account ID marks shared battle minions; the client's own ID marks its personal
    /// minions.
    /// </summary>
    public void SendMinion(int index, MinionMultiSpawn[] mmss, bool isPlayerMinion)
    {
        MinionInfo info = new MinionInfo();
        info.accountID = isPlayerMinion ? curAccountID : null;
        info.minionGroupIndex = index;
        info.minionMultiSpawns = mmss;

        SendNetworkMsg(NetworkMsgType.MINION, info, connectionID, channelInfos[4].channelID, maximumBufferSize);
    }

    public void SendAmmoConsume(int index)
    {
        AmountInfo info = new AmountInfo();
        info.accountID = curAccountID;
        info.amount = index;

        SendNetworkMsg(NetworkMsgType.AMMO_CONSUME, info, connectionID, channelInfos[0].channelID, regularBufferSize);
    }

    /// <summary>
    /// amount is the count of filled entries in this client's room table, which the server feeds to
    /// CalcBattleGain.
    /// </summary>
    public void SendBattleGain(bool isWin, bool isBoss, int alive)
    {
        BattleGainInfo info = new BattleGainInfo();
        info.amount = GetPlayerAmount();
        info.alive = alive;
        info.isWin = isWin;
        info.isBoss = isBoss;

        SendNetworkMsg(NetworkMsgType.BATTLE_GAIN, info, connectionID, channelInfos[0].channelID, regularBufferSize);
    }

    /// <summary>
    /// isClearRoom asks the server to release the whole room rather than only this client.
    /// </summary>
    public void SendBackToLobby(bool isClearRoom)
    {
        LobbyInfo info = new LobbyInfo();
        info.isClearRoom = isClearRoom;

        SendNetworkMsg(NetworkMsgType.LOBBY, info, connectionID, channelInfos[0].channelID, regularBufferSize);
    }

    public void SendBattleLoadReady()
    {
        SendNetworkMsg(NetworkMsgType.BATTLE_LOAD_READY, null, connectionID, channelInfos[0].channelID, regularBufferSize);
    }

    public void SendMinionAim(Vector3 pos, int mIndex, int aIndex)
    {
        MinionAIInfo info = new MinionAIInfo();
        info.posX = pos.x;
        info.posY = pos.y;
        info.posZ = pos.z;
        info.minionIndex = mIndex;
        info.aiIndex = aIndex;

        SendNetworkMsg(NetworkMsgType.MINION_AIM, info, connectionID, channelInfos[0].channelID, regularBufferSize);
    }

    public void SendMinionDodge(Vector3 pos, int mIndex, int aIndex)
    {
        MinionAIInfo info = new MinionAIInfo();
        info.posX = pos.x;
        info.posY = pos.y;
        info.posZ = pos.z;
        info.minionIndex = mIndex;
        info.aiIndex = aIndex;

        SendNetworkMsg(NetworkMsgType.MINION_DODGE, info, connectionID, channelInfos[0].channelID, regularBufferSize);
    }

    public void SendMinionDie(int index)
    {
        IndexInfo info = new IndexInfo();
        info.index = index;

        SendNetworkMsg(NetworkMsgType.MINION_DIE, info, connectionID, channelInfos[0].channelID, regularBufferSize);
    }

    public void SendHealing(string bondName)
    {
        HealInfo info = new HealInfo();
        info.accountID = curAccountID;
        info.name = bondName;

        SendNetworkMsg(NetworkMsgType.HEALING, info, connectionID, channelInfos[0].channelID, regularBufferSize);
    }
    public void SendCancelHealing(string bondName, bool isCheckHP)
    {
        HealInfo info = new HealInfo();
        info.accountID = curAccountID;
        info.name = bondName;
        info.isCheckHP = isCheckHP;

        SendNetworkMsg(NetworkMsgType.CANCEL_HEALING, info, connectionID, channelInfos[0].channelID, regularBufferSize);
    }

    public void SendChat(string text)
    {
        DialogInfo info = new DialogInfo();
        info.accountID = curAccountID;
        info.dialog = text;

        SendNetworkMsg(NetworkMsgType.CHAT, info, connectionID, channelInfos[1].channelID, regularBufferSize);
    }

    /// <summary>
    /// The server adds gain to the stored exchange balance as sent, and replies with the new total.
    /// </summary>
    public void SendExchange(int gain)
    {
        ExchangeInfo info = new ExchangeInfo();
        info.gain = gain;

        SendNetworkMsg(NetworkMsgType.EXCHANGE, info, connectionID, channelInfos[0].channelID, regularBufferSize);
    }

    /// <summary>
    /// Only the type and index are sent; the server decides the price and the result.
    /// </summary>
    public void SendShopping(int shoppingType, int index)
    {
        ShoppingInfo info = new ShoppingInfo();
        info.shoppingType = shoppingType;
        info.index = index;

        SendNetworkMsg(NetworkMsgType.SHOPPING, info, connectionID, channelInfos[0].channelID, regularBufferSize);
    }

    public void SendAmmoBounce(int index, Vector3 dir)
    {
        AmmoBounceInfo info = new AmmoBounceInfo();
        info.index = index;
        info.dirX = dir.x;
        info.dirY = dir.y;
        info.dirZ = dir.z;

        SendNetworkMsg(NetworkMsgType.AMMO_BOUNCE, info, connectionID, channelInfos[0].channelID, regularBufferSize);
    }

    /// <summary>
    /// When the previous sample came less than 0.15 s ago and a forecast exists, the target is
    /// pushed one more step past the new sample; otherwise it snaps to the sample. Example: last x
    /// 10, new x 12 gives a target of 14. A forecast exactly at the origin counts as none, and the
    /// first sample always snaps because lastForecastTime starts at 0.
    /// </summary>
    private void ForecastMotion(int i, Vector3 curPos, Vector3 curRot)
    {
        float elapsed = Time.time - players[i].lastForecastTime;
        if (elapsed < 0.15f && players[i].forecastPos != Vector3.zero)
        {
            players[i].forecastPos = 2f * (curPos - players[i].lastPos) + players[i].lastPos;
            // Rotation is extrapolated per Euler component in degrees; wrapped values still give
            // the intended angle. Example: 350 to 10 gives -330, which is 30 degrees.
            players[i].forecastRot = 2f * (curRot - players[i].lastRot) + players[i].lastRot;
        }
        else
        {
            players[i].forecastPos = curPos;
            players[i].forecastRot = curRot;
        }

        players[i].lastPos = curPos;
        players[i].lastRot = curRot;
        players[i].interval = elapsed;
        players[i].lastForecastTime = Time.time;
    }

    /// <summary>
    /// Client only, per fixed step: each remote player with at least one motion sample moves and
    /// turns toward its forecast by a fraction of motionLerpFactor times fixedDeltaTime. Example:
    /// factor 10 and a 0.02 s step move 20 percent of the remaining distance. Players that left,
    /// whose death countdown has finished, or who are local are skipped.
    /// </summary>
    private void UpdateForecastMotion()
    {
        if (isRunningAsServer)
        {
            return;
        }

        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].IsNullPlayer())
            {
                continue;
            }

            if (players[i].interval <= 0f)
            {
                continue;
            }

            if (players[i].lastForecastTime <= 0f)
            {
                continue;
            }

            if (players[i].isLeave)
            {
                continue;
            }

            // A finished countdown freezes the player; a running one still allows smoothing until
            // it reaches 0.
            if (players[i].countDowntimer == 0)
            {
                continue;
            }
            else if (players[i].countDowntimer > 0)
            {
                players[i].countDowntimer -= Time.fixedDeltaTime;
                if (players[i].countDowntimer < 0)
                {
                    players[i].countDowntimer = 0;
                }
            }

            // The local player's transform is driven by its own input, not by forecasts.
            if (CheckLocalPlayer(players[i].accountID))
            {
                continue;
            }

            // playerTrans is non-null here, because lastForecastTime is only set through
            // MsgMotion, which requires a matching transform.
            Vector3 fcPos = Vector3.Lerp(players[i].playerTrans.position, players[i].forecastPos, motionLerpFactor * Time.fixedDeltaTime);
            Quaternion tmpTo = Quaternion.identity;
            tmpTo.eulerAngles = players[i].forecastRot;
            Quaternion fcRot = Quaternion.Lerp(players[i].playerTrans.rotation, tmpTo, motionLerpFactor * Time.fixedDeltaTime);

            // Using "SetPositionAndRotation" to optimize
            players[i].playerTrans.SetPositionAndRotation(fcPos, fcRot);
        }
    }

    private void UpdateNetworkInfo()
    {
    }

    /// <summary>
    /// Returns the array itself, not a copy, so writes to its elements change this manager's room
    /// table.
    /// </summary>
    public Player[] GetPlayers()
    {
        return players;
    }

    public int GetPlayerAmount()
    {
        int amt = 0;
        for (int i = 0; i < players.Length; i++)
        {
            if (!players[i].IsNullPlayer())
            {
                amt++;
            }
        }

        return amt;
    }

    /// <summary>
    /// Compares by account ID, which is also the name of each player's object in the battle scene.
    /// </summary>
    public bool CheckLocalPlayer(string checkName)
    {
        return string.Equals(curAccountID, checkName);
    }

    public string GetLocalPlayerID()
    {
        return curAccountID;
    }

    public int GetLocalCharacter()
    {
        return curCharacter;
    }

    public void SetLocalCharacter(int character)
    {
        curCharacter = character;
    }

    /// <summary>
    /// True only when the first player in table order whose object is active is the local one, so
    /// exactly one client in the room reports true.
    /// </summary>
    public bool CheckExclusiveSender()
    {
        bool isExclusive = false;
        for (int i = 0; i < players.Length; i++)
        {
            if (players[i].playerTrans != null && players[i].playerTrans.gameObject.activeSelf)
            {
                isExclusive = CheckLocalPlayer(players[i].playerTrans.name);
                break;
            }
        }

        return isExclusive;
    }

    /// <summary>
    /// An index past the end of the string counts as not owned.
    /// </summary>
    public bool CheckAmmoPossession(int index)
    {
        return (index < curAmmoPossession.Length) && int.Parse(curAmmoPossession[index].ToString()) == 1;
    }

    public bool CheckAircraftPossession(int index)
    {
        return (index < curAircraftPossession.Length) && int.Parse(curAircraftPossession[index].ToString()) == 1;
    }

    public bool CheckAmmoOutfitted(int index)
    {
        return (index < curAmmoOutfit.Length) && int.Parse(curAmmoOutfit[index].ToString()) == 1;
    }

    /// <summary>
    /// Toggles whether an owned ammo is outfitted, on the client only; the result reaches the
    /// server in MatchInfo.ammoOf at the next match. When turning one on would exceed the slot
    /// count, outfitted entries are cleared from the lowest index up. Example: 3 slots, outfit
    /// "111", owned index 4 gives "11100", then one entry is cleared to "01100", then "01101".
    /// </summary>
    public void SetAmmoOutfit(int index)
    {
        // An ammo that is not owned, including an index beyond the possession string, cannot be
        // outfitted and is ignored.
        if (!(index < curAmmoPossession.Length && int.Parse(curAmmoPossession[index].ToString()) != 0))
        {
            return;
        }

        while (index >= curAmmoOutfit.Length)
        {
            curAmmoOutfit += "0";
        }

        bool isOutfit = int.Parse(curAmmoOutfit[index].ToString()) == 1;

        if (!isOutfit)
        {
            // How many outfitted entries must go so the new one fits: outfitted minus slots plus
            // one, which is 0 or less when a slot is free.
            int goalAmt = GetAmmoOutfittedAmount() - curAmmoSlot + 1;
            for (int i = 0; i < curAmmoOutfit.Length; i++)
            {
                if (goalAmt <= 0)
                    break;

                if (int.Parse(curAmmoOutfit[i].ToString()) == 1)
                {
                    curAmmoOutfit = curAmmoOutfit.Remove(i, 1);
                    curAmmoOutfit = curAmmoOutfit.Insert(i, "0");
                    goalAmt--;
                }
            }
        }

        curAmmoOutfit = curAmmoOutfit.Remove(index, 1);
        curAmmoOutfit = curAmmoOutfit.Insert(index, isOutfit ? "0" : "1");
    }

    /// <summary>
    /// Counts the '1' characters in the outfit string.
    /// </summary>
    public int GetAmmoOutfittedAmount()
    {
        int amt = 0;

        for (int i = 0; i < curAmmoOutfit.Length; i++)
        {
            amt += int.Parse(curAmmoOutfit[i].ToString()) == 1 ? 1 : 0;
        }

        return amt;
    }

    /// <summary>
    /// Round-trip time of this client's connection to the server, as reported by the transport.
    /// </summary>
    public int GetRTT()
    {
        return NetworkTransport.GetCurrentRTT(socketID, connectionID, out byte err);
    }
}

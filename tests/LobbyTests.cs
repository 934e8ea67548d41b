/*
 * Drives headless clients through a World harness to check the lobby end to end: it logs players
 * in, sends text commands with Do and reads UI components by object name. Server replies arrive
 * some frames later, so most assertions follow an Until wait instead of a fixed step count. Earn
 * is the shared way to get points: it sends an exchange command and waits for the points label to
 * change. Each test builds its own World in a using block, so its server and clients are disposed
 * when the test ends.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.UI;
using Xunit;

/// <summary>The lobby's jobs: aircraft, shop, ammo outfit, exchange, chat, resolution, FPS and RTT.</summary>
public class LobbyTests
{
    /// <summary>
    /// Refusals and confirmations from the server, such as "Not enough funds", land in this label.
    /// </summary>
    private static string Message(World w, Engine e)
    {
        return w.Get<Text>(e, "msgText").text;
    }

    /// <summary>
    /// GameObject.Find returns only active objects, so a panel that exists but is hidden counts as
    /// absent here.
    /// </summary>
    private static bool Active(World w, Engine e, string name)
    {
        return e.Run(() => GameObject.Find(name) != null);
    }

    private static void Earn(World w, Engine e, int pt)
    {
        // The label is captured first so the wait ends on the server's reply; an exchange that
        // left the text unchanged would make Until fail after its limit.
        string before = w.Get<Text>(e, "ptText").text;
        w.Do(e, "exchange " + pt);
        w.Until(() => w.Get<Text>(e, "ptText").text != before, 10, "exchange");
    }

    [Fact]
    public void PrevAndNextBrowseTheAircraftWithLockedAndPurchasePanels()
    {
        using (World w = new World(1))
        {
            w.Login(w.A, "al");
            Assert.Equal("Hornet", w.Get<Text>(w.A, "displayName").text);
            Assert.False(Active(w, w.A, "CraftPurchasePanel"));
            // The first aircraft is already owned, so there is no purchase panel, and Previous is
            // disabled at the start of the list.
            Assert.False(w.Get<Button>(w.A, "PreviousButton").interactable);

            w.Do(w.A, "next");
            Assert.Equal("Falcon", w.Get<Text>(w.A, "displayName").text);
            Assert.True(Active(w, w.A, "CraftPurchasePanel"));
            // An aircraft not yet owned cannot be taken into the match, so the main button is
            // disabled while its purchase panel shows.
            Assert.False(w.Get<Button>(w.A, "MainButton").interactable);
            Assert.Equal(0.7f, w.Get<Slider>(w.A, "dpsSlider").value, 3);

            w.Do(w.A, "next");
            w.Do(w.A, "next");
            // Two steps on from Falcon reach Phantom, and prev from it gives Raptor, so the order
            // is Hornet, Falcon, Raptor, Phantom.
            Assert.Equal("Phantom", w.Get<Text>(w.A, "displayName").text);
            Assert.True(Active(w, w.A, "LockedPanel"));
            Assert.False(Active(w, w.A, "CraftPurchasePanel"));
            // Phantom shows the locked panel instead of a purchase panel, and Next is disabled at
            // the end of the list.
            Assert.False(w.Get<Button>(w.A, "NextButton").interactable);

            w.Do(w.A, "prev");
            Assert.Equal("Raptor", w.Get<Text>(w.A, "displayName").text);
            Assert.False(Active(w, w.A, "LockedPanel"));
        }
    }

    [Fact]
    public void BuyingAnAircraftIsCheckedForFundsAndPossessionByTheServer()
    {
        using (World w = new World(1))
        {
            w.Login(w.A, "bo");
            w.Do(w.A, "next");
            w.Do(w.A, "next");
            // The 10 points earned here fall short of Raptor's 30pt price, so the first confirm
            // must be refused.
            Earn(w, w.A, 10);

            w.Do(w.A, "buycraft");
            Assert.Contains("messagerDesc: Price: 30pt", w.Screen(w.A));
            w.Do(w.A, "confirm");
            w.Until(() => Message(w, w.A) == "Not enough funds", 10, "refusal");

            Earn(w, w.A, 20);
            w.Do(w.A, "buycraft");
            w.Do(w.A, "confirm");
            w.Do(w.A, "buycraft");
            w.Do(w.A, "confirm");
            w.Until(() => Message(w, w.A) == "You already own it", 10, "second purchase refused");
            // 10 + 20 earned minus the 30pt price leaves 0, which shows that only the first of the
            // two confirms was charged.
            Assert.Equal("0", w.Get<Text>(w.A, "ptText").text);
            Assert.False(Active(w, w.A, "CraftPurchasePanel"));
            Assert.True(w.Get<Button>(w.A, "MainButton").interactable);

            // the Falcon is priced in currency alone, which a new account lacks
            w.Do(w.A, "prev");
            w.Do(w.A, "buycraft");
            w.Do(w.A, "confirm");
            w.Until(() => Message(w, w.A) == "Not enough funds", 10, "refusal in currency");
        }
    }

    [Fact]
    public void AmmoBoughtFromTheDisplayIsOutfittedAndAFullOutfitOffersASlot()
    {
        using (World w = new World(1))
        {
            w.Login(w.A, "cy");
            Earn(w, w.A, 50);
            w.Do(w.A, "ammo");
            w.Do(w.A, "buy 4");
            Assert.Contains("messagerTitle: Purchase Ammo E", w.Screen(w.A));
            w.Do(w.A, "confirm");
            w.Until(() => w.Get<Text>(w.A, "ptText").text == "40", 10, "ammo E bought");
            // Buying E costs 10 of the 50 points, leaving 40, and the gain label shows the change
            // as -10.
            Assert.Equal("-10", w.Get<Text>(w.A, "ptGainText").text);
            ZMNetworkManager network = w.Get<ZMNetworkManager>(w.A, "ZMNetworkManager");
            // A bought ammo is equipped at once; A (index 0) is not equipped at this point, so
            // "buy 0" next acts as an equip request.
            Assert.True(network.CheckAmmoOutfitted(4));
            Assert.False(network.CheckAmmoOutfitted(0));

            // The three slots are full: equipping A offers the fourth slot, which confirm buys.
            w.Do(w.A, "buy 0");
            Assert.Contains("messagerTitle: Slot 4", w.Screen(w.A));
            w.Do(w.A, "confirm");
            w.Until(() => network.CurAmmoSlot == 4, 10, "slot bought");
            w.Do(w.A, "buy 0");
            // With the fourth slot bought, equipping A fills it instead of displacing anything.
            Assert.Equal(4, network.GetAmmoOutfittedAmount());

            // Full again: once the next slot was offered, equipping unequips the first equipped ammo.
            w.Do(w.A, "buy 7");
            w.Do(w.A, "confirm");
            w.Until(() => network.CheckAmmoOutfitted(7), 10, "ammo H bought");
            w.Do(w.A, "buy 0");
            Assert.Contains("messagerTitle: Slot 5", w.Screen(w.A));
            w.Do(w.A, "cancel");
            // Once the slot-5 offer is cancelled, the next equip request swaps out B (index 1), so
            // the count stays at 4.
            w.Do(w.A, "buy 0");
            Assert.True(network.CheckAmmoOutfitted(0));
            Assert.False(network.CheckAmmoOutfitted(1));
            Assert.Equal(4, network.GetAmmoOutfittedAmount());
        }
    }

    [Fact]
    public void ChatReachesEveryoneInTheLobbyTheSenderInBold()
    {
        using (World w = new World(2))
        {
            w.Login(w.A, "di");
            w.Login(w.B, "ed");
            Assert.Null(w.Do(w.A, "chat hello"));
            w.Until(() => ChatLines(w, w.B).Length == 1, 10, "chat on the other client");
            w.Until(() => ChatLines(w, w.A).Length == 1, 10, "chat on the sender");
            Assert.Equal("hello", ChatLines(w, w.B)[0].text);
            Assert.Equal(FontStyle.Bold, ChatLines(w, w.A)[0].fontStyle);
            Assert.NotEqual(FontStyle.Bold, ChatLines(w, w.B)[0].fontStyle);

            // A second message sent right after the first is refused, and Do returns something
            // non-null instead of null.
            Assert.NotNull(w.Do(w.A, "chat again"));
            w.Step(90);
            // B's message is only whitespace, and after 30 frames A still has one line, so it is
            // never posted.
            w.Do(w.B, "chat ");
            w.Step(30);
            Assert.Single(ChatLines(w, w.A));

            // as the view (200 high) fills, two lines (30 high each) at once: the view scrolls on to the newest
            for (int i = 0; i < 4; i++)
            {
                // Waiting 31 frames before each round keeps both senders clear of the interval
                // that refused "chat again".
                w.Step(31);
                w.Do(w.A, "chat a" + i);
                w.Do(w.B, "chat b" + i);
            }
            // One "hello" plus 4 rounds of two messages gives 9 lines.
            w.Until(() => ChatLines(w, w.A).Length == 9, 10, "the lines");
            w.Step(30);
            RectTransform content = w.Get<RectTransform>(w.A, "ChatContent");
            // 9 lines of 30 give a content height of 270; minus the 200-high view, the content
            // sits scrolled by 70, checked to within 1.
            Assert.Equal(270f, w.A.Run(() => content.sizeDelta.y));
            Assert.Equal(70f, w.A.Run(() => content.anchoredPosition.y), 1f);
        }
    }

    private static Text[] ChatLines(World w, Engine e)
    {
        // Only active chatText objects are counted, so lines that exist but are hidden are left
        // out.
        return e.Run(() => e.Objects.Where(o => o.name == "chatText" && o.activeInHierarchy).Select(o => o.GetComponent<Text>()).ToArray());
    }

    [Fact]
    public void ResolutionSelectionSetsTheScreen()
    {
        using (World w = new World(1))
        {
            w.Login(w.A, "fa");
            w.Do(w.A, "resolution");
            Assert.Equal(1920, w.A.Run(() => Screen.width));
            Assert.Equal(1080, w.A.Run(() => Screen.height));
        }
    }

    [Fact]
    public void FpsAndRttTextsShowTheFrameCountAndTheMeasuredRoundTrip()
    {
        using (World w = new World(1))
        {
            w.Login(w.A, "gu");
            // A positive whole number means a round trip has been measured and shown.
            w.Until(() => int.TryParse(w.Get<Text>(w.A, "rttText").text, out int rtt) && rtt > 0, 10, "RTT");
            // The harness steps frames at 1/30 s, so the FPS label reads 30.
            Assert.Equal("30", w.Get<Text>(w.A, "fpsText").text);
        }
    }
}

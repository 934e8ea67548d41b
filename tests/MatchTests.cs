/*
 * Checks matchmaking and battle loading with a server and two clients. Readying puts a player in a
 * room whose count shows as "n/", and readying again leaves it. The battle button starts a room
 * before it is full, while a full room loads behind a bar and enters battle only when every member
 * is load-ready. InBattle tells that a client is in battle by whether an active GameManager exists
 * in its scene.
 */
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.UI;
using Xunit;

/// <summary>Matchmaking and battle loading: ready, unready, start early, full room, load-ready, activation.</summary>
public class MatchTests
{
    private static bool InBattle(Engine e)
    {
        return e.Run(() => GameObject.Find("GameManager") != null);
    }

    private static void LogInBoth(World w)
    {
        w.Login(w.A, "ann");
        w.Login(w.B, "ben");
    }

    [Fact]
    public void ReadyShowsTheRoomCountAndUnreadyLeavesTheRoom()
    {
        using (World w = new World(2))
        {
            // A room of three, so that two roomers wait together.
            w.Server.Run(() => GameObject.Find("ZMNetworkManager").GetComponent<ZMNetworkManager>().maxRoomPlayers = 3);
            LogInBoth(w);

            // "ready" toggles: the first press joins a room, and the second press (as B does
            // below) leaves it.
            w.Do(w.A, "ready");
            w.Until(() => w.Get<Text>(w.A, "mainBtnText").text == "Unready", 10, "unready button");
            Assert.Contains("BattleButton", w.Screen(w.A));
            Assert.StartsWith("1/", w.Get<Text>(w.A, "roomerAmtText").text);

            w.Do(w.B, "ready");
            w.Until(() => w.Get<Text>(w.A, "roomerAmtText").text.StartsWith("2/") && w.Get<Text>(w.B, "roomerAmtText").text.StartsWith("2/"), 10, "second roomer");

            // B's second ready is an unready, so B leaves the room and A's count falls back to 1.
            w.Do(w.B, "ready");
            w.Until(() => w.Get<Text>(w.B, "mainBtnText").text == "Ready", 10, "ready button");
            w.Until(() => w.Get<Text>(w.A, "roomerAmtText").text.StartsWith("1/"), 10, "count drops");
            Assert.DoesNotContain("BattleButton", w.Screen(w.B));
        }
    }

    [Fact]
    public void BattleStartsTheRoomBeforeItIsFull()
    {
        using (World w = new World(2))
        {
            LogInBoth(w);
            w.Do(w.A, "ready");
            w.Until(() => w.Shows(w.A, "BattleButton"), 10, "battle button");

            // Unready and battle tapped at once: the server has left A's room, so no one is sent to battle.
            w.Do(w.A, "ready");
            w.Do(w.A, "battle");
            w.Until(() => w.Get<Text>(w.A, "mainBtnText").text == "Ready", 10, "ready button");
            // Thirty more frames give any stray battle start time to show as a loading panel or a
            // battle scene.
            w.Step(30);
            Assert.False(w.Shows(w.A, "LoadingPanel") || w.Shows(w.B, "LoadingPanel") || InBattle(w.A) || InBattle(w.B));

            w.Do(w.A, "ready");
            w.Until(() => w.Shows(w.A, "BattleButton"), 10, "battle button");
            w.Do(w.A, "battle");
            w.Until(() => InBattle(w.A), 10, "battle scene");
            // B never readied, so it stays in the lobby while A's room starts alone.
            Assert.False(InBattle(w.B));
        }
    }

    [Fact]
    public void AFullRoomLoadsBehindTheBarAndActivatesWhenTheLastIsReady()
    {
        using (World w = new World(2))
        {
            LogInBoth(w);
            w.Do(w.A, "ready");
            w.Do(w.B, "ready");
            // With the default room size, two ready players fill the room and both start loading.
            w.Until(() => w.Shows(w.A, "LoadingPanel") && w.Shows(w.B, "LoadingPanel"), 10, "loading");

            // Only A and the server run: A is load-ready, but waits for B.
            for (int i = 0; i < 60; i++)
            {
                // Sixty steps of 1/30 s advance only the server and A by two seconds while B's
                // engine stands still.
                w.Server.Step(1f / 30f);
                w.A.Step(1f / 30f);
                System.Threading.Thread.Sleep(1);
            }
            Assert.False(InBattle(w.A));
            Assert.True(w.Get<Slider>(w.A, "loadingBar").value > 0.5f);

            // Until steps every engine again, so B finishes loading and both rooms activate
            // together.
            w.Until(() => InBattle(w.A) && InBattle(w.B), 10, "both in battle");
        }
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void ARoomerWhoLeavesWhileLoadingFallsAtSpawnAndTheOtherWins(int leaver)
    {
        using (World w = new World(2))
        {
            LogInBoth(w);
            w.Do(w.A, "ready");
            w.Do(w.B, "ready");
            w.Until(() => w.Shows(w.A, "LoadingPanel") && w.Shows(w.B, "LoadingPanel"), 10, "loading");
            // Disposing the leaver's engine drops that player mid-load; its slot is set to null
            // before the other client is chosen with 1 - leaver.
            w.Clients[leaver].Dispose();
            w.Clients[leaver] = null;
            Engine other = w.Clients[1 - leaver];
            w.Until(() => InBattle(other), 10, "battle without the leaver");
            w.Until(() => w.Shows(other, "LobbyPanel"), 15, "the lobby after the win");
            // The player who stays wins, returns to the lobby with +40 XP and logs no errors.
            Assert.Contains("xpGainText: +40", w.Screen(other));
            Assert.Empty(other.Errors);
        }
    }
}

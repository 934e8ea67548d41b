/*
 * Runs whole battles across a server and two or three client engines held by World, and checks
 * what each client's scene shows: spawning, camera, joystick, firing modes, projectile paths,
 * damage, death, rewards, leaving and the battle HUD. Each test logs in and readies two accounts
 * through StartBattle, or through StartDuel, which also holds the minion waves back and waits for
 * the boss's mutation. Controls are touched with Do, and time advances with Step or Until. Every
 * read of a client's objects goes through that engine's Run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Hosting;
using UnityEngine.UI;
using Xunit;

/// <summary>The battle with a server and two clients: spawn, camera, joystick, attack, projectiles, damage, death, rewards, leaving, audio; then the battle UI.</summary>
public class BattleTests
{
    /// <summary>Where BattleScene puts the main camera: the offset FollowingCamera keeps from the aircraft it follows.</summary>
    private static readonly Vector3 CameraPlace = new Vector3(18f, 25f, 18f);

    /// <summary>
    /// Players are paired with spawn points by their order in GetPlayers, and both clients must put
    /// each aircraft at exactly the same spot. After 60 steps, each client's camera must sit within
    /// 2 units of CameraPlace from its own account's aircraft.
    /// </summary>
    [Fact]
    public void EachClientSpawnsEveryRoomerAtItsSpawnPointAndTheCameraFollowsItsOwn()
    {
        using (World w = new World())
        {
            StartBattle(w);
            foreach (Engine e in w.Clients)
            {
                e.Run(() =>
                {
                    Transform[] spawns = GameObject.Find("GameManager").GetComponent<BattleManager>().spawnPointTrans;
                    ZMNetworkManager.Player[] players = GameObject.Find("ZMNetworkManager").GetComponent<ZMNetworkManager>().GetPlayers();
                    // The account set is compared after sorting, so the room's player order itself
                    // is not checked here.
                    Assert.Equal(new[] { "alice", "bob" }, players.Select(p => p.accountID).OrderBy(id => id));
                    for (int i = 0; i < players.Length; i++)
                        Assert.Equal(spawns[i].position, GameObject.Find(players[i].accountID).transform.position);
                });
            }
            Assert.Equal(Position(w.A, "alice"), Position(w.B, "alice"));
            Assert.Equal(Position(w.A, "bob"), Position(w.B, "bob"));

            w.Step(60);
            Assert.InRange(Vector3.Distance(Position(w.A, "Main Camera") - Position(w.A, "alice"), CameraPlace), 0f, 2f);
            Assert.InRange(Vector3.Distance(Position(w.B, "Main Camera") - Position(w.B, "bob"), CameraPlace), 0f, 2f);
        }
    }

    /// <summary>
    /// A drag held for 180 steps carries the aircraft outward from Center. Its farthest distance
    /// must land within 2 units of activityRadius, so the motion has to stop at the area's edge,
    /// neither short of it nor past it.
    /// </summary>
    [Fact]
    public void TheJoystickMovesTheAircraftWithinTheActivityAreaAndTheOtherClientSeesItMove()
    {
        using (World w = new World())
        {
            StartBattle(w);
            Vector3 center = w.A.Run(() => GameObject.Find("Center").transform.position);
            Vector3 start = Position(w.A, "alice");

            Do(w, w.A, "move 100 0");
            // The farthest distance from Center over the whole drag is kept, not just the final
            // one.
            float farthest = 0f;
            for (int i = 0; i < 30 * 6; i++)
            {
                w.Step();
                farthest = Mathf.Max(farthest, Vector3.Distance(Position(w.A, "alice"), center));
            }
            Do(w, w.A, "stop");
            w.Step(30);

            float activityRadius = w.Get<PlayerMotion>(w.A, "alice").activityRadius;
            Assert.True(Vector3.Distance(Position(w.A, "alice"), start) > 10f, "the aircraft moves");
            Assert.InRange(farthest, activityRadius - 2f, activityRadius + 2f);
            // The aircraft that moved is compared across clients with a 0.2 tolerance, while the
            // one that stayed still must match exactly.
            Assert.InRange(Vector3.Distance(Position(w.B, "alice"), Position(w.A, "alice")), 0f, 0.2f);
            Assert.Equal(Position(w.A, "bob"), Position(w.B, "bob"));
        }
    }

    /// <summary>
    /// A tap spends one round of the 8-round clip and sends one A1 shot, seen on both clients. A
    /// hold keeps firing until Clip reports -1, and then the clip refills to 8.
    /// </summary>
    [Fact]
    public void ATapFiresOnceAndAHoldFiresRepeatedlyUntilTheClipEmptiesAndReloads()
    {
        using (World w = new World())
        {
            StartBattle(w);
            w.Until(() => Clip(w.A, "alice") == 8, 5, "the first clip");

            Do(w, w.A, "fire");
            w.Step(30);
            Assert.Equal(7, Clip(w.A, "alice"));
            Assert.Single(Flying(w.A, "A1"));
            Assert.Single(Flying(w.B, "A1"));

            Do(w, w.A, "hold");
            // Clip falls to -1 only once no ammo is loaded, so this waits through the whole clip
            // to the start of the reload.
            w.Until(() => Clip(w.A, "alice") < 0, 5, "an empty clip, reloading");
            Assert.True(Flying(w.B, "A1").Length >= 6, "a hold fires repeatedly on both clients");
            w.Until(() => Clip(w.A, "alice") == 8, 2, "the reload");
            Do(w, w.A, "release");
        }
    }

    /// <summary>
    /// The boss fires a J1 shot. Each client records the angle to the player on the frame the shot
    /// first appears there and again 15 frames later. The shot must start more than 30 degrees off
    /// and end under 20.
    /// </summary>
    [Fact]
    public void TheBossHomingShotTurnsToTheNearestPlayerOnBothClients()
    {
        using (World w = new World())
        {
            Duel d = StartDuel(w);
            Do(w, d.Boss, "fire");

            // on each client: the angle from the shot's heading to the player when the shot appears there, then half a second later
            Dictionary<Engine, int> seen = new Dictionary<Engine, int>();
            Dictionary<Engine, float> before = new Dictionary<Engine, float>(), after = new Dictionary<Engine, float>();
            // At most 45 frames are stepped, stopping once both clients have their later angle.
            // The two clients can first see the shot on different frames, so each keeps its own
            // start.
            for (int frame = 0; frame < 45 && after.Count < 2; frame++)
            {
                w.Step();
                foreach (Engine e in w.Clients)
                {
                    if (!seen.ContainsKey(e) && Flying(e, "J1").Length == 1)
                    {
                        seen[e] = frame;
                        before[e] = AngleToTarget(e, "J1", d.PlayerName);
                    }
                    else if (seen.ContainsKey(e) && frame == seen[e] + 15)
                        after[e] = AngleToTarget(e, "J1", d.PlayerName);
                }
            }

            Assert.Equal(2, after.Count);
            foreach (Engine e in w.Clients)
            {
                Assert.True(before[e] > 30f, "the shot leaves along the boss's heading, away from the player");
                Assert.True(after[e] < 20f, "the shot has turned to the player");
            }
        }
    }

    /// <summary>
    /// The boss holds fire on the player. The player's screen-hurt opacity must exceed 0.3 plus
    /// 0.01 for each HP lost beyond the first, and the boss's screen must stay clear. Once HP is
    /// under 30, both clients must show LowHPFX under the hurt aircraft.
    /// </summary>
    [Fact]
    public void AHitLowersTheHurtPlayersHPOnEveryClientWithTheLowHPAndScreenHurtEffects()
    {
        using (World w = new World())
        {
            Duel d = StartDuel(w);
            Do(w, d.Boss, "hold");
            w.Until(() => HP(d.Player, d.PlayerName) < 100, 3, "a hit");
            float power = ScreenHurt(d.Player);
            Assert.True(power > 0f, "the hurt player's screen shows the hurt");
            // For example, a first hit leaving 95 HP needs an opacity above 0.3 + 4 × 0.01 = 0.34.
            Assert.True(power > 0.3f + (99 - HP(d.Player, d.PlayerName)) * 0.01f, "the first hit's damage in the hurt (min 0.3, 0.01 an HP)");
            Assert.Equal(0f, ScreenHurt(d.Boss));
            w.Until(() => HP(d.Player, d.PlayerName) < 30, 5, "a low HP");
            Do(w, d.Boss, "release");
            // Once firing stops, the player's HP as read on the boss's client must catch up with
            // the player's own client.
            w.Until(() => HP(d.Boss, d.PlayerName) == HP(d.Player, d.PlayerName), 2, "the same HP on both clients");
            w.Until(() => w.Clients.All(e => Children(e, d.PlayerName).Contains("LowHPFX")), 1, "the low-HP effect on the hurt aircraft on both clients");
        }
    }

    /// <summary>
    /// Lethal contact brings the player to 0 HP. The aircraft then falls below y 9 with under one
    /// unit of sideways drift and deactivates. It leaves an active CrashFX near the terrain whose
    /// sound starts only after a delay, while BattleManager schedules BackToLobby.
    /// </summary>
    [Fact]
    public void AtZeroHPTheAircraftFallsCrashesOnTheTerrainAndItsBattleEnds()
    {
        using (World w = new World())
        {
            Duel d = StartDuel(w);
            DragTowardTheBoss(w, d); // touching the mutated boss is lethal
            w.Until(() => HP(d.Player, d.PlayerName) == 0 && HP(d.Boss, d.PlayerName) == 0, 3, "0 HP on both clients");
            Vector3 died = Position(d.Player, d.PlayerName);
            w.Until(() => Position(w.A, d.PlayerName).y < 9f && Position(w.B, d.PlayerName).y < 9f, 2, "the fall on both clients");
            Vector3 fallen = Position(d.Player, d.PlayerName) - died;
            Assert.True(new Vector2(fallen.x, fallen.z).magnitude < 1f, "the joystick still held moves no dead aircraft");
            Dictionary<Engine, AudioSource> crashes = new Dictionary<Engine, AudioSource>();
            w.Until(() =>
            {
                // A client is examined only on the first frame its aircraft is seen inactive, so
                // the silent sound is checked at the start of its delay. Single needs exactly one
                // active CrashFX on that client.
                foreach (Engine e in w.Clients.Where(e => !crashes.ContainsKey(e) && !Active(e, d.PlayerName)))
                {
                    crashes[e] = e.Run(() => e.Objects.Single(o => o.name.StartsWith("CrashFX") && o.activeInHierarchy).GetComponent<AudioSource>());
                    Assert.False(e.Run(() => crashes[e].isPlaying), "the crash sound waits for its delay");
                }
                return crashes.Count == 2;
            }, 3, "the crash on both clients");
            w.Step(20);
            foreach (Engine e in w.Clients)
            {
                // After 20 more steps, the crash effect must rest between y -1 and 1.5.
                Assert.InRange(e.Run(() => crashes[e].transform.position.y), -1f, 1.5f);
                Assert.True(e.Run(() => crashes[e].isPlaying), "the crash sound plays after its delay");
                Assert.True(e.Run(() => w.Get<BattleManager>(e, "GameManager").IsInvoking("BackToLobby")), "the battle ends");
            }
        }
    }

    /// <summary>
    /// After the crash, both clients stay in scene 1 for 7 × 30 steps and then reach the lobby
    /// within the next wait. The winner gains XP and the loser none, and readying both again starts
    /// a fresh battle.
    /// </summary>
    [Fact]
    public void TheWinnerAndTheLoserGetTheirRewardsAndGoBackToTheLobbyAfterEightSeconds()
    {
        using (World w = new World())
        {
            Duel d = StartDuel(w);
            DragTowardTheBoss(w, d); // touching the mutated boss is lethal
            w.Until(() => !Active(w.A, d.PlayerName) && !Active(w.B, d.PlayerName), 5, "the crash on both clients");
            w.Step(7 * 30);
            Assert.Equal(1, w.A.ActiveScene);
            Assert.Equal(1, w.B.ActiveScene);
            w.Until(() => w.Shows(w.A, "LobbyPanel") && w.Shows(w.B, "LobbyPanel"), 3, "both lobbies");
            // baseGain 10 x 2 players squared / 1 survivor
            Assert.Contains("xpText: 40", w.Screen(d.Boss));
            Assert.Contains("xpGainText: +40", w.Screen(d.Boss));
            // The loser's total stays 0, and no gain text is shown at all.
            Assert.Contains("xpText: 0", w.Screen(d.Player));
            Assert.DoesNotContain("xpGainText", w.Screen(d.Player));

            // the server has cleared the room: the two meet again
            Do(w, w.A, "ready");
            Do(w, w.B, "ready");
            w.Until(() => Spawned(w.A) && Spawned(w.B), 10, "a new battle");
        }
    }

    /// <summary>
    /// Each of the two C1 shots must first move farther from the firing line on its starting side,
    /// by more than 0.2. By the end of 60 frames it must lie more than 2 units away on the opposite
    /// side.
    /// </summary>
    [Fact]
    public void AZigzagShotSwingsOutThenAcrossItsLineOnBothClients()
    {
        using (World w = new World())
        {
            // The Falcon carries ammo C but costs 200 xp, which a new account cannot earn here: the Hornet prefab carries C instead (inspector value).
            BattleInspector(w.A, bm => Particular(bm, AmmoType.C));
            StartBattle(w);
            w.Until(() => Clip(w.A, "alice") > 0, 5, "the loaded ammo");
            Do(w, w.A, "fire");

            // on each client, from the frame the two shots appear there: their side of the line the aircraft fired along, along each shot's own right
            Dictionary<Engine, Projectile[]> shots = new Dictionary<Engine, Projectile[]>();
            Dictionary<Engine, float[]> first = new Dictionary<Engine, float[]>(), outward = new Dictionary<Engine, float[]>(), last = new Dictionary<Engine, float[]>();
            for (int frame = 0; frame < 60; frame++)
            {
                w.Step();
                foreach (Engine e in w.Clients)
                {
                    // Offsets are measured from the firing aircraft's current position, which no
                    // drag moves in this test.
                    Vector3 muzzle = Position(e, "alice");
                    if (!shots.ContainsKey(e) && Flying(e, "C1").Length == 2)
                        shots[e] = Flying(e, "C1");
                    if (!shots.ContainsKey(e))
                        continue;
                    // Projecting onto each shot's own right gives a signed sideways offset: its
                    // sign tells the side of the line, and its size tells the distance.
                    last[e] = shots[e].Select(p => Vector3.Dot(p.transform.position - muzzle, p.transform.right)).ToArray();
                    if (!first.ContainsKey(e))
                    {
                        first[e] = last[e];
                        outward[e] = last[e];
                    }
                    // outward keeps the extreme value on the starting side. Starting at -0.5 and
                    // later reading -0.9 and then 1.2, it holds -0.9; a positive start keeps the
                    // maximum instead.
                    outward[e] = outward[e].Select((x, j) => first[e][j] < 0f ? Mathf.Min(x, last[e][j]) : Mathf.Max(x, last[e][j])).ToArray();
                }
            }

            Assert.Equal(2, shots.Count);
            foreach (Engine e in w.Clients)
            {
                for (int j = 0; j < 2; j++)
                {
                    Assert.True(Mathf.Abs(outward[e][j]) > Mathf.Abs(first[e][j]) + 0.2f, "the shot first swings further out");
                    Assert.True(first[e][j] * last[e][j] < 0f && Mathf.Abs(last[e][j]) > 2f, "then swings across its line");
                }
            }
        }
    }

    /// <summary>
    /// Over 120 frames, one F1 shot on each client must come within 1 unit of bounceRadius from
    /// Center without passing it by more. It must also turn more than 90 degrees from its first
    /// heading and still be flying at the end.
    /// </summary>
    [Fact]
    public void ABounceShotStaysInsideTheAreaOnBothClients()
    {
        using (World w = new World())
        {
            // No aircraft carries ammo F: the Hornet prefab carries it (inspector value).
            BattleInspector(w.A, bm => Particular(bm, AmmoType.F));
            StartBattle(w);
            w.Until(() => Clip(w.A, "alice") > 0, 5, "the loaded ammo");
            Do(w, w.A, "fire");
            w.Until(() => Flying(w.A, "F1").Length == 1 && Flying(w.B, "F1").Length == 1, 2, "the bounce shot on both clients");
            Vector3 center = w.A.Run(() => GameObject.Find("Center").transform.position);
            Projectile[] shots = w.Clients.Select(e => Flying(e, "F1").Single()).ToArray();
            // Headings are taken when the shot is first seen on both clients. Shots and headings
            // follow the order of w.Clients.
            Vector3[] headings = shots.Select(p => p.transform.forward).ToArray();
            float farthest = 0f;
            float[] turned = new float[2];
            for (int i = 0; i < 4 * 30; i++)
            {
                w.Step();
                farthest = Mathf.Max(farthest, shots.Max(p => Vector3.Distance(p.transform.position, center)));
                for (int j = 0; j < 2; j++)
                    turned[j] = Mathf.Max(turned[j], Vector3.Angle(headings[j], shots[j].transform.forward));
            }
            float radius = shots[0].bounceRadius;
            Assert.InRange(farthest, radius - 1f, radius + 1f);
            for (int j = 0; j < 2; j++)
            {
                Assert.True(shots[j].gameObject.activeInHierarchy, "still in flight");
                Assert.True(turned[j] > 90f, "it has bounced back");
            }
        }
    }

    /// <summary>
    /// Both accounts buy the Raptor in the lobby. The player's held beam must end its line near the
    /// boss on both clients, and the boss's HP must drop below its starting 200, with both clients
    /// agreeing.
    /// </summary>
    [Fact]
    public void ABeamHitsWhatItsRayMeetsOnBothClients()
    {
        using (World w = new World())
        {
            Duel d = StartDuel(w, e => BuyRaptor(w, e));
            Do(w, d.Player, "hold");
            w.Until(() => Flying(w.A, "D1").Length == 1 && Flying(w.B, "D1").Length == 1, 2, "the beam on both clients");
            w.Step(10);
            foreach (Engine e in w.Clients)
            {
                LineRenderer line = Flying(e, "D1").Single().GetComponent<LineRenderer>();
                Vector3 end = e.Run(() => line.GetPosition(1));
                // The line's second point is its far end, and it must lie 2.5 to 4.5 units from
                // the boss's position.
                Assert.InRange(Vector3.Distance(end, Position(e, d.BossName)), 2.5f, 4.5f);
            }
            w.Until(() => HP(d.Boss, d.BossName) < 200 && HP(d.Player, d.BossName) == HP(d.Boss, d.BossName), 2, "the boss's HP lowered on both clients");
            Do(w, d.Player, "release");
        }
    }

    /// <summary>
    /// With the flame ammo on the Hornet, the player is dragged to within 9 units of the boss,
    /// stopped, and holds fire. The flame's box collider must push its center past z 3 within 20
    /// frames, and the boss's HP must fall on both clients.
    /// </summary>
    [Fact]
    public void AFlameGrowsAndBurnsWhatItMeetsOnBothClients()
    {
        using (World w = new World())
        {
            // The Phantom, which carries ammo E, is locked: the Hornet prefab carries E instead (inspector value).
            Duel d = StartDuel(w, null, bm => Particular(bm, AmmoType.E));
            DragTowardTheBoss(w, d);
            w.Until(() => Vector3.Distance(Position(d.Player, d.BossName), Position(d.Player, d.PlayerName)) < 9f, 3, "the player near the boss");
            Do(w, d.Player, "stop");
            Do(w, d.Player, "hold");
            w.Until(() => Flying(w.A, "E1").Length == 1 && Flying(w.B, "E1").Length == 1, 2, "the flame on both clients");
            BoxCollider[] flames = w.Clients.Select(e => Flying(e, "E1").Single().GetComponent<BoxCollider>()).ToArray();
            float[] grown = new float[2];
            // grown keeps the largest collider center z seen on each client, indexed in w.Clients
            // order.
            for (int i = 0; i < 20; i++)
            {
                w.Step();
                for (int j = 0; j < 2; j++)
                    grown[j] = Mathf.Max(grown[j], flames[j].center.z);
            }
            Assert.All(grown, z => Assert.True(z > 3f, "the flame grows"));
            w.Until(() => HP(d.Boss, d.BossName) < 200 && HP(d.Player, d.BossName) == HP(d.Boss, d.BossName), 2, "the boss burnt on both clients");
            Do(w, d.Player, "release");
        }
    }

    /// <summary>
    /// Only client A buys the Raptor. Releasing a beam held for 10 steps must remove it on both
    /// clients and show an active AbortFX on each.
    /// </summary>
    [Fact]
    public void ReleasingASoloAttackAbortsItOnBothClients()
    {
        using (World w = new World())
        {
            StartBattle(w, e => { if (e == w.A) BuyRaptor(w, e); });
            w.Until(() => Clip(w.A, "alice") > 0, 5, "the loaded ammo");
            Do(w, w.A, "hold");
            w.Until(() => Flying(w.A, "D1").Length == 1 && Flying(w.B, "D1").Length == 1, 2, "the beam on both clients");
            w.Step(10);
            Do(w, w.A, "release");
            w.Until(() => Flying(w.A, "D1").Length == 0 && Flying(w.B, "D1").Length == 0, 2, "the beam gone on both clients");
            foreach (Engine e in w.Clients)
                Assert.True(e.Run(() => e.Objects.Any(o => o.name.StartsWith("AbortFX") && o.activeInHierarchy)), "the abort effect");
        }
    }

    /// <summary>
    /// A tap neither spends the 15-round beam clip nor sends a beam. A hold keeps at most one beam
    /// at any moment until Clip reports -1, after which the beam ends.
    /// </summary>
    [Fact]
    public void ASoloAttackIgnoresATapStaysSingleWhileHeldAndEndsWithItsClip()
    {
        using (World w = new World())
        {
            StartBattle(w, e => { if (e == w.A) BuyRaptor(w, e); });
            w.Until(() => Clip(w.A, "alice") == 15, 5, "the loaded beam ammo");
            Do(w, w.A, "fire");
            w.Step(15);
            Assert.Equal(15, Clip(w.A, "alice"));
            Assert.Empty(Flying(w.B, "D1"));

            Do(w, w.A, "hold");
            int most = 0;
            w.Until(() =>
            {
                // Each frame, the largest number of beams seen on either client is kept, so two
                // beams overlapping even once would raise it past 1.
                most = Math.Max(most, w.Clients.Max(e => Flying(e, "D1").Length));
                return Clip(w.A, "alice") < 0;
            }, 5, "the clip spent");
            Assert.Equal(1, most);
            w.Until(() => Flying(w.A, "D1").Length == 0 && Flying(w.B, "D1").Length == 0, 1, "the beam ended on both clients");
            Do(w, w.A, "release");
        }
    }

    /// <summary>
    /// Client B requests the quit and is disposed. Client A must then mark that account as left,
    /// show its HP as 0, crash its aircraft, return to the lobby and award the sole survivor +40
    /// XP.
    /// </summary>
    [Fact]
    public void AClientThatQuitsMidBattleIsShownAsLeftAndDeadAndItsLeavingEndsTheBattle()
    {
        using (World w = new World())
        {
            StartBattle(w);
            Do(w, w.B, "quit");
            Assert.True(w.B.QuitRequested);
            // the program ends on Application.Quit, as Unity's player does
            w.B.Dispose();
            // Clearing the slot leaves client A as the only engine the rest of the test reads.
            w.Clients[1] = null;

            w.Until(() => w.A.Run(() => GameObject.Find("ZMNetworkManager").GetComponent<ZMNetworkManager>().GetPlayers().Single(p => p.accountID == "bob").isLeave), 5, "bob shown as left");
            Assert.Equal(0, HP(w.A, "bob"));
            w.Until(() => !Active(w.A, "bob"), 3, "bob's crash");
            w.Until(() => w.Shows(w.A, "LobbyPanel"), 12, "the lobby");
            Assert.Contains("xpText: 40", w.Screen(w.A));
            Assert.Contains("xpGainText: +40", w.Screen(w.A));
        }
    }

    /// <summary>
    /// A third client logs in with the account already in battle on A, so A is sent back to its
    /// login panel with the kick-off message, and B reaches the lobby. A then logs in again and
    /// plays a new battle. After B quits, A must win and land in the lobby, not on the login panel.
    /// </summary>
    [Fact]
    public void AfterAKickOffInBattleALoginAgainReturnsFromTheNextBattleToTheLobby()
    {
        using (World w = new World(3))
        {
            StartBattle(w);
            w.Until(() => w.Shows(w.Clients[2], "LoginPanel"), 10, "a third login panel");
            Do(w, w.Clients[2], "login alice pw");
            w.Until(() => w.Shows(w.A, "LoginPanel") && w.Shows(w.A, "Your account was logged in from another device"), 10, "the kick-off");
            w.Until(() => w.Shows(w.B, "LobbyPanel"), 15, "bob's lobby");

            w.Login(w.A, "alice");
            Do(w, w.A, "ready");
            Do(w, w.B, "ready");
            w.Until(() => Spawned(w.A) && Spawned(w.B), 10, "both aircraft on both clients");
            Do(w, w.B, "quit");
            w.Clients[1].Dispose();
            w.Clients[1] = null;
            w.Until(() => w.Shows(w.A, "xpGainText: +40"), 15, "alice's win");
            w.Until(() => w.Shows(w.A, "LobbyPanel"), 5, "the lobby");
            Assert.DoesNotContain("LoginPanel", w.Screen(w.A));
        }
    }

    /// <summary>
    /// Each client's lobby music is checked before readying, and the battle's music after spawning.
    /// The ocean material's texture offsets must then advance by their speeds over 30 steps.
    /// </summary>
    [Fact]
    public void EachScenePlaysAMusicFromItsListAndTheOceanTextureOffsetsMove()
    {
        using (World w = new World())
        {
            StartBattle(w, e => AssertMusic(e, "LoginManager"));
            AssertMusic(w.A, "AudioManager");

            Material ocean = w.A.Run(() => GameObject.Find("Ocean").GetComponent<Renderer>().material);
            OceanAnim anim = w.Get<OceanAnim>(w.A, "Ocean");
            Vector2 before = ocean.GetTextureOffset("_Texture1"), bumpBefore = ocean.GetTextureOffset("_BumpMap2");
            w.Step(30);
            // The change over 30 steps must equal the speed to two decimals, so the speeds are
            // read as a change per 30 steps.
            Assert.Equal(anim.texture1Speed.x, ocean.GetTextureOffset("_Texture1").x - before.x, 2);
            Assert.Equal(anim.texture1Speed.y, ocean.GetTextureOffset("_Texture1").y - before.y, 2);
            Assert.Equal(anim.bumpMap2Speed.y, ocean.GetTextureOffset("_BumpMap2").y - bumpBefore.y, 2);
        }
    }

    // ---- the battle UI ----

    [Fact]
    public void AHeldAttackButtonFiresTheLocalAmmoAndTheAmmoTextShowsTheClipGoingDown()
    {
        // Holding the attack button must step AmmoText1 down one round at a time from x8, showing
        // at least four values within 30 steps. A non-boss must show no second ammo text.
        using (World w = new World())
        {
            StartBattle(w);
            w.Until(() => w.Shows(w.A, "AmmoText1: A Lv.1 x8"), 5, "the loaded ammo shown");
            Do(w, w.A, "hold");
            List<string> shown = new List<string>();
            for (int i = 0; i < 30; i++)
            {
                w.Step();
                string text = w.Get<Text>(w.A, "AmmoText1").text;
                // Only changes are recorded, so a text held over several frames counts once.
                if (shown.LastOrDefault() != text)
                    shown.Add(text);
            }
            Do(w, w.A, "release");
            Assert.True(shown.Count >= 4, "several shots in a second");
            // For example, the texts x8, x7, x6 and x5 give four entries and three shots, so three
            // A1 shots must be flying.
            Assert.Equal(Enumerable.Range(0, shown.Count).Select(i => "A Lv.1 x" + (8 - i)), shown);
            // each shot flies once the server has echoed it
            w.Until(() => Flying(w.A, "A1").Length == shown.Count - 1, 1, "every shot flying");
            Assert.DoesNotContain("AmmoText2", w.Screen(w.A));
        }
    }

    /// <summary>
    /// Dragging right moves the aircraft along the camera's right, and dragging up along its
    /// forward, both flattened onto the ground. Each drag must move it 3 to 5 units in 15 steps,
    /// within 10 degrees of that direction. After stop, it must not move at all.
    /// </summary>
    [Fact]
    public void TheJoystickMovesTheLocalPlayerTheWayItIsDraggedOnTheScreen()
    {
        using (World w = new World())
        {
            StartBattle(w);
            // the screen's right and up on the ground, as the main camera looks at it
            Transform view = w.A.Run(() => Camera.main.transform);
            // Scaling by (1, 0, 1) drops the height before normalizing, so the camera's tilt
            // neither shortens nor lifts the direction.
            Vector3 right = w.A.Run(() => Vector3.Scale(view.right, new Vector3(1f, 0f, 1f)).normalized);
            Vector3 up = w.A.Run(() => Vector3.Scale(view.forward, new Vector3(1f, 0f, 1f)).normalized);

            foreach ((string drag, Vector3 way) in new[] { ("move 100 0", right), ("move 0 100", up) })
            {
                Vector3 start = Position(w.A, "alice");
                Do(w, w.A, drag);
                w.Step(15);
                Do(w, w.A, "stop");
                Vector3 moved = Position(w.A, "alice") - start;
                Assert.InRange(Vector3.Angle(moved, way), 0f, 10f);
                Assert.InRange(moved.magnitude, 3f, 5f);
            }
            Vector3 stopped = Position(w.A, "alice");
            w.Step(15);
            Assert.Equal(stopped, Position(w.A, "alice"));
        }
    }

    /// <summary>
    /// Once the boss mutates, both clients show its HP as 200 and a full slider. A single shot from
    /// the player leaves 195 HP, a slider of 195 / 200 = 0.975, shown as 0.98.
    /// </summary>
    [Fact]
    public void AfterTheBossMutatesTheBossUIShowsItsHP()
    {
        using (World w = new World())
        {
            Duel d = StartDuel(w);
            foreach (Engine e in w.Clients)
            {
                Assert.Contains("BossHPText: 200", w.Screen(e));
                Assert.Contains("BossHPSlider: 1", w.Screen(e));
            }
            Do(w, d.Player, "fire");
            w.Until(() => w.Clients.All(e => w.Shows(e, "BossHPText: 195") && w.Shows(e, "BossHPSlider: 0.98")), 3, "the boss's HP after a hit on both clients");
        }
    }

    // ---- helpers ----

    /// <summary>The scene's music plays one of its AudioManager's clips at that clip's volume.</summary>
    private static void AssertMusic(Engine e, string manager)
    {
        e.Run(() =>
        {
            AudioManager music = GameObject.Find(manager).GetComponent<AudioManager>();
            Assert.True(music.bgmSource.isPlaying);
            // The clip and the volume must match within one entry of audioInfos, not across two
            // separate entries.
            Assert.Contains(music.audioInfos, info => info.audioClip == music.bgmSource.clip && info.volume == music.bgmSource.volume);
        });
    }

    /// <summary>The two sides once the boss is chosen: the boss's client and name, the other player's client and name.</summary>
    private sealed class Duel
    {
        public Engine Boss;
        public string BossName;
        public Engine Player;
        public string PlayerName;
    }

    /// <summary>
    /// A battle of the boss against the other player: the minion waves are held off on both clients (the inspector value firstMinionDelay,
    /// as the program has no battle without them: they drag the players together and hurt them at random before the boss is chosen),
    /// then waits until the boss (the first of the two, both holding one ammo) is chosen and has mutated on both clients.
    /// </summary>
    private static Duel StartDuel(World w, Action<Engine> lobby = null, Action<BattleManager> inspector = null)
    {
        foreach (Engine e in w.Clients)
        {
            BattleInspector(e, bm =>
            {
                bm.firstMinionDelay = 600f;
                if (inspector != null)
                    inspector(bm);
            });
        }
        StartBattle(w, lobby);
        w.Until(() => w.Clients.All(e => Mutated(e, "alice") || Mutated(e, "bob")), 25, "the boss's mutation on both clients");
        // Only client A's view picks the boss; the wait above has made each client see some
        // mutated boss.
        Duel d = Mutated(w.A, "alice")
            ? new Duel { Boss = w.A, BossName = "alice", Player = w.B, PlayerName = "bob" }
            : new Duel { Boss = w.B, BossName = "bob", Player = w.A, PlayerName = "alice" };
        w.Until(() => Clip(d.Boss, d.BossName) > 0, 2, "the boss's ammo");
        return d;
    }

    private static bool Mutated(Engine e, string name)
    {
        // The Boss tag alone is not enough: IsMutateDone must also be true, so a boss that is
        // still mutating is not yet taken.
        return e.Run(() => e.FindAny(name).CompareTag("Boss") && e.FindAny(name).GetComponent<PlayerMotion>().IsMutateDone);
    }

    /// <summary>Sets inspector values of the battle scene on that client as the scene is built, before any of its objects wakes.</summary>
    private static void BattleInspector(Engine e, Action<BattleManager> set)
    {
        // The builder registered here for scene 1 builds the battle with a default Settings and
        // then calls set, so the values are in place once the scene is loaded.
        e.RegisterScene(1, () =>
        {
            BattleScene.Build(new Settings());
            set(Engine.Current.FindAny("GameManager").GetComponent<BattleManager>());
        });
    }

    /// <summary>Sets the particular ammo of the Hornet, the aircraft of a new account (an inspector value of the prefab).</summary>
    private static void Particular(BattleManager bm, AmmoType type)
    {
        // Changing the prefab changes every Hornet spawned from it afterwards on that client.
        bm.characterPrefabs[0].GetComponent<PlayerAttack>().particularAmmoType = type;
    }

    /// <summary>Buys the Raptor, the aircraft with the beam (ammo D), in the lobby: 30 points exchanged, then the third aircraft bought.</summary>
    private static void BuyRaptor(World w, Engine e)
    {
        // The points must show as 30 before buying. The two next steps then move the lobby's
        // selection from the first aircraft to the third.
        Do(w, e, "exchange 30");
        w.Until(() => w.Shows(e, "ptText: 30"), 5, "the points");
        Do(w, e, "next");
        Do(w, e, "next");
        Do(w, e, "buycraft");
        Do(w, e, "confirm");
        w.Until(() => w.Shows(e, "MainButton [button]"), 5, "the Raptor bought");
    }

    /// <summary>Drags the player's joystick toward the boss: PlayerMotion heads for the ground point the drag (x, y) gives, (-(x+y)/2, (x-y)/2) from the aircraft.</summary>
    private static void DragTowardTheBoss(World w, Duel d)
    {
        Vector3 to = Position(d.Player, d.BossName) - Position(d.Player, d.PlayerName);
        // Solving for the target offset (tx, tz) gives x = tz - tx and y = -tx - tz. With the boss
        // 4 ahead in x and 2 in z, the drag is move -2 -6, and (-(-8)/2, (-2+6)/2) = (4, 2).
        // Invariant formatting keeps a dot as the decimal separator.
        Do(w, d.Player, FormattableString.Invariant($"move {to.z - to.x} {-to.x - to.z}"));
    }

    private static int HP(Engine e, string name)
    {
        // The same aircraft can be read on any client, which the tests use to compare HP across
        // clients.
        return e.Run(() => e.FindAny(name).GetComponent<PlayerHP>().CurHP);
    }

    /// <summary>Runs a command that must be available, as a touch on that control.</summary>
    private static void Do(World w, Engine e, string command)
    {
        // w.Do must return null; any other value fails the test.
        Assert.Null(w.Do(e, command));
    }

    /// <summary>Logs alice in on A and bob on B, lets each do its lobby part, readies both so that the room of two fills, and waits until each client has spawned both aircraft.</summary>
    private static void StartBattle(World w, Action<Engine> lobby = null)
    {
        w.Login(w.A, "alice");
        w.Login(w.B, "bob");
        if (lobby != null)
        {
            // The lobby part runs fully on A, then fully on B, before either client is readied.
            lobby(w.A);
            lobby(w.B);
        }
        Do(w, w.A, "ready");
        Do(w, w.B, "ready");
        w.Until(() => Spawned(w.A) && Spawned(w.B), 10, "both aircraft on both clients");
    }

    private static bool Spawned(Engine e)
    {
        // Unity's GameObject.Find returns only active objects, so this is true only while both
        // aircraft are active on that engine.
        return e.Run(() => GameObject.Find("alice") != null && GameObject.Find("bob") != null);
    }

    private static Vector3 Position(Engine e, string name)
    {
        return e.Run(() => e.FindAny(name).transform.position);
    }

    /// <summary>The clip of the local player's loaded ammo, as PlayerAttack reports it (-1 when nothing is loaded, e.g. reloading).</summary>
    private static int Clip(Engine e, string name)
    {
        return e.Run(() =>
        {
            // Slot 1 is the first loaded ammo slot, matching AmmoText1 in UIManager.
            e.FindAny(name).GetComponent<PlayerAttack>().GetLoadedAmmoInfo(1, out AmmoType type, out int rank, out int index, out int clip, out int load);
            return rank > 0 ? clip : -1;
        });
    }

    /// <summary>The projectiles in flight on that engine whose prefab name starts so (e.g. "A1" for ammo A's first level).</summary>
    private static Projectile[] Flying(Engine e, string prefix)
    {
        // Only active objects count, so a projectile that has been deactivated drops out. The
        // prefix match also takes instance names that carry a (Clone) suffix.
        return e.Run(() => e.Objects.Where(o => o.activeInHierarchy && o.name.StartsWith(prefix) && o.GetComponent<Projectile>() != null)
            .Select(o => o.GetComponent<Projectile>()).ToArray());
    }

    private static bool Active(Engine e, string name)
    {
        return e.Run(() => e.FindAny(name).activeInHierarchy);
    }

    /// <summary>The names of the active objects under that object.</summary>
    private static string[] Children(Engine e, string name)
    {
        // Stripping (Clone) lets instantiated effects match their prefab names, such as LowHPFX.
        return e.Run(() => Below(e.FindAny(name).transform).Where(t => t.gameObject.activeInHierarchy).Select(t => t.name.Replace("(Clone)", string.Empty)).ToArray());
    }

    private static IEnumerable<Transform> Below(Transform t)
    {
        // Enumerating a Transform yields its direct children. The recursion below each child
        // returns the whole subtree, with each parent before its children.
        foreach (Transform child in t)
        {
            yield return child;
            foreach (Transform grandchild in Below(child))
                yield return grandchild;
        }
    }

    /// <summary>The opacity the screen-hurt image shows: its material's, 0 while the image is off.</summary>
    private static float ScreenHurt(Engine e)
    {
        return e.Run(() =>
        {
            Image image = e.FindAny("ScreenHurtFX").GetComponent<Image>();
            // A disabled image counts as 0, whatever its material holds.
            return image.enabled ? image.material.GetFloat("_OpacityPower") : 0f;
        });
    }

    /// <summary>The angle between the heading of the one projectile so named and the way to the target.</summary>
    private static float AngleToTarget(Engine e, string prefix, string target)
    {
        // Single throws unless exactly one such projectile is flying on that engine.
        Projectile p = Flying(e, prefix).Single();
        return e.Run(() => Vector3.Angle(p.transform.forward, e.FindAny(target).transform.position - p.transform.position));
    }
}

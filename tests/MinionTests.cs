using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

/// <summary>The battle's minion waves, dropped ammo, the boss and healing, and MinionAI's aim and dodge: a server and two clients.</summary>
public class MinionAmmoBossTests
{
    /// <summary>
    /// This is the centre of the battle area. Aircraft fly at height 10, and dropped ammo stays
    /// within radius 18 of it.
    /// </summary>
    private static readonly Vector3 Center = new Vector3(0f, 10f, 0f);

    // ---- helpers: what a player sees of the battle, and the arrangements chance would make ----

    private static void StartBattle(World w)
    {
        w.Login(w.A, "alice");
        w.Login(w.B, "bob");
        w.Do(w.A, "ready");
        w.Do(w.B, "ready");
        w.Until(() => w.Clients.All(e => Active(e, "alice") && Active(e, "bob")), 15, "both aircraft on both clients");
    }

    private static bool Active(Engine e, string name)
    {
        return e.Run(() => GameObject.Find(name) != null);
    }

    private static Vector3 Pos(Engine e, string name)
    {
        return e.Run(() => GameObject.Find(name).transform.position);
    }

    private static void Place(Engine e, string name, Vector3 position)
    {
        e.Run(() => { GameObject.Find(name).transform.position = position; });
    }

    private static T Comp<T>(Engine e, string name) where T : Component
    {
        return e.Run(() => GameObject.Find(name).GetComponent<T>());
    }

    private static int HP(Engine e, string player)
    {
        return e.Run(() => GameObject.Find(player).GetComponent<PlayerHP>().CurHP);
    }

    private static int AmmoSum(Engine e, string player)
    {
        return e.Run(() => GameObject.Find(player).GetComponent<PlayerAttack>().AmmoSum);
    }

    private static float Flat(Vector3 a, Vector3 b)
    {
        // Vector3 is a struct, so zeroing the heights here leaves the caller's vectors unchanged.
        a.y = b.y = 0f;
        return (a - b).magnitude;
    }

    /// <summary>The active minions of a kind, by name.</summary>
    private static string[] Minions(Engine e, Func<MinionAttack, bool> kind)
    {
        // Names are sorted so two clients' lists can be compared with SequenceEqual whatever order
        // Unity finds them in.
        return e.Run(() => GameObject.FindGameObjectsWithTag("Minion").Where(m => kind(m.GetComponent<MinionAttack>())).Select(m => m.name).OrderBy(n => n).ToArray());
    }

    /// <summary>
    /// A shooter fires default ammo. A last straw also carries default ammo, so it is excluded.
    /// </summary>
    private static bool Shooter(MinionAttack a) { return a.minionAmmoType == AmmoType.DEFAULT && !a.isLastStraw; }

    private static bool Dragger(MinionAttack a) { return a.dragFX != null; }

    private static bool LastStraw(MinionAttack a) { return a.isLastStraw; }

    private static bool BodyHitter(MinionAttack a) { return a.isSuicide; }

    /// <summary>The active clones of a pooled prefab.</summary>
    private static GameObject[] Clones(Engine e, string prefab)
    {
        // Instantiate names copies prefab + "(Clone)", and inactive pooled copies are skipped.
        return e.Run(() => e.Objects.Where(o => o.activeInHierarchy && o.name == prefab + "(Clone)").ToArray());
    }

    private static string Letter(Engine e, string ammo)
    {
        // The first text mesh shows the ammo's type letter.
        return e.Run(() => GameObject.Find(ammo).GetComponent<Ammo>().textMeshs[0].text);
    }

    /// <summary>The dropped ammo that lies near a point.</summary>
    private static string AmmoNear(Engine e, Vector3 p)
    {
        // This returns null when no active ammo lies within 3 on the ground.
        return e.Run(() => e.Objects.Where(o => o.activeInHierarchy && o.GetComponent<Ammo>() != null && Flat(o.transform.position, p) < 3f).Select(o => o.name).FirstOrDefault());
    }

    /// <summary>The player and the client whose aircraft is first in the room (the minions' sender, who wins a tie for the boss), then the other.</summary>
    private static (string, Engine, string, Engine) FirstAndSecond(World w)
    {
        // Client A's copy of the room order decides who is first.
        string first = w.A.Run(() => GameObject.Find("ZMNetworkManager").GetComponent<ZMNetworkManager>().GetPlayers()[0].accountID);
        return first == "alice" ? ("alice", w.A, "bob", w.B) : ("bob", w.B, "alice", w.A);
    }

    /// <summary>
    /// A player shoots a minion down: chance would bring them face to face, so the player's aircraft is put behind the
    /// minion on the line to the centre (aircraft face the centre), then fires one shot at a time until the minion is gone.
    /// </summary>
    private static Vector3 ShootDown(World w, Engine e, string player, string minion)
    {
        // Shooting gives up after 40 shots. It continues while any client still shows the minion,
        // and returns where it was last seen, which is where its explosion and ammo appear.
        Vector3 last = Pos(e, minion);
        for (int shot = 0; shot < 40 && w.Clients.Any(c => Active(c, minion)); shot++)
        {
            // a minion that sidesteps is hard to hit: wait until it holds still
            for (int i = 0; i < 30 && Active(e, minion); i++)
            {
                Vector3 was = Pos(e, minion);
                w.Step();
                // Moving under 0.1 in a frame counts as holding still. After 30 frames the shot
                // goes anyway.
                if (Active(e, minion) && (Pos(e, minion) - was).magnitude < 0.1f)
                    break;
            }
            if (Active(e, minion))
            {
                last = Pos(e, minion);
                Vector3 outward = last - Center;
                outward.y = 0f;
                // This puts the player 4 out from the minion on the line from the centre. Facing
                // the centre, the shot passes through it.
                Place(e, player, last + 4f * outward.normalized);
            }
            w.Step();
            w.Do(e, "fire");
            w.Step(3);
        }
        Assert.True(w.Clients.All(c => !Active(c, minion)), minion + " is shot down on both clients");
        return last;
    }

    /// <summary>Where a dropped ammo is heading, on the ground.</summary>
    private static Vector3 Way(World w, string ammo)
    {
        Vector3 from = Pos(w.A, ammo);
        w.Step();
        Vector3 way = Pos(w.A, ammo) - from;
        way.y = 0f;
        // An ammo that did not move gives a zero vector, because Unity's normalized returns zero
        // for a near-zero length.
        return way.normalized;
    }

    /// <summary>A dropped ammo reaches the edge of the area in its own time: put it there, along its way out, on every client, and wait for the bounce.</summary>
    private static void ToTheEdge(World w, string ammo)
    {
        // 18.6 is just past the radius of 18, along the ammo's way out.
        Vector3 edge = Center + 18.6f * Way(w, ammo);
        string letter = Letter(w.A, ammo);
        foreach (Engine e in w.Clients)
            Place(e, ammo, edge);
        // A changed letter on every client shows the bounce happened. Waiting is capped at 3.
        w.Until(() => w.Clients.All(e => Letter(e, ammo) != letter), 3, "the ammo bouncing off the edge");
    }

    private static bool Fits(string letter)
    {
        return "ABC".Contains(letter); // a new account's outfit: A, B and C
    }

    /// <summary>A dropped ammo drifts onto a player by chance: put it on every client just before the player on its way. Returns its way.</summary>
    private static Vector3 Touch(World w, string ammo, Engine owner, string player)
    {
        Vector3 way = Way(w, ammo);
        // This places the ammo 1.2 short of the player on its way, so its next frames of drift
        // reach him.
        Vector3 p = Pos(owner, player) - 1.2f * way;
        foreach (Engine e in w.Clients)
            Place(e, ammo, p);
        return way;
    }

    /// <summary>Players fly to points by the joystick, which maps a drag (x, y) to a flight towards (-(x+y)/2, (x-y)/2) on the ground, and let go there.</summary>
    private static void Fly(World w, params (Engine e, string player, Vector3 to)[] flights)
    {
        foreach ((Engine e, string player, Vector3 to) in flights)
        {
            Vector3 d = to - Pos(e, player);
            // Solving -(x+y)/2 = dx and (x-y)/2 = dz gives x = dz - dx and y = -dx - dz. For d =
            // (2, 0, 0), the drag (-2, -2) flies towards (2, 0).
            w.Do(e, string.Format(CultureInfo.InvariantCulture, "move {0} {1}", d.z - d.x, -d.x - d.z));
        }
        var flying = flights.ToList();
        w.Until(() =>
        {
            // This iterates over a copy (ToArray), because the list loses items inside the loop. A
            // flight ends within 0.7 of its point.
            foreach (var f in flying.Where(f => Flat(Pos(f.e, f.player), f.to) < 0.7f).ToArray())
            {
                w.Do(f.e, "stop");
                flying.Remove(f);
            }
            return flying.Count == 0;
        }, 10, "the flights");
    }

    // ---- minion waves, dropped ammo, the boss and healing ----

    [Fact]
    public void FirstWaveComesOnBothClientsMovesDragsIsShotDownDropsAmmoAndLeavesWhenItsTimeIsOver()
    {
        using (World w = new World(2))
        {
            StartBattle(w);
            float start = w.A.Time;
            Fly(w, (w.A, "alice", new Vector3(4f, 10f, -19f))); // out of the minions' way (and far from bob, should she become the boss)

            w.Until(() => w.Clients.All(e => Minions(e, m => true).Length > 0), 12, "the first wave");
            float firstSeen = w.A.Time;
            // The first wave appears 8 s into the battle, allowing for frame steps.
            Assert.InRange(firstSeen - start, 7.9f, 9f);
            string first = Minions(w.A, m => true)[0];

            // group 0 is out after 3 s: the same minions, at the same places, on both clients
            w.Step(30 * 4);
            w.Until(() =>
            {
                string[] a = Minions(w.A, m => true), b = Minions(w.B, m => true);
                return a.Length >= 3 && a.SequenceEqual(b) && a.All(n => (Pos(w.A, n) - Pos(w.B, n)).magnitude < 0.5f);
            }, 3, "the same minions on both clients");

            // they move: a last straw flies on at its fixed speed
            string straw = Minions(w.A, LastStraw)[0];
            Vector3[] before = w.Clients.Select(e => Pos(e, straw)).ToArray();
            w.Step(30);
            for (int i = 0; i < 2; i++)
                Assert.InRange((Pos(w.Clients[i], straw) - before[i]).magnitude, 0.6f, 1f);

            // the dragger aims at bob, who is in its range, and drags him towards it
            string dragger = Minions(w.A, Dragger)[0];
            w.Until(() => w.Clients.All(e => Comp<MinionAttack>(e, dragger).dragFX.isPlaying), 3, "the drag effect on both clients");
            float far = Flat(Pos(w.B, "bob"), Pos(w.B, dragger));
            w.Step(30);
            // In 30 frames the drag brings bob more than 0.3 closer.
            Assert.True(Flat(Pos(w.B, "bob"), Pos(w.B, dragger)) < far - 0.3f, "bob is dragged towards the dragger");

            // bob's shots bring the last straw down: its explosion, its ammo and its last straw on both clients
            Vector3 fell = ShootDown(w, w.B, "bob", straw);
            foreach (Engine e in w.Clients)
            {
                Assert.Contains(Clones(e, "MinionExplosionFX"), fx => Flat(fx.transform.position, fell) < 1.5f);
                // A fallen last straw releases its homing projectile.
                Assert.NotEmpty(Clones(e, "MinionHomingProjectile"));
                Assert.NotNull(AmmoNear(e, fell));
            }
            string ammo = AmmoNear(w.A, fell);
            Assert.Matches("^[A-J]$", Letter(w.A, ammo));
            Assert.Equal(Letter(w.A, ammo), Letter(w.B, ammo));
            Fly(w, (w.B, "bob", new Vector3(19f, 10f, -2f))); // out of the minions' way while the first one waits for its end

            // the first minion, left alone, leaves when its 40 s are over
            w.Until(() => w.Clients.All(e => !Active(e, first) && e.FindAny(first) != null), 45, "the first minion leaving");
            Assert.InRange(w.A.Time - firstSeen, 39.8f, 41f);
        }
    }

    [Fact]
    public void DroppedAmmoBouncesOffTheEdgeChangingTypeAndAPlayerTakesAFittingOneAndBouncesAnUnfittingOne()
    {
        using (World w = new World(2))
        {
            StartBattle(w);
            w.Until(() => w.Clients.All(e => Minions(e, Shooter).Length > 0), 12, "the first shooter");
            string shooter = Minions(w.A, Shooter)[0];
            string ammo = AmmoNear(w.A, ShootDown(w, w.B, "bob", shooter));
            Assert.NotNull(ammo);

            // it drifts on one path on both clients (one may be a few frames behind), its letter and colour telling whether it fits
            Vector3[] from = w.Clients.Select(e => Pos(e, ammo)).ToArray();
            w.Step(10);
            Vector3[] to = w.Clients.Select(e => Pos(e, ammo)).ToArray();
            Assert.InRange(Flat(to[0], from[0]), 0.6f, 1.4f);
            Vector3 path = (to[0] - from[0]).normalized;
            Vector3 off = to[1] - to[0];
            // The other client may lag along the path, but it must stay within 0.5 of the path's
            // line and head within 5° of it.
            Assert.True((off - Vector3.Dot(off, path) * path).magnitude < 0.5f && Vector3.Angle(to[1] - from[1], path) < 5f);
            foreach (Engine e in w.Clients)
            {
                Ammo a = Comp<Ammo>(e, ammo);
                Color expected = Fits(Letter(w.A, ammo)) ? a.compatibleColor : a.incompatibleColor;
                Assert.All(a.textMeshs, t => Assert.Equal(Letter(w.A, ammo), t.text));
                Assert.All(a.textMeshs, t => Assert.Equal(expected, t.color));
            }

            // off the edge it turns back in as the next type
            string was = Letter(w.A, ammo);
            ToTheEdge(w, ammo);
            // Types run A to J and wrap from J to A.
            string next = was == "J" ? "A" : ((char)(was[0] + 1)).ToString();
            float out1 = Flat(Pos(w.A, ammo), Center);
            w.Step(10);
            foreach (Engine e in w.Clients)
            {
                Assert.Equal(next, Letter(e, ammo));
                Assert.Equal(Fits(next) ? Comp<Ammo>(e, ammo).compatibleColor : Comp<Ammo>(e, ammo).incompatibleColor, Comp<Ammo>(e, ammo).textMeshs[1].color);
            }
            Assert.True(Flat(Pos(w.A, ammo), Center) < out1 - 0.5f, "the ammo comes back into the area");

            // a fitting one that touches bob is taken: consumed on both clients, ranks A up, adds to his ammo sum
            while (!Fits(Letter(w.A, ammo)))
                ToTheEdge(w, ammo);
            // A new account starts with an ammo sum of 1. The fitting ammo raises it to 2 and
            // ranks A to Lv.2.
            Assert.Equal(1, AmmoSum(w.A, "bob"));
            Touch(w, ammo, w.B, "bob");
            w.Until(() => w.Clients.All(e => !Active(e, ammo)), 2, "the ammo consumed on both clients");
            Assert.NotEmpty(Clones(w.B, "AmmoConsumeFX"));
            w.Until(() => w.Clients.All(e => AmmoSum(e, "bob") == 2), 2, "bob's ammo sum on both clients");
            Assert.Contains("AmmoText1: A Lv.2", w.Screen(w.B));

            // an unfitting one bounces away from him, on both clients, and adds nothing
            string straw = null;
            w.Until(() => (straw = Minions(w.A, LastStraw).FirstOrDefault(n => Active(w.B, n))) != null, 5, "a last straw on both clients");
            string other = AmmoNear(w.A, ShootDown(w, w.B, "bob", straw));
            Assert.NotNull(other);
            while (Fits(Letter(w.A, other)))
                ToTheEdge(w, other);
            Vector3 way = Touch(w, other, w.B, "bob");
            Vector3 touched = Pos(w.A, other);
            w.Step(20);
            foreach (Engine e in w.Clients)
            {
                Assert.True(Active(e, other));
                // After 20 frames the unfitting ammo has moved more than 1.5 back against the way
                // it came.
                Assert.True(Vector3.Dot(Pos(e, other) - touched, way) < -1.5f, "the unfitting ammo bounces back from bob");
                Assert.Equal(2, AmmoSum(e, "bob"));
            }
        }
    }

    [Fact]
    public void PlayerWithMostAmmoBecomesTheBossWhoseTouchKillsAndWhoseWoundsBringItsMinions()
    {
        using (World w = new World(2))
        {
            StartBattle(w);
            float start = w.A.Time;
            (string first, Engine firstClient, string boss, Engine bossClient) = FirstAndSecond(w);
            // The first player stays clear so only the other can take the ammo. The tie would go
            // to the first player.
            Fly(w, (firstClient, first, new Vector3(22f, 10f, 8f))); // out of the dropped ammo's area (radius 18)

            // the second player (who would lose a tie) takes a fitting ammo before the boss is chosen
            w.Until(() => w.Clients.All(e => Minions(e, Shooter).Length > 0), 12, "the first shooter");
            string ammo = AmmoNear(w.A, ShootDown(w, bossClient, boss, Minions(w.A, Shooter)[0]));
            while (!Fits(Letter(w.A, ammo)))
                ToTheEdge(w, ammo);
            Touch(w, ammo, bossClient, boss);
            w.Until(() => w.Clients.All(e => AmmoSum(e, boss) > AmmoSum(e, first)), 2, "the ammo sum");
            Assert.True(w.A.Time - start < 14.5f, "the ammo is taken before the boss is chosen");

            // at 15 s the boss is chosen: its show-off effect on both clients
            w.Until(() => w.Clients.All(e => Clones(e, "BossShowOffFX").Any(fx => fx.transform.parent == e.Run(() => GameObject.Find(boss).transform))), 8, "the show-off");
            // The boss is chosen at 15 s from the battle's start.
            Assert.InRange(w.A.Time - start, 14.9f, 15.5f);

            // 2 s later the mutation, on both clients
            w.Until(() => w.Clients.All(e => e.Run(() => GameObject.Find(boss).CompareTag("Boss"))), 3, "the mutation");
            w.Step(30);
            foreach (Engine e in w.Clients)
            {
                GameObject go = e.Run(() => GameObject.Find(boss));
                Assert.Equal(e.Run(() => LayerMask.NameToLayer("Boss")), e.Run(() => go.layer));
                Assert.True(e.Run(() => go.GetComponent<PlayerMotion>().bossBodyTF.gameObject.activeSelf));
                // The boss's HP is 200, the sum of the two players' 100.
                Assert.Equal(200, HP(e, boss)); // two players of 100
                Assert.Contains("BossHPText: 200", w.Screen(e));
            }
            Assert.Contains(": J Lv.", w.Screen(bossClient)); // the boss ammo instead of its own
            Assert.True(Pos(bossClient, "Main Camera").y > Pos(firstClient, "Main Camera").y + 5f, "the boss camera rises above the battle");
            Vector3 toBoss = Pos(firstClient, boss) - Pos(firstClient, first);
            toBoss.y = 0f;
            Assert.True(Vector3.Angle(Comp<Transform>(firstClient, first).forward, toBoss) < 3f, "the other player faces the boss");

            // its wounds: past 75% of its HP its first minion group comes out, on both clients
            string[] before = Minions(w.A, m => true);
            w.Do(firstClient, "hold");
            // Below 150 is past 75% of the boss's 200.
            w.Until(() => HP(bossClient, boss) < 150, 10, "the boss wounded past 75%");
            w.Do(firstClient, "release");
            w.Until(() => w.Clients.All(e => Minions(e, Shooter).Except(before).Count() == 2), 3, "the boss's shooters");
            Assert.Equal(Minions(w.A, m => true).Except(before), Minions(w.B, m => true).Except(before));

            // past 50% and 25% in one frame: both groups come out, each from its own spawn data (3 missiles a side)
            bossClient.Run(() => { PlayerHP hp = GameObject.Find(boss).GetComponent<PlayerHP>(); hp.Hurt(hp.CurHP - 99); hp.Hurt(50); });
            HashSet<string>[] missiles = { new HashSet<string>(), new HashSet<string>() };
            // Missiles may die before all are seen at once, so they are gathered over the frames.
            // 2 groups × 3 = 6 missiles with 20 damage.
            w.Until(() =>
            {
                for (int c = 0; c < missiles.Length; c++)
                    missiles[c].UnionWith(Minions(w.Clients[c], a => a.isSuicide && a.damage == 20));
                return missiles.All(seen => seen.Count == 6);
            }, 3, "the missiles on both clients");

            // touching it is lethal: chance brings the other player against it
            Place(firstClient, first, Pos(firstClient, boss) + new Vector3(3.5f, 0f, 0f));
            w.Step(10);
            Assert.All(w.Clients, e => Assert.Equal(0, HP(e, first)));
        }
    }

    [Fact]
    public void APlayerNearAHurtOneHealsItEachIntervalUntilFullWithTheBondOnBothClients()
    {
        using (World w = new World(2))
        {
            StartBattle(w);

            // both fly out of the minions' way, side by side
            Fly(w, (w.A, "alice", new Vector3(22f, 10f, 8f)), (w.B, "bob", new Vector3(20f, 10f, 12f)));

            // a body-hitter of the first wave rams bob by chance
            string hitter = null;
            w.Until(() => (hitter = Minions(w.A, BodyHitter).FirstOrDefault()) != null && Active(w.B, hitter), 12, "a body-hitter");
            foreach (Engine e in w.Clients)
                Place(e, hitter, Pos(w.B, "bob") + new Vector3(-1.5f, 0f, 0f));
            // One ram costs 25, taking bob from 100 to 75.
            w.Until(() => w.Clients.All(e => HP(e, "bob") == 75), 2, "bob hurt on both clients");
            Assert.Equal(100, HP(w.A, "alice"));

            // alice, near him, bonds with him: the bond line and his healing effect on both clients
            w.Until(() => w.Clients.All(e => Clones(e, "HealingBondFX").Length == 1), 5, "the healing bond");
            foreach (Engine e in w.Clients)
            {
                LineRenderer line = e.Run(() => Clones(e, "HealingBondFX")[0].GetComponent<LineRenderer>());
                w.Step();
                Assert.Equal(9, line.positionCount);
                // The bond line has 9 points, from the healer (0) to the healed (8).
                Assert.True(Flat(line.GetPosition(0), Pos(e, "alice")) < 0.5f && Flat(line.GetPosition(8), Pos(e, "bob")) < 0.5f);
                Assert.Contains(Clones(e, "HealingFX"), fx => fx.transform.parent == e.Run(() => GameObject.Find("bob").transform));
            }

            // his HP rises by 5 each second, on both clients, until full; then the bond and effect go
            int hp = HP(w.A, "bob");
            float at = w.A.Time;
            while (hp < 100)
            {
                int was = hp;
                w.Until(() => HP(w.A, "bob") != was, 2, "the next healing");
                hp = HP(w.A, "bob");
                // 75 + 5 × 5 reaches exactly 100, and Math.Min caps any overshoot.
                Assert.Equal(Math.Min(100, was + 5), hp);
                // Only ticks after the first are timed, since the first depends on when the bond
                // formed.
                if (was > 75)
                    Assert.InRange(w.A.Time - at, 0.8f, 1.2f);
                at = w.A.Time;
                Assert.Equal(hp, HP(w.B, "bob"));
            }
            w.Until(() => w.Clients.All(e => Clones(e, "HealingBondFX").Length == 0 && Clones(e, "HealingFX").Length == 0), 2, "the bond ending");
        }
    }

    [Fact]
    public void HealingBreaksWhenTheHealerIsHurtOrThePlayersPart()
    {
        using (World w = new World(2))
        {
            // The boss is held off on both clients (the inspector value determineBossDelay): the two breaks outlast the 17 s before its mutation.
            foreach (Engine c in w.Clients)
                c.RegisterScene(1, () =>
                {
                    // The scene builds as usual, but the boss delay is set before StartBattle
                    // loads it.
                    BattleScene.Build(new Settings());
                    Engine.Current.FindAny("GameManager").GetComponent<BattleManager>().determineBossDelay = 600f;
                });
            StartBattle(w);
            Fly(w, (w.A, "alice", new Vector3(22f, 10f, 8f)), (w.B, "bob", new Vector3(20f, 10f, 12f)));

            // a body-hitter of the wave rams a player by chance (put beside him on both clients, away from the other)
            Action<Engine, string, float> ram = (owner, player, side) =>
            {
                string hitter = null;
                w.Until(() => (hitter = Minions(w.A, BodyHitter).FirstOrDefault()) != null && Active(w.B, hitter), 12, "a body-hitter");
                foreach (Engine e in w.Clients)
                    Place(e, hitter, Pos(owner, player) + new Vector3(side, 0f, 0f));
                w.Until(() => w.Clients.All(e => HP(e, player) == 75), 2, player + " hurt on both clients");
            };
            Func<Engine, string, bool> bonded = (e, healed) =>
                Clones(e, "HealingBondFX").Length == 1 && Clones(e, "HealingFX").Any(fx => fx.transform.parent.name == healed);
            // the bond and the healing effects go on both clients, and neither player's HP rises any more (past a healing interval)
            Action broken = () =>
            {
                w.Until(() => w.Clients.All(e => Clones(e, "HealingBondFX").Length == 0 && Clones(e, "HealingFX").Length == 0), 2, "the bond breaking");
                int alice = HP(w.A, "alice"), bob = HP(w.B, "bob");
                // 36 frames outlast one healing interval of a second.
                w.Step(36);
                Assert.All(w.Clients, e => Assert.Equal((alice, bob), (HP(e, "alice"), HP(e, "bob"))));
            };

            // bob is hurt and alice, near him, heals him; then she is hurt herself: the bond breaks
            ram(w.B, "bob", -1.5f);
            w.Until(() => w.Clients.All(e => bonded(e, "bob") && HP(e, "bob") >= 80), 6, "alice healing bob");
            w.Step(10); // she too "heals" (full) and sends her HP each second, in step with him: a hurt within 0.1 s after a send is not sent (Hurt)
            ram(w.A, "alice", 1.5f);
            broken();

            // bob, now the less hurt, heals her; she flies off out of his range: the bond breaks
            w.Until(() => w.Clients.All(e => bonded(e, "alice") && HP(e, "alice") >= 80), 6, "bob healing alice");
            // From (20, 12), alice's new point (22, -4) lies about 16 away from bob.
            Fly(w, (w.A, "alice", new Vector3(22f, 10f, -4f)));
            broken();
        }
    }

    // ---- MinionAI ----

    [Fact]
    public void MinionTurnsToAndFiresAtAPlayerInRangeAndSidestepsAProjectileComingAtIt()
    {
        using (World w = new World(2))
        {
            StartBattle(w);
            w.Until(() => w.Clients.All(e => Minions(e, Shooter).Length > 0), 12, "the first shooter");
            string shooter = Minions(w.A, Shooter)[0];

            // bob, the nearest player in its range, is turned to and fired at, on both clients
            foreach (Engine e in w.Clients)
            {
                Engine c = e;
                w.Until(() =>
                {
                    Vector3 to = Pos(c, "bob") - Pos(c, shooter);
                    return Vector3.Angle(Comp<Transform>(c, shooter).forward, to) < 5f;
                }, 3, "the shooter turned to bob");
                // The shot heads within 5° of bob on each client.
                w.Until(() => Clones(c, "MinionProjectile").Any(p => Vector3.Angle(p.transform.forward, Pos(c, "bob") - p.transform.position) < 5f), 3, "a shot at bob");
            }
            w.Until(() => w.Clients.All(e => HP(e, "bob") < 100), 3, "bob hit");

            // bob's shots pass beside it: it sidesteps off their line, on both clients
            Vector3 m = Pos(w.B, shooter);
            Vector3 outward = m - Center;
            outward.y = 0f;
            // beside lies 2 from the shooter across its line from the centre, so a shot along that
            // line passes 2 away.
            Vector3 beside = m + 2f * Vector3.Cross(Vector3.up, outward).normalized;
            Vector3 aim = beside - Center;
            aim.y = 0f;
            Place(w.B, "bob", beside + 6f * aim.normalized); // chance puts bob there: he faces the centre, his shots pass 2 from the shooter
            // This is the shooter's distance from the line through the centre along aim. It starts
            // near 2, and a sidestep takes it past 4.
            Func<Engine, float> offLine = e => Vector3.Cross(aim.normalized, Pos(e, shooter) - Center).magnitude;
            Assert.InRange(offLine(w.B), 1.5f, 2.5f);
            for (int i = 0; i < 4; i++)
            {
                w.Step(5);
                w.Do(w.B, "fire");
            }
            w.Until(() => w.Clients.All(e => offLine(e) > 4f), 3, "the shooter sidestepping");
            // Both clients end with the shooter at the same place, within 0.5.
            Assert.True((Pos(w.A, shooter) - Pos(w.B, shooter)).magnitude < 0.5f);
        }
    }
}

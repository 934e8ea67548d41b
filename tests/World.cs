/*
 * Hosts a server engine and a list of client engines in one process, each on its own 127.0.0.x
 * address but all on one shared port. Each engine gets its own data folder under a per-World
 * temporary root. Step advances every non-null engine by one 1/30 s frame, then briefly waits for
 * in-flight messages. Until, Login and the screen helpers all build on Step. Dispose ends the
 * engines and then deletes the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.Hosting;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A server and clients of the example, as engines in one process on their own loopback addresses, stepped in turn.</summary>
public sealed class World : IDisposable
{
    /// <summary>
    /// Spreads runs across ports by process id. For example, pid 1234 gives 1234 % 200 = 34, times
    /// 5 is 170, so the base is 7770 and the first World uses 7771.
    /// </summary>
    private static int nextPort = 7600 + Environment.ProcessId % 200 * 5;
    private readonly string root = Path.Combine(Path.GetTempPath(), "zm-tests-" + Guid.NewGuid().ToString("N"));
    public readonly int Port = Interlocked.Increment(ref nextPort);
    public Engine Server;
    public readonly List<Engine> Clients = new List<Engine>();

    public World(int clients = 2)
    {
        Server = Start("127.0.0.1", "server");
        for (int i = 0; i < clients; i++)
            Clients.Add(Start("127.0.0." + (2 + i), "client" + i));
        // Ten frames let the clients start connecting before a test begins.
        Step(10);
    }

    public Engine A { get { return Clients[0]; } }

    public Engine B { get { return Clients[1]; } }

    public Engine Start(string ip, string folder)
    {
        return Game.Create(new Settings { Ip = ip, ServerAddress = "127.0.0.1", Port = Port, DataPath = Path.Combine(root, folder) });
    }

    public void RestartServer()
    {
        Server.Dispose();
        Server = Start("127.0.0.1", "server");
    }

    public IEnumerable<Engine> Engines { get { return new[] { Server }.Concat(Clients).Where(e => e != null); } }

    public void Step(int frames = 1)
    {
        for (int i = 0; i < frames; i++)
        {
            foreach (Engine e in Engines.ToArray())
                e.Step(1f / 30f);
            // Waits at most 100 ms per frame for the count to reach zero; on timeout the loop
            // simply goes on.
            SpinWait.SpinUntil(() => Engine.MessagesInFlight == 0, 100);
        }
    }

    /// <summary>Steps until the condition holds, failing after that many seconds of game time.</summary>
    public void Until(Func<bool> condition, float seconds = 10f, string what = "condition")
    {
        System.Diagnostics.Stopwatch wall = System.Diagnostics.Stopwatch.StartNew();
        // Keeps going while either limit is unmet. With seconds = 10 it runs at least 300 frames
        // and at least 3 s of real time. The condition is checked before each step, so one that
        // already holds returns without stepping.
        for (int i = 0; i < seconds * 30 || wall.Elapsed.TotalSeconds < 3; i++)
        {
            if (condition())
                return;
            Step();
        }
        // Adds every engine's errors, one per line, to the failure message.
        Assert.Fail("timed out waiting for " + what + string.Concat(Engines.SelectMany(e => e.Errors).Select(x => "\n" + x)));
    }

    public string Do(Engine e, string command)
    {
        return Commands.Run(e, command);
    }

    public string Screen(Engine e)
    {
        return Commands.Run(e, "screen");
    }

    public bool Shows(Engine e, string text)
    {
        return Screen(e).Contains(text);
    }

    public T Get<T>(Engine e, string name) where T : Component
    {
        // The lookup and GetComponent run through the engine's own Run.
        return e.Run(() => e.FindAny(name).GetComponent<T>());
    }

    /// <summary>Logs a client in and waits for its lobby.</summary>
    public void Login(Engine e, string id, string pw = "pw")
    {
        Until(() => Shows(e, "LoginPanel"), 10, "login panel");
        Do(e, "login " + id + " " + pw);
        Until(() => Shows(e, "LobbyPanel"), 10, "lobby");
    }

    public void Dispose()
    {
        foreach (Engine e in Engines)
            e.Dispose();
        try
        {
            // Runs after the engines are disposed; an IOException is swallowed, so leftover files
            // never fail a test.
            Directory.Delete(root, true);
        }
        catch (IOException)
        {
        }
    }
}

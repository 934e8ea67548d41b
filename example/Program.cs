/*
 * Reads paired settings from the command line and feeds standard input lines through a background
 * thread into a queue. It then runs the engine at about 30 frames a second until the engine asks
 * to quit, running every queued command before each step.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;
using UnityEngine.Hosting;

/// <summary>The start: settings from the command line, a real-time frame loop and typed commands on standard input.</summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Settings settings = new Settings();
        // Arguments come in name-value pairs; a trailing name with no value is ignored, and an
        // unknown name ends the run with code 2.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--ip": settings.Ip = args[i + 1]; break;
                case "--server-address": settings.ServerAddress = args[i + 1]; break;
                case "--port": settings.Port = int.Parse(args[i + 1]); break;
                case "--data": settings.DataPath = args[i + 1]; break;
                default: Console.Error.WriteLine("unknown setting " + args[i]); return 2;
            }
        }

        BlockingCollection<string> lines = new BlockingCollection<string>();
        Thread reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Add(line);
        });
        // A background thread does not keep the process alive once Main returns.
        reader.IsBackground = true;
        reader.Start();

        using (Engine engine = Game.Create(settings))
        {
            const float frame = 1f / 30f;
            Stopwatch clock = Stopwatch.StartNew();
            double last = 0;
            while (!engine.QuitRequested)
            {
                string line;
                // Every line that has arrived is run before the step, each one on this thread.
                while (lines.TryTake(out line))
                {
                    string output = Commands.Run(engine, line);
                    if (!string.IsNullOrEmpty(output))
                        Console.WriteLine(output);
                }
                double now = clock.Elapsed.TotalSeconds;
                engine.Step((float)(now - last));
                last = now;
                // The sleep fills the rest of the 1/30 s frame: a frame whose work took 0.01 s
                // waits about 0.023 s.
                double wait = frame - (clock.Elapsed.TotalSeconds - now);
                if (wait > 0)
                    Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
        }
        return 0;
    }
}

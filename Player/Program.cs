// The Player: does Unity's part for the TalvoTo client. Builds the scenes, runs frames in real time, reads commands.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        // Unless --data names another directory, the Player keeps its data in .player-data under
        // the current working directory.
        string data = Path.Combine(Directory.GetCurrentDirectory(), ".player-data");
        bool server = false;
        // Each argument is checked in turn, and --data consumes the argument after it. Any unknown
        // argument prints the usage and returns exit code 2 before anything is created or started.
        for (int i = 0; i < args.Length; i++)
        {
            if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
            else if (args[i] == "--verbose") EngineHost.Verbose = true;
            else if (args[i] == "--server") server = true;
            else { Console.WriteLine("usage: dotnet run --project Player [-- --data DIR] [--verbose] [--server]"); return 2; }
        }
        // The directory is created before EngineHost.PersistentDataPath points at it.
        // CreateDirectory does nothing if it already exists, so restarting with the same data
        // directory reuses it.
        Directory.CreateDirectory(data);
        EngineHost.PersistentDataPath = data;
        if (server) StartServer();

        Scenes.RegisterAll();
        EngineHost.LoadScene("LoginScene");
        Console.WriteLine("TalvoTo Player: data in " + data + ". " + Commands.Help);

        BlockingCollection<string> lines = new BlockingCollection<string>();
        // Console.ReadLine blocks, so input is read on this thread while the main loop keeps
        // stepping frames. When input ends, CompleteAdding lets the loop finish once the queue is
        // empty.
        Thread reader = new Thread(() =>
        {
            string l;
            while ((l = Console.ReadLine()) != null) lines.Add(l);
            lines.CompleteAdding();
        });
        reader.IsBackground = true;
        reader.Start();

        // From here on, Frame sleeps so that frames keep to 50 a real second.
        Commands.Paced = true;
        while (!lines.IsCompleted)
        {
            // Every queued line runs before the next frame. A "quit" line exits at once without
            // being echoed.
            while (lines.TryTake(out string line))
            {
                if (line.Trim() == "quit") Environment.Exit(0);
                Console.WriteLine("> " + line);
                string output = Commands.Execute(line);
                if (output.Length > 0) Console.WriteLine(output);
            }
            Commands.Frame();
        }
        Environment.Exit(0); // the client's socket threads are not background threads
        return 0;
    }

    static void StartServer()
    {
        new GameServer.Server().Start();
    }
}

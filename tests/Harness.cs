/*
 * Drives the game in this process for tests and runs the game server as a separate dotnet process.
 * Game sends Console output into its own log and gives the player a fresh data folder. Preferences
 * and saved layouts are written before Start, then text commands drive the game, and labels and
 * piles are read back from the scene. Server copies the www folder beside the tests into a
 * temporary folder and points config.json's api at itself. It then starts GameServer.dll on a free
 * port and collects the lines it prints. Parallel tests are off because Game replaces the
 * process-wide Console.Out and tests share static state such as PlayerPrefs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The example run in this process: its scenes, its commands, and what the screen shows.</summary>
public sealed class Game : IDisposable
{
    /// <summary>
    /// A new temporary folder for each Game, given to Player.Reset and Program.Start and deleted
    /// with everything in it by Dispose.
    /// </summary>
    public readonly string Data = Directory.CreateTempSubdirectory("klondike").FullName;
    readonly StringWriter log = new StringWriter();
    /// <summary>
    /// Saved before the constructor redirects output, so Dispose can put it back.
    /// </summary>
    readonly TextWriter console = Console.Out;

    public Game()
    {
        // From here on, whatever the game prints ends up in Log, which tests search for sound, ad
        // and hint lines.
        Console.SetOut(log);
        Player.Reset(Data);
    }

    public string Log { get { return log.ToString(); } }

    /// <summary>A stored preference, as an earlier run left it.</summary>
    public Game Prefs(string key, object value)
    {
        // Ints go to SetInt; any other value is cast to string, so a value of another type throws
        // InvalidCastException. Returning this lets calls chain before Start.
        if (value is int i)
        {
            PlayerPrefs.SetInt(key, i);
        }
        else
        {
            PlayerPrefs.SetString(key, (string)value);
        }
        return this;
    }

    /// <summary>
    /// A game saved in the game's own format as LastState and CurrentState, from piles such as
    /// "Col1: 302 *112" (bottom to top, face-up cards marked *).
    /// </summary>
    public Game Layout(params string[] piles)
    {
        // "Col1: 302 *112" becomes key "Col1" with cards "302" and "*112"; repeating a pile name
        // makes ToDictionary throw.
        Dictionary<string, string[]> cards = piles.Select(p => p.Split(':')).ToDictionary(p => p[0].Trim(), p => p[1].Split(' ', StringSplitOptions.RemoveEmptyEntries));
        // Builds one zone of count piles in the saved format; a pile with no cards stays null and
        // is written as JSON null.
        JsonArray Zone(string prefix, int count, bool chain)
        {
            JsonArray zone = new JsonArray();
            for (int n = 1; n <= count; n++)
            {
                // The stock zone's two piles are named Deck and Deck1, not Deck1 and Deck2.
                string name = prefix == "Deck" ? (n == 1 ? "Deck" : "Deck1") : prefix + n;
                JsonArray pile = null;
                string holder = name;
                foreach (string c in cards.GetValueOrDefault(name, new string[0]))
                {
                    int value = int.Parse(c.TrimStart('*'));
                    bool open = c.StartsWith("*");
                    pile ??= new JsonArray();
                    // Face-up cards get the DRAGGED tag and face-down ones Untagged; positions and
                    // per-card score start at zero.
                    pile.Add(new JsonObject { ["value"] = value, ["opened"] = open, ["tag"] = open ? "DRAGGED" : "Untagged", ["container"] = holder, ["x"] = 0, ["y"] = 0, ["score"] = 0 });
                    // In chained zones, each card's container is the card below it: for "Col1: 302
                    // *112", 302 sits in Col1 and 112 in Card302. Foundation cards all name their
                    // pile.
                    holder = chain ? "Card" + value : holder;
                }
                zone.Add(pile);
            }
            return zone;
        }
        // The deal is marked as the player's own (server 0); J17 rewrites this field.
        string state = new JsonObject { ["top"] = Zone("Top", 4, false), ["decks"] = Zone("Deck", 2, true), ["columns"] = Zone("Col", 7, true), ["server"] = 0 }.ToJsonString();
        // The same state goes to both keys, so the game resumes it as a game in progress.
        return Prefs("LastState", state).Prefs("CurrentState", state);
    }

    public Game Start(string scene, string configUrl = null)
    {
        // Without a config address, the game gets one where nothing listens, so its config request
        // fails.
        Program.Start(Data, configUrl ?? Server.Unreachable(), scene);
        return this;
    }

    public Game Do(params string[] commands)
    {
        foreach (string command in commands)
        {
            Program.Run(command);
        }
        return this;
    }

    public static string Text(string name)
    {
        // Null when no object has that name or it has no Text component.
        return GameObject.Find(name)?.GetComponent<Text>()?.text;
    }

    public static T Find<T>(string name) where T : class
    {
        return GameObject.Find(name)?.GetComponent<T>();
    }

    /// <summary>A pile from bottom to top, face-up cards marked *, as show prints it.</summary>
    public static string Pile(string name)
    {
        return Program.Pile(Find<Container>(name));
    }

    public void Dispose()
    {
        Console.SetOut(console);
        // Deletes the data folder with its contents, so each Game starts with no files left by
        // another.
        Directory.Delete(Data, true);
    }
}

/// <summary>The game server's stand-in, run on a free port with a copy of its folder.</summary>
public sealed class Server : IDisposable
{
    /// <summary>
    /// A fresh copy of the www folder for each Server, so received deals and config edits do not
    /// carry over between tests.
    /// </summary>
    public readonly string Folder = Directory.CreateTempSubdirectory("www").FullName;
    /// <summary>
    /// FreePort asks the system for port 0 and returns the port it assigned, after closing the
    /// listener again.
    /// </summary>
    public readonly int Port = FreePort();
    readonly Process process;
    readonly List<string> output = new List<string>();

    public Server()
    {
        // Copies every file under www, keeping subfolders through the relative path.
        foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "www"), "*", SearchOption.AllDirectories))
        {
            string copy = Path.Combine(Folder, Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "www"), file));
            Directory.CreateDirectory(Path.GetDirectoryName(copy));
            File.Copy(file, copy);
        }
        // The config is edited before the server starts; its api then points at this same server.
        Config(c => c["api"] = Url + "api/");
        // Output is redirected so the thread below can read the server's lines.
        process = Process.Start(new ProcessStartInfo("dotnet", new[] { Path.Combine(AppContext.BaseDirectory, "GameServer.dll"), Port.ToString(), Folder }) { RedirectStandardOutput = true });
        System.Threading.ManualResetEventSlim listening = new System.Threading.ManualResetEventSlim();
        new System.Threading.Thread(() =>
        {
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null)
            {
                lock (output)
                {
                    output.Add(line);
                }
                // The server prints its "listening" line only after the listener has started, so
                // the constructor returns when requests can be served.
                if (line.StartsWith("listening"))
                {
                    listening.Set();
                }
            }
        }) { IsBackground = true }.Start();
        // Waits at most 10 seconds; the result is not checked.
        listening.Wait(10000);
    }

    public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

    public string ConfigUrl { get { return Url + "config.json"; } }

    /// <summary>What the server printed, a request a line.</summary>
    public string Output
    {
        get
        {
            // The 100 ms pause gives the reader thread time to collect lines printed just before.
            System.Threading.Thread.Sleep(100);
            lock (output)
            {
                return string.Join("\n", output);
            }
        }
    }

    /// <summary>
    /// Reads, changes and rewrites config.json in Folder. The server reads files on each request,
    /// so the change shows from the next request on.
    /// </summary>
    public void Config(Action<JsonNode> change)
    {
        string path = Path.Combine(Folder, "config.json");
        JsonNode config = JsonNode.Parse(File.ReadAllText(path));
        change(config);
        File.WriteAllText(path, config.ToJsonString());
    }

    public static int FreePort()
    {
        TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>An address on this machine where nothing listens.</summary>
    public static string Unreachable()
    {
        // The port was free when FreePort checked it, so a request to this address finds nothing
        // listening.
        return "http://127.0.0.1:" + FreePort() + "/config.json";
    }

    public void Dispose()
    {
        // The process is killed and awaited before its folder is deleted.
        process.Kill();
        process.WaitForExit();
        Directory.Delete(Folder, true);
    }
}

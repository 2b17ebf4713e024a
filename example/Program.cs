// The start: plays the part of Unity's player. Sets the paths and the network state, builds the scenes (Scenes),
// runs frames in real time and turns typed lines into what a user does on the device and what the device answers.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using UnityEngine;

public static class Program
{
    /// <summary>How "wait N" passes time: the program keeps running frames in real time; tests run the virtual clock.</summary>
    public static Action<float> Wait = EngineHost.RunSeconds;

    /// <summary>Where Console output of commands goes (tests may swap it).</summary>
    public static Action<string> Print = Console.WriteLine;

    public static readonly string[] Help =
    {
        "tap <name>            tap a button or toggle by its object's name (a streaming list row: by its title)",
        "swipe left|right      drag across the screen",
        "key <KeyCode>         press a key (P: screenshot, L: large screenshot)",
        "answer <text>         answer the device's question dialog; cancel / ok: close the dialog",
        "pick <n>              pick song n from the device's media picker",
        "login <account>       log in to the streaming service; login-fail / login-cancel",
        "type <text>           type into the streaming search field",
        "scroll                scroll the streaming list to its end",
        "wait <seconds>        keep running for that long",
        "screen                print the texts now on screen",
        "help                  this list",
    };

    /// <summary>
    /// Walks up from the executable's folder until one holds BrushTime.slnx; when none does,
    /// GetDirectoryName eventually returns null at the drive root and the current directory is used
    /// instead.
    /// </summary>
    public static string RepoRoot
    {
        get
        {
            string dir = AppContext.BaseDirectory;
            while (dir != null && !File.Exists(Path.Combine(dir, "BrushTime.slnx")))
                dir = Path.GetDirectoryName(dir);
            return dir ?? Directory.GetCurrentDirectory();
        }
    }

    public static int Main(string[] args)
    {
        // BRUSHTIME_DATA wins when set and non-empty, otherwise a "data" folder under the current
        // directory; it is created if absent and stored as a full path.
        string data = Environment.GetEnvironmentVariable("BRUSHTIME_DATA");
        if (string.IsNullOrEmpty(data))
            data = Path.Combine(Directory.GetCurrentDirectory(), "data");
        Directory.CreateDirectory(data);
        EngineHost.DataFolder = Path.GetFullPath(data);
        EngineHost.ResourcesFolder = Path.Combine(RepoRoot, "src", "Resources");
        Stubs.AndroidDevice.DataFile = Path.Combine(RepoRoot, "stubs", "Device", "device.json");
        // The device counts as online only when the probe of BRUSHTIME_CMS_URL gets any answer;
        // otherwise the engine reports no network from the first frame.
        EngineHost.InternetReachability = CmsAnswers(Environment.GetEnvironmentVariable("BRUSHTIME_CMS_URL"))
            ? NetworkReachability.ReachableViaLocalAreaNetwork : NetworkReachability.NotReachable;
        Console.WriteLine("Brush Time: data in " + EngineHost.DataFolder + ", network " + Application.internetReachability + ". Type help.");

        var lines = new ConcurrentQueue<string>();
        bool inputEnded = false;
        // Console.ReadLine blocks, so lines are read on their own thread and queued, letting
        // frames keep running while nothing is typed; inputEnded is set once standard input
        // closes.
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
                lines.Enqueue(line);
            inputEnded = true;
        });
        // A background thread does not keep the process alive after Main returns.
        reader.IsBackground = true;
        reader.Start();

        double waitUntil = 0;
        var clock = Stopwatch.StartNew();
        // Waits count frames' clock, so a slow first frame (or a busy machine) does not shorten them.
        Wait = s => waitUntil = EngineHost.Time + s;
        Scenes.Start();
        while (true)
        {
            // Queued commands run only once any wait is over; the 1e-4 slack absorbs clock
            // rounding, so after "wait 1" at Time 2.0 commands resume once Time reaches 2.9999.
            if (EngineHost.Time >= waitUntil - 1e-4)
            {
                string line;
                if (lines.TryDequeue(out line))
                {
                    Command(line);
                    // Goes straight to the next queued line without a frame in between, so a run
                    // of commands without waits all act in the same frame.
                    continue;
                }
                // Ends only when input has closed, the queue is empty and no wait is pending, so a
                // trailing "wait" still runs in full.
                if (inputEnded && lines.IsEmpty)
                    break;
            }
            double frameStart = clock.Elapsed.TotalSeconds;
            EngineHost.Step();
            // Frame pacing: at 60 fps a frame is 1/60 ≈ 0.0167 s; if Step took 0.005 s the loop
            // sleeps about 0.0117 s, and a Step longer than a frame gets no sleep.
            double frame = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            double left = frame - (clock.Elapsed.TotalSeconds - frameStart);
            if (left > 0)
                Thread.Sleep(TimeSpan.FromSeconds(left));
        }
        return 0;
    }

    /// <summary>Whether the device is online: a quick probe of the CMS address, the only server this machine reaches.</summary>
    static bool CmsAnswers(string url)
    {
        // Unset, the code's own addresses stay, and they lie outside what this machine reaches.
        if (string.IsNullOrEmpty(url))
            return false;
        try
        {
            // The 2-second timeout bounds the startup delay. GetAsync does not throw on an error
            // status, so any HTTP response counts as online; timeouts and connection failures
            // throw through Result and land in the catch.
            using (var http = new HttpClient { Timeout = TimeSpan.FromSeconds(2) })
                return http.GetAsync(url).Result != null;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>Runs one typed line; false when the line is not a known command (or failed).</summary>
    public static bool Command(string line)
    {
        // A null line becomes empty; empty lines and lines starting with "#" count as handled, so
        // scripts can hold blank lines and remarks.
        line = (line ?? string.Empty).Trim();
        if (line.Length == 0 || line.StartsWith("#"))
            return true;
        // Splits at the first space. Only the command is lowercased, so "TAP  PlayButton" gives
        // cmd "tap" and arg "PlayButton".
        int space = line.IndexOf(' ');
        string cmd = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
        string arg = space < 0 ? string.Empty : line.Substring(space + 1).Trim();
        try
        {
            switch (cmd)
            {
                case "tap":
                    // A missing name is reported but still returns true: the command itself was
                    // understood.
                    if (!EngineHost.Tap(arg))
                        Print("Nothing to tap named '" + arg + "' on screen.");
                    return true;
                case "swipe":
                    // Any other direction leaves the switch and falls through to the
                    // unknown-command message.
                    if (arg != "left" && arg != "right")
                        break;
                    Swipe(arg == "left");
                    return true;
                case "key":
                    // Key names match case-insensitively; an unknown name makes Enum.Parse throw,
                    // which the catch reports.
                    EngineHost.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), arg, true));
                    return true;
                case "answer": Stubs.AndroidDevice.AnswerDialog(arg); return true;
                case "cancel": Stubs.AndroidDevice.CancelDialog(); return true;
                case "ok": Stubs.AndroidDevice.PressOk(); return true;
                case "pick": Stubs.AndroidDevice.PickSong(int.Parse(arg)); return true;
                case "login": Stubs.AndroidDevice.Login(arg); return true;
                case "login-fail": Stubs.AndroidDevice.FailLogin(); return true;
                case "login-cancel": Stubs.AndroidDevice.CancelLogin(); return true;
                case "type": Scenes.Spotify.HandleOnSearchInput(arg); return true;
                case "scroll": Scenes.SpotifyList.OnScrollValueChanged(Vector2.zero); return true;
                // Invariant culture makes "0.5" parse the same on every machine locale.
                case "wait": Wait(float.Parse(arg, System.Globalization.CultureInfo.InvariantCulture)); return true;
                case "screen":
                    Print("--- screen ---");
                    foreach (string text in EngineHost.TextsOnScreen())
                        Print("  " + text.Replace("\n", " / "));
                    if (Stubs.AndroidDevice.PendingDialog != null)
                        Print("  [dialog] " + Stubs.AndroidDevice.PendingDialog.Replace("\n", " / "));
                    Print("--------------");
                    return true;
                case "help":
                    foreach (string h in Help)
                        Print(h);
                    Print("Names to tap: " + string.Join(", ", Scenes.Tappable));
                    return true;
            }
        }
        catch (Exception e)
        {
            // A bad argument (non-number, unknown key) or a throwing handler becomes a printed
            // message and false instead of ending the main loop.
            Print("'" + line + "' failed: " + e.GetType().Name + ": " + e.Message);
            return false;
        }
        Print("Unknown command: " + line + " (type help)");
        return false;
    }

    /// <summary>Mouse down at one side, moved across over a few frames, released at the other.</summary>
    static void Swipe(bool left)
    {
        float w = EngineHost.ScreenWidth, y = EngineHost.ScreenHeight / 2f;
        float from = left ? w * 0.85f : w * 0.15f, to = left ? w * 0.15f : w * 0.85f;
        // Five pressed positions, one frame each, then a release in its own frame. For width 1000
        // swiping left: 850, 675, 500, 325, 150, covering 70% of the width. These Steps run inside
        // the command, outside the main loop's frame pacing.
        for (int i = 0; i <= 4; i++)
        {
            EngineHost.SetMouse(new Vector3(from + (to - from) * i / 4f, y, 0), true);
            EngineHost.Step();
        }
        EngineHost.SetMouse(new Vector3(to, y, 0), false);
        EngineHost.Step();
    }
}

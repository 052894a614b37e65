// The start: it does the engine's part. It registers the scenes (lists of prefab layouts), loads
// "Title", then reads commands from standard input, one a line, and runs frames between them.
using System;
using UnityEngine;

public static class Scenes
{
    public static void Register()
    {
        Host.RegisterScene("Title", "Prefab/ManagerManager", "Prefab/SaveDataCheckManager", "Prefab/MemoryManager",
            "Prefab/InputManager", "Prefab/TitleCamera", "Prefab/IABPopup");
        Host.RegisterScene("Main", "Prefab/ManagerManager", "Prefab/MainCamera", "Prefab/UserDataManager",
            "Prefab/TutorialController", "Prefab/LoadingScene", "Prefab/GameRoot", "Prefab/HomeScene", "Prefab/StoryModeScene");
    }
}

static class Program
{
    static void Main()
    {
        Scenes.Register();
        Application.LoadLevel("Title");
        // A frame runs before any input is read, after the load is requested.
        Host.Frame();
        while (!Host.quit)
        {
            var line = Console.ReadLine();
            // End of input, where ReadLine gives null, quits the same way as the quit command and
            // leaves the loop.
            if (line == null) { Application.Quit(); break; }
            // The split keeps at most four parts, so the last part keeps its spaces: "send Menu
            // Open a b" passes the argument "a b". Runs of spaces give no empty parts.
            var a = line.Split(' ', 4, StringSplitOptions.RemoveEmptyEntries);
            if (a.Length == 0) continue;
            // The name and the part count are matched together. A known command with the wrong
            // count, or a number that doesn't parse, falls through to the usage line.
            switch (a[0], a.Length)
            {
                case ("frames", 2) when int.TryParse(a[1], out var n): Host.Frames(n); break;
                // Only send runs a frame after itself, so its effects happen before the next
                // command is read.
                case ("send", 3 or 4): Host.Send(a[1], a[2], a.Length > 3 ? a[3] : null); Host.Frame(); break;
                case ("tap", 3) when float.TryParse(a[1], out var x) && float.TryParse(a[2], out var y): Host.Tap(x, y); break;
                case ("show", 1 or 2): Console.Write(Host.Show(a.Length > 1 ? a[1] : null)); break;
                case ("quit", 1): Application.Quit(); break;
                default: Console.WriteLine("usage: frames N | send OBJECT METHOD [ARG] | tap X Y | show [OBJECT] | quit"); break;
            }
        }
    }
}

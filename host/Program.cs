using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does the engine's part as host, then plays the game from commands read on
/// standard input, one a line, printing a status line after each.
///
///   hold KEY SECONDS   press a key (or keys joined by +, as d+space), run that long, release
///   press KEY          press, one frame, release, one frame
///   wait SECONDS       run that long with nothing pressed
///   click NAME         click the button or touch pad of that object name
///   show               print every UI text on screen, one a line
///   # ...              a comment; blank lines are skipped too
/// </summary>
static class Program
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

    static int Main()
    {
        Console.OutputEncoding = System.Text.Encoding.UTF8;
        InputSystem.AddDevice<Keyboard>();
        InputSystem.AddDevice<Mouse>();
        Scenes.RegisterAll();
        Purchases.Use(new StoreStandIn());
        SceneManager.LoadScene("Intro");
        Engine.Run(1f);   // the intro has no film: it fades out and opens "SampleScene"
        Status();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            if (Do(line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries))) Status();
        }
        return 0;
    }

    /// <summary>Carries out one command; false (after a short error) when it can't be understood.</summary>
    static bool Do(string[] words)
    {
        string cmd = words[0].ToLowerInvariant();
        float seconds;
        switch (cmd)
        {
            case "hold" when words.Length == 3 && TrySeconds(words[2], out seconds):
            {
                var keys = Keys(words[1]);
                if (keys == null) return false;
                foreach (var k in keys) k.Press();
                Engine.Run(seconds);
                foreach (var k in keys) k.Release();
                return true;
            }
            case "press" when words.Length == 2:
            {
                var keys = Keys(words[1]);
                if (keys == null) return false;
                foreach (var k in keys) k.Press();
                Engine.Step();
                foreach (var k in keys) k.Release();
                Engine.Step();
                return true;
            }
            case "wait" when words.Length == 2 && TrySeconds(words[1], out seconds):
                Engine.Run(seconds);
                return true;
            case "click" when words.Length >= 2:
            {
                string name = string.Join(" ", words, 1, words.Length - 1);
                if (!UIHost.Click(name)) Console.WriteLine("nothing to click called \"" + name + "\"");
                Engine.Step();
                return true;
            }
            case "show" when words.Length == 1:
                foreach (var text in UIHost.VisibleTexts())
                    if (!string.IsNullOrWhiteSpace(text)) Console.WriteLine("  | " + text.Replace("\n", " / "));
                return true;
            default:
                Console.WriteLine("unknown command: " + string.Join(" ", words)
                    + "  (hold KEY SECONDS, press KEY, wait SECONDS, click NAME, show)");
                return false;
        }
    }

    /// <summary>The keyboard keys named in "d" or "d+space"; null, after saying so, if one is unknown.</summary>
    static KeyControl[] Keys(string names)
    {
        var parts = names.Split('+');
        var keys = new KeyControl[parts.Length];
        for (int i = 0; i < parts.Length; i++)
        {
            keys[i] = Keyboard.current.FindKey(parts[i]);
            if (keys[i] == null)
            {
                Console.WriteLine("unknown key: " + parts[i] + "  (e.g. a, d, space, j, q, leftShift, rightArrow)");
                return null;
            }
        }
        return keys;
    }

    static bool TrySeconds(string text, out float seconds)
    {
        return float.TryParse(text, NumberStyles.Float, Inv, out seconds) && seconds >= 0f && seconds <= 600f;
    }

    /// <summary>One line: scene, the knight's position, health, gold, level and experience, crystals, key, timeScale.</summary>
    static void Status()
    {
        var knight = UnityEngine.Object.FindAnyObjectByType<PlayerController>();
        string where = "-", hp = "-";
        if (knight != null)
        {
            var p = knight.transform.position;
            where = p.x.ToString("0.0", Inv) + "," + p.y.ToString("0.0", Inv);
            var health = knight.GetComponent<Health>();
            if (health != null) hp = health.Current.ToString("0.#", Inv) + "/" + health.maxHealth.ToString("0.#", Inv);
        }
        Console.WriteLine(string.Format(Inv,
            "[{0}] pos {1}  hp {2}  gold {3}  lv {4} xp {5}  crystals {6}/{7}  key {8}  timeScale {9:0.##}",
            SceneManager.GetActiveScene().name, where, hp, Wallet.Gold, Experience.Level, Experience.Total,
            CrystalCounter.Count, CrystalCounter.Total, PlayerInventory.HasKey ? "yes" : "no", Time.timeScale));
    }
}

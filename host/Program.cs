using System;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

// The start: plays Unity's part. It registers the content and the scenes, loads the splash and runs
// frames as the typed commands on standard input say (see README.md for the commands).
public static class Program
{
    private const float FrameTime = 1f / 60f;
    private static int soundsShown;

    public static void Main()
    {
        Scenes.Register();
        SceneLoader.LoadScene(Scenes.Splash);
        Frames(1);

        string line;
        while (!StandIn.QuitRequested && (line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) continue;
            Console.WriteLine("> " + line);
            var parts = line.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            var rest = parts.Length > 1 ? parts[1] : "";
            try
            {
                if (!Run(parts[0].ToLowerInvariant(), rest)) break;
            }
            catch (Exception e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
    }

    private static bool Run(string command, string rest)
    {
        var args = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        switch (command)
        {
            case "wait": Frames(Mathf.RoundToInt(float.Parse(args[0], CultureInfo.InvariantCulture) / FrameTime)); break;
            case "frames": Frames(int.Parse(args[0])); break;
            case "key":
                var keys = args[0].Split('+').Select(ParseKey).ToArray();
                if (args.Length > 1 && (args[1] == "down" || args[1] == "up"))
                {
                    foreach (var key in keys) InputStandIn.SetKey(key, args[1] == "down");
                    Frames(1);
                    break;
                }
                foreach (var key in keys) InputStandIn.SetKey(key, true);
                Frames(args.Length > 1 ? int.Parse(args[1]) : 1);
                foreach (var key in keys) InputStandIn.SetKey(key, false);
                Frames(1);
                break;
            case "type": InputStandIn.TypeText(rest); Frames(1); break;
            case "mouse":
                InputStandIn.SetMousePosition(new Vector2(float.Parse(args[0], CultureInfo.InvariantCulture), float.Parse(args[1], CultureInfo.InvariantCulture)));
                if (args.Length > 2)
                {
                    var button = Array.IndexOf(new[] { "left", "right", "middle" }, args[2]);
                    InputStandIn.SetMouseButton(button, args.Length < 4 || args[3] == "down");
                    if (args.Length < 4)
                    {
                        Frames(1);
                        InputStandIn.SetMouseButton(button, false);
                    }
                }
                Frames(1);
                break;
            case "scroll":
                var notches = int.Parse(args[0]);
                for (var i = 0; i < Math.Abs(notches); i++)
                {
                    InputStandIn.Scroll(Math.Sign(notches));
                    Frames(1);
                }
                break;
            case "click":
                var target = Find(rest) ?? throw new InvalidOperationException("nothing active named " + rest);
                InputStandIn.Click(target);
                Frames(1);
                break;
            case "screen": Screen(); break;
            case "quit": Application.Quit(); Frames(1); return false;
            default: Console.WriteLine("unknown command: " + command); break;
        }
        return !StandIn.QuitRequested;
    }

    private static void Frames(int count)
    {
        for (var i = 0; i < count; i++) StandIn.Frame(FrameTime);
    }

    private static Key ParseKey(string name)
    {
        switch (name.ToLowerInvariant())
        {
            case "up": return Key.UpArrow;
            case "down": return Key.DownArrow;
            case "left": return Key.LeftArrow;
            case "right": return Key.RightArrow;
            case "esc": return Key.Escape;
            case "return": return Key.Enter;
            case "del": return Key.Delete;
        }
        return Enum.Parse<Key>(name, true);
    }

    private static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

    private static bool Clickable(GameObject go) =>
        go.GetComponent<Selectable>() != null || go.GetComponent<UnityEngine.EventSystems.IPointerClickHandler>() != null;

    /// <summary>The active clickable object with that name or path (a path may be its tail).</summary>
    private static GameObject Find(string name) =>
        StandIn.AllGameObjects().Where(go => go.activeInHierarchy && Clickable(go))
            .OrderBy(go => go.name == name ? 0 : 1)
            .FirstOrDefault(go => go.name == name || PathOf(go.transform).EndsWith("/" + name));

    private static void Screen()
    {
        Console.WriteLine("[scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + "]");
        var camera = Camera.main;
        if (camera != null)
        {
            Vector3 at = camera.transform.position, facing = camera.transform.forward;
            Console.WriteLine($"  (camera {camera.name} at ({at.x:0.0}, {at.y:0.0}, {at.z:0.0}) facing ({facing.x:0.00}, {facing.y:0.00}, {facing.z:0.00}))");
        }
        foreach (var go in StandIn.AllGameObjects().Where(g => g.activeInHierarchy))
        {
            var text = go.GetComponent<TMP_Text>();
            if (text != null && text.enabled && !string.IsNullOrWhiteSpace(text.text))
                Console.WriteLine("  " + text.text.Replace("\n", " | ") + "    <" + go.name + ">");
            var image = go.GetComponent<Image>();
            if (image != null && image.enabled && image.fillAmount < 1f) Console.WriteLine($"  (bar {go.name} = {image.fillAmount:0.00})");
            var slider = go.GetComponent<Slider>();
            if (slider != null) Console.WriteLine($"  (slider {go.name} = {slider.value:0.00})");
            var button = go.GetComponent<Button>();
            if (button != null) Console.WriteLine($"  [{go.name}]" + (button.interactable ? "" : " (disabled)"));
        }
        if (StandIn.PlayedSounds.Count > soundsShown)
            Console.WriteLine("  (sounds: " + string.Join(", ", StandIn.PlayedSounds.Skip(soundsShown).Select(s => s.clip != null ? s.clip.name : "-")) + ")");
        soundsShown = StandIn.PlayedSounds.Count;
    }
}

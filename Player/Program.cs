/*
 * Runs one named program from the console. Main looks up the program's registration and first
 * scene, loads that scene, and starts the engine's frame loop. A background thread reads typed
 * lines and posts each one to the engine, so Execute runs on the main thread between frames.
 * Commands find objects through SceneKit.Find by name and prefer objects the player can see.
 * Visible treats an object as hidden when it or any ancestor has a CanvasGroup whose alpha is 0 or
 * below.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// The start: registers a program's scenes, loads its first scene and runs the frame loop in
    /// real time, reading typed commands that stand in for the touch screen.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The Fish5 and Fish10 entries fetch a game ticket from the lobby service at registration,
        /// before their scene loads.
        /// </summary>
        static readonly Dictionary<string, (Action register, string firstScene)> Programs = new Dictionary<string, (Action, string)>
        {
            { "obvofen", (ObvoFenScenes.Register, "epic-start") },
            { "sample", (SampleScenes.Register, "login-scene") },
            { "target-url", (TargetUrlScene.Register, "target-url") },
            { "Fish5", (() => FishScenes.Standalone("Fish5", "1005"), "Fish5") },
            { "Fish10", (() => FishScenes.Standalone("Fish10", "1010"), "Fish10") },
        };

        public static int Main(string[] args)
        {
            // With no argument the lobby app runs; an unknown name prints the program names and
            // exits with code 2.
            string name = args.Length > 0 ? args[0] : "obvofen";
            if (!Programs.TryGetValue(name, out var program))
            {
                Console.Error.WriteLine("usage: Player " + string.Join("|", Programs.Keys));
                return 2;
            }
            program.register();
            SceneManager.LoadScene(program.firstScene);

            bool quit = false;
            // Console.ReadLine blocks, so it runs off the main loop; as a background thread it
            // does not keep the process alive after Run returns.
            new Thread(() =>
            {
                string line;
                // End of input (null) ends reading just as "quit" does.
                while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
                {
                    // `line` is shared across iterations, so each posted action captures its own
                    // copy; without it, a later ReadLine could overwrite the command before it
                    // runs.
                    string command = line;
                    Engine.Post(() => Console.WriteLine(Execute(command)));
                }
                // The flag is posted like the commands, so the main thread is the one that writes
                // it.
                Engine.Post(() => quit = true);
            }) { IsBackground = true }.Start();

            Engine.Run(() => quit || Engine.QuitRequested);
            return 0;
        }

        /// <summary>
        /// Runs one typed command on the main thread and returns what it prints.
        /// </summary>
        public static string Execute(string line)
        {
            // Only the first space splits: "type IF_Password ab cd" gives "type" and "IF_Password
            // ab cd", and the second split gives the text "ab cd".
            string[] parts = line.Trim().Split(' ', 2);
            string arg = parts.Length > 1 ? parts[1] : string.Empty;
            switch (parts[0])
            {
                case "tap":
                    return Tap(arg);
                case "type":
                    {
                        string[] nameText = arg.Split(' ', 2);
                        var field = Last<InputField>(nameText[0]);
                        if (field == null) return "no input field " + nameText[0];
                        // A name with no text clears the field.
                        field.text = nameText.Length > 1 ? nameText[1] : string.Empty;
                        return "typed in " + nameText[0];
                    }
                case "pick":
                    {
                        string[] nameIndex = arg.Split(' ', 2);
                        var dropdown = Last<Dropdown>(nameIndex[0]);
                        // The index must parse as an integer; otherwise the usage text is
                        // returned.
                        if (dropdown == null || nameIndex.Length < 2 || !int.TryParse(nameIndex[1], out int index)) return "usage: pick NAME INDEX";
                        dropdown.value = index;
                        return "picked " + dropdown.captionText.text;
                    }
                case "page":
                    {
                        var webView = UnityEngine.Object.FindObjectsOfType(typeof(UniWebView)).Cast<UniWebView>().LastOrDefault();
                        if (webView == null) return "no web view";
                        string result = null;
                        // A result code of "0" returns the page's data; any other code returns the
                        // data prefixed with "error: ".
                        webView.EvaluateJavaScript(arg, payload => result = payload.resultCode == "0" ? payload.data : "error: " + payload.data);
                        return "page: " + result;
                    }
                case "network":
                    // The device's network switch: `network off` makes the internet unreachable.
                    Application.internetReachability = arg == "off" ? NetworkReachability.NotReachable : NetworkReachability.ReachableViaLocalAreaNetwork;
                    return "network " + (arg == "off" ? "off" : "on");
                case "show":
                    return Show();
                case "":
                    return string.Empty;
                default:
                    return "commands: tap NAME, type NAME TEXT, pick NAME INDEX, page JS, network on|off, show, quit";
            }
        }

        static string Tap(string name)
        {
            // Find lists objects newest last, and Shown stably moves visible ones after hidden
            // ones, so the newest visible object of that name wins.
            var target = Shown(SceneKit.Find(name)).LastOrDefault();
            if (target == null) return "nothing named " + name;
            var button = target.GetComponent<Button>();
            if (button != null)
            {
                // A button that is not interactable does not fire its click.
                if (!button.interactable) return name + " is not interactable";
                button.onClick.Invoke();
                return "tapped " + name;
            }
            var toggle = target.GetComponent<Toggle>();
            if (toggle != null)
            {
                toggle.isOn = !toggle.isOn;
                return name + " is " + (toggle.isOn ? "on" : "off");
            }
            return name + " is not a button or toggle";
        }

        static T Last<T>(string name) where T : Component
        {
            // The predicate skips same-named objects that lack a T, so such an object cannot hide
            // one that has it.
            return Shown(SceneKit.Find(name)).Select(go => go.GetComponent<T>()).LastOrDefault(c => c != null);
        }

        // Objects a player sees come last, so a name on a shown panel wins over the same name on a hidden one.
        static IEnumerable<GameObject> Shown(IEnumerable<GameObject> objects)
        {
            // OrderBy sorts false before true and keeps the original order within each group.
            return objects.OrderBy(go => Visible(go.transform));
        }

        /// <summary>
        /// The scene, the texts, input fields, images and controls a player would see (not under a
        /// faded-out panel), the popups and the web view.
        /// </summary>
        public static string Show()
        {
            var lines = new List<string> { "scene: " + SceneManager.GetActiveScene().name };
            foreach (var text in UnityEngine.Object.FindObjectsOfType(typeof(Text)).Cast<Text>())
            {
                if (!string.IsNullOrEmpty(text.text) && Visible(text.transform))
                {
                    lines.Add(text.name + ": " + text.text.Replace("\n", " "));
                }
            }
            foreach (var field in UnityEngine.Object.FindObjectsOfType(typeof(InputField)).Cast<InputField>())
            {
                if (!string.IsNullOrEmpty(field.text) && Visible(field.transform))
                {
                    // Password fields show one asterisk per character, so "pass" prints as "****".
                    lines.Add(field.name + ": " + (field.contentType == InputField.ContentType.Password ? new string('*', field.text.Length) : field.text));
                }
            }
            foreach (var image in UnityEngine.Object.FindObjectsOfType(typeof(Image)).Cast<Image>())
            {
                if (image.sprite != null && Visible(image.transform))
                {
                    lines.Add(image.name + ": [" + image.sprite.name + "]");
                }
            }
            foreach (var image in UnityEngine.Object.FindObjectsOfType(typeof(RawImage)).Cast<RawImage>())
            {
                if (image.texture != null && Visible(image.transform))
                {
                    lines.Add(image.name + ": [" + image.texture.width + "x" + image.texture.height + " picture]");
                }
            }
            // Input fields are left out here because they are listed above with their text;
            // toggles also report on or off.
            var controls = UnityEngine.Object.FindObjectsOfType(typeof(Selectable)).Cast<Selectable>()
                .Where(c => !(c is InputField) && Visible(c.transform))
                .Select(c => c.name + (c is Toggle toggle ? (toggle.isOn ? " (on)" : " (off)") : ""));
            lines.Add("controls: " + string.Join(", ", controls));
            // Every web view is listed, whether or not the CanvasGroup check would call it
            // visible.
            foreach (var webView in UnityEngine.Object.FindObjectsOfType(typeof(UniWebView)).Cast<UniWebView>())
            {
                lines.Add("webview " + (webView.Visible ? "shown" : "hidden") + ": " + webView.Url);
            }
            return string.Join("\n", lines);
        }

        static bool Visible(Transform transform)
        {
            // The walk goes up to the root and checks only alpha; whether an object is active is
            // left to the callers' lookups.
            for (var t = transform; t != null; t = t.parent)
            {
                var group = t.GetComponent<CanvasGroup>();
                if (group != null && group.alpha <= 0) return false;
            }
            return true;
        }
    }
}

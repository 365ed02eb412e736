using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using CritterCatch.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace CritterCatchHost
{
    /// <summary>
    /// Does the Unity player's part for the game: builds its scenes, runs the frames, turns the commands a
    /// person types into input, and keeps what the game prints.
    /// <list type="bullet">
    /// <item>Scenes, by build index: Main 0 (<see cref="MainScene"/>), Level_001 to Level_005 1 to 5
    /// (<c>LevelScene.Build</c>), Tutorial 6 (<c>TutorialScene.Build</c>), LevelLoader 7 (an object with
    /// LoadingProgress), BundleLoader 8 (an object with LoadAssetBundles). LevelScene and TutorialScene are
    /// static classes of this namespace, each with a <c>public static void Build()</c>, in files of their own;
    /// they are found by name, so a scene whose builder is not there yet loads empty.</item>
    /// <item>A new GameHost starts the game as a fresh process would: the engine reset, the static fields of
    /// the game and the plug-ins set back to their first values, the scenes registered, Main (or the scene
    /// named, as Play in the editor starts the open scene) loaded and one frame run.</item>
    /// <item><see cref="Do"/> runs one command (see the README) and then a frame; <c>wait</c> runs frames.
    /// Replies from the network arrive in real time, so each frame takes some real time too: 1/60 s in the
    /// program, as on a device; at least 1 ms in tests, which wait for replies with <see cref="RunUntil"/>
    /// (frames until a condition holds or a real-time limit passes).</item>
    /// <item>Everything printed on Console.Out (the engine's [log], [audio], [scene]... lines and the host's
    /// answers) is kept in <see cref="Output"/> and copied to the echo writer, if any.</item>
    /// </list>
    /// </summary>
    public sealed class GameHost
    {
        public static readonly string[] SceneNames =
            { "Main", "Level_001", "Level_002", "Level_003", "Level_004", "Level_005", "Tutorial", "LevelLoader", "BundleLoader" };

        readonly Capture _capture;
        readonly Stopwatch _clock = Stopwatch.StartNew();
        readonly double _frameMilliseconds;
        double _frameStart;
        int _taken;

        /// <summary>
        /// Starts the game on Main or the scene named; its output is kept and copied to echo. Each frame takes at
        /// least frameMilliseconds of real time (the program runs in real time, 60 frames a second; tests at least
        /// 1 ms a frame).
        /// </summary>
        public GameHost(TextWriter echo = null, double frameMilliseconds = 1, string firstScene = null)
        {
            _frameMilliseconds = frameMilliseconds;
            _capture = new Capture(echo);
            Console.SetOut(_capture);
            EngineHost.Reset();
            ResetStatics();
            Action level = Builder("LevelScene"), tutorial = Builder("TutorialScene");
            EngineHost.RegisterScene(0, SceneNames[0], MainScene.Build);
            for (int i = 1; i <= 5; i++) EngineHost.RegisterScene(i, SceneNames[i], level);
            EngineHost.RegisterScene(6, SceneNames[6], tutorial);
            EngineHost.RegisterScene(7, SceneNames[7], () => SceneKit.Obj("LevelLoader", null, null, typeof(LoadingProgress)));
            // AssetName is left unset: "", as Unity serializes an unset string.
            EngineHost.RegisterScene(8, SceneNames[8], () => SceneKit.Obj("BundleLoader", null, null, typeof(LoadAssetBundles)));
            MainScene.RegisterResources();
            EngineHost.LoadFirstScene(firstScene);
            Frame();
        }

        /// <summary>Everything printed since the start.</summary>
        public string Output => _capture.Text;

        /// <summary>What was printed since the last call.</summary>
        public string TakeOutput()
        {
            string all = _capture.Text;
            string part = all.Substring(_taken);
            _taken = all.Length;
            return part;
        }

        public bool HasQuit => EngineHost.HasQuit;

        /// <summary>Runs frames until the condition holds or the real time passes; tells whether it holds.</summary>
        public bool RunUntil(Func<bool> condition, double seconds = 10)
        {
            var clock = Stopwatch.StartNew();
            while (!condition())
            {
                if (HasQuit || clock.Elapsed.TotalSeconds > seconds) return condition();
                Frame();
            }
            return true;
        }

        /// <summary>A live scene object by name, an active one first.</summary>
        public static GameObject Find(string name)
        {
            List<GameObject> named = EngineHost.Objects.Where(go => go.name == name).ToList();
            return named.FirstOrDefault(go => go.activeInHierarchy) ?? named.FirstOrDefault();
        }

        /// <summary>Runs one command line, then a frame (wait runs its frames, quit none).</summary>
        public void Do(string line)
        {
            if (HasQuit) return;
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;
            string[] words = line.Split(new[] { ' ' }, 2);
            string rest = words.Length > 1 ? words[1].Trim() : string.Empty;
            string[] args = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words[0])
                {
                    case "wait":
                        for (int i = 0, n = (int) Math.Ceiling(Number(Word(args, 0)) * 60 - 1e-3); i < n && !HasQuit; i++) Frame();
                        return;
                    case "key":
                        if (!Enum.TryParse(Word(args, 0), true, out KeyCode key)) throw new HostError("no key " + args[0]);
                        Frame(key);
                        break;
                    case "quit":
                        EngineHost.Quit();
                        return;
                    case "click": Click(Word(args, 0), args.Length > 1 ? (int) Number(args[1]) : 1); break;
                    case "call": Call(Word(args, 0), args.Length > 1 ? rest.Substring(args[0].Length).Trim() : null); break;
                    case "drag": Drag(new Vector2(Number(Word(args, 0)), Number(Word(args, 1)))); break;
                    case "release": Release(); break;
                    case "goto": Goto(rest); break;
                    case "type": Control<InputField>(Word(args, 0)).text = rest.Substring(args[0].Length).Trim(); break;
                    case "slide": Control<Slider>(Word(args, 0)).value = Number(Word(args, 1)); break;
                    case "toggle": Control<Toggle>(Word(args, 0)).isOn = Word(args, 1) == "on"; break;
                    case "pick": Control<Dropdown>(Word(args, 0)).value = (int) Number(Word(args, 1)); break;
                    case "show": Show(rest); break;
                    case "panels": Panels(); break;
                    case "find": FindTag(rest); break;
                    case "scene": Console.Out.WriteLine("scene: " + Application.loadedLevelName + " (" + Application.loadedLevel + ")"); break;
                    default: Console.Out.WriteLine("host: unknown command " + words[0]); return;
                }
            }
            catch (HostError e)
            {
                Console.Out.WriteLine("host: " + e.Message);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
            catch (Exception e)
            {
                // A handler that throws is logged, as Unity logs an exception in an event handler.
                Debug.LogException(e);
            }
            Frame();
        }

        void Frame(params KeyCode[] held)
        {
            EngineHost.Frame(held);
            double left;
            while ((left = _frameStart + _frameMilliseconds - _clock.Elapsed.TotalMilliseconds) > 0) Thread.Sleep(Math.Max(1, (int) left));
            _frameStart = _clock.Elapsed.TotalMilliseconds;
        }

        // ---- input ----

        /// <summary>Presses the Button on the n-th active object of that name.</summary>
        void Click(string name, int n)
        {
            Button button = Control<Button>(name, n);
            if (!button.interactable) throw new HostError(name + " is not interactable");
            button.OnPointerClick(new PointerEventData());
        }

        /// <summary>The control of that kind on the n-th active object of that name that has one.</summary>
        static T Control<T>(string name, int n = 1) where T : Component
        {
            T control = EngineHost.Objects.Where(go => go.name == name && go.activeInHierarchy)
                .Select(go => go.GetComponent<T>()).Where(c => c != null).Skip(n - 1).FirstOrDefault();
            if (control == null) throw new HostError("no active " + typeof(T).Name + (n > 1 ? " " + n : "") + " named " + name);
            return control;
        }

        /// <summary>
        /// Calls a public method of the scene's component of that type, as a button wired in the inspector does;
        /// the argument is parsed to the parameter's type, or names the object whose component it takes. A method
        /// that returns an iterator is started as a coroutine of its component.
        /// </summary>
        void Call(string target, string arg)
        {
            int dot = target.LastIndexOf('.');
            if (dot < 0) throw new HostError("call needs TYPE.METHOD");
            string typeName = target.Substring(0, dot), methodName = target.Substring(dot + 1);
            Component component = FindComponent(typeName);
            MethodInfo method = component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                .Where(m => m.Name == methodName)
                .FirstOrDefault(m => arg == null
                    ? m.GetParameters().All(p => p.IsOptional)
                    : m.GetParameters().Length == 1);
            if (method == null) throw new HostError("no public method " + target + (arg == null ? "()" : "(ARG)"));
            object[] values = method.GetParameters().Select(p => arg == null ? p.DefaultValue : Argument(p.ParameterType, arg)).ToArray();
            object result = method.Invoke(component, values);
            if (result is IEnumerator routine) ((MonoBehaviour) component).StartCoroutine(routine);
        }

        static Component FindComponent(string typeName)
        {
            Type type = new[] { typeof(GameManager).Assembly, typeof(GameObject).Assembly, typeof(UltimateJoystick).Assembly }
                .SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.Name == typeName && typeof(Component).IsAssignableFrom(t));
            if (type == null) throw new HostError("no component type " + typeName);
            Component component = EngineHost.Objects.OrderBy(go => go.activeInHierarchy ? 0 : 1)
                .Select(go => go.GetComponent(type)).FirstOrDefault(c => c != null);
            if (component == null) throw new HostError("no " + typeName + " in the scene");
            return component;
        }

        static object Argument(Type type, string arg)
        {
            if (type == typeof(string)) return arg;
            if (type == typeof(int)) return (int) Number(arg);
            if (type == typeof(float)) return Number(arg);
            if (type == typeof(bool)) return arg == "on" || arg == "true";
            if (type.IsEnum) return Enum.TryParse(type, arg, true, out object value) ? value : throw new HostError("no " + type.Name + " " + arg);
            GameObject go = Find(arg);
            if (go == null) throw new HostError("no object named " + arg);
            if (type == typeof(GameObject)) return go;
            Component c = go.GetComponent(type);
            if (c == null) throw new HostError(arg + " has no " + type.Name);
            return c;
        }

        static float Number(string text)
        {
            if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float value))
                throw new HostError("not a number: " + text);
            return value;
        }

        static string Word(string[] args, int index)
        {
            if (index >= args.Length) throw new HostError("missing argument");
            return args[index];
        }

        static void Drag(Vector2 position)
        {
            JoystickUltimate joystick = Object.FindObjectOfType<JoystickUltimate>();
            if (joystick == null) throw new HostError("no joystick");
            joystick.JoystickLeft.JoystickPosition = position;
            joystick.OnDrag(new PointerEventData());
        }

        static void Release()
        {
            JoystickUltimate joystick = Object.FindObjectOfType<JoystickUltimate>();
            if (joystick == null) throw new HostError("no joystick");
            joystick.JoystickLeft.JoystickPosition = Vector2.zero;
            joystick.OnPointerUp(new PointerEventData());
        }

        /// <summary>The player is set where the object stands (its x and z; the player keeps its height).</summary>
        static void Goto(string name)
        {
            GameObject target = Find(name), player = GameObject.FindWithTag("Player");
            if (target == null) throw new HostError("no object named " + name);
            if (player == null) throw new HostError("no player");
            Vector3 to = target.transform.position;
            player.transform.position = new Vector3(to.x, player.transform.position.y, to.z);
        }

        // ---- what the screen shows ----

        /// <summary>Whether the object is active, then its active children, depth first, with their texts and controls.</summary>
        static void Show(string name)
        {
            GameObject go = Find(name);
            if (go == null) throw new HostError("no object named " + name);
            if (!go.activeInHierarchy)
            {
                Console.Out.WriteLine(name + " (inactive)");
                return;
            }
            var text = new StringBuilder();
            Describe(go, 0, text);
            Console.Out.Write(text.ToString());
        }

        static void Describe(GameObject go, int depth, StringBuilder text)
        {
            text.Append(new string(' ', depth * 2)).Append(go.name);
            if (depth == 0) text.Append(" (active)");
            string shown = go.GetComponent<TextMeshProUGUI>()?.text ?? go.GetComponent<Text>()?.text;
            if (shown != null) text.Append(" \"").Append(shown.Replace("\n", "\\n")).Append('"');
            if (go.GetComponent<Button>() is Button b) text.Append(b.interactable ? " [button]" : " [button off]");
            if (go.GetComponent<Slider>() is Slider s) text.Append(" [slider ").Append(s.value.ToString(CultureInfo.InvariantCulture)).Append(']');
            if (go.GetComponent<Toggle>() is Toggle t) text.Append(t.isOn ? " [toggle on]" : " [toggle off]");
            if (go.GetComponent<Dropdown>() is Dropdown d) text.Append(" [dropdown ").Append(d.value).Append(']');
            if (go.GetComponent<InputField>() is InputField i) text.Append(" [input \"").Append(i.text).Append("\"]");
            text.Append('\n');
            foreach (Transform child in go.transform)
                if (child.gameObject.activeSelf) Describe(child.gameObject, depth + 1, text);
        }

        static void Panels()
        {
            IEnumerable<string> open = EngineHost.Objects.Where(go => go.tag == "Panel" && go.activeInHierarchy).Select(go => go.name);
            Console.Out.WriteLine("panels: " + (open.Any() ? string.Join(", ", open) : "none"));
        }

        static void FindTag(string tag)
        {
            GameObject[] found = GameObject.FindGameObjectsWithTag(tag);
            if (found.Length == 0) Console.Out.WriteLine("find: none");
            foreach (GameObject go in found) Console.Out.WriteLine(go.name + " " + go.transform.position);
        }

        // ---- start ----

        static Action Builder(string className)
        {
            MethodInfo build = typeof(GameHost).Assembly.GetType("CritterCatchHost." + className)
                ?.GetMethod("Build", BindingFlags.Public | BindingFlags.Static);
            return build == null ? () => { } : (Action) Delegate.CreateDelegate(typeof(Action), build);
        }

        /// <summary>
        /// Sets every static field of the game's and the plug-ins' types (and of the ads and social stand-ins,
        /// which the engine's reset leaves) back to its first value, as a new process has it. The first values are read when the first host of the process starts, before any game
        /// code runs; an empty collection comes back as a new empty one. Open generic types are left alone (a
        /// UnitySingleton's Instance then holds a destroyed object, which counts as none).
        /// </summary>
        static void ResetStatics()
        {
            if (_firstValues == null)
                _firstValues = typeof(GameManager).Assembly.GetTypes().Concat(typeof(UltimateJoystick).Assembly.GetTypes())
                    .Concat(new[] { typeof(Advertisement), typeof(Social) }).SelectMany(FirstValues).ToList();
            foreach ((FieldInfo field, Func<object> first) in _firstValues) field.SetValue(null, first());
        }

        static List<(FieldInfo, Func<object>)> _firstValues;

        static IEnumerable<(FieldInfo, Func<object>)> FirstValues(Type type)
        {
            const BindingFlags statics = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            if (type.ContainsGenericParameters || type.Name.StartsWith("<")) yield break;
            foreach (FieldInfo field in type.GetFields(statics))
            {
                if (field.IsLiteral || field.IsInitOnly) continue;
                object value = field.GetValue(null);
                if (value is ICollection c && c.Count == 0) yield return (field, () => Activator.CreateInstance(value.GetType()));
                else yield return (field, () => value);
            }
        }

        sealed class HostError : Exception
        {
            public HostError(string message) : base(message) { }
        }

        /// <summary>Keeps all that is written and copies it to the echo writer; safe from any thread.</summary>
        sealed class Capture : TextWriter
        {
            readonly StringBuilder _all = new StringBuilder();
            readonly TextWriter _echo;

            public Capture(TextWriter echo)
            {
                _echo = echo;
            }

            public override Encoding Encoding => Encoding.UTF8;

            public string Text
            {
                get { lock (_all) return _all.ToString(); }
            }

            public override void Write(char value)
            {
                lock (_all)
                {
                    _all.Append(value);
                    _echo?.Write(value);
                }
            }

            public override void Write(string value)
            {
                lock (_all)
                {
                    _all.Append(value);
                    _echo?.Write(value);
                }
            }

            public override void WriteLine(string value)
            {
                Write(value + "\n");
            }

            public override void Flush()
            {
                lock (_all) _echo?.Flush();
            }
        }
    }
}

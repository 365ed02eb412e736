// Stands in for the Unity engine (UnityEngine): the part of the player that loads scenes and runs frames.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The host's handle on the engine stand-in (what the Unity player does; no game script calls it).
    /// <list type="bullet">
    /// <item><see cref="RegisterScene"/>: a scene's builder by build index and name; the builder creates the
    /// scene's objects and components (Awake/OnEnable run after it returns, in creation order).</item>
    /// <item><see cref="LoadFirstScene"/>: loads the scene of index 0 (or the one named) at once.</item>
    /// <item><see cref="Frame"/>: runs one frame with the given keys held (GetKeyDown is true for keys not
    /// held in the frame before).</item>
    /// <item><see cref="Run"/>: runs frames for that many seconds of unscaled game time, no keys held.</item>
    /// <item><see cref="Quit"/>: OnApplicationQuit to every behaviour; <see cref="HasQuit"/> then is true
    /// (also after the game calls Application.Quit).</item>
    /// <item><see cref="Reset"/>: destroys every object and forgets time, scenes, prefs cache and resources,
    /// so the game can start again in the same process.</item>
    /// <item><see cref="Prefab"/>: a new GameObject that is an asset, not part of any scene: it and the children
    /// put under it are never active, found, woken or updated, and survive scene loads; Object.Instantiate
    /// makes live copies. Parent a child under it before adding components to the child.</item>
    /// <item><see cref="RegisterResource"/>: what Resources.Load returns for a path (a prefab for a GameObject).</item>
    /// <item><see cref="Objects"/>: every live scene GameObject, active or not, in creation order (no prefabs).</item>
    /// </list>
    /// Output goes to Console.Out. Single-threaded: call from one thread only.
    /// </summary>
    public static class EngineHost
    {
        public const float FrameTime = 1f / 60f;

        public static void RegisterScene(int index, string name, Action build)
        {
            Engine.scenes.RemoveAll(s => s.index == index || s.name == name);
            Engine.scenes.Add(new Engine.Scene { index = index, name = name, build = build });
        }

        public static void LoadFirstScene(string name = null)
        {
            Engine.LoadNow((name == null ? Engine.FindScene(0) : Engine.FindScene(name)) ?? throw new ArgumentException("no scene " + name));
        }

        public static void Frame(params KeyCode[] held)
        {
            Input.Hold(held);
            Engine.Frame();
        }

        public static void Run(float seconds)
        {
            for (int i = 0, n = (int) Math.Ceiling(seconds / FrameTime - 1e-3); i < n && !Engine.quit; i++) Frame();
        }

        public static void Quit() { Engine.Quit(); }

        public static bool HasQuit { get { return Engine.quit; } }

        public static void Reset() { Engine.Reset(); }

        public static GameObject Prefab(string name) { return new GameObject(name) { asset = true }; }

        public static void RegisterResource(string path, Object asset) { Resources.registered[path] = asset; }

        public static IList<GameObject> Objects
        {
            get { return Engine.objects.Where(go => go && !Root(go).asset).ToList(); }
        }

        static GameObject Root(GameObject go)
        {
            Transform t = go.transform;
            while (t.parent != null) t = t.parent;
            return t.gameObject;
        }
    }
}

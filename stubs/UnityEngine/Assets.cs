// Stands in for the Unity engine (UnityEngine): assets (Sprite, AudioClip) and Resources.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>A blank picture: a name only.</summary>
    public class Sprite : Object
    {
    }

    /// <summary>A silent clip: a name only.</summary>
    public class AudioClip : Object
    {
    }

    /// <summary>
    /// What the host registered under a path (<see cref="EngineHost.RegisterResource"/>); else a blank
    /// AudioClip for a path under Audio/, or a blank asset of the asked type, named after the path's last part.
    /// </summary>
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> registered = new Dictionary<string, Object>();

        public static Object Load(string path) { return Load(path, path.StartsWith("Audio/") ? typeof(AudioClip) : null); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        static Object Load(string path, Type type)
        {
            if (registered.TryGetValue(path, out Object asset)) return asset;
            if (type != typeof(AudioClip) && type != typeof(Sprite)) return null;
            var blank = (Object) Activator.CreateInstance(type);
            blank.name = path.Substring(path.LastIndexOf('/') + 1);
            return blank;
        }
    }
}

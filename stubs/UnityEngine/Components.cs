// Stands in for the Unity engine (UnityEngine): audio, animation, particle and rendering components.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>Keeps its settings; a clip played prints "[audio] clip-name".</summary>
    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1;
        public float pitch { get; set; } = 1;

        public void PlayOneShot(AudioClip clip) { Print(clip); }

        public static void PlayClipAtPoint(AudioClip clip, Vector3 position, float volume) { Print(clip); }

        static void Print(AudioClip clip)
        {
            if (clip) Console.Out.WriteLine("[audio] " + clip.name);
        }
    }

    /// <summary>Keeps its parameters and the state last played; nothing is animated.</summary>
    public class Animator : Behaviour
    {
        readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();

        public float speed { get; set; } = 1;

        public bool GetBool(string name) { return bools.TryGetValue(name, out bool value) && value; }
        public void SetBool(string name, bool value) { bools[name] = value; }
        public void Play(string stateName) { }

        public static int StringToHash(string name) { return name.GetHashCode(); }
    }

    /// <summary>A legacy animation; nothing is animated.</summary>
    public class Animation : Behaviour
    {
        public bool Play() { return true; }
        public void Stop() { }
    }

    /// <summary>Nothing is drawn; the system only keeps whether it plays.</summary>
    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public float startSize { get; set; } = 1;

        public void Play() { isPlaying = true; }
        public void Play(bool withChildren) { isPlaying = true; }
        public void Stop() { isPlaying = false; }
        public void Stop(bool withChildren) { isPlaying = false; }
    }

    public class Material : Object
    {
        /// <summary>Nothing is drawn, so the colour goes nowhere.</summary>
        public void SetColor(string name, Color value) { }
    }

    public class Renderer : Component
    {
        public bool enabled { get; set; } = true;
        public Material material { get; set; }
    }
}

// Stands in for the Unity engine (UnityEngine): MonoBehaviour, coroutines and yield instructions.
using System.Collections;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// A script component. The engine calls its messages (Awake, OnEnable, Start, FixedUpdate, Update,
    /// LateUpdate, OnDisable, OnDestroy, OnTrigger*, OnApplicationQuit) by name, whatever their access.
    /// </summary>
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;

        /// <summary>Runs the iterator to its first yield at once, then on from the frame loop.</summary>
        public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }

        /// <summary>Starts the named method; one that is no iterator just runs.</summary>
        public Coroutine StartCoroutine(string methodName)
        {
            MethodInfo m = Engine.FindMethod(GetType(), methodName, 0);
            object result = Engine.Call(this, m, null);
            return result is IEnumerator e ? Engine.StartCoroutine(this, e, methodName) : null;
        }

        /// <summary>Stops the coroutines this behaviour started by the method's name.</summary>
        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in Engine.coroutines.Where(c => c.owner == this && c.methodName == methodName).ToList())
                Engine.Stop(c);
        }
    }

    public class YieldInstruction
    {
    }

    /// <summary>A running coroutine; yielding it waits until it ends.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal string methodName;
        internal bool done;
        internal object wait;
        internal int frame;
        internal bool yieldedAtEnd;
        internal float until;
    }

    /// <summary>Waits the given seconds of scaled time.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>Waits until the end of the frame, after LateUpdate.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A background operation (a scene load); yielding it waits until it is done.</summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
    }
}

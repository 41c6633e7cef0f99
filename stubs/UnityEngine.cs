// Stand-in for the Unity engine (UnityEngine): the members that the plugin calls, and the frames and
// keys that a host drives.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace UnityEngine
{
    /// <summary>
    /// Only some of Unity's key names, and with other numbers than Unity's.
    /// </summary>
    public enum KeyCode
    {
        None,
        LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public class Object
    {
        private static int lastId;
        private readonly int id = Interlocked.Increment(ref lastId);

        public int GetInstanceID()
        {
            return id;
        }
    }

    public class MonoBehaviour : Object
    {
    }

    public static class Time
    {
        private static readonly Stopwatch clock = Stopwatch.StartNew();

        public static int frameCount { get; private set; }

        public static float realtimeSinceStartup
        {
            get { return (float)clock.Elapsed.TotalSeconds; }
        }

        // Host only: ends this frame; keys pressed in it are held, no longer down.
        public static void NextFrame()
        {
            frameCount++;
            Input.down.Clear();
        }
    }

    public static class Input
    {
        private static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static readonly HashSet<KeyCode> down = new HashSet<KeyCode>();

        public static bool GetKey(KeyCode key)
        {
            return held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return down.Contains(key);
        }

        // Host only: the keys go down in this frame and stay held until released.
        public static void Press(params KeyCode[] keys)
        {
            held.UnionWith(keys);
            down.UnionWith(keys);
        }

        // Host only.
        public static void ReleaseAll()
        {
            held.Clear();
            down.Clear();
        }
    }

    public static class Debug
    {
        /// <summary>
        /// Writes to standard output, not Unity's log.
        /// </summary>
        public static void Log(object message)
        {
            Console.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine(message);
        }
    }

    public static class Mathf
    {
        public static int FloorToInt(float f)
        {
            return (int)Math.Floor(f);
        }
    }
}

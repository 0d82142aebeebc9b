// Stand-ins for Unity's static engine services that src/ calls: time, input set by the host,
// logging, level loading, the immediate-mode GUI and the render and cursor settings.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
    }

    public enum KeyCode
    {
        Tab, Return, Escape, Insert, Delete, PageUp, PageDown,
        UpArrow, DownArrow, LeftArrow, RightArrow,
        A, D, E, Q, S, W
    }

    /// <summary>The host presses keys, releases buttons and sets axes for the next frame.</summary>
    public static class Input
    {
        static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
        static readonly HashSet<string> buttonsUp = new HashSet<string>();
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode key) { return keys.Contains(key); }
        public static bool GetKey(KeyCode key) { return keys.Contains(key); }
        public static bool GetButtonUp(string button) { return buttonsUp.Contains(button); }
        public static float GetAxis(string axis) { return axes.TryGetValue(axis, out float value) ? value : 0f; }

        public static void PressKey(KeyCode key) { keys.Add(key); }
        public static void ReleaseButton(string button) { buttonsUp.Add(button); }
        public static void SetAxis(string axis, float value) { axes[axis] = value; }

        internal static void Clear()
        {
            keys.Clear();
            buttonsUp.Clear();
            axes.Clear();
        }
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogError(object message) { Console.WriteLine("ERROR " + message); }
    }

    public static class Application
    {
        /// <summary>At the end of the frame the scene's objects go and the host builds the level.</summary>
        public static void LoadLevel(int index) { Host.pendingLevel = index; }
    }

    /// <summary>Labels are kept per frame for the host to print.</summary>
    public static class GUILayout
    {
        public static readonly List<string> Labels = new List<string>();

        public static void Label(string text) { Labels.Add(text); }
    }

    public static class Screen
    {
        public static bool lockCursor { get; set; }
    }

    public static class Cursor
    {
        public static bool visible { get; set; }
    }

    public static class RenderSettings
    {
        public static Color ambientLight { get; set; }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>A routine and the routines it yields; resumed by the host after Update.</summary>
    public class Coroutine
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> routines = new Stack<IEnumerator>();
        float resumeAt;
        Coroutine waitFor;
        internal int lastFrame = -1;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            routines.Push(routine);
        }

        internal void Step()
        {
            lastFrame = Host.frameCount;
            while (routines.Count > 0)
            {
                if ((waitFor != null && !waitFor.done) || Time.time < resumeAt)
                {
                    return;
                }
                waitFor = null;
                IEnumerator top = routines.Peek();
                if (!top.MoveNext())
                {
                    routines.Pop();
                    continue;
                }
                if (top.Current is WaitForSeconds wait)
                {
                    resumeAt = Time.time + wait.seconds;
                    return;
                }
                if (top.Current is IEnumerator inner)
                {
                    routines.Push(inner);
                    continue;
                }
                waitFor = top.Current as Coroutine;
                if (waitFor == null)
                {
                    return;
                }
            }
            done = true;
        }
    }
}

// Stand-in for UnityEngine.Input (Unity 4 engine): input state that the start program or a test sets (SetKey, SetAxis, ...).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>(), s_Prev = new HashSet<KeyCode>();
        static readonly HashSet<string> s_ButtonsHeld = new HashSet<string>(), s_ButtonsPrev = new HashSet<string>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static readonly Dictionary<string, KeyCode[]> s_KeyAxes = new Dictionary<string, KeyCode[]>();
        static readonly List<Touch> s_Touches = new List<Touch>();
        static Vector3 s_MousePosition, s_MouseLast, s_MouseDelta;
        static string s_InputString = "", s_NextInputString = "";

        // ---- what a program or test sets ----
        public static void SetKey(KeyCode key, bool down) { if (down) s_Held.Add(key); else s_Held.Remove(key); }
        public static void SetButton(string buttonName, bool down) { if (down) s_ButtonsHeld.Add(buttonName); else s_ButtonsHeld.Remove(buttonName); }
        public static void SetAxis(string axisName, float value) => s_Axes[axisName] = value;
        /// <summary>A project's input settings: an axis the keys move (negative, positive, alt negative, alt positive), as a scene's project has it.</summary>
        public static void SetKeyAxis(string axisName, KeyCode negative, KeyCode positive, KeyCode altNegative, KeyCode altPositive)
            => s_KeyAxes[axisName] = new[] { negative, positive, altNegative, altPositive };
        public static void SetMouseButton(int button, bool down) => SetKey(KeyCode.Mouse0 + button, down);
        public static void SetMousePosition(Vector3 position) => s_MousePosition = position;
        public static void TypeText(string text) => s_NextInputString += text;

        internal static void BeginFrame() { s_InputString = s_NextInputString; s_NextInputString = ""; s_MouseDelta = s_MousePosition - s_MouseLast; s_MouseLast = s_MousePosition; }
        internal static void EndFrame()
        {
            s_Prev.Clear(); s_Prev.UnionWith(s_Held);
            s_ButtonsPrev.Clear(); s_ButtonsPrev.UnionWith(s_ButtonsHeld);
        }
        internal static void ResetState()
        {
            s_Held.Clear(); s_Prev.Clear(); s_ButtonsHeld.Clear(); s_ButtonsPrev.Clear(); s_Axes.Clear(); s_KeyAxes.Clear(); s_Touches.Clear();
            s_MousePosition = s_MouseLast = s_MouseDelta = Vector3.zero; s_InputString = s_NextInputString = "";
        }

        // ---- keys ----
        public static bool GetKey(KeyCode key) => s_Held.Contains(key);
        public static bool GetKeyDown(KeyCode key) => s_Held.Contains(key) && !s_Prev.Contains(key);
        public static bool GetKeyUp(KeyCode key) => !s_Held.Contains(key) && s_Prev.Contains(key);
        public static string inputString => s_InputString;

        // ---- axes and virtual buttons (the game's input settings) ----
        // "Horizontal" and "Vertical" are the gamepad's left stick only, as the game's input settings had them: its code tells the stick
        // from the keyboard by them, and reads the keyboard through cInput's bindings. A stick's axes are what a program or test sets;
        // a key axis is what another project's settings give (SetKeyAxis). "Mouse X"/"Mouse Y" are the pointer's move since the last frame
        // times Unity's default sensitivity, 0.1.
        public static float GetAxis(string axisName)
        {
            if (s_Axes.TryGetValue(axisName, out float v)) return v;
            if (axisName == "Mouse X" || axisName == "Mouse Y") return (axisName == "Mouse X" ? s_MouseDelta.x : s_MouseDelta.y) * 0.1f;
            if (!s_KeyAxes.TryGetValue(axisName, out KeyCode[] k)) return 0f;
            return (GetKey(k[1]) || GetKey(k[3]) ? 1f : 0f) - (GetKey(k[0]) || GetKey(k[2]) ? 1f : 0f);
        }
        public static float GetAxisRaw(string axisName) => GetAxis(axisName);

        static bool ButtonKeys(string name, Func<KeyCode, bool> test)
        {
            switch (name)
            {
                case "Fire1": return test(KeyCode.LeftControl) || test(KeyCode.Mouse0);
                case "Fire2": return test(KeyCode.LeftAlt) || test(KeyCode.Mouse1);
                case "Fire3": return test(KeyCode.LeftCommand) || test(KeyCode.Mouse2);
                case "Jump": return test(KeyCode.Space);
                case "Submit": return test(KeyCode.Return) || test(KeyCode.KeypadEnter);
                case "Cancel": return test(KeyCode.Escape);
            }
            return false;
        }
        public static bool GetButton(string buttonName) => s_ButtonsHeld.Contains(buttonName) || ButtonKeys(buttonName, GetKey);
        public static bool GetButtonDown(string buttonName)
            => (s_ButtonsHeld.Contains(buttonName) && !s_ButtonsPrev.Contains(buttonName)) || ButtonKeys(buttonName, GetKeyDown);
        public static bool GetButtonUp(string buttonName)
            => (!s_ButtonsHeld.Contains(buttonName) && s_ButtonsPrev.Contains(buttonName)) || ButtonKeys(buttonName, GetKeyUp);
        public static string[] GetJoystickNames() => new string[0];

        // ---- mouse and touch ----
        public static Vector3 mousePosition => s_MousePosition;
        public static bool GetMouseButton(int button) => GetKey(KeyCode.Mouse0 + button);
        public static bool GetMouseButtonDown(int button) => GetKeyDown(KeyCode.Mouse0 + button);
        public static int touchCount => s_Touches.Count;
        public static Touch GetTouch(int index) => s_Touches[index];
        public static bool multiTouchEnabled { get; set; } = true;
    }

    public struct Touch
    {
        public int fingerId { get; }
        public Vector2 position { get; }
        public Vector2 deltaPosition { get; }
        public int tapCount { get; }
        public TouchPhase phase { get; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
}

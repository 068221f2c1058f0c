// Stand-in for cInput (rebindable keys and axes by name): bindings read the engine's Input state, rebinding scans
// for the next pressed key or stick direction, and changed bindings are saved with PlayerPrefs.
using System;
using System.Collections.Generic;
using UnityEngine;

public class cInput : MonoBehaviour
{
    class Binding
    {
        public string name, primary, secondary, defPrimary, defSecondary;
    }

    class AxisState
    {
        public int frame = -1;
        public bool now, before;
    }

    const string SaveKey = "cInput_bindings";
    const float AxisPressed = 0.5f;

    static readonly List<Binding> s_Keys = new List<Binding>();
    static readonly Dictionary<string, string[]> s_Axes = new Dictionary<string, string[]>();
    static readonly Dictionary<string, string[]> s_Saved = new Dictionary<string, string[]>();
    static readonly List<KeyCode> s_Modifiers = new List<KeyCode>();
    static readonly HashSet<string> s_Forbidden = new HashSet<string>();
    static readonly Dictionary<string, AxisState> s_AxisStates = new Dictionary<string, AxisState>();
    static cInput s_Instance;
    static int s_ScanIndex, s_ScanSlot;

    public static bool allowDuplicates;
    public static bool scanning { get; private set; }
    public static int length { get { return s_Keys.Count; } }

    /// <summary>Creates the object that scans for rebinding and loads the saved bindings.</summary>
    public static void Init()
    {
        if (s_Instance != null) return;
        GameObject go = new GameObject("cInput");
        DontDestroyOnLoad(go);
        s_Instance = go.AddComponent<cInput>();
        s_Saved.Clear();
        foreach (string line in PlayerPrefs.GetString(SaveKey, string.Empty).Split('\n'))
        {
            string[] parts = line.Split('\t');
            if (parts.Length == 3) s_Saved[parts[0]] = new[] { parts[1], parts[2] };
        }
        if (s_Saved.Count > 0) Debug.Log("cInput: " + s_Saved.Count + " saved rebinding(s) read");
    }

    /// <summary>Defines a key binding; a saved rebinding of the same name wins over these defaults.</summary>
    public static void SetKey(string name, string primary, string secondary = "None")
    {
        Binding b = s_Keys.Find(k => k.name == name);
        if (b == null)
        {
            b = new Binding { name = name };
            s_Keys.Add(b);
        }
        b.defPrimary = primary;
        b.defSecondary = secondary;
        string[] saved;
        bool hasSaved = s_Saved.TryGetValue(name, out saved);
        b.primary = hasSaved ? saved[0] : primary;
        b.secondary = hasSaved ? saved[1] : secondary;
    }

    /// <summary>An axis reads its negative key binding as -1 and its positive one as +1.</summary>
    public static void SetAxis(string name, string negative, string positive)
    {
        s_Axes[name] = new[] { negative, positive };
    }

    public static void AddModifier(KeyCode modifier)
    {
        if (!s_Modifiers.Contains(modifier)) s_Modifiers.Add(modifier);
    }

    public static void ForbidKey(string input) { s_Forbidden.Add(input); }

    /// <summary>Slot 0 is the binding's name, 1 its primary input and 2 its secondary input.</summary>
    public static string GetText(int index, int slot)
    {
        Binding b = s_Keys[index];
        if (slot == 0) return b.name;
        if (scanning && index == s_ScanIndex && slot == s_ScanSlot) return "...";
        return slot == 1 ? b.primary : b.secondary;
    }

    /// <summary>Waits for the next input to bind to the slot (1 primary, 2 secondary); Escape cancels.</summary>
    public static void ChangeKey(int index, int slot)
    {
        s_ScanIndex = index;
        s_ScanSlot = slot;
        scanning = true;
    }

    public static void ResetInputs()
    {
        foreach (Binding b in s_Keys)
        {
            b.primary = b.defPrimary;
            b.secondary = b.defSecondary;
        }
        s_Saved.Clear();
        PlayerPrefs.DeleteKey(SaveKey);
        PlayerPrefs.Save();
    }

    public static bool GetKey(string name) { return Read(name, 0); }
    public static bool GetKeyDown(string name) { return Read(name, 1); }
    public static bool GetKeyUp(string name) { return Read(name, 2); }

    /// <summary>
    /// Same as GetAxisRaw here, with none of the sensitivity or gravity smoothing that cInput
    /// applies.
    /// </summary>
    public static float GetAxis(string name) { return GetAxisRaw(name); }

    public static float GetAxisRaw(string name)
    {
        string[] axis;
        if (!s_Axes.TryGetValue(name, out axis)) return 0f;
        return Mathf.Clamp(Strength(axis[1]) - Strength(axis[0]), -1f, 1f);
    }

    // mode 0: held, 1: pressed this frame, 2: released this frame
    static bool Read(string name, int mode)
    {
        Binding b = s_Keys.Find(k => k.name == name);
        return b != null && (Pressed(b.primary, mode) || Pressed(b.secondary, mode));
    }

    static float Strength(string keyName)
    {
        Binding b = s_Keys.Find(k => k.name == keyName);
        if (b == null) return 0f;
        return Mathf.Max(InputStrength(b.primary), InputStrength(b.secondary));
    }

    static float InputStrength(string input)
    {
        string axis;
        int sign;
        if (IsStick(input, out axis, out sign)) return Mathf.Max(0f, sign * UnityEngine.Input.GetAxisRaw(axis));
        return Pressed(input, 0) ? 1f : 0f;
    }

    static bool Pressed(string input, int mode)
    {
        if (string.IsNullOrEmpty(input) || input == "None") return false;
        string axis;
        int sign;
        if (IsStick(input, out axis, out sign))
        {
            AxisState s = Poll(input);
            return mode == 0 ? s.now : mode == 1 ? s.now && !s.before : !s.now && s.before;
        }
        string[] keys = input.Split('+');
        for (int i = 0; i < keys.Length - 1; i++)
            if (!UnityEngine.Input.GetKey(ToKeyCode(keys[i]))) return false;
        KeyCode key = ToKeyCode(keys[keys.Length - 1]);
        return mode == 0 ? UnityEngine.Input.GetKey(key) : mode == 1 ? UnityEngine.Input.GetKeyDown(key) : UnityEngine.Input.GetKeyUp(key);
    }

    static KeyCode ToKeyCode(string name)
    {
        KeyCode key;
        return Enum.TryParse(name, out key) ? key : KeyCode.None;
    }

    // "Joy1 Axis 3-" is the negative half of the engine axis "Joy1 Axis 3".
    static bool IsStick(string input, out string axis, out int sign)
    {
        char last = input[input.Length - 1];
        bool stick = input.StartsWith("Joy") && input.Contains(" Axis ") && (last == '+' || last == '-');
        axis = stick ? input.Substring(0, input.Length - 1) : null;
        sign = last == '-' ? -1 : 1;
        return stick;
    }

    static AxisState Poll(string input)
    {
        AxisState s;
        if (!s_AxisStates.TryGetValue(input, out s)) s_AxisStates[input] = s = new AxisState();
        if (s.frame != Time.frameCount)
        {
            s.before = s.frame == Time.frameCount - 1 && s.now;
            s.now = InputStrength(input) > AxisPressed;
            s.frame = Time.frameCount;
        }
        return s;
    }

    void Update()
    {
        foreach (Binding b in s_Keys)
        {
            if (b.primary.StartsWith("Joy")) Pressed(b.primary, 0);
            if (b.secondary.StartsWith("Joy")) Pressed(b.secondary, 0);
        }
        if (scanning) Scan();
    }

    void Scan()
    {
        if (UnityEngine.Input.GetKeyDown(KeyCode.Escape))
        {
            scanning = false;
            return;
        }
        string found = null;
        foreach (KeyCode key in Enum.GetValues(typeof(KeyCode)))
        {
            if (key != KeyCode.None && !s_Modifiers.Contains(key) && UnityEngine.Input.GetKeyDown(key) && !s_Forbidden.Contains(key.ToString()))
            {
                found = key.ToString();
                foreach (KeyCode modifier in s_Modifiers)
                    if (UnityEngine.Input.GetKey(modifier)) found = modifier + "+" + found;
                break;
            }
        }
        for (int joy = 1; found == null && joy <= 4; joy++)
        {
            for (int axis = 1; found == null && axis <= 10; axis++)
            {
                string name = "Joy" + joy + " Axis " + axis;
                float value = UnityEngine.Input.GetAxisRaw(name);
                if (Mathf.Abs(value) > AxisPressed && !s_Forbidden.Contains(name + (value < 0 ? "-" : "+")))
                    found = name + (value < 0 ? "-" : "+");
            }
        }
        if (found == null) return;
        if (!allowDuplicates)
        {
            foreach (Binding other in s_Keys)
            {
                if (other.primary == found) other.primary = "None";
                if (other.secondary == found) other.secondary = "None";
            }
        }
        Binding b = s_Keys[s_ScanIndex];
        if (s_ScanSlot == 1) b.primary = found; else b.secondary = found;
        scanning = false;
        Debug.Log("cInput: " + b.name + (s_ScanSlot == 1 ? " primary" : " secondary") + " bound to " + found);
        Save();
    }

    static void Save()
    {
        List<string> lines = new List<string>();
        foreach (Binding b in s_Keys)
        {
            if (b.primary != b.defPrimary || b.secondary != b.defSecondary) lines.Add(b.name + "\t" + b.primary + "\t" + b.secondary);
        }
        PlayerPrefs.SetString(SaveKey, string.Join("\n", lines.ToArray()));
        PlayerPrefs.Save();
    }
}

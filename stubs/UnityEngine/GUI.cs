// Stand-in for UnityEngine's immediate-mode GUI (Unity 4 engine): GUI, GUILayout, GUIStyle, GUIContent, GUIUtility, Event — draws nothing; buttons are never pressed.
namespace UnityEngine
{
    public class GUI
    {
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;
        /// <summary>
        /// Never pressed in this stub; Unity's GUI.Button returns true in the frame the user clicks
        /// it.
        /// </summary>
        public static bool Button(Rect position, string text) => false;
        public static string TextField(Rect position, string text) => text;
        public static string TextArea(Rect position, string text) => text;
        public static void DrawTexture(Rect position, Texture image) { }
    }

    public sealed class GUILayoutOption { internal GUILayoutOption() { } }

    public class GUILayout
    {
        public static void Label(string text, params GUILayoutOption[] options) { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
    }

    public class GUIUtility
    {
        public static void RotateAroundPivot(float angle, Vector2 pivotPoint)
            => GUI.matrix = Matrix4x4.TRS(pivotPoint, Quaternion.Euler(0f, 0f, angle), Vector3.one) * Matrix4x4.TRS(-pivotPoint, Quaternion.identity, Vector3.one) * GUI.matrix;
    }

    public sealed class Event
    {
        /// <summary>The event being processed.</summary>
        public static Event current { get; } = new Event();
        public EventType type { get; } = EventType.Repaint;
        public char character { get; }
    }

    public enum EventType
    {
        MouseDown = 0, MouseUp = 1, MouseMove = 2, MouseDrag = 3, KeyDown = 4, KeyUp = 5, ScrollWheel = 6, Repaint = 7, Layout = 8,
        DragUpdated = 9, DragPerform = 10, DragExited = 15, Ignore = 11, Used = 12, ValidateCommand = 13, ExecuteCommand = 14, ContextClick = 16
    }

}

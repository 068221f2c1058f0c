/*
 * Draws two-string rows with Unity's immediate-mode GUILayout, each row a horizontal group of
 * fixed-width labels sized as fractions of the screen width. These calls must run during OnGUI.
 * AddTopLine and AddSubLine differ only in where the empty spacer column sits.
 */
using UnityEngine;

public static class GUIUtilities
{
    public static void AddTopLine(string s1, string s2)
    {
        GUILayout.BeginHorizontal();
		GUILayout.Label(s1, GUILayout.Width(Screen.width * 0.200f));
		// The empty label acts as a spacer. On a screen 1000 pixels wide, each of the three
		// columns is 200 pixels.
		GUILayout.Label(string.Empty, GUILayout.Width(Screen.width * 0.200f ));
		GUILayout.Label(s2, GUILayout.Width(Screen.width * 0.200f ));
        GUILayout.EndHorizontal();
    }

    public static void AddSubLine(string s1, string s2)
    {
        GUILayout.BeginHorizontal();
		GUILayout.Label(string.Empty, GUILayout.Width(Screen.width * 0.200f ));
		GUILayout.Label(s1, GUILayout.Width(Screen.width * 0.200f ));
		GUILayout.Label(s2, GUILayout.Width(Screen.width * 0.200f ));
        GUILayout.EndHorizontal();
    }

    public static void AddLine(string s1, string s2)
    {
        GUILayout.BeginHorizontal();
		GUILayout.Label(s1, GUILayout.Width(Screen.width * 0.300f ));
		GUILayout.Label(s2, GUILayout.Width(Screen.width * 0.300f));
        GUILayout.EndHorizontal();
    }
} // end class GUIUtilities

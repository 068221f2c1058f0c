/*
 * On Start, a coroutine adds the scene named in GlobalSettings.sSubMapName to the loaded scenes; a
 * null or empty name loads nothing.
 */
using UnityEngine;
using System.Collections;

public class LoadSubMap : MonoBehaviour {

	// Use this for initialization
	void Start () {
        StartCoroutine(LoadSubScene());
	}

    System.Collections.IEnumerator LoadSubScene()
    {
        if (false == string.IsNullOrEmpty(GlobalSettings.sSubMapName)) {
            AsyncOperation op = Application.LoadLevelAdditiveAsync(GlobalSettings.sSubMapName);
            // A null operation is logged and ends the coroutine. Otherwise the coroutine yields
            // each frame until loading is done.
            if (op == null) {
                Debug.LogError("LoadSubMap: Could not load scene: " + GlobalSettings.sSubMapName);
                yield break;
            }

            while (!op.isDone) {
                yield return null;
            }
        }
    }
}

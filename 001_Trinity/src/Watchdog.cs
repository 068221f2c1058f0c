/*
 * A Unity component whose settings and start methods accept calls but have empty bodies.
 */
using UnityEngine;

public class Watchdog : MonoBehaviour {

	void OnDestroy() {}
	public void SetEnabled(bool enabled) {}
	public void SetCheckInterval(float interval) {}
	public void SetMaxTime(int time) {}
	public void SetFilePrefix(string prefix) {
	}
	public void StartWatchdog() {}
}

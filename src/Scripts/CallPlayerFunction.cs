/*
 * On a UseItem message, forwards the configured method name to the player's hitable, together with
 * arg when it is non-zero.
 */
using UnityEngine;

public class CallPlayerFunction : MonoBehaviour {

	public string functionName;
	public float arg;

	public void UseItem() {
		if (!string.IsNullOrEmpty(functionName)) {
			// An arg of 0 sends no argument, so zero cannot be passed as a value.
			if (arg != 0) {
				PlayerMover.GetPlayerHitable().BroadcastMessage(functionName, arg, SendMessageOptions.RequireReceiver);
			} else {
				PlayerMover.GetPlayerHitable().BroadcastMessage(functionName, SendMessageOptions.RequireReceiver);
			}
		}
	}
}

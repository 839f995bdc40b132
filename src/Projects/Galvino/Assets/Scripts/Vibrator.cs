/*
 * Singleton component; Vibrate takes a duration and returns without acting.
 */
using UnityEngine;

public class Vibrator : ShmUtils.Singleton<Vibrator> {
	
	public void Vibrate(float time)
	{
	}
}

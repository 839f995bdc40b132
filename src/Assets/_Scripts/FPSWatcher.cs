/*
 * Shows a debug GUI overlay with an averaged update rate and the game time, and removes itself
 * whenever the settings' drawUI flag is off.
 */
using UnityEngine;

public class FPSWatcher : MonoBehaviour
{
	const int count = 60;
	
	void Start()
	{
		if(!ZalvovexUtils.Singleton<NTDSettings>.Instance.drawUI)
		{
			Destroy(this);
		}
	}
	
	float[] deltas = new float[count];
	int current = 0;
	float fps;
	
	float lastRenderTime = 0;
	
	void Update()
	{
		if(!ZalvovexUtils.Singleton<NTDSettings>.Instance.drawUI)
		{
			Destroy(this);
			return;
		}
		
		deltas[current] = Time.realtimeSinceStartup - lastRenderTime;
		lastRenderTime = Time.realtimeSinceStartup;
		current++;
		
		// The rate is refreshed once per 60 samples as 60 over their summed real time; for
		// example, 60 frames totalling 2 seconds give 30.
		if(current >= count)
		{
			current = 0;
			fps = 0;
			for(int i=0; i<count; i++)
			{
				fps += deltas[i];
			}
			fps = count / fps;
		}
	}
	
	void OnGUI()
	{
		GUILayout.Space(100);
		GUILayout.Label ("update rate: " + fps);
		GUILayout.Space(10);
		GUILayout.Label("time: " + Time.time.ToString("F1"));
	}
}

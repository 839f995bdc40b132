using UnityEngine;

public class NGUIFPSWatcher : MonoBehaviour {
	public float timeMeasureInterval = 1f; // in seconds
	ZalvovexList <float> deltas = new ZalvovexList <float> (65);
	float fps;
	float lastRenderTime;
	float lastUpdateTime;
	UILabel label;
	
	void Start () {
		label = GetComponent <UILabel> ();
		lastRenderTime = Time.realtimeSinceStartup;
		lastUpdateTime = Time.realtimeSinceStartup;
		
		// With drawUI off, the label is hidden and this component removed. Update repeats the
		// check in case the setting changes later.
		if (ZalvovexUtils.Singleton <NTDSettings>.Instance && !ZalvovexUtils.Singleton <NTDSettings>.Instance.drawUI) {
			label.enabled = false;
			// throw away and save memory unless we really care about the fps.
			Destroy (this);
			return;
		}
	}
	
	void Update () {
		if (ZalvovexUtils.Singleton <NTDSettings>.Instance && !ZalvovexUtils.Singleton <NTDSettings>.Instance.drawUI) {
			label.enabled = false;
			// throw away and save memory unless we really care about the fps.
			Destroy (this);
			return;
		}
		
		deltas.Add (Time.realtimeSinceStartup - lastRenderTime);
		lastRenderTime = Time.realtimeSinceStartup;
		
		// The average is recalculated roughly every timeMeasureInterval seconds of real time.
		if (lastUpdateTime + timeMeasureInterval < Time.realtimeSinceStartup) {
			fps = 0;
			for (int i = 0; i < deltas.Count; ++i) {
				fps += deltas [i];
			}
			// Frames divided by their summed duration, so 60 deltas totalling 1.0 second show
			// "60.00".
			fps = deltas.Count / fps;
			deltas.Clear ();
			
			label.text = fps.ToString ("F2");
			
			lastUpdateTime = Time.realtimeSinceStartup;
		}
	}
}

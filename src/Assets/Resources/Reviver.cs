/*
 * Waits enableTime seconds after Start, then broadcasts a Start message to this object and its
 * children and removes this component.
 */
using UnityEngine;

public class Reviver : MonoBehaviour
{
    public float enableTime = 0;
    private float startTime = 0;

    void Start()
        {
        startTime = ZalvovexTime.time;
		}
	
	// Update is called once per frame
	void Update () {
		if(enableTime + startTime < ZalvovexTime.time)
        {
            //include sendmessages
            BroadcastMessage("Start",SendMessageOptions.DontRequireReceiver);
			Destroy(this);
        }
	}
}

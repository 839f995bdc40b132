/*
 * Turns a held input into sprinting and a quick tap into a dodge, both paid from a resource chosen
 * by name. HoldItem receives the button state each call. Pressing records the time. While the
 * button is held and the player moves, each call spends amountPerSec times deltaTime and sprints
 * until that fails. Releasing within dodgeClickTime spends dodgeResourceAmount and dodges if the
 * player can afford it.
 */
using UnityEngine;

public class SprintOnHold : MonoBehaviour {

	[GameVar(true, "H�ny egys�gnyi er�forr�st haszn�l m�sodpercenk�nt")]
	public float amountPerSec = 3;

	[GameVar(false, "")]
	public float dodgeClickTime = 0.1f;
	
	[GameVar(true, "H�ny egys�gnyi er�forr�st haszn�l egy dodge")]
	public	float dodgeResourceAmount = 40;

	[ResourcePopup.PopUp]
	public string resource;
	
    float startTime = 0.0f;

    int resCode;
    bool startedRushing;
    bool pressed;
	
	// Use this for initialization
	void Start ()
    {
		// Resolved once by name, and throws if no such resource type exists.
		resCode = ZalvovexUtils.Singleton<ResourceManager>.Instance.GetResourceType(resource).identifier;

        startedRushing = false;

        pressed = false;
	}
    
    public void HoldItem(bool held)
    {
        if (!pressed && held)
        {
            pressed = true;

            startTime = ZalvovexTime.time;

            startedRushing = true;

            ZalvovexUtils.Singleton<ZalvovexAnalytics>.Instance.Action("sprint");
            ZalvovexAnalytics.GAAction("sprint:"+ZalvovexUtils.Singleton<TileBase>.Instance.saveName);
        }
        else if(pressed && !held)
        {
            pressed = false;

            ZalvovexUtils.Singleton<PlayerMover>.Instance.StopSprintingMomentarily();
            startedRushing = false;
            // Pressed at 10.00 and released at 10.05 with dodgeClickTime 0.1 counts as a tap and
            // tries to dodge.
            if (startTime + dodgeClickTime > ZalvovexTime.time)
            {
                if (ZalvovexUtils.Singleton<ResourceManager>.Instance.UseResource(resCode, dodgeResourceAmount))
                {
                    ZalvovexUtils.Singleton<PlayerMover>.Instance.Dodge();
                }
            }
        }
        else if (pressed && held && PlayerMover.GetPlayerHitable().lastMovementVelocity.sqrMagnitude > 0)
        {
            // Once spending fails, startedRushing stays false, so sprinting does not resume until
            // a new press. A zero per-frame cost, for example a deltaTime of 0, also fails,
            // because UseResource rejects 0.
            if (startedRushing && ZalvovexUtils.Singleton<ResourceManager>.Instance.UseResource(resCode, amountPerSec * ZalvovexTime.deltaTime ))
            {
                ZalvovexUtils.Singleton<PlayerMover>.Instance.SprintMomentarily();
            }
            else
            {
                ZalvovexUtils.Singleton<PlayerMover>.Instance.StopSprintingMomentarily();
                startedRushing = false;
            }
        }
    }

    public void RemoveItem()
    {
        // Acts as a release, so a removal right after a press can still dodge.
        HoldItem(false);
    }
}

/*
 * Handles the player's death and the continue flow. OnDeath acts once per life: it requests a
 * death ad, registers the death, plays the death animation and music, disables movement, resets
 * the configured resource, zooms the camera and starts ShowContinueMenu. That coroutine waits
 * deathTime, then keeps showing a Defeat popup with Restart and, when enabled, a paid continue
 * whose gold price doubles with each revive. Revive, reached by paying, counts the life, returns
 * to the HUD, moves the player to the last checkpoint, re-runs Start across the hierarchy,
 * restores HP and grants invulnerability for a time.
 */
using UnityEngine;
using System.Collections;

public class PlayerDeathHandler : ZalvovexUtils.Singleton<PlayerDeathHandler>
{

    public Animator playerAnimator;

    [GameVar(true, "H�ny mp telik el a hal�l �s a p�rbesz�dablak ki�r�sa k�zt")]
    public float deathTime = 5;

    [GameVar(true, "Hal�l ut�ni continue opci� bekapcsol�sa")]
    public bool continueEnabled = true;

    bool dead;

    // Used for calculacting the price of the continue according to the number of your lives
    int lifeCount;

    public CameraLookAtPlayer cam;

    [ResourcePopup.PopUp]
    public string resourceToReset;

    void Awake()
    {
        lifeCount = 0;
    }

    void Start()
    {
        playerAnimator.SetBool("dead", false);
        dead = false;
        StartCoroutine(PlaySpawnMusic());
    }

    IEnumerator PlaySpawnMusic()
    {
        yield return null;
        MusicManager.Instance.PlaySoundInsteadOfMusic(spawnMusic);
    }

    public void Revive()
    {
        lifeCount++;

        MenuManager.Instance.ChangeMenu(MenuManager.Menu.HUD);

        if (Checkpoint.lastTouchedCheckpoint)
        {
            transform.position = TileBase.WorldToWorld(Checkpoint.lastTouchedCheckpoint.transform.position);
        }

        // Calls Start on every component of this object and its children, including this one. That
        // clears dead and the animator's dead flag, so a later death is handled again and the
        // spawn music plays.
        BroadcastMessage("Start", SendMessageOptions.DontRequireReceiver);

        // charge him up with some HP
        ResourceManager.ResourceType res = ResourceManager.Instance.GetResourceType("HP");
        // HP is added at its configured start amount, not set to it.
        ResourceManager.Instance.AddResource(res.identifier, res.startAmount, ResourceManager.AdditionSource.none);

        GetComponent<PlayerMover>().enabled = true;

        PlayerMover.GetPlayerHitable().SetInvulnerabilitySeconds(NTDSettings.Instance.playerSettings.continueInvulnerabilityTime);
    }

    IEnumerator ShowContinueMenu()
    {
        yield return new WaitForSeconds(deathTime);

        // The price is floor(2^lifeCount × multiplier). With a multiplier of 10, the first death
        // costs 10, after one revive 20, after two 40.
        int continuePrice = Mathf.FloorToInt(Mathf.Pow(2, lifeCount) * NTDSettings.Instance.playerSettings.continueCostMultiplier);
        float totalContinueTime = NTDSettings.Instance.playerSettings.continueTimer;
        float start = ZalvovexTime.realTime;
        bool somethingSelected = false;

        bool runTimer = false;
        while (!somethingSelected)
        {
            // do the start once the continue screen is active
            if (!runTimer)
                start = ZalvovexTime.realTime;

            // The countdown starts once the current menu is the HUD. After that, runTimer keeps
            // the loop going whatever the menu is.
            if (MenuManager.Instance.currentMenu == MenuManager.Menu.HUD || runTimer)
            {
                runTimer = true;

                NGUIPopupMenu.PopUpDescriptor desc = new NGUIPopupMenu.PopUpDescriptor();
                desc.title = "Defeat";

                // Rounded whole seconds. Example: with a timer of 10 and 3.4 s gone, this shows 7.
                int secondsLeft = Mathf.RoundToInt(start + totalContinueTime - ZalvovexTime.realTime);
                if (continueEnabled)
                {
                    desc.mainText = "Would you like to continue for " + continuePrice + " #gold?";
					if (secondsLeft > 0 && totalContinueTime > 0)
					{
						desc.mainText += "\n" + secondsLeft ;
					}

				} 
				desc.cancelButton = "Restart";

                if (!TileBase.Instance.enabled)
                {
                    // The Restart handler is attached only while TileBase.Instance is disabled.
                    desc.cancelHandler = delegate
                    {
                        ZalvovexAnalytics.Instance.Action("deathRestart", "elapsedTime", (ZalvovexTime.realTime - start).ToString());
                        ZalvovexAnalytics.GAAction("deathRestart:" + TileBase.Instance.saveName);
                        somethingSelected = true;
                        MapManager.Instance.RestartCurrentMap();
                    };
                }

                if (continueEnabled)
                {
                    // The paid option is offered while time remains, or always when the timer is
                    // zero or negative.
                    if (secondsLeft > 0 || totalContinueTime <= 0)
                    {
                        desc.yesButton = "Yes: " + continuePrice + " #gold";
                        desc.yesHandler = delegate
                        {
                            // Pauses the countdown. While runTimer is false the loop keeps
                            // resetting start, so the full time is given again once the HUD is
                            // current.
                            runTimer = false;

                            NGUIItemSelectArea.TryBuy(continuePrice, Item.Currency.Gold, delegate
                            {
                                // Gold is taken only inside TryBuy's callback, and the revive
                                // happens only if that deduction succeeds.
                                if (ResourceManager.Instance.UseResource("gold", continuePrice))
                                {
                                    ZalvovexAnalytics.GAAction("revive:" + TileBase.Instance.saveName + ":price", continuePrice);
                                    ZalvovexAnalytics.Instance.Action("revive", "elapsedTime", (ZalvovexTime.realTime - start).ToString(), "price", continuePrice);
                               
                                    somethingSelected = true;
                                    Revive();
                                }
                            });
                        };
                    }
                }

                NGUIPopupMenu.ShowPopup(desc);

                // The popup is rebuilt about once per real-time second to refresh the countdown;
                // the wait ends early once a choice is made.
                float target = ZalvovexTime.realTime + 1;
                while (ZalvovexTime.realTime < target && !somethingSelected)
                {
                    yield return null;
                }
            }
            yield return null;
        }
    }

    public AudioClip deathMusic;
    public AudioClip spawnMusic;

    void OnDeath()
    {
        if (!dead)
        {
            AdManager.Instance.TryShowDeathAd();
            RewardManager.Instance.RegisterDeath();

            playerAnimator.SetBool("dead", true);
            dead = true;
            GetComponent<PlayerMover>().enabled = false;

            // reset the configured resource on player death
            ResourceManager.ResourceType res = ResourceManager.Instance.GetResourceType(resourceToReset);
            // The resource is set back to its start amount, not increased.
            ResourceManager.Instance.SetResource(res.identifier, res.startAmount);

            if (cam)
                cam.ZoomIn(deathTime);

            // Reports how many revives were used before this death.
            ZalvovexAnalytics.Instance.Action("death", "lifeCount", lifeCount);

            MusicManager.Instance.PlaySoundInsteadOfMusic(deathMusic);
            StartCoroutine(ShowContinueMenu());
        }

    }

}

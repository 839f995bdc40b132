/*
 * Draws one entry of the levels screen: either a playable map with its number, gem and stars, or a
 * gate that is open, needs stars or needs gems. SetMap stores the index and info and builds the
 * view, and OnMenuChange rebuilds it. Update sends presses to MapManager, first showing the gate's
 * comic or the full-game dialog when needed. Both buttons pass drags to the parent levels screen.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUIMapButton : MonoBehaviour 
{
    /// <summary>
    /// Requires an NGUIDragableLevelsScreen above this object; drags on either button then move
    /// that screen.
    /// </summary>
    void Awake()
    {
        NGUIDragableLevelsScreen nd = GetComponentInParent<NGUIDragableLevelsScreen>();
        mapButton.dragTarget = nd.gameObject;
        gateButton.dragTarget = nd.gameObject;
    }

    public UILabel mapCounter;
	public NGUIButtonChecker mapButton;
    public UISprite gem;
    public List<GameObject> stars;
    public GameObject map;

    public GameObject gate;
    public NGUIButtonChecker gateButton;
    public GameObject gemGate;
    public GameObject starGate;
    public GameObject openGate;
    public UILabel label;

    /// <summary>
    /// Returns the gate button while it is active, else the map button.
    /// </summary>
    public NGUIButtonChecker activeButton
    {
        get
        {
            if (gateButton.gameObject.activeSelf)
            {
                return gateButton;
            }
            return mapButton;
        }
    }

    MapManager.MapInfo info;
    int currentMap;
    public void SetMap(int i, MapManager.MapInfo info)
    {
        currentMap = i;
        this.info = info;
        Setup();
    }

    void Setup()
    {
        // An index past the map list or missing info hides the whole entry.
        if (MapManager.Instance.maps.Count <= currentMap || info == null)
        {
            gameObject.SetActive(false);
            return;
        }

        map.SetActive(info.isMap);
        gate.SetActive(info.isGate);

        if(info.isMap)
        {
            // The shown number is one-based, and the button is enabled for any map up to
            // lastUnlockedMap.
            mapCounter.text = (currentMap + 1).ToString();
            mapButton.SetButtonEnabled(false);
	        mapButton.SetButtonEnabled((int)MapManager.lastUnlockedMap >= currentMap);
         
            gem.gameObject.SetActive(Gem.IsGemCollected(info.mapName));
            int count = RewardManager.GetStarCount(info.mapName);

            // If the number of star widgets differs from MaxStarCount, an error is logged and the
            // stars are left untouched. Otherwise the first count stars show, so 2 stars light the
            // first two.
            if (stars.Count != RewardManager.MaxStarCount)
            {
                Debug.LogError("starcount mismatch");
            }
            else
            {
                for (int i = 0; i < stars.Count; i++)
                {
                    stars[i].gameObject.SetActive(count > i);
                }
            }
        }
        else
        {
            // Gates below lastUnlockedMap are open; otherwise a star cost picks the star gate and
            // anything else picks the gem gate. The tween target follows the visible graphic so
            // the press effect plays on it.
            if ((int)MapManager.lastUnlockedMap > currentMap)
            {
                openGate.SetActive(true);
                gemGate.SetActive(false);
                starGate.SetActive(false);
                gateButton.button.tweenTarget = openGate.gameObject;
            }
            else if (info.gateStarCount > 0)
            {
                openGate.SetActive(false);
                gemGate.SetActive(false);
                starGate.SetActive(true);
                gateButton.button.tweenTarget = starGate.gameObject;

            }
            else
            {
                openGate.SetActive(false);
                gemGate.SetActive(true);
                starGate.SetActive(false);
                gateButton.button.tweenTarget = gemGate.gameObject;

            }

            // The cost label shows stars before gems, and only while the gate is not yet passed.
            if (info.gateStarCount > 0)
            {
                label.text = info.gateStarCount.ToString();
                label.gameObject.SetActive((int)MapManager.lastUnlockedMap <= currentMap);
                
            }
            else if (info.gateGemCount > 0)
            {
                label.text = info.gateGemCount.ToString();
                label.gameObject.SetActive((int)MapManager.lastUnlockedMap <= currentMap);
            }
            else
            {
                label.gameObject.SetActive(false);
            }

            // Only the gate at exactly lastUnlockedMap can be pressed.
            gateButton.SetButtonEnabled((int)MapManager.lastUnlockedMap == currentMap);
        }
    }

	void OnMenuChange()
	{
		Setup();
	}


    void Update()
    {
        if (mapButton.PressedOnce())
        {
            MapManager.Instance.PlayMapWithComic(currentMap);
        }
        else if(gateButton.PressedOnce())
        {
            // With a comic, the full-version check and unlock wait for the comic callback, and
            // that path calls Back before UnlockGate; without a comic the check runs at once.
            if (info.hasComic)
            {
                NGUIComicStrip.StartComic(info.comicName, delegate
                {
                    if (info.unlocksWithFullVersion && !NTDSettings.fullGameUnlocked)
                    {
                        NTDSettings.Instance.UnlockFullGameDialog();
                    }
                    else
                    {
                        MenuManager.Instance.Back();
                        MapManager.Instance.UnlockGate(currentMap);
                    }
                });
            }
            else if (info.unlocksWithFullVersion && !NTDSettings.fullGameUnlocked)
            {
                NTDSettings.Instance.UnlockFullGameDialog();
            }
            else
            {
                MapManager.Instance.UnlockGate(currentMap);
            }
        }
    }
}

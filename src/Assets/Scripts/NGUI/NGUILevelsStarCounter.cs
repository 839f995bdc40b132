/*
 * Shows collected stars out of the stars available on unlocked maps, on start and on each menu
 * change.
 */
using UnityEngine;

public class NGUILevelsStarCounter : MonoBehaviour 
{
	UILabel label;
	void Awake()
	{
		label = GetComponent<UILabel>();
	}

	void SetText()
	{
		int total = 0;
        // Entries up to lastUnlockedMap add MaxStarCount each if they are maps; gate entries and
        // indexes past the list add nothing.
        for (int i = 0; i < MapManager.lastUnlockedMap + 1; i++)
        {
            if (MapManager.Instance.maps.Count > i)
            {
                if (MapManager.Instance.maps[i].isMap)
                {
                    total += RewardManager.MaxStarCount;
                }
            }
        }
        label.text = "#star " + MapManager.Instance.collectedStarCount + " / " + (total);
    }

	void Start () 
	{
		SetText();
	}

	void OnMenuChange()
	{
		SetText();
	}
}

/*
 * Tracks one level's star rating: one star for not dying, one for finding a gem zone, and one for
 * a time within TileBase.timeForStar. It stores the best rating per map in PlayerPrefsEnc and
 * tells MapManager how many new stars were earned.
 */
using System.Linq;
using UnityEngine;

public class RewardManager : ZalvovexUtils.Singleton<RewardManager> {
    private const string StarKey = "RewardManager/StarKey+";

    public enum ScoreType
    {
        timeScore,
        pickupScore,
        count,
    }
    public const int MaxStarCount = 3;

    private float timeStart;
    private bool died = false;
    private bool discoveredGemZone = false;

    private static string GetStarKey(string map)
    {
        return StarKey + map;
    }

    public static int GetStarCount(string map)
    {
        string key = GetStarKey(map);
        // A missing key reads as 0, and stored values are clamped to the range 0 to 3.
        int count = PlayerPrefsEnc.Instance.GetInt(key, 0);
        count = Mathf.Max(count, 0);
        count = Mathf.Min(count, MaxStarCount);
        return count;
    }

    public static void ApplyStarCount(string map, int count)
    {
        count = Mathf.Max(count, 0);
        count = Mathf.Min(count, MaxStarCount);

        string key = GetStarKey(map);
        int oldCount = GetStarCount(map);

        // Only improvements are stored: old 1 and new 3 saves 3 and reports 2 new stars, while a
        // lower rating changes nothing.
        if (count > oldCount)
        {
            PlayerPrefsEnc.Instance.SetInt(key, count);
            PlayerPrefsEnc.Instance.Save();

            int diff = count - oldCount;
            ZalvovexUtils.Singleton<MapManager>.Instance.CheckStarCountGems(map, diff);
        }
    }

    void Awake()
    {
        // -1 marks the start time as unset, so Start records it only once.
        timeStart = -1;
        died = false;
        discoveredGemZone = false;
    }

    void Start()
    {
        if (timeStart < 0)
            timeStart = ZalvovexTime.time;        
    }

    /// <summary>
    /// Sized by the count member, one total per score type.
    /// </summary>
    private float[] scores = new float[(int)ScoreType.count];

    public void AddReward(float count, ScoreType type)
    {
        scores[(int)type] += count;
    }

    public float CurrentTime()
    {
        // Whole seconds since Start; 12.9 elapsed becomes 12.
        return Mathf.Floor( (ZalvovexTime.time - timeStart) );
    }

    public int GetCurrentStarRating()
    {
        int starCount = 0;
        if (StarForNotDying())
            starCount++;
        if (StarForGemZone())
            starCount++;
        if (StarForTime())
            starCount++;
        return starCount;
    }

    public void RegisterDeath()
    {
        died = true;
    }

    public void RegisterGemZone()
    {
        discoveredGemZone = true;
    }

    public bool StarForNotDying()
    {
        return !died;
    }       

    public bool StarForGemZone()
    {
        return discoveredGemZone;
    }

    public bool StarForTime()
    {
        // The limit is inclusive.
        return CurrentTime() <= ZalvovexUtils.Singleton<TileBase>.Instance.timeForStar;
    }

    public void RegisterCurrentStarRating()
    {        
        ApplyStarCount(ZalvovexUtils.Singleton<TileBase>.Instance.saveName,
           GetCurrentStarRating());
    }
}

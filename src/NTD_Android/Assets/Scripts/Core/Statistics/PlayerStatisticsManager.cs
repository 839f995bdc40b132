/*
 * Keeps launch statistics and play time. The first-run time and the startup count are stored
 * through PlayerPrefsEnc and loaded lazily, while map starts and total play time are saved values.
 * Start sends one session-start action per process, plus a first-start action on the first launch.
 * AddPlayTime adds the time since the last recorded start.
 */
using UnityEngine;
using static ShmUtils;

public class PlayerStatisticsManager : Singleton<PlayerStatisticsManager>
{
    private const string firstRunKey = "playerStatisticsManager/firstRun";
    private const string startupCountKey = "playerStatisticsManager/startupCount";

    /// <summary>
    /// -1 means not yet read in this process.
    /// </summary>
    private static int _firstRun = -1;
    private static int _programStartTime = -1;
    private static int _startupCount = -1;

	public static SavedValue.Int mapStartCount = new SavedValue.Int("PlayerStatisticsManager/mapStartCount", 0);
	public static SavedValue.Int totalGameTime = new SavedValue.Int("PlayerStatisticsManager/totalGameTime", 0);

    private int startTime;

	private bool dontWriteTime = false;


    public static int firstRun
    {
        get
        {
            // A stored -1 means nothing was saved yet, so this is the first run: the current time
            // is saved and used from then on.
            if (_firstRun < 0)
            {
                _firstRun = PlayerPrefsEnc.Instance.GetInt(firstRunKey, -1);
                if (_firstRun < 0)
                {
                    _firstRun = ZalvovexTime.realWorldUtcTime;

                    PlayerPrefsEnc.Instance.SetInt(firstRunKey, _firstRun);
                    PlayerPrefsEnc.Instance.Save(false);
                }
            }

            return _firstRun;
        }
    }

    public static int programStartTime
    {
        get
        {
            if (_programStartTime < 0)
            {
                _programStartTime = ZalvovexTime.realWorldUtcTime;
            }

            return _programStartTime;
        }
    }

    public static int timeSinceInstall
    {
        get
        {
            return ZalvovexTime.realWorldUtcTime - firstRun;
        }
    }

    public static int startupCount
    {
        get
        {
            // Incremented and saved only on the first access in a process, so each launch counts
            // once.
            if (_startupCount < 0)
            {
                _startupCount = PlayerPrefsEnc.Instance.GetInt(startupCountKey, 0);

                _startupCount++;

                PlayerPrefsEnc.Instance.SetInt(startupCountKey, _startupCount);
                PlayerPrefsEnc.Instance.Save(false);
            }

            return _startupCount;
        }
    }


    private static bool firstStartSent = false;

    private static bool sessionStartSent = false;

    private void OnSaveLoaded()
    {
		mapStartCount.Load();
		totalGameTime.Load();
    }

    /// <summary>
    /// Reading the three properties forces their lazy setup; the sum is thrown away.
    /// </summary>
    private int Initialize()
    {
        return firstRun + programStartTime + startupCount;
    }

    private void Start()
    {
        Initialize();

		if (Singleton<TileBase>.Instance)
		{
			mapStartCount.value++;
			ZalvovexAnalytics.GAAction("mapStart:" + Singleton<TileBase>.Instance.saveName);
			ZalvovexAnalytics.Instance.ForceAction("mapStart");
		}

        if (!sessionStartSent)
        {
            ZalvovexAnalytics.Instance.ForceAction("sessionStart", "deviceId", SystemInfo.deviceUniqueIdentifier, "startupCount", startupCount);
            sessionStartSent = true;
        }

        // A startupCount of 1 marks the first launch; the static flag keeps a reloaded scene from
        // sending it again.
        if (startupCount <= 1 && !firstStartSent)
        {
            ZalvovexAnalytics.Instance.ForceAction("firstStart", "deviceModel", SystemInfo.deviceModel, "resolution", Screen.width.ToString() + "x" + Screen.height.ToString(), "platform", ZalvovexAnalytics.GetBuildPlatform());

            ZalvovexAnalytics.GAAction("platform:" + ZalvovexAnalytics.GetBuildPlatform());
            ZalvovexAnalytics.GAAction("version:" + NTDSettings.gameVersion);

            firstStartSent = true;
        }

        startTime = ZalvovexTime.realWorldUtcTime;
    }

    /// <summary>
    /// Adds the time since startTime and restarts the clock, so repeated calls never count the same
    /// span twice; after ResetAll, only the restart happens.
    /// </summary>
    public void AddPlayTime()
    {
		if (!dontWriteTime)
		{
			int endTime = ZalvovexTime.realWorldUtcTime;

			totalGameTime.value += endTime - startTime;
		}

        startTime = ZalvovexTime.realWorldUtcTime;
    }

    private void OnDisable()
    {
        AddPlayTime();
    }

	public static void ResetAll()
	{
		Instance.dontWriteTime = true;
	}
}

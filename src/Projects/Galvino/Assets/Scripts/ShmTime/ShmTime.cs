/*
 * Static pass-throughs to Unity's Time, plus realWorldUtcTime: on first read it takes the UTC
 * clock in seconds from a fixed epoch, then adds the whole seconds of realtimeSinceStartup elapsed
 * since, so later system clock changes are ignored.
 */
using UnityEngine;
using System;

public class ShmTime
{
	private static int _startTime = -1;
	
	static float _startRealTime;
	public static bool paused
	{
		get { return timeScale <= 0; }
		set { timeScale = value? 0 : 1; }
	}
	
	public static float timeScale
	{
		get 
		{
			return Time.timeScale;
		}
		set 
		{
			Time.timeScale = value;
		}
	}
	
	public static float time
	{
		get 
		{
			return Time.time;
		}
	}
	
	public static float realTime
	{
		get 
		{
			return Time.realtimeSinceStartup;
		}
	}

	public static float deltaTime
	{
		get 
		{
			return Time.deltaTime;
		}
	}

	public static float fixedDeltaTime
	{
		get 
		{
			return Time.fixedDeltaTime;
		}
	}
	// Convert a timestamp to seconds since Jan 1, 2000.
	public static int ConvertToInternalSeconds(DateTime time)
	{
		DateTime d2000 = new DateTime(2000, 1, 1);
		return (int)(time - d2000).TotalSeconds;
	}

	public static int realWorldUtcTime
	{
		get
		{
			if (_startTime < 0)
			{
				_startTime = ConvertToInternalSeconds(System.DateTime.UtcNow);
				_startRealTime = realTime;
			}
			
			return _startTime + Mathf.FloorToInt(realTime - _startRealTime);
		}
	}
}

public class ZalvovexTime : ShmTime {}

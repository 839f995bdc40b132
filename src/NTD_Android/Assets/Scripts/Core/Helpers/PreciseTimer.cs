/*
 * Tracks one deadline on the game clock or the real-time clock. secondsInFuture is that deadline
 * minus the current clock, so GoalPassed turns true once it reaches zero. AddGoal extends the
 * previous deadline rather than the current time, so chained waits keep a steady rhythm: with the
 * deadline at 10 and the clock at 10.05, AddGoal(1) leaves 0.95 seconds.
 */
using UnityEngine;
using System.Collections;

public class PreciseTimer
{
	public PreciseTimer(MonoBehaviour mb, bool realTime = false)
	{
		this.mb = mb;
		this.realTime = realTime;
		secondsInFuture = 0f;
	}

    MonoBehaviour mb;
    float timer;
    bool realTime;

    float secondsInFuture
    {
        get
        {
            return timer - gameTime;
        }
        set
        {
            timer = gameTime + value;
        }
    }

	float gameTime
	{
		get
		{
			if (realTime)
			{
				return ZalvovexTime.realTime;
			}
			return ZalvovexTime.time;
		}
	}

	public void Reset()
	{
		secondsInFuture = 0f;
	}

    public YieldInstruction WaitForSeconds(float sec)
    {
        return mb.StartCoroutine(_WaitForSeconds(sec));
    }

    IEnumerator _WaitForSeconds(float sec)
    {
        AddGoal(sec);
        while (!GoalPassed())
        {
            yield return null;
        }
    }

    public void AddGoal(float goal)
    {
        secondsInFuture += goal;
    }

    public float TimeToGoal()
    {
        return secondsInFuture;
    }

    public bool GoalPassed()
    {
        return secondsInFuture <= 0f;
    }
}

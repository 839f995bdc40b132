/*
 * Shows a text bubble above an object in reaction to events such as detecting an enemy, attacking,
 * taking damage or dying. Each handler calls SetText with its own text and lifetime, skipping a
 * repeat of the previous bubble type. SetText spawns the bubble on first use and sets its expiry.
 * RareUpdate removes expired bubbles and keeps the bubble at the target offset. It also despawns
 * the bubble outside Normal mode and respawns it from lastText when Normal mode returns.
 */
using UnityEngine;

public class SpeechBubble : RareUpdateable 
{
	/// <summary>
	/// Offset added to targetTransform's position, or to this object's position when
	/// targetTransform is unset.
	/// </summary>
	public Vector3 target;
	public Transform targetTransform;

	private GameObject mySpeechBubble;
	private string lastText;

	[GameVar(true, "Szöveg ellenség észrevételekor")]
	public string enemyDetectText;
	[GameVar(false, "")]
	public float enemyDetectTime;
	[GameVar(true, "Szöveg támadáskor észrevételekor")]
	public string attackText;
	[GameVar(false, "")]
	public float attackTime = 1;
	[GameVar(true, "Szöveg támadás vagy érzékelés után")]
	public string attackStopText;
	[GameVar(false, "")]
	public float attackStopTime = 1;
	[GameVar(true, "Szöveg sebződéskor")]
	public string damagedText;
	[GameVar(false, "")]
	public float damagedTime = 1;
	[GameVar(true, "Szöveg halálkor")]
	public string deathText;
	[GameVar(false, "")]
	public float deathTime;
	
	private float bubbleRemoveTime;

	private BubbleType lastBubbleType;
	
	public enum BubbleType
	{
		EnemyDetect, Attack, AttackStop, Damaged, Death, Spawn, None
	}

	void OnDetectEnemy()
	{
		if (lastBubbleType != BubbleType.EnemyDetect)
		{
			lastBubbleType = BubbleType.EnemyDetect;
			SetText(enemyDetectText, enemyDetectTime);
		}
	}

	void OnAttack()
	{		
		if (lastBubbleType != BubbleType.Attack)
		{
			lastBubbleType = BubbleType.Attack;
			SetText(attackText, attackTime);
		}
	}

	void OnTookDamage()
	{
		if (lastBubbleType != BubbleType.Damaged)
		{
			lastBubbleType = BubbleType.Damaged;
			SetText(damagedText, damagedTime);
		}
	}

	void OnAttackStop()
	{		
		if (lastBubbleType != BubbleType.AttackStop)
		{
			lastBubbleType = BubbleType.AttackStop;
			SetText(attackStopText, attackStopTime);
		}
	}

	/// <summary>
	/// Always shows, even right after another death bubble.
	/// </summary>
	void OnDeath()
	{
		lastBubbleType = BubbleType.Death;
		SetText(deathText, deathTime);
	}

	override protected void OnDisable()
	{
		Remove();
		base.OnDisable();
	}

	void Start()
	{
		Remove();
		// Set to Death so that any first event other than death shows its bubble.
		lastBubbleType = BubbleType.Death;
	}

	/// <summary>
	/// Empty or null text removes the bubble. A time of 0 means no expiry; otherwise the bubble is
	/// removed time seconds from now.
	/// </summary>
	public void SetText(string text, float time = 0)
	{
		if (!string.IsNullOrEmpty(text))
		{
			if (!mySpeechBubble)
			{
				mySpeechBubble = NGUISpeechBubble.Spawn(false);
			}

			lastText = text;
			NGUISpeechBubble.SetText(mySpeechBubble, text);

			if (targetTransform)
			{			
				NGUISpeechBubble.Position(mySpeechBubble, targetTransform.position + target);
			}
			else
			{			
				NGUISpeechBubble.Position(mySpeechBubble, transform.position + target);
			}

			if (time == 0)
			{
				bubbleRemoveTime = 0;
			}
			else
			{
				bubbleRemoveTime = ZalvovexTime.time + time;
			}
		}
		else
		{
			Remove();
		}
	}

	public void Remove()
	{
		if (mySpeechBubble)
		{
			ZalvovexPool.Despawn(mySpeechBubble);
			mySpeechBubble = null;
		}

		lastText = null;
		// Non-zero after Remove, but since lastText is null, RareUpdate neither respawns nor shows
		// anything.
		bubbleRemoveTime = ZalvovexTime.time;
	}
	
	protected override void RareUpdate()
	{
		if (currentUpdateMode == UpdateMode.Normal)
		{
			if (bubbleRemoveTime > 0 && ZalvovexTime.time > bubbleRemoveTime)
			{
				Remove();
			}

			// Re-creates a bubble that was despawned outside Normal mode. SetText clears the
			// expiry, so it is saved first and restored after.
			if (lastText != null && !mySpeechBubble)
			{
				float removeTime = bubbleRemoveTime;
				SetText(lastText);
				bubbleRemoveTime = removeTime;
			}

			if (mySpeechBubble)
			{
				if (targetTransform)
				{
					NGUISpeechBubble.Position(mySpeechBubble, targetTransform.position + target);
				}
				else
				{				
					NGUISpeechBubble.Position(mySpeechBubble, transform.position + target);
				}
			}
		}
		else
		{
			if (mySpeechBubble)
			{
				ZalvovexPool.Despawn(mySpeechBubble);
				mySpeechBubble = null;
			}		
		}
	}
	
	void OnDrawGizmosSelected()
	{
		if (targetTransform)
		{
			Gizmos.DrawCube(targetTransform.position + target, Vector3.one * 0.1f);
		}
		else
		{
			Gizmos.DrawCube(transform.position + target, Vector3.one * 0.1f);
		}
	}
}

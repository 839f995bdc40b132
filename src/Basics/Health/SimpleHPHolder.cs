/*
 * Tracks hit points for an object, scaling each hit by per-element resistance ratios and running a
 * death sequence when HP reaches zero. Damage, healing and death refresh a screen-space health bar
 * that is cloned from the HPBar prefab the first time it is needed, while RareUpdate only moves
 * the bar. startHP is captured in Awake and restored in Start, and it serves both as the heal cap
 * and as the bar's full value. Death sets the death animator flag, broadcasts OnDeath and, when
 * destroyObject is set, despawns the object through ShmPool.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SimpleHPHolder : RareUpdateable
{
    public float hp = 40.0f;
    public bool destroyObject = true;
    public Animator deathAnimator;
    public float removeCorpseTime;

    public List<Resistance> resistances = null;

    public GameObject HPBar;
    UISlider myHPbar;
    float startHP;

    private const string AnimatorDead = "dead";

    /// <summary>
    /// With positionOnly set, the bar is never created and its value is left unchanged, so
    /// RareUpdate can only reposition it. The bar is hidden while the holder is dead or time is
    /// paused.
    /// </summary>
    void SetUpHPBar(bool positionOnly = false)
    {
        if (HPBar)
        {
            if (myHPbar == null && !positionOnly)
            {
                GameObject o = Instantiate(HPBar) as GameObject;
                myHPbar = o.GetComponent<UISlider>();
                o.transform.parent = ShmUtils.Singleton<NTDSettings>.Instance.dynamicGUIElementsBack.transform;
            }
            if (myHPbar)
            {
                if (dead || ShmTime.paused)
                {
                    myHPbar.gameObject.SetActive(false);
                }
                else
                {
                    myHPbar.gameObject.SetActive(true);
                    // Maps the object's world position to the screen with the main camera and back
                    // into the UI camera's world, so the bar sits over the object. z is then reset
                    // to 0 plus the prefab's own local offset, and the prefab's scale is copied.
                    Vector3 screenPos = Camera.main.WorldToScreenPoint(transform.position);
                    Vector3 worldPos = UICamera.mainCamera.ScreenToWorldPoint(screenPos);
                    myHPbar.transform.position = worldPos;
                    myHPbar.transform.localPosition = new Vector3(myHPbar.transform.localPosition.x, myHPbar.transform.localPosition.y, 0) + HPBar.transform.localPosition;
                    myHPbar.transform.localScale = HPBar.transform.localScale;
                    if (!positionOnly)
                    {
                        // The fill is the fraction of starting HP left, so 10 of 40 gives 0.25.
                        myHPbar.sliderValue = hp / startHP;
                    }
                }
            }
        }
    }

    void PlayerHeal(float amount)
    {
        // Non-positive amounts are ignored and HP is capped at startHP, so a 40 HP holder at 35
        // healed by 10 ends at 40.
        if (amount > 0)
        {
            hp += amount;
            hp = Mathf.Min(hp, startHP);
            SetUpHPBar();
        }
    }

    void Awake()
    {
        startHP = hp;
    }
    protected void Start()
    {
        if (deathAnimator && deathAnimator.gameObject.activeInHierarchy)
        {
            deathAnimator.SetBool(AnimatorDead, false);
        }
        // Restores the HP captured in Awake. The first bar setup waits one frame through
        // SetupHPBarDelayed.
        hp = startHP;
        StartCoroutine(SetupHPBarDelayed());
    }

    public IEnumerator SetupHPBarDelayed()
    {
        yield return null;
        SetUpHPBar();
    }

    public IEnumerator ActuallyDie()
    {
        hitable.Die();

        if (deathAnimator && deathAnimator.gameObject.activeInHierarchy)
        {
            deathAnimator.SetBool(AnimatorDead, true);
        }
        BroadcastedFunctions.OnDeath(gameObject);
        if (destroyObject)
        {
            // The corpse waits removeCorpseTime only in the Normal update mode. In any other mode
            // the object is despawned at once.
            if (currentUpdateMode == UpdateMode.Normal)
            {
                yield return new WaitForSeconds(removeCorpseTime);
            }
            ShmPool.Despawn(gameObject);
        }
    }

    protected override void RareUpdate()
    {
        SetUpHPBar(true);
    }

    public void Die()
    {
        if (!dead && enabled && gameObject.activeInHierarchy)
        {
            hp = 0;
            // StartCoroutine runs ActuallyDie up to its first yield right away, so hitable.Die,
            // the animator flag and the OnDeath broadcast all happen before the bar refresh below.
            StartCoroutine(ActuallyDie());
            SetUpHPBar();
        }
    }

    public void HandleHit(Damager damager)
    {
        if (!dead && enabled && gameObject.activeInHierarchy)
        {
            float dmg = damager.damage;
            if (resistances != null)
            {
                // Every entry that matches the damage type multiplies in, so two 0.5 entries turn
                // 10 damage into 2.5. A ratio of 0 or less leaves dmg non-positive, and the hit
                // then changes nothing.
                foreach (Resistance res in resistances)
                {
                    if (res.type == damager.damageType)
                    {
                        dmg *= res.damageRatio;
                    }
                }
            }
            if (dmg > 0)
            {
                hp -= dmg;
                if (hp <= 0)
                {
                    Die();
                }
                else
                {
                    BroadcastedFunctions.OnTookDamage(gameObject);
                }
            }
        }
        // Runs even when the hit was ignored.
        SetUpHPBar();
    }

    [System.Serializable]
    public class Resistance
    {
        public Damager.ElementType type;
        /// <summary>
        /// A ratio of 1 leaves damage unchanged.
        /// </summary>
        public float damageRatio = 1;
    }
}

/*
 * Shows a timed, pulsing aura sprite at this object. Each DisplayAura call spawns a pooled copy of
 * auraTemplate and fades it in over the tween's duration. It then ping-pongs the alpha between the
 * template's original from value and 1, fades out and despawns. Separate calls run independently.
 */
using UnityEngine;
using System.Collections;

public class NGUIAuraManager : ZalvovexUtils.Singleton<NGUIAuraManager> {
    public GameObject auraTemplate;

    public void DisplayAura(string spriteName, float time) {
        if(Application.isPlaying) {
            StartCoroutine(_DisplayAura(spriteName, time));
        }
    }

    private IEnumerator _DisplayAura(string spriteName, float time) {
        GameObject aura = ZalvovexPool.Spawn(auraTemplate);
        aura.transform.parent = transform;
        aura.transform.localPosition = Vector3.zero;
        aura.transform.localRotation = Quaternion.identity;
        aura.transform.localScale = auraTemplate.transform.localScale;
        aura.GetComponent<NGUIChangeableSprite>().spriteName = spriteName;
        TweenAlpha tween = aura.GetComponent<TweenAlpha>();
        float tweenDur = tween.duration;
        // The template's from alpha is saved so it can be restored before the pooled object is
        // returned.
        float tweenAlpha = tween.from;
        tween.from = 0f;
        tween.to = 1f;
        tween.Play(true);

        PreciseTimer pt = new PreciseTimer(this, false);
        yield return pt.WaitForSeconds(tweenDur);

        tween.from = tweenAlpha;
        tween.style = UITweener.Style.PingPong;
        tween.Play(true);

        // The pulsing phase lasts time minus the fade-in and fade-out: time 10 with tweenDur 1
        // gives 8 s. It ends early if the player dies.
        pt.AddGoal(time - (2 * tweenDur));
        while(!pt.GoalPassed() && !PlayerMover.GetPlayerHitable().IsDead()) {
            yield return null;
        }
        pt.Reset();

        tween.from = 0f;
        // Playing in reverse from the current alpha down to 0 avoids a jump in opacity.
        tween.to = tween.alpha;
        tween.Play(false);
        yield return pt.WaitForSeconds(tweenDur);
        tween.from = tweenAlpha;
        ZalvovexPool.Despawn(aura);
    }
}

/*
 * Plays named frame-by-frame animations by setting the sprite name on the NGUIInGameSprite on the
 * same object. StartAnimation picks an animation from the inspector list and shows its first
 * frame. RareUpdate then advances one frame each time speed seconds of ZalvovexTime.time pass,
 * either looping to frame 0 or holding the last frame, depending on stopAtEnd. StopAnimation only
 * stops advancing; the current sprite stays on screen.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

[RequireComponent(typeof(NGUIInGameSprite))]
public class NGUIAnimatedSprite : RareUpdateable {
    
    protected int currentFrameInAnimation;

    protected float frameSwitchTime;

    [Serializable]
    public class SpriteAnimation {
        public string name;
        /// <summary>
        /// Seconds each frame is shown.
        /// </summary>
        public float speed = .5f;
        public List<string> frames = new List<string>();
        public bool stopAtEnd = true;
    }
    public List<SpriteAnimation> animations = new List<SpriteAnimation>();
    public UIAtlas atlas;

    private SpriteAnimation current;
    private NGUIInGameSprite inGameSprite;

    public SpriteAnimation GetAnimation(string name) {
        return animations.Find(
            delegate(SpriteAnimation o) {
                // Returns the first animation whose name matches exactly, or null when none does.
                return o.name.Equals(name);
            }
        );
    }

    void Awake() {
        inGameSprite = GetComponent<NGUIInGameSprite>();
        inGameSprite.atlas = atlas;
    }

    protected override void RareUpdate() {
        if(current != null) {
            // An out-of-range index, such as one in an empty frame list, only logs and skips the
            // step.
            if(current.frames.Count <= currentFrameInAnimation || currentFrameInAnimation < 0) {
                Debug.Log("animation " + current.name + " has no frame " + currentFrameInAnimation);
                return;
            }
            bool changed = false;
            if(frameSwitchTime + current.speed <= ZalvovexTime.time) {
                // The timer is reset to now rather than advanced by speed, so a late update delays
                // later frames instead of catching up.
                frameSwitchTime = ZalvovexTime.time;
                // On the last frame with stopAtEnd set, nothing changes and no sprite is set
                // again.
                if(currentFrameInAnimation == current.frames.Count - 1) {
                    if(!current.stopAtEnd) {
                        changed = true;
                        currentFrameInAnimation = 0;
                    }
                }
                else {
                    changed = true;
                    currentFrameInAnimation++;
                }
                
            }
            if(changed) {
                string frame = current.frames[currentFrameInAnimation];
                SetFrame(frame);
            }
        }
    }

    public void StartAnimation(string name) {
        // Resetting the timer here makes the first frame stay for a full speed interval.
        currentFrameInAnimation = 0;
        frameSwitchTime = ZalvovexTime.time;
        current = GetAnimation(name);
        SetFrame(current.frames[0]);
    }

    public void FreezeAnimation() {
        if(current != null) {
            SetFrame(current.frames[currentFrameInAnimation]);
        }
    }

    public void StopAnimation() {
        current = null;
    }

    public void SetFrame(string sprite) {
        inGameSprite.spriteName = sprite;
    }
}

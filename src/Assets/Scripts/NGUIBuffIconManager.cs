/*
 * Shows up to icons.Count timed buff icons in consecutive slots starting at 0. DisplayBuffIcon
 * fills the next free slot and records the end time in a pooled BuffInfo; buffs beyond the slot
 * count are dropped. Update removes at most one expired buff per frame. It moves the icon from the
 * highest occupied slot into the freed slot, so the occupied slots stay contiguous.
 */
using UnityEngine;
using System.Collections.Generic;

public class NGUIBuffIconManager : ZalvovexUtils.Singleton<NGUIBuffIconManager> {

    public List<UISprite> icons;

    class BuffInfo {
        public float endTime;
        public int assignment;
    }
    private ZalvovexList<BuffInfo> buffs = new ZalvovexList<BuffInfo>();

    public void DisplayBuffIcon(UIAtlas atlas, string sprite, float time) {
        // Because the slots stay contiguous, buffs.Count is also the index of the next free slot.
        if(buffs.Count < icons.Count) {
            SetUpSprite(atlas, sprite, buffs.Count);
            BuffInfo info = ZalvovexObjectPool<BuffInfo>.Get();
            info.endTime = ZalvovexTime.time + time;
            info.assignment = buffs.Count;
            buffs.Add(info);
        }
    }

    private void SetUpSprite(UIAtlas atlas, string sprite, int location) {
        UISprite iconSprite = icons[location];
        iconSprite.enabled = true;
        iconSprite.atlas = atlas;
        iconSprite.spriteName = sprite;

        // The height-to-width ratio keeps the x scale and sets y from it: a 32-wide, 64-high
        // sprite gives a ratio of 2, so y becomes twice x.
        float scale = iconSprite.GetAtlasSprite().inner.height / iconSprite.GetAtlasSprite().inner.width;
        iconSprite.transform.localScale = new Vector3(iconSprite.transform.localScale.x, iconSprite.transform.localScale.x * scale);
    }

    void Awake() {
        for(int i = 0; i < icons.Count; i++) {
            icons[i].enabled = false;
        }
    }

    void Update() {
        for(int i = 0; i < buffs.Count; i++) {
            if(ZalvovexTime.time > buffs[i].endTime) {
                BuffInfo next = null;
                for(int j = 0; j < buffs.Count; j++) {
                    if(buffs[j].assignment > buffs[i].assignment) {
                        // Finds the highest assignment above the expired one, which is the last
                        // occupied slot. With slots 0, 1 and 2, if slot 0 expires, slot 2's icon
                        // moves to 0.
                        if(next == null || buffs[j].assignment > next.assignment) {
                            next = buffs[j];
                        }
                    }
                }
                if(next != null) {
                    icons[next.assignment].enabled = false;
                    SetUpSprite(icons[next.assignment].atlas, icons[next.assignment].spriteName, buffs[i].assignment);
                    next.assignment = buffs[i].assignment;
                }
                else {
                    icons[buffs[i].assignment].enabled = false;
                }
                ZalvovexObjectPool<BuffInfo>.Put(buffs[i]);
                buffs.RemoveAt(i);
                // The list has changed, so the loop stops; other expired buffs are handled on
                // later frames.
                break;
            }
        }
    }
}

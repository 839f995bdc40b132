/*
 * Keeps a quad tree of registered in-game tutorials so that tutorials sharing a guid and lying
 * within mergeRadius of each other appear only once. It also owns the persisted lastTutorialReset
 * timestamp that InGameTutorial compares against. ResetTutorials stamps that timestamp with the
 * current UTC time, resets tip counts, logs analytics and shows a confirmation popup.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class InGameTutorialManager : ZalvovexUtils.Singleton<InGameTutorialManager>, QuadTree.Selector
{
    /// <summary>
    /// Real-world UTC time of the last reset. Notices stamped at or before this time no longer
    /// count.
    /// </summary>
    static public SavedValue.Int lastTutorialReset = new SavedValue.Int("InGameTutorialManager/lastTutorialReset", 0);
    static public void ResetTutorials()
    {
        lastTutorialReset.value = ZalvovexTime.realWorldUtcTime;
		NGUIOrcTip.ResetCounts();
        ZalvovexUtils.Singleton<ZalvovexAnalytics>.Instance.Action("resetTutorials");
        ZalvovexAnalytics.GAAction("resetTutorials");
        NGUIPopupMenu.ShowPopup(new NGUIPopupMenu.PopUpDescriptor()
        {
            title = "Reset tutorials",
            mainText = "Tutorials have been reset.",
            yesButton = "OK",
            yesHandler = ZalvovexUtils.Singleton<MenuManager>.Instance.Back,
        });
    }
    public void OnSaveLoaded()
    {
        lastTutorialReset.Load();
    }

    QuadTree tutorials;
    void Awake()
    {
        tutorials = new QuadTree(10);
    }

    [GameVar(false, "")]
    public float mergeRadius = 3.0f;

    /// <summary>
    /// Guid that Select matches against. RegisterObject sets it just before querying the tree.
    /// </summary>
    string selectguid;
    public bool Select(QuadTree.QuadTreeElement element)
    {
        InGameTutorial item = element as InGameTutorial;
        // Only elements with the same guid as the one being registered count as matches.
        if (item.guid == selectguid)
        {
            return true;
        }
        return false;
    }

    public void RegisterObject(InGameTutorial tut)
    {
        selectguid = tut.guid;
        // If a same-guid tutorial is already registered within mergeRadius, the newcomer is
        // disabled instead of added, which triggers its OnDisable cleanup.
        if (tutorials.CheckInRadius(tut.GetPosition(), mergeRadius, this))
        {
            tut.enabled = false;
        }
        else
        {
            tutorials.Add(tut);
        }
    }
    
    public void UnRegisterObject(InGameTutorial tut)
    {
        tutorials.Remove(tut);
    }
}

/*
 * Shows the inverted-controls setting on a button label every frame. On a press it toggles the
 * saved value and reports it to analytics, once as the new bool and once as 1 or -1.
 * NGUIInvertedControls applies the change on its next Update.
 */
using UnityEngine;

public class NGUIInvertedControlsButton : MonoBehaviour
{
    NGUIButtonChecker button;

    void Awake()
    {
        button = GetComponent<NGUIButtonChecker>();
    }

    void Update()
    {
        button.GetLabel().text = "SWAP CONTROLS: " + ( NGUIInvertedControls.invertedControls ? "ON" : "OFF" );

        if ( button.PressedOnce() )
        {
            NGUIInvertedControls.invertedControls.value = !NGUIInvertedControls.invertedControls;
            ZalvovexUtils.Singleton<ZalvovexAnalytics>.Instance.Action( "invertedControls", "inverted", NGUIInvertedControls.invertedControls );
            ZalvovexAnalytics.GAAction("invertedControls", NGUIInvertedControls.invertedControls ? 1 : -1);
        }
    }
}

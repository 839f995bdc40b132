/*
 * Mirrors the HUD left to right when the saved inverted-controls setting changes. Each frame it
 * compares the setting with the last applied state. On a change it swaps left and right sides on
 * every UIAnchor below it, including inactive ones, and flips each anchor's x scale. It then flips
 * back any label that ended up mirrored and marks NGUIItemCaller items dirty. Every swap is its
 * own inverse, so applying it twice restores the layout.
 */
using UnityEngine;

public class NGUIInvertedControls : ZalvovexUtils.Singleton<NGUIInvertedControls>
{
    /// <summary>
    /// Persisted under a fixed key, with a default of off.
    /// </summary>
    public static SavedValue.Bool invertedControls = new SavedValue.Bool( "NGUIInvertedControls/invertedControls", false );

    public void OnSaveLoaded()
    {
        invertedControls.Load();
    }

    /// <summary>
    /// Starts false, so a saved "on" value is applied by the first CheckInversion in Start.
    /// </summary>
    bool currentlyInverted = false;

    void CheckInversion()
    {
        if ( currentlyInverted != invertedControls )
        {
            currentlyInverted = invertedControls;

            foreach ( UIAnchor anchor in GetComponentsInChildren<UIAnchor>( true ) )
            {
                if ( anchor.side == UIAnchor.Side.BottomRight )
                {
                    anchor.side = UIAnchor.Side.BottomLeft;
                }
                else if ( anchor.side == UIAnchor.Side.BottomLeft )
                {
                    anchor.side = UIAnchor.Side.BottomRight;
                }

                // Separate if blocks work here because each side is changed at most once; the
                // bottom, middle and top pairs never overlap.
                if ( anchor.side == UIAnchor.Side.Left )
                {
                    anchor.side = UIAnchor.Side.Right;
                }
                else if ( anchor.side == UIAnchor.Side.Right )
                {
                    anchor.side = UIAnchor.Side.Left;
                }

                if ( anchor.side == UIAnchor.Side.TopLeft )
                {
                    anchor.side = UIAnchor.Side.TopRight;
                }
                else if ( anchor.side == UIAnchor.Side.TopRight )
                {
                    anchor.side = UIAnchor.Side.TopLeft;
                }

                anchor.transform.localScale = new Vector3( anchor.transform.localScale.x * -1, anchor.transform.localScale.y, anchor.transform.localScale.z );
            }

            foreach ( UILabel ul in GetComponentsInChildren<UILabel>( true ) )
            {
                // A negative world x scale means an ancestor anchor has mirrored the text.
                // Negating the local x makes the text readable again, and the next toggle flips it
                // back the same way.
                if ( ul.transform.lossyScale.x < 0 )
                {
                    ul.transform.localScale = new Vector3( ul.transform.localScale.x * -1, ul.transform.localScale.y, ul.transform.localScale.z );
                }
            }

            NGUIItemCaller.DirtyAll();
        }
    }

    void Start()
    {
        CheckInversion();
    }

    void Update()
    {
        CheckInversion();
    }
}

/*
 * Keeps a UILabel showing a tag for one input key, written as "#" followed by the key's enum name.
 * The label is reset whenever the input mode changes in play, and every frame in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent( typeof( UILabel ) )]
public class NGUIInputButtonSprite : MonoBehaviour
{
	public ZalvovexInput.GenericKey key = ZalvovexInput.GenericKey.None;
    public ZalvovexInput.InputObject.Selector inputSelector = null;

	ZalvovexInput.InputMode lastInputMode;

	UILabel label;

	void Awake()
	{
		if ( Application.isPlaying )
		{
            // At runtime a ZalvovexPlatformChooser is added and given inputSelector.
            ZalvovexPlatformChooser plat = gameObject.AddComponent<ZalvovexPlatformChooser>();
            plat.selector = inputSelector;

			label = GetComponent<UILabel>();
		}
	}

	void Start()
	{
		if ( Application.isPlaying )
		{
            lastInputMode = ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetInputMode();
		}
		else
		{
			// The editor does not query the input singleton, so a fixed mode is assumed there.
			lastInputMode = ZalvovexInput.InputMode.X360;
		}
		UpdateInputText();
	}

	void UpdateInputText()
	{
		if ( !Application.isPlaying )
		{
			label = GetComponent<UILabel>();
		}
		// Cleared first, so GenericKey.None leaves the label empty.
		label.text = null;

		if ( key != ZalvovexInput.GenericKey.None )
		{
			label.text = "#" + key.ToString();
		}
	}

    public void UpdateButton(ZalvovexInput.GenericKey key) {
        this.key = key;
        UpdateInputText();
    }

	void Update()
	{
		if ( Application.isPlaying )
		{
            if ( ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetInputMode() != lastInputMode )
			{
                lastInputMode = ZalvovexUtils.Singleton<ZalvovexInput>.Instance.GetInputMode();
				UpdateInputText();
			}
		}
		else
		{
			UpdateInputText();
		}
	}
}

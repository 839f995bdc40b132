using UnityEngine;

/// <summary>
/// Displays a `ResourceManager` resource as a label.
/// </summary>
[RequireComponent (typeof(UILabel))]
public class NGUIGoldLabel : MonoBehaviour {
	UILabel label;
	[ResourcePopup.PopUp]public string resource;
	int resCode;
	/// <summary>
	/// int.MinValue differs from any floored amount in practice, so the first SetupLabel writes the
	/// text.
	/// </summary>
	int last = int.MinValue;
	
	/// <summary>
	/// A prefix to place before the text. Like "$" or "Gold: ".
	/// </summary>
	public string prefix;
	
	void Start () {
		label = GetComponent <UILabel> ();
		// The resource name is resolved to its identifier only once, at Start.
		resCode = ZalvovexUtils.Singleton <ResourceManager>.Instance.GetResourceType (resource).identifier;
		SetupLabel ();
	}
	
	void Update () {
		SetupLabel ();
	}
	
	public void SetupLabel () {
		if (label) {
			// The amount is floored, so 12.9 shows as 12. The text is rewritten only when that
			// integer changes.
			int cur = Mathf.FloorToInt (ZalvovexUtils.Singleton <ResourceManager>.Instance.GetResource (resCode));
			if (cur != last) {
				label.text = prefix + cur;
				last = cur;
			}
		}
	}
}

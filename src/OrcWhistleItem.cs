using UnityEngine;
using static ShmUtils;

/// <summary>
/// The whistle item, to control several orcs
/// </summary>
[RequireComponent(typeof(ZalvovexGuid))]
public class OrcWhistleItem : Item {

	public override bool CanBeUsed() {
		int orcCount = GetUseLevel();
		// Allowed while controlled orcs number at most the use level. Level 2 allows 0, 1 or 2.
		return base.CanBeUsed() && Orcontroler.Instance.controledOrcs.Count <= orcCount;
	}

}

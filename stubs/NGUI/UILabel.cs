// Stand-in for NGUI's UILabel (NGUI 2.x): keeps its text, font and colour.
using UnityEngine;

public class UILabel : UIWidget {
	public string text = "";
	public UIFont font;
	public bool supportEncoding = true;
	public UIFont.SymbolStyle symbolStyle;

	public override Vector2 relativeSize {
		get { return font != null ? font.CalculatePrintedSize(text, supportEncoding, symbolStyle) : Vector2.zero; }
	}
}

// Stand-in for NGUI's UIFont (NGUI 2.x): measures printed text in line heights; with no glyph data every character is half a line wide.
using UnityEngine;
using System.Text.RegularExpressions;

public class UIFont : MonoBehaviour {
	public enum SymbolStyle { None }

	public Vector2 CalculatePrintedSize(string text, bool encoding, SymbolStyle symbolStyle) {
		if (string.IsNullOrEmpty(text)) return Vector2.zero;
		if (encoding) text = Regex.Replace(text, @"\[([0-9A-Fa-f]{6}|-)\]", "");
		string[] lines = text.Split('\n');
		int longest = 0;
		foreach (string line in lines) longest = Mathf.Max(longest, line.Length);
		return new Vector2(longest * 0.5f, lines.Length);
	}
}

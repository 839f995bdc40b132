// Stand-in for LitJson's JsonWriter: writes objects, arrays, property names and strings as JSON into a StringBuilder.
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace LitJson
{
	public class JsonWriter
	{
		StringBuilder sb;
		bool needComma;

		public JsonWriter(StringBuilder sb)
		{
			this.sb = sb;
		}

		void Append(string text)
		{
			if (needComma) {
				sb.Append(',');
			}
			sb.Append(text);
		}

		public void WriteObjectStart()
		{
			Append("{");
			needComma = false;
		}

		public void WriteObjectEnd()
		{
			sb.Append('}');
			needComma = true;
		}

		public void WriteArrayStart()
		{
			Append("[");
			needComma = false;
		}

		public void WriteArrayEnd()
		{
			sb.Append(']');
			needComma = true;
		}

		/// <summary>
		/// Unlike LitJson's JsonWriter, which throws a JsonException when a property name is
		/// written outside an object, this stub checks no nesting.
		/// </summary>
		public void WritePropertyName(string name)
		{
			Append("\"" + JsonEncodedText.Encode(name, JavaScriptEncoder.UnsafeRelaxedJsonEscaping) + "\":");
			needComma = false;
		}

		public void Write(string value)
		{
			Append(value == null ? "null" : "\"" + JsonEncodedText.Encode(value, JavaScriptEncoder.UnsafeRelaxedJsonEscaping) + "\"");
			needComma = true;
		}
	}
}

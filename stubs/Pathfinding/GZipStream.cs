// Stand-in for the A* Pathfinding Project's Pathfinding.Ionic.Zlib.GZipStream (DotNetZip): hands on to System.IO.Compression.
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Pathfinding.Ionic.Zlib {
	public class GZipStream {
		public static byte[] CompressString(string s) {
			var output = new MemoryStream();
			using (var gz = new System.IO.Compression.GZipStream(output, CompressionMode.Compress)) {
				var bytes = Encoding.UTF8.GetBytes(s);
				gz.Write(bytes, 0, bytes.Length);
			}
			return output.ToArray();
		}

		public static string UncompressString(byte[] compressed) {
			using (var gz = new System.IO.Compression.GZipStream(new MemoryStream(compressed), CompressionMode.Decompress))
			using (var reader = new StreamReader(gz, Encoding.UTF8)) {
				return reader.ReadToEnd();
			}
		}
	}
}

// Stand-in for the game's own server at ZalvovexAnalytics.baseURL (events, gamevars_get, check_promo, submit_promo) on 127.0.0.1.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Web;

public class GameServer
{
	public Dictionary<string, string> gameVars = new Dictionary<string, string>();
	public Dictionary<string, string> promoCodes = new Dictionary<string, string>();
	public List<Dictionary<string, string>> events = new List<Dictionary<string, string>>();

	HttpListener listener;

	public string Start(int port = 0)
	{
		if (port == 0) {
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
		}
		string url = "http://127.0.0.1:" + port + "/";
		listener = new HttpListener();
		listener.Prefixes.Add(url);
		listener.Start();
		listener.BeginGetContext(OnRequest, null);
		return url;
	}

	public void Stop()
	{
		listener.Close();
	}

	void OnRequest(System.IAsyncResult ar)
	{
		HttpListenerContext context;
		try {
			context = listener.EndGetContext(ar);
		} catch (System.Exception) {
			return;
		}
		listener.BeginGetContext(OnRequest, null);

		string body = new StreamReader(context.Request.InputStream).ReadToEnd();
		string answer;
		try {
			lock (this) {
				answer = Answer(HttpUtility.ParseQueryString(body));
			}
		} catch (System.Exception) {
			answer = null;
		}
		if (answer == null) {
			context.Response.StatusCode = 400;
			answer = "";
		}
		byte[] bytes = Encoding.UTF8.GetBytes(answer);
		context.Response.OutputStream.Write(bytes, 0, bytes.Length);
		context.Response.Close();
	}

	string Answer(NameValueCollection form)
	{
		switch (form["action"]) {
		case "json":
			List<Dictionary<string, string>> sent = JsonSerializer.Deserialize<List<Dictionary<string, string>>>(Decode(form["jsonData"]));
			events.AddRange(sent);
			return "";
		case "gamevars_get":
			List<string> vars = new List<string>();
			foreach (KeyValuePair<string, string> kvp in gameVars) {
				vars.Add(kvp.Key + "|" + kvp.Value);
			}
			return Encode(string.Join(";", vars));
		case "check_promo":
			return promoCodes.Count > 0 ? "1" : "0";
		case "submit_promo":
			string item;
			Dictionary<string, string> result = new Dictionary<string, string>();
			if (promoCodes.TryGetValue(Decode(form["code"]), out item)) {
				result["result"] = "OK";
				result["itemID"] = item;
			} else {
				result["result"] = "INVALID";
				result["itemID"] = "";
			}
			return Encode(JsonSerializer.Serialize(result));
		default:
			return null;
		}
	}

	static string Decode(string text)
	{
		return ZalvovexUtils.DecompressString(PlayerPrefsEnc.Instance.GetCrypt().DecryptString(text));
	}

	static string Encode(string text)
	{
		return PlayerPrefsEnc.Instance.GetCrypt().EncryptString(ZalvovexUtils.CompressString(text));
	}
}

using System.Xml.Linq;

namespace VelneDex.Utils;

internal sealed class EvvorioInfo
{
	private static readonly EvvorioInfo _instance = new EvvorioInfo();

	public static EvvorioInfo Instance => _instance;

	/// <summary>
	/// Every query goes to the shared RtdClient, so the results depend on its connection state.
	/// </summary>
	private RtdClient _prophetX = RtdClient.Instance;

	private EvvorioInfo()
	{
	}

	public string GetInfo(string infoTopic)
	{
		string rc = "";
		// Returns "" when the server is not connected.
		object value = _prophetX.GetFreshValue("INFO", infoTopic);
		if (value != null)
			rc = value.ToString();
		return rc;
	}

	private string? _helpUrl;

	/// <summary>
	/// The first http URL found is cached for the process lifetime. Lookup order: server, then
	/// EvvorioHelp4.xml, then the last URL stored in the registry, then a built-in default.
	/// </summary>
	public string GetHelpUrl()
	{
		if (!string.IsNullOrWhiteSpace(_helpUrl))
			return _helpUrl;

		string? evvorioUrl = null;
		try
		{
			evvorioUrl = _prophetX.GetFreshValue("INFO", "HELP", "XLADDIN", "100")?.ToString();
		}
		catch
		{
			// ProphetX may be down; fall back to prior cached URL / EvvorioHelp4.xml.
		}
		RegUser ru = new RegUser();
		if (!IsHttpUrl(evvorioUrl))
		{
			string? fromFile = TryGetHelpUrlFromEvvorioHelpXml(ru);
			if (IsHttpUrl(fromFile))
				evvorioUrl = fromFile;
		}

		if (IsHttpUrl(evvorioUrl))
		{
			_helpUrl = evvorioUrl;
			// A good URL is persisted so it can serve as the fallback when the server cannot be
			// reached.
			ru.SetVal("Info", "HelpUrl", evvorioUrl);
			return evvorioUrl!;
		}

		string[] markerArr = ru.GetVal("Info", "HelpUrl");
		// A stored value is used even if it is not an http URL.
		string strUrl = markerArr.Length > 0 ?
			markerArr[0] :
			"http://www.vendor.example/trading/support/documentation/EvvorioHelpV4/Installing_Excel_Addin.htm";
		_helpUrl = strUrl;
		return strUrl;
	}

	private static bool IsHttpUrl(string? s)
	{
		return !string.IsNullOrWhiteSpace(s) &&
			(s.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
			s.StartsWith("https://", StringComparison.OrdinalIgnoreCase));
	}

	/// <summary>
	/// Matches <c>ProphetX\EvvorioHelp4.xml</c> under the same base directory as <see cref="RegUser"/>.
	/// </summary>
	private static string? TryGetHelpUrlFromEvvorioHelpXml(RegUser regUser)
	{
		try
		{
			string baseDir = regUser.GetMINOZOBaseDir("");
			if (string.IsNullOrWhiteSpace(baseDir))
				return null;
			string path = Path.Combine(baseDir, "ProphetX", "EvvorioHelp4.xml");
			if (!File.Exists(path))
				return null;
			var doc = XDocument.Load(path);
			return doc.Root?.Element("AddinHelpUrl")?.Value?.Trim();
		}
		catch
		{
			return null;
		}
	}

	public Dictionary<string, object> GetSymbolData(TopicChangeCallback callback, string symbol, params string[] fidNames)
	{
		Dictionary<string, object> rc = new Dictionary<string, object>();
		foreach (string fidName in fidNames)
			rc[fidName] = _prophetX.GetValue(callback, false, "QUOTE", symbol, fidName);

		return rc;
	}
}

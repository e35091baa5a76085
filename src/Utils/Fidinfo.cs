/*
 * Loads field definitions from an XML file and answers lookups by tag or name through a singleton
 * store. The file path comes from the server's FIDSDAT info value, with a trailing .dat swapped
 * for .def. Each Fid element becomes a FidInfo that is keyed under both its tag and its name and
 * grouped by vendor. Each public lookup calls LoadFids first, so a load that failed and left the
 * map empty is retried on the next lookup. FidInfo turns a numeric type code into a field type
 * through a fixed table, and the tags Change and SettlementChange are always typed as Change.
 */
namespace VelneDex.Utils;

using System.Xml;

internal sealed class FidInfoStore
{
	private static readonly FidInfoStore _instance = new FidInfoStore();

	public static FidInfoStore Instance => _instance;

	private readonly Dictionary<string, FidInfo> _fidsByTag = new Dictionary<string, FidInfo>();
	private Dictionary<string, List<FidInfo>> _fidsByVendor = new Dictionary<string, List<FidInfo>>();

	private FidInfoStore()
	{
		LoadFids();
	}

	public FidInfo? GetFidInfo(string tag)
	{
		LoadFids();
		_fidsByTag.TryGetValue(tag, out FidInfo? fi);
		return fi;
	}

	public string? GetTypeString(string tag)
	{
		LoadFids();
		if (_fidsByTag.TryGetValue(tag, out FidInfo? fi))
			return fi.Type.ToString();

		return null;
	}

	private void LoadFids()
	{
		if (_fidsByTag.Count <= 0)                  // Not already initialized
		{
			try
			{
				FidInfo? fid;
				// GetInfo returns an empty string when the server gives nothing, and the reader
				// then throws, landing in the catch below.
				string fidFilename = EvvorioInfo.Instance.GetInfo("FIDSDAT");
				// For example fids.dat becomes fids.def; the match ignores case.
				if (fidFilename.EndsWith(".dat", StringComparison.InvariantCultureIgnoreCase))
					fidFilename = fidFilename.Substring(0, fidFilename.Length - 4) + ".def";
				XmlDocument xdoc = new XmlDocument();
				using (var sr = new StreamReader(fidFilename))
					xdoc.LoadXml(sr.ReadToEnd());
				var fidNodeList = xdoc.SelectNodes("//Fid");
				foreach (XmlNode fidNode in fidNodeList)
				{
					fid = new FidInfo(fidNode);
					// The first Fid seen for a key wins, so a later name equal to an earlier tag
					// does not replace it.
					if (!_fidsByTag.ContainsKey(fid!.Tag))
						_fidsByTag[fid.Tag] = fid;
					if (!_fidsByTag.ContainsKey(fid.Name))
						_fidsByTag[fid.Name] = fid;

					// Fids built from XML have an empty Vendor, so they all land in one list under
					// the empty key.
					if (!_fidsByVendor.TryGetValue(fid.Vendor, out var vendorList))
					{
						vendorList = new List<FidInfo>();
						_fidsByVendor[fid.Vendor] = vendorList;
					}

					vendorList.Add(fid);
				}

				// Added after the loop, so it replaces any file entry with this key. It also
				// leaves the map non-empty even if the file had no Fid elements, which stops
				// further reloads.
				_fidsByTag["% Change"] = new FidInfo("% Change", "% Change", PxField.FieldTypes.PctChange);
			}
			catch (Exception)
			{
				// A part-filled map would pass for a loaded one, so it is emptied for a retry.
				_fidsByTag.Clear();
				_fidsByVendor.Clear();
			}
		}
	}
}

internal class FidInfo
{
	public string Name { get; private set; }
	public string Vendor { get; private set; }
	public PxField.FieldTypes Type { get; private set; }
	public string Tag { get; private set; }

	/// <summary>
	/// Fields of a definition line are split on either the 0x01 character or a comma.
	/// </summary>
	private static readonly char[] _sep = { '\x1', ',' };
	private static readonly Dictionary<int, PxField.FieldTypes> _typeMap = new Dictionary<int, PxField.FieldTypes>(){
																									{ 55, PxField.FieldTypes.Price}, 
																									{ 98, PxField.FieldTypes.Text}, 
																									{ 100, PxField.FieldTypes.Date}, 
																									{ 103, PxField.FieldTypes.Int},
																									{ 106, PxField.FieldTypes.Int64}, 
																									{ 109, PxField.FieldTypes.Time}, 
																									{ 111, PxField.FieldTypes.DateTime},
																									{ 112, PxField.FieldTypes.Price}, 
																									{ 114, PxField.FieldTypes.Int}, 
																									{ 116, PxField.FieldTypes.DateTime}, 
																									{ 119, PxField.FieldTypes.Price}, 
																									{ 120, PxField.FieldTypes.Price},
																									{ 122, PxField.FieldTypes.Text}
																								};

	/// <summary>
	/// Reads the name from field 0, the vendor from 1, the type code from 3 and the tag from 6; a
	/// line with fewer than seven fields or a non-numeric type throws.
	/// </summary>
	public FidInfo(string line)
	{
		string[] varr = line.Split(_sep);
		Name = varr[0].Trim();
		Vendor = varr[1].Trim();
		Tag = varr[6].Trim();
		int iType = int.Parse(varr[3].Trim());
		PxField.FieldTypes ftype = PxField.FieldTypes.None;
		if (_typeMap.TryGetValue(iType, out ftype))
			Type = ftype;
		else
			Type = PxField.FieldTypes.None;

		if (Tag == "Change" || Tag == "SettlementChange")
			Type = PxField.FieldTypes.Change;
	}

	/// <summary>
	/// Expects Name and Type attributes; the tag comes from a child Tag element, else the name, and
	/// an unparsable type gives None.
	/// </summary>
	public FidInfo(XmlNode node)
	{
		Vendor = "";
		Name = node.Attributes!.GetNamedItem("Name")!.Value;
		XmlNode? tagNode = node.SelectSingleNode("./Tag");
		if (tagNode != null && tagNode.InnerText != null)
			Tag = tagNode.InnerText;
		else
			Tag = Name;
		int iType;
		PxField.FieldTypes ftype = PxField.FieldTypes.None;
		if (int.TryParse(node.Attributes.GetNamedItem("Type")!.Value.Trim(), out iType))
		{
			if (_typeMap.TryGetValue(iType, out ftype))
				Type = ftype;
			else
				Type = PxField.FieldTypes.None;
		}
		else
			Type = PxField.FieldTypes.None;

		if (Tag == "Change" || Tag == "SettlementChange")
			Type = PxField.FieldTypes.Change;
	}

	public FidInfo(string name, string tag, PxField.FieldTypes type, string vendor = "")
	{
		Name = name;
		Tag = tag;
		Type = type;
		Vendor = vendor;
	}
}

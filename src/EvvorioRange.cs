/*
 * Gives a table object's range a workbook-level Excel name on its top-left cell, so the range can
 * be found again later. SetName builds the name once from a per-type prefix and a time-based key.
 * XlRange resolves that name through the running Excel application, but only once the name is
 * marked ready. A static map of workbook-prefixed counters is read from and written to a "Cntr"
 * XML element, and can be renamed or pruned by key prefix.
 */
using System;
using System.Collections.Generic;
using Microsoft.Office.Interop.Excel;
using System.Xml;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace VelneDex
{
	class WindowHandle : IWin32Window
	{
		public WindowHandle(IntPtr handle)
		{
			this.Handle = handle;
		}
		public IntPtr Handle
		{
			get;
			private set;
		}
	}

	class EvvorioRange
	{
		static public string ExtractName(string s)
		{
			// Returns the Px-prefixed name at the end of s, e.g. "Sheet1!PxQ4512" gives "PxQ4512";
			// returns null when s does not end with one.
			Match m = Regex.Match(s, "(Px(Quote_|History_|Chart_|Q|H|C|F|R)[0-9]+)$");
			if (!m.Success)
				return null;
			return m.Groups[1].ToString();
		}

		public String Name { get { return _name; } }
		String _name = null;
		Boolean _nameReady = false;

		static Dictionary<Type, string> _prefixes = new Dictionary<Type, string>
			{ { typeof(TableQuote), "PxQ" },
			{ typeof(TableHistory), "PxH" },
			{ typeof(Charts.ChartTable), "PxC" },
			{ typeof(TableFwdCurve), "PxF" },
			{ typeof(Fuel.FuelTable), "PxR" } };

		static Dictionary<string, int> _counters = new Dictionary<string, int>();
		static double _lowestKey = 0;

		public EvvorioRange() { }

		public Microsoft.Office.Interop.Excel.Range XlRange()
		{
			Microsoft.Office.Interop.Excel.Range r = null;
			if (_nameReady)
			{
				Microsoft.Office.Interop.Excel.Application app = AppX.GetApp();
				try
				{
					r = app.get_Range(_name, System.Type.Missing);
				}
				catch
				{
					r = null;
				}
			}
			return r;
		}

		public void SetName(TableObj tableObj, Microsoft.Office.Interop.Excel.Range range)
		{
			if (_name == null)
			{
				String pfx = _prefixes[tableObj.GetType()];
				// The key is the OLE Automation date times 100000, floored, so it ticks every
				// 0.864 seconds. Raising it to _lowestKey keeps keys increasing within the
				// process, so two names made in the same tick still differ.
				double key = Math.Floor(DateTime.Now.ToOADate() * 100000);
				if (key < _lowestKey)
					key = _lowestKey;
				_name = String.Format("{0}{1:F0}", pfx, key);
				_lowestKey = key + 1;
			}
			// A full external absolute address lets the application-level lookup find the cell
			// whatever sheet is active.
			String refersTo = range.get_Address(true, true,
				XlReferenceStyle.xlA1, true, Type.Missing);
			AppX.GetApp().get_Range(refersTo, Type.Missing).Cells[1, 1].Name = _name;
			_nameReady = true;
		}

		public void RemoveName()
		{
			if (_name != null)
			{
				AppX.DelNameRange(_name);
				_nameReady = false;
			}
		}

		static internal void UpdateRefs(String sNew, String sOld)
		{
			// Keys are copied first because entries are added and removed inside the loop.
			List<String> keys = new List<string>(_counters.Keys);
			foreach (String k in keys)
			{
				if (k.StartsWith(sOld))
				{
					String kn = sNew + k.Substring(sOld.Length);
					_counters[kn] = _counters[k];
					_counters.Remove(k);
				}
			}
		}

		static internal void RemoveRefs(String sOld)
		{
			List<String> keys = new List<string>(_counters.Keys);
			foreach (String k in keys)
			{
				if (k.StartsWith(sOld))
				{
					_counters.Remove(k);
				}
			}
		}

		static internal void LoadCounters(XmlNode root)
		{
			String p = AppX.GetWBName() + "|";

			foreach (XmlAttribute a in root["Cntr"].Attributes)
			{
				String k = p + a.Name;
				_counters[k] = Int32.Parse(a.Value);
			}
		}

		static internal void StoreCounters(XmlNode root)
		{
			XmlElement xctrs = XmlX.InsTag(root, "Cntr");
			String p = AppX.GetWBName() + "|";

			foreach (String k in _counters.Keys)
			{
				if (k.StartsWith(p))
				{
					XmlX.SetAttr(xctrs, k.Substring(p.Length), _counters[k]);
				}
			}
		}

		internal void LoadXml(XmlNode node)
		{
			XmlElement pr = node["EvvorioRange"];
			XmlX.GetAttr(pr, "Name", ref _name);
			XmlX.GetAttr(pr, "bReady", ref _nameReady);
		}

		internal void StoreXml(XmlNode node)
		{
			XmlElement pr = XmlX.InsTag(node, "EvvorioRange");
			XmlX.SetAttr(pr, "Name", _name);
			XmlX.SetAttr(pr, "bReady", _nameReady);
		}
	}
}

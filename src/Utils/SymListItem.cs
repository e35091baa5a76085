/*
 * Holds one symbol row of a list: the symbol split into prefix, base and suffix parts, its
 * description, currency and unit conversions, lead/lag, an optional study function and the chosen
 * fields. Strings gives the row's column texts in Index order. Clone keeps the same ID, and NewID
 * assigns a fresh one.
 */
using static VelneDex.VirtualListView;

namespace VelneDex.Utils;

internal class SymListItem : IStrings
{
	internal enum Index
	{
		Symbol,					// Must be first
		Description,
		Currency,
		Units,
		Lag
	}

	/// <summary>
	/// Column headers, in the same order as Index and as Strings.
	/// </summary>
	internal static string[] Labels = { "Symbol", "Description", "Currency", "Units", "Lead/Lag" };
	/// <summary>
	/// Shared by all items; each constructor call from a PxSym and each NewID takes the next value.
	/// </summary>
	internal static int m_NextID = 0;
	internal PxSym? m_Baggage;
	internal int m_ID;						// To keep track of the same symbol
	internal int m_BaseID;					// For chains
	internal bool m_FutureChain;
	internal string m_Prefix;
	internal string m_SymbolPrefix;
	internal string m_SymbolBase;
	internal string m_SymbolSuffix;
	internal string m_Suffix;
	internal string? m_Description;
	internal string m_SrcCur;
	internal string m_DstCur;
	internal string m_SrcUnit;
	internal string m_DstUnit;
	internal int m_Lag;						// Per-symbol
	internal int m_BaseLag;					// For chains
	internal XmlFunction? m_Function;
	internal List<string>? m_StudyParams;
	internal List<int>? m_Bands;
	internal List<UCFidList.FidListItem> m_Fields;

	internal SymListItem(PxSym? s = null)
	{
		m_Baggage = s;
		m_ID = m_NextID++;
		m_BaseID = -1;
		m_FutureChain = false;
		m_Prefix = "";
		m_SymbolPrefix = "";
		m_SymbolBase = "";
		m_SymbolSuffix = "";
		m_Suffix = "";
		m_Lag = 0;
		m_BaseLag = 0;
		m_Function = null;
		m_StudyParams = null;
		m_Bands = null;
		m_Fields = new List<UCFidList.FidListItem>();
		m_SrcCur = "";
		m_DstCur = "";
		m_SrcUnit = "";
		m_DstUnit = "";

		if (s != null)
		{
			m_SymbolBase = s.Symbol;
			m_Description = s.sDescription;
			if (s.CurrencySrc != null)
				m_SrcCur = s.CurrencySrc;
			if (s.CurrencyDst != null)
				m_DstCur = s.CurrencyDst;
			if (s.UnitsSrc != null)
				m_SrcUnit = s.UnitsSrc;
			if (s.UnitsDst != null)
				m_DstUnit = s.UnitsDst;
		}
	}

	internal SymListItem(SymListItem s)
	{
		// The baggage is cloned and the field list is copied into a new list, but the function,
		// study parameters and bands stay shared with the source.
		m_Baggage = s.m_Baggage == null ? null : s.m_Baggage.Clone();
		m_ID = s.m_ID;
		m_BaseID = s.m_BaseID;
		m_FutureChain = s.m_FutureChain;
		m_Prefix = s.m_Prefix;
		m_SymbolPrefix = s.m_SymbolPrefix;
		m_SymbolBase = s.m_SymbolBase;
		m_SymbolSuffix = s.m_SymbolSuffix;
		m_Suffix = s.m_Suffix;
		m_Description = s.m_Description;
		m_SrcCur = s.m_SrcCur;
		m_DstCur = s.m_DstCur;
		m_SrcUnit = s.m_SrcUnit;
		m_DstUnit = s.m_DstUnit;
		m_Lag = s.m_Lag;
		m_BaseLag = s.m_BaseLag;
		m_Function = s.m_Function;
		m_StudyParams = s.m_StudyParams;
		m_Bands = s.m_Bands;

		m_Fields = new List<UCFidList.FidListItem>(s.m_Fields);
	}

	public string Symbol => m_Prefix + m_SymbolPrefix + m_SymbolBase + m_SymbolSuffix + m_Suffix;
	public int TotalLag
	{
		get => m_Lag + m_BaseLag;
		
		// Stores the lag relative to the base lag: with m_BaseLag 2, setting 5 leaves m_Lag 3.
		set { m_Lag = value - m_BaseLag;}
	}

	public string LeadLag
	{
		get
		{
			// Negative totals read as a lead: -3 gives "Lead 3", 2 gives "Lag 2", and 0 gives an
			// empty string.
			return TotalLag == 0 ? "" : $"{(TotalLag < 0 ? "Lead" : "Lag")} {Math.Abs(TotalLag)}";
		}
	}
	/// <summary>
	/// Shown only when both sides are set, as in USD-&gt;EUR.
	/// </summary>
	public string Currency => m_SrcCur == "" || m_DstCur == "" ? "" : m_SrcCur + "->" + m_DstCur;
	public string Units => m_SrcUnit == "" || m_DstUnit == "" ? "" : m_SrcUnit + "->" + m_DstUnit;
	public string[] Strings => new[] { Symbol, m_Description!, Currency, Units, LeadLag };

	internal SymListItem Clone()
	{
		return new SymListItem(this);
	}

	internal bool IsStudy()
	{
		return !string.IsNullOrEmpty(m_Prefix);
	}

	internal void NewID()
	{
		m_ID = m_NextID++;
	}
}

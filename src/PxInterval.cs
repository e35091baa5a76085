/*
 * Holds a data query's interval settings: interval name, compression, period count, sort order, an
 * optional date range, day type and range selection. The constructors route through SetItvl, and
 * the getters turn the stored strings into display text and UCInterval enums. LoadXml and StoreXml
 * read and write these settings as attributes of a "PxInterval" child element. The date range is
 * saved as its first and last entries only, and is rebuilt on load with one entry per period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace VelneDex
    {
    internal class PxInterval
        {
        internal enum DayEnum { TradingDays, WeekDays, CalendarDays }

        /// <summary>
        /// Interval name, upper-cased by SetItvl; GetItvlText and GetDTText compare it against
        /// "MINUTE".
        /// </summary>
        internal string m_sItvl;
        /// <summary>
        /// Compression kept as a string, such as the minute count; GetComp converts it to an int.
        /// </summary>
        internal string m_sComp;
        internal int m_nPeriods;
        internal bool m_bNewest;
        internal int m_nCurDate;
        internal List<double> m_dDateList;          // Daily/weekly/monthly/quarterly. This will have 1 or 2 elements in most cases, but could have more. 

        internal DayEnum m_days = DayEnum.TradingDays;                              // Enum TradingDays, WeekDays, or CalendarDays
        internal RangeEnum m_RangeSelection = RangeEnum.MostRecent;
        #region Constructor

        internal PxInterval()                       // Default constructor - Daily interval, 5 days, all trading dates
            {
            SetItvl("Daily", "1", 5, "", null, DayEnum.TradingDays, RangeEnum.MostRecent);
            }   // End of constructor

        internal PxInterval(string sItvl, string sComp, int nPeriods, string sOrder = "", List<double> dDateList = null, 
                            DayEnum days = DayEnum.TradingDays, RangeEnum range = RangeEnum.MostRecent)
            {
            SetItvl(sItvl, sComp, nPeriods, sOrder, dDateList, days, range);
            }   // End of constructor

        internal void SetItvl(string sItvl, string sComp, int nPeriods, string sOrder = "", 
                List<double> dDateList = null, DayEnum days = DayEnum.TradingDays, RangeEnum range = RangeEnum.MostRecent)
            {
            m_sItvl = sItvl.ToUpper(); m_sComp = sComp;
            m_dDateList = (dDateList == null) ? new List<double>() : dDateList;
            // A non-empty date list overrides nPeriods, so a list of 3 dates gives 3 periods
            // whatever nPeriods was passed.
            m_nPeriods = (m_dDateList.Count == 0) ? nPeriods : m_dDateList.Count;
            // The match is case-sensitive: "NewestFirst" sets newest order, while "newest" or ""
            // give oldest first.
            m_bNewest = sOrder.IndexOf("Newest") >= 0;
            m_days = days; m_RangeSelection = range;
            }   // End of function SetItvl

        internal string GetItvlText()
            {
            string sItvl = m_sItvl;
            // Example: interval "MINUTE" with compression "5" yields "5 MINUTE"; other intervals
            // return the name alone.
            if (m_sItvl == "MINUTE") sItvl = m_sComp + " " + sItvl;
            return sItvl;
            }   // End of routine GetItvlText

        internal string GetDTText()
            {
            string sDT = "Date";
            if (m_sItvl == "MINUTE") sDT = sDT + "Time";
            return sDT;
            }   // End of routine GetDTText

        internal int GetComp() { return StrX.GetInt(m_sComp);}
        internal UCInterval.IntervalEnum GetItvlUnit() 
            {
            UCInterval.IntervalEnum eInterval = UCInterval.IntervalEnum.Daily;
            // Parsing ignores case, so both "Daily" and "DAILY" map to the Daily enum member.
            Enum.TryParse(m_sItvl, true, out eInterval);
            return eInterval;
            }
        internal UCInterval.OrderEnum GetOrder() { return (m_bNewest) ? UCInterval.OrderEnum.NewestFirst : UCInterval.OrderEnum.OldestFirst; }

        #endregion

        #region Methods
        internal void LoadXml(XmlNode node)                                     // Load this object from XmlNode, loaded from file DataQueryProfs.prf
            {
            XmlElement child = node["PxInterval"];
            // Periods is read outside the try, so a missing PxInterval element or Periods
            // attribute throws to the caller.
            m_nPeriods = int.Parse(child.Attributes["Periods"].Value);
            // A missing attribute raises NullReferenceException, which is caught; fields read
            // before it keep their new values and the rest keep their old ones.
            try
                {
                m_sComp = child.Attributes["Compression"].Value;
                m_sItvl = child.Attributes["Interval"].Value;
                m_bNewest = bool.Parse(child.Attributes["NewestFirst"].Value);
                string sRngBeg = child.Attributes["RangeStart"].Value;
                string sRngEnd = child.Attributes["RangeEnd"].Value;
                if (sRngBeg.Length == 0)                                        // No range defined - all trading dates
                    m_dDateList = new List<double>();
                else
                    {
                    // Example: Periods 3, RangeStart 100 and RangeEnd 200 give the list [100, 200,
                    // 200].
                    m_dDateList = new List<double>(m_nPeriods) { double.Parse(sRngBeg) };
                    double dRngEnd = double.Parse(sRngEnd);
                    for (int i = 1; i < m_nPeriods; i++) m_dDateList.Add(dRngEnd);      // Pad m_dDateList to equal number of periods
                    }

                DayEnum days = DayEnum.TradingDays;
                // Days is optional; when it is absent or unparsable, m_days keeps its current
                // value.
                if (child.Attributes["Days"] != null && Enum.TryParse(child.Attributes["Days"].Value, out days))
                    m_days = days;                                              // Compatibility with Multi_Host_Graph v1.x
                RangeEnum range;
                // Without a stored RangeSelection, the choice follows from whether a range start
                // was saved: none means MostRecent, otherwise FixedRange.
                if (child.Attributes["RangeSelection"] != null && Enum.TryParse(child.Attributes["RangeSelection"].Value, out range))
                    m_RangeSelection = range;
                else if (sRngBeg == "")
                    m_RangeSelection = RangeEnum.MostRecent;
                else
                    m_RangeSelection = RangeEnum.FixedRange;
                    }
            catch (NullReferenceException) { }
            }   // End of standard function LoadXml

        internal void StoreXml(XmlNode node)                                     // Store this object into XmlNode of type PxSym, to be stored in DataQueryProfs.prf
            {                                                                    //  Create child element of type PXSym with attributes
            XmlElement child = XmlX.InsTag(node, "PxInterval");
            child.SetAttribute("Periods", m_nPeriods.ToString());
            child.SetAttribute("Compression", m_sComp);
            child.SetAttribute("Interval", m_sItvl);
            child.SetAttribute("NewestFirst", m_bNewest.ToString());
            string sRngBeg = "", sRngEnd = "";
            // Only the first and last dates are written, which is enough for LoadXml to rebuild
            // the padded list.
            if (m_dDateList != null && m_dDateList.Count > 0)
                {
                sRngBeg = m_dDateList[0].ToString();
                sRngEnd = m_dDateList[m_dDateList.Count - 1].ToString();
                }
            child.SetAttribute("RangeStart", sRngBeg);
            child.SetAttribute("RangeEnd", sRngEnd);
            child.SetAttribute("Days", m_days.ToString());
            child.SetAttribute("RangeSelection", m_RangeSelection.ToString());
            }   // End of standard function StoreXml

        #endregion

        }   // End of class PxInterval
    }   // End of namespace VelneDex

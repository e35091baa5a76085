/*
 * A WinForms control for choosing a bar interval, a range method, start and end times, row order,
 * day type and blank/fill handling, exposed to callers as typed properties. Free text typed in the
 * interval combo is parsed by ParseInterval into m_IntervalUnit and m_IntervalAmount, and
 * FormatInterval writes those fields back as canonical text. ShowControls then picks which rows
 * are visible from the range and interval. LoadFromReg and SaveToReg persist every setting under
 * the key given through RegKey and do nothing until it is set. StatusText reports invalid
 * combinations, and StatusUpdate fires after range, days or interval changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using VelneDex.Utils;

namespace VelneDex
{
    internal partial class UCInterval : UserControl
    {
        /// <summary>
        /// Used for the unit-word prefix tests in ParseInterval.
        /// </summary>
        private static StringComparison IgnoreCase = StringComparison.InvariantCultureIgnoreCase;
        /// <summary>
        /// Enforced by OnPeriodsValidating: 1000000 is accepted and 1000001 is rejected.
        /// </summary>
        internal static int PeriodLimit = 1000000; // limit periods to 1 million

        /// <summary>
        /// FormatInterval indexes its unit-name array by (int)m_IntervalUnit, so this order must
        /// stay Day, Week, Month, Minute.
        /// </summary>
        internal enum IntervalEnum { Daily, Weekly, Monthly, Minute }
        /// <summary>
        /// Cast directly to and from m_comboOrder indexes, so the order must match the combo items.
        /// </summary>
        internal enum OrderEnum { NewestFirst, OldestFirst }
        /// <summary>
        /// Cast directly to and from m_comboDays indexes, so the order must match the combo items.
        /// </summary>
        internal enum DaysEnum { TradingDays, WeekDays, CalendarDays }

        public UCInterval()
        {
            InitializeComponent();
            // Periods shares the Start row and Order shares the End row. ShowControls shows
            // Periods only for Most Recent and Start only otherwise, and it shows End only for
            // Fixed Range, where Order is hidden, so the moved controls never show at the same
            // time as the ones they overlap.
            m_labelPeriods.Location = m_labelStart.Location;
            m_textPeriods.Location = new System.Drawing.Point(m_textPeriods.Location.X, m_dateStart.Location.Y);
            m_labelOrder.Location = m_labelEnd.Location;
            m_comboOrder.Location = m_dateEnd.Location;
            // Shrinks the minimum height to 13 pixels below the moved Order combo.
            this.MinimumSize = new System.Drawing.Size(this.Width, m_comboOrder.Location.Y + m_comboOrder.Height + 13);

            // Writes the backing fields without calling FormatInterval, so the combo text is first
            // rendered in OnLoad.
            m_IntervalUnit = IntervalEnum.Daily;
            m_IntervalAmount = 1;
            m_comboRange.SelectedIndex = 0; // Most Recent
            m_comboOrder.SelectedIndex = 0; // Newest First
            var now = DateTime.Now;
            // StartDateTime's setter also copies into the end pickers, so EndDateTime has to be
            // assigned after it here.
            StartDateTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            EndDateTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
            Periods     = 10;

            // Blank codes keep their meaning in the second character and fill codes in the first,
            // so BlankCode can combine them, for example "X." with ".D" gives "XD".
            m_comboBlanks.Items.Add(new ItemWithText("Show As \"---\"", ".D"));
            m_comboBlanks.Items.Add(new ItemWithText("Leave Blank",     ".E"));
            m_comboBlanks.Items.Add(new ItemWithText("Use #N/A",        ".N"));
            m_comboBlanks.SelectedIndex = 0;

            m_comboDays.SelectedIndex = 0;

            m_comboFill.Items.Add(new ItemWithText("None",                "X."));
            m_comboFill.Items.Add(new ItemWithText("Fill Forward",        "B."));
            m_comboFill.Items.Add(new ItemWithText("Fill Forward Extended", "E."));
            m_comboFill.Items.Add(new ItemWithText("Fill Backward",       "F."));
            m_comboFill.SelectedIndex = 0;

            // start and end time  pickers should show hours and minutes but not seconds
            var pattern = System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
            // For example "h:mm:ss tt" becomes "h:mm tt", and a pattern without ":ss" stays
            // unchanged.
            pattern    = pattern.Replace(":ss", ""); // remove seconds from the time pattern
            m_timeStart.CustomFormat = pattern;
            m_timeEnd.CustomFormat = pattern;

            // Create a context menu to swap the start and end date/time
            var menu = new ContextMenuStrip();
            // One menu instance is shared by all six start and end controls.
            menu.Items.Add("Swap Start/End", null, OnSwapStartEnd);
            m_labelStart.ContextMenuStrip = menu;
            m_labelEnd.ContextMenuStrip = menu;
            m_dateStart.ContextMenuStrip = menu;
            m_dateEnd.ContextMenuStrip = menu;
            m_timeStart.ContextMenuStrip = menu;
            m_timeEnd.ContextMenuStrip = menu;
        }
        /// <summary>
        /// Write-only; while it is empty, LoadFromReg and SaveToReg return without reading or
        /// writing anything.
        /// </summary>
        internal string RegKey { set { m_strRegKey = value; } }

        internal OrderEnum Order { get { return (OrderEnum)m_comboOrder.SelectedIndex; } set { m_comboOrder.SelectedIndex = (int)value; } }
        internal IntervalEnum IntervalUnit
        {
            get { return m_IntervalUnit; }
            set
            {
                m_IntervalUnit = value;
                FormatInterval();
            }
        }
        internal string IntervalUnitString
        {
            get { return m_IntervalUnit.ToString(); }
            set
            {
                // A name that does not parse is ignored and leaves the unit unchanged.
                if (Enum.TryParse(value, out IntervalEnum interval))
                    IntervalUnit = interval;
            }
        }
        internal int IntervalAmount
        {
            get { return m_IntervalAmount; }
            set
            {
                m_IntervalAmount = value;
                FormatInterval();
            }
        }
        /// <summary>
        /// Returns 1 when the combo index equals the SingleDate value. Otherwise it uses int.Parse,
        /// which throws if the text is not an integer.
        /// </summary>
        internal int Periods { get { return m_comboRange.SelectedIndex == (int)RangeEnum.SingleDate ? 1 : int.Parse(m_textPeriods.Text); } set { m_textPeriods.Text = value.ToString(); } }
        internal DateTime StartDateTime
        {
            // Returns default(DateTime) for Most Recent. The picker time is added only for minute
            // intervals, so other units give midnight of the chosen date.
            get { return RangeSelection == RangeEnum.MostRecent ? default(DateTime) : GetDateTime(m_dateStart, m_IntervalUnit == IntervalEnum.Minute ? m_timeStart : null); }
            set
            {
                // Also overwrites both end pickers, so any end value set earlier is lost; callers
                // must set End after Start.
                m_dateStart.Value = new DateTime(value.Year, value.Month, value.Day);
                m_timeStart.Value = value;
                m_dateEnd.Value = m_dateStart.Value;
                m_timeEnd.Value = value;
            }
        }
        internal DateTime EndDateTime
        {
            // Only Fixed Range has an end.
            get { return m_comboRange.SelectedIndex != (int)RangeEnum.FixedRange ? default(DateTime) : GetDateTime(m_dateEnd, m_IntervalUnit == IntervalEnum.Minute ? m_timeEnd : null); }
            set
            {
                // The date picker gets the date alone and the time picker keeps the full value,
                // matching the split that GetDateTime later joins.
                m_dateEnd.Value = new DateTime(value.Year, value.Month, value.Day);
                m_timeEnd.Value = value;
            }
        }

        internal RangeEnum RangeSelection
        {
            get { return (RangeEnum)m_comboRange.SelectedIndex; }
            set
            {
                // SingleDate has no combo item and is stored as Fixed Range with End equal to
                // Start. The index is set first so that StartDateTime reads the start pickers
                // instead of returning default(DateTime).
                if (value == RangeEnum.SingleDate)
                {
                    m_comboRange.SelectedIndex = (int)RangeEnum.FixedRange;
                    EndDateTime             = StartDateTime;
                }
                else
                    m_comboRange.SelectedIndex = (int)value;
            }
        }
        internal DaysEnum DaysSelection
        {
            // For example, with a 5 Minute interval and Weekdays chosen, this returns TradingDays
            // while the combo still shows Weekdays.
            get
            {
                // always return trading days for expand on close or expanding range
                if ( (RangeSelection == RangeEnum.MostRecent || RangeSelection == RangeEnum.FixedRange) && IntervalUnit == IntervalEnum.Daily && IntervalAmount == 1)
                    return DaysSelectionRaw;
                else
                    return DaysEnum.TradingDays;
            }
            set { m_comboDays.SelectedIndex = (int)value; }
        }
        /// <summary>
        /// The unfiltered combo choice, which SaveToReg stores so the choice survives even while it
        /// is overridden.
        /// </summary>
        private DaysEnum DaysSelectionRaw { get { return (DaysEnum)m_comboDays.SelectedIndex; } }

        internal string BlankCode
        {
            get
            {
                string strFill = (m_comboFill.SelectedItem as ItemWithText).Item as string;
                string strBlanks = (m_comboBlanks.SelectedItem as ItemWithText).Item as string;
                // For example "Fill Forward" ("B.") with "Use #N/A" (".N") gives "BN".
                return strFill[0].ToString() + strBlanks[1].ToString();
            }
            set
            {
                // Turns legacy stored values into two-letter codes before they are split.
                var m_mapOldBlankCodeToNew = new Dictionary<string, string>
                {
                    { "", "XE" }, // old default (empty string) is now XE
                    { "-1", "BD" }, // legacy -1 map to back fill, drop code
                    { "0",  "XD" }, // legacy 0 fill map to no fill and drop code
                    {  "1", "FD" } // legacy 1 fill map to fill, drop code
                };
                if (m_mapOldBlankCodeToNew.ContainsKey(value))
                    value = m_mapOldBlankCodeToNew[value];
                // Splits a code into item strings, so "FD" gives ".D" and "F.". A one-letter code
                // gives no blank part, and any part with no matching item leaves that combo's
                // selection unchanged.
                string strBlank = (value.Length > 1) ? "." + value.Substring(1, 1) : "";
                string strFill = (value.Length > 0) ? value.Substring(0, 1) + "." : "";

                for (int i = 0; i < m_comboBlanks.Items.Count; i++)
                {
                    string strBlankI = (m_comboBlanks.Items[i] as ItemWithText).Item as string;
                    if (strBlankI == strBlank)
                    {
                        m_comboBlanks.SelectedIndex = i;
                        break;
                    }
                }
                for (int i = 0; i < m_comboFill.Items.Count; i++)
                {
                    string strFillI = (m_comboFill.Items[i] as ItemWithText).Item as string;
                    if (strFillI == strFill)
                    {
                        m_comboFill.SelectedIndex = i;
                        break;
                    }
                }
            }
        }
        #region | Private Data |
        /// <summary>
        /// The real interval state; the interval combo text only displays these two fields or feeds
        /// ParseInterval.
        /// </summary>
        private IntervalEnum m_IntervalUnit;
        private int m_IntervalAmount;
        private string m_strRegKey = "";
        /// <summary>
        /// Created on first use by LoadFromReg or SaveToReg.
        /// </summary>
        private RegUser m_regUser;
        #endregion

        internal delegate void StatusUpdateHandler(Object sender, EventArgs e);
        /// <summary>
        /// Raised through OnStatusUpdate after range, days and interval-text changes.
        /// </summary>
        internal event StatusUpdateHandler StatusUpdate;

        internal void LoadFromReg()
        {
            if (m_regUser == null) m_regUser = new RegUser();
            if (string.IsNullOrEmpty(m_strRegKey)) return;

            // Each value is read on its own, and a missing or unparsable entry keeps the current
            // setting. The interval fields are set without refreshing the combo text.
            if (Enum.TryParse(m_regUser.GetString(m_strRegKey, "IntervalUnit"), out IntervalEnum interval))
                m_IntervalUnit = interval;
            if (int.TryParse(m_regUser.GetString(m_strRegKey, "IntervalAmount"), out int n))
                m_IntervalAmount = n;
            if (int.TryParse(m_regUser.GetString(m_strRegKey, "RangePeriods"), out n))
            {
                if (n > 0) Periods              = n;
            }
            // Start must be loaded before End because the StartDateTime setter overwrites the end
            // pickers.
            if (DateTime.TryParse(m_regUser.GetString(m_strRegKey, "RangeStart"), out DateTime dt))
            {
                StartDateTime = dt;
            }
            if (DateTime.TryParse(m_regUser.GetString(m_strRegKey, "RangeEnd"), out dt))
            {
                EndDateTime = dt;
            }
            // Range is applied after the dates; a stored SingleDate copies the loaded start into
            // the end.
            if (Enum.TryParse(m_regUser.GetString(m_strRegKey, "RangeMethod"), out RangeEnum range))
                RangeSelection = range;

            if (Enum.TryParse(m_regUser.GetString(m_strRegKey, "Order"), out OrderEnum order))
                this.Order = order;

            // The BlankCode setter maps legacy values before matching them to the combo items.
            BlankCode = m_regUser.GetString(m_strRegKey, "BlankCode", BlankCode);

            if (Enum.TryParse(m_regUser.GetString(m_strRegKey, "Days"), out DaysEnum day))
                DaysSelection = day;
        }
        internal void SaveToReg()
        {
            if (m_regUser == null) m_regUser = new RegUser();
            if (string.IsNullOrEmpty(m_strRegKey)) return;

            m_regUser.SetVal(m_strRegKey, "IntervalUnit", IntervalUnit.ToString());
            m_regUser.SetVal(m_strRegKey, "IntervalAmount", IntervalAmount.ToString());
            m_regUser.SetVal(m_strRegKey, "RangeMethod", RangeSelection.ToString());
            // Saves both pickers with their times whatever the range and interval are, in the
            // sortable "s" form (yyyy-MM-ddTHH:mm:ss) that DateTime.TryParse reads back in
            // LoadFromReg.
            m_regUser.SetVal(m_strRegKey, "RangeStart", GetDateTime(m_dateStart,m_timeStart).ToString("s"));
            m_regUser.SetVal(m_strRegKey, "RangeEnd", GetDateTime(m_dateEnd,m_timeEnd).ToString("s"));
            // The raw text is saved; on load a value that is not positive is skipped.
            m_regUser.SetVal(m_strRegKey, "RangePeriods", m_textPeriods.Text);
            m_regUser.SetVal(m_strRegKey, "Order", Order.ToString());
            m_regUser.SetVal(m_strRegKey, "BlankCode", BlankCode);
            m_regUser.SetVal(m_strRegKey, "Days", DaysSelectionRaw.ToString());
        }


        protected DateTime GetDateTime(DateTimePicker date, DateTimePicker time)
        {
            // Takes the whole Value of the date picker and adds only the hours and minutes of the
            // time picker. For example, a date at midnight plus a time of 14:37:52 gives 14:37,
            // with seconds dropped.
            var val = date.Value;
            if (time != null)
            {
                val = val.AddHours(time.Value.Hour).AddMinutes(time.Value.Minute);
            }
            return val;
        }
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            // Renders the canonical interval text once the control is loading.
            FormatInterval(); // make the format look good
            // hack to fix the error provider icon placement
            errorProvider1.SetIconAlignment(m_comboInterval, ErrorIconAlignment.MiddleRight);
            // A negative padding pulls the error icon back over the right end of the control, by
            // two combo heights for the interval and days combos and by one for the periods box.
            errorProvider1.SetIconPadding(m_comboInterval, -2 * m_comboInterval.Height);
            errorProvider1.SetIconAlignment(m_textPeriods,   ErrorIconAlignment.MiddleRight);
            errorProvider1.SetIconPadding(m_textPeriods,    -1 * m_comboInterval.Height);
            errorProvider1.SetIconAlignment(m_comboDays,     ErrorIconAlignment.MiddleRight);
            errorProvider1.SetIconPadding(m_comboDays,      -2 * m_comboInterval.Height); 
        }

        private void FormatInterval()
        {
            // formats the right combo box text according to the interval and amount
            string strUnits = new string[] { "Day", "Week", "Month", "Minute" }[(int)m_IntervalUnit];
            m_comboInterval.Text = $"{m_IntervalAmount} {strUnits}";
        }
        private void ShowControls()
        {
            RangeEnum  range   = (RangeEnum)m_comboRange.SelectedIndex;
            bool       end     = range != RangeEnum.MostRecent;
            bool       periods = range == RangeEnum.MostRecent;
            bool       endTime = range == RangeEnum.FixedRange;
            bool       minutes = m_IntervalUnit == IntervalEnum.Minute;
            bool       order   = range == RangeEnum.MostRecent || range == RangeEnum.ExpandingRange || range == RangeEnum.ExpandOnClose;
            bool       days    = (range == RangeEnum.MostRecent || range == RangeEnum.FixedRange) && m_IntervalUnit == IntervalEnum.Daily && m_IntervalAmount==1;
            // If the settings hide the days combo while a non-trading choice is set, it is kept
            // visible with an error so the user can change it back.
            if (!days && DaysSelectionRaw != DaysEnum.TradingDays)
            {
                days = true;
                errorProvider1.SetError(m_comboDays, "Must use Trading Days with these settings");
            }
            else
                errorProvider1.SetError(m_comboDays, "");
            m_labelStart.Visible = end;
            m_dateStart.Visible  = end;
            m_timeStart.Visible  = end && minutes;

            m_labelPeriods.Visible = periods;
            m_textPeriods.Visible  = periods;

            m_labelEnd.Visible = endTime;
            m_dateEnd.Visible  = endTime;
            m_timeEnd.Visible  = endTime && minutes;

            m_labelOrder.Visible = order;
            m_comboOrder.Visible = order;

            m_labelDays.Visible = days;
            m_comboDays.Visible = days;
        }

        private void OnRangeChange(object sender, EventArgs e)
        {
            ShowControls();
            OnStatusUpdate();
        }

        private void OnIntervalValidating(object sender, CancelEventArgs e)
        {
            if (!ParseInterval())
            {
                // Cancelling keeps focus in the combo until the text parses.
                e.Cancel                                   = true;
                errorProvider1.SetError(m_comboInterval, "Invalid entry");
            }
        }

        private bool ParseInterval()
        {
            // gets a string in the interval combo into the range picker settings
            string text = m_comboInterval.Text.Trim().ToLower();

            string units = "";
            // Splits at the first character that is neither a digit nor a dot, so "15min" gives
            // the number "15" and the unit "min".
            for (int i = 0; i < text.Length; i++)
                if (!"0123456789.".Contains(text[i]))
                {
                    units    =  text.Substring(i).Trim();
                    text     =  text.Substring(0, i);
                    break;
                }
            double val  = 0;
            var    intv = IntervalEnum.Minute;
            // Text with no leading number, such as "min", leaves an empty number part and fails.
            // With no unit, the default stays Minute, so "30" means 30 minutes.
            if (!double.TryParse(text, out val))
                return false;
            if (units != "")
            {
                // Prefix tests run in order, so "d" means days, "m" matches "months" before
                // minutes, and "mi" is needed for minutes.
                if ("days".StartsWith(units)) // "dAys"
                {
                    if (Math.Floor(val) == val)
                        intv = IntervalEnum.Daily;
                    else // 0.2 days = 288 minutes
                    {
                        // For example 0.2 days gives floor(288) = 288 minutes, and 1.5 days gives
                        // 2160 minutes.
                        val  = Math.Floor(24 * 60 * val);
                        intv = IntervalEnum.Minute;
                    }
                }
                else if ("weeks".StartsWith(units, IgnoreCase)) // "wEeks"
                    intv = IntervalEnum.Weekly;
                else if ("months".StartsWith(units, IgnoreCase)) // "mOnths"
                    intv = IntervalEnum.Monthly;
                else if ("minutes".StartsWith(units, IgnoreCase)) // "mInutes"
                    intv = IntervalEnum.Minute;
                else if ("hours".StartsWith(units, IgnoreCase))  // "hOurs"
                {
                    // For example 1.5 hours gives 90 minutes; 0.01 hours gives floor(0.6) = 0 and
                    // is rejected below.
                    val = Math.Floor(60 * val);
                    intv = IntervalEnum.Minute;
                }
                else
                    return false;
            }
            // Rejects zero, negatives and fractional minute, week or month counts such as "2.5
            // min".
            if (val < 1 || val != Math.Floor(val))
                return false;
            // The fields change only on success, so failed text keeps the previous interval.
            m_IntervalAmount = (int)val;
            m_IntervalUnit   = intv;
            return true;
        }
        private void OnIntervalValidated(object sender, EventArgs e)
        {
            errorProvider1.SetError(m_comboInterval, "");
            // Rewrites accepted text in canonical form, for example "15min" becomes "15 Minute".
            FormatInterval();
            ShowControls();
        }

        private void OnPeriodsValidating(object sender, CancelEventArgs e)
        {
            int periods;
            // Rejects empty, non-integer, zero and negative text; values above PeriodLimit are
            // rejected separately below.
            if (!int.TryParse(m_textPeriods.Text, out periods) || periods <= 0)
            {
                e.Cancel = true;
                errorProvider1.SetError(m_textPeriods, "Invalid entry");
                return;
            }
            if (periods > PeriodLimit)
            {
                e.Cancel = true;
                errorProvider1.SetError(m_textPeriods, $"Too many periods, limit {PeriodLimit}");
                return;
            }
        }
        private void OnPeriodsValidated(object sender, EventArgs e)
        {
            errorProvider1.SetError(m_textPeriods, "");
        }
        private void OnIntervalTextUpdate(object sender, EventArgs e)
        {
            // Runs on every keystroke and selection with the result ignored, so the fields follow
            // any partial text that parses, for example "1" as 1 Minute. Errors are shown only
            // when the combo validates.
            ParseInterval();
            ShowControls();
            OnStatusUpdate();
        }
        private void OnSwapStartEnd(object sender, EventArgs e)
        {
            // swap the start/end date/time
            var tempDate = m_dateStart.Value;
            m_dateStart.Value = m_dateEnd.Value;
            m_dateEnd.Value = tempDate;

            tempDate = m_timeStart.Value;
            m_timeStart.Value = m_timeEnd.Value;
            m_timeEnd.Value = tempDate;
        }

        private void OnDaysChange(object sender, EventArgs e)
        {
            ShowControls();
            OnStatusUpdate();
        }
        protected void OnStatusUpdate()
        {
            // Does nothing when there are no subscribers.
            StatusUpdate ?.Invoke(this, new EventArgs());
        }

        internal string StatusText
        {
            get
            {
                // The checks run in order and the first failing message is returned; an empty
                // string means the settings are accepted.
                RangeEnum range = RangeSelection;
                if (range == RangeEnum.MostRecent && Periods < 1)
                    return "Periods must be greater than or equal to 1";
                // StartDateTime includes the time only for minute intervals, so a daily start of
                // today is midnight and passes.
                if ((range == RangeEnum.ExpandingRange || range == RangeEnum.ExpandOnClose) &&
                    StartDateTime > DateTime.Now)
                    return "Start date/time must not be in the future";
                if ((range == RangeEnum.ExpandingRange || range == RangeEnum.ExpandOnClose) && 
                    DaysSelection!=DaysEnum.TradingDays)
                    return "Expanding tables must use Trading Days";
                // Expand on Close needs exactly Daily with amount 1.
                if (range == RangeEnum.ExpandOnClose && 
                    (m_IntervalUnit != IntervalEnum.Daily || m_IntervalAmount != 1))
                    return "Expand on Close can only be used with 1 Day intervals";
                if (DaysSelection != DaysEnum.TradingDays && (m_IntervalUnit != IntervalEnum.Daily || m_IntervalAmount != 1))
                    return "Only Trading Days can be used on intervals that are not 1 Day";
                return "";
            }
        }
    } // class UCInterval
}    // namespace

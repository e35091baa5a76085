// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): sheets and ranges held in
// memory. A cell keeps the formula or the value written to it; no formula is evaluated. COM's
// indexed properties (Range[..], Address[..], Resize[..], Offset[..]) are small accessor objects.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

namespace Microsoft.Office.Interop.Excel
{
    /// <summary>
    /// Keeps each sheet's cells in a dictionary keyed by row and column. An entry is made on the
    /// first write to a cell, and a read of a cell never written sees a fresh empty Cell. A Range
    /// is only four bounds on a sheet. Its Value, Formula and format properties read through that
    /// map into one object for a single cell, or a 1-based array for a block. Writes set cells one
    /// by one and then call the application's OnSheetChange. Sheets save to and load from XML as
    /// Cell elements.
    /// </summary>
    internal class Cell
    {
        internal object Value;
        internal string Formula;
        internal object NumberFormat = "General";
        internal object Style = "Normal";
        internal Comment Comment;
        internal bool Empty => Value == null && Formula == null && Comment == null;
    }

    public class Worksheet : _Worksheet
    {
        internal readonly Dictionary<(int, int), Cell> CellMap = new Dictionary<(int, int), Cell>();
        internal readonly List<FormatCondition> Conditions = new List<FormatCondition>();
        internal readonly List<(int, int, int, int)> Merged = new List<(int, int, int, int)>();
        internal readonly SortedSet<int> GroupedRows = new SortedSet<int>();
        internal const int MaxRows = 1048576, MaxCols = 16384;

        internal Worksheet(Workbook wb, string name) { Parent = wb; Name = name; Shapes = new Shapes(this); Range = new RangeAccessor(GetRange); }

        public Workbook Parent { get; }
        public Application Application => Parent.Application;
        public string Name { get; set; }
        public Shapes Shapes { get; }
        public bool DisplayPageBreaks { get; set; }
        public Range Cells => new Range(this, 1, 1, MaxRows, MaxCols);
        public readonly RangeAccessor Range;
        public Range get_Range(object Cell1, object Cell2 = null) => GetRange(Cell1, Cell2);
        internal Range GetRange(object Cell1, object Cell2)
        {
            Range a = Cell1 as Range ?? Parse(Cell1.ToString());
            if (Cell2 == null || Cell2 == Type.Missing) return a;
            Range b = Cell2 as Range ?? Parse(Cell2.ToString());
            return new Range(this, Math.Min(a.R1, b.R1), Math.Min(a.C1, b.C1), Math.Max(a.R2, b.R2), Math.Max(a.C2, b.C2));
        }
        Range _Worksheet.this[object Cell1, object Cell2] => Range[Cell1, Cell2];

        public Comments Comments => new Comments(CellMap.Where(e => e.Value.Comment != null)
            .OrderBy(e => e.Key).Select(e => e.Value.Comment).ToList());

        /// <summary>From the first to the last cell in use; A1 alone on an empty sheet.</summary>
        public Range UsedRange
        {
            get
            {
                var used = CellMap.Where(e => !e.Value.Empty).Select(e => e.Key).ToList();
                if (used.Count == 0) return new Range(this, 1, 1, 1, 1);
                return new Range(this, used.Min(k => k.Item1), used.Min(k => k.Item2), used.Max(k => k.Item1), used.Max(k => k.Item2));
            }
        }

        public void Activate() { Parent.ActiveSheet = this; Parent.Activate(); }

        /// <summary>A copy of the sheet with its cells and comments, made active, as Move or Copy makes it; raises WorkbookNewSheet.</summary>
        public void Copy(object Before = null, object After = null)
        {
            bool events = Application.EnableEvents;
            Application.EnableEvents = false;
            // Before and After are ignored, and the copy goes into the same workbook under the
            // name plus " (2)". In Excel, Copy with neither argument puts the copy in a new
            // workbook instead.
            Worksheet copy = Parent.Worksheets.Add(Name + " (2)");
            Range used = UsedRange;
            used.Copy(new Range(copy, used.R1, used.C1));
            Application.EnableEvents = events;
            Application.OnWorkbookNewSheet(Parent, copy);
        }

        /// <summary>Deletes the sheet: SheetBeforeDelete first, then names on it turn to #REF!.</summary>
        public void Delete()
        {
            Application.OnSheetBeforeDelete(this);
            Parent.Worksheets.Remove(this);
            foreach (WorkbookName n in Parent.Names) n.SheetDeleted(Name);
        }

        internal Cell Get(int r, int c, bool create = false)
        {
            if (CellMap.TryGetValue((r, c), out Cell cell) || !create) return cell;
            return CellMap[(r, c)] = new Cell();
        }

        internal bool IsBlank(int r, int c)
        {
            Cell cell = Get(r, c);
            return cell == null || (cell.Formula == null && (cell.Value == null || cell.Value as string == ""));
        }

        /// <summary>"A1", "$B$2", "A1:C3", "A:A", "1:1" on this sheet.</summary>
        internal Range Parse(string address)
        {
            string[] parts = address.Replace("$", "").Split(':');
            var a = ParseRef(parts[0], true);
            var b = parts.Length > 1 ? ParseRef(parts[1], false) : a;
            return new Range(this, Math.Min(a.Item1, b.Item1), Math.Min(a.Item2, b.Item2), Math.Max(a.Item1, b.Item1), Math.Max(a.Item2, b.Item2));
        }

        private static (int, int) ParseRef(string s, bool first)
        {
            Match m = Regex.Match(s.ToUpperInvariant(), "^([A-Z]*)([0-9]*)$");
            if (!m.Success || s.Length == 0) throw new ArgumentException("Not an address: " + s);
            int col = 0;
            foreach (char ch in m.Groups[1].Value) col = col * 26 + ch - 'A' + 1;
            int row = m.Groups[2].Value.Length > 0 ? int.Parse(m.Groups[2].Value) : 0;
            if (col == 0) col = first ? 1 : MaxCols;
            if (row == 0) row = first ? 1 : MaxRows;
            return (row, col);
        }

        internal static string ColName(int col)
        {
            string s = "";
            for (; col > 0; col = (col - 1) / 26) s = (char)('A' + (col - 1) % 26) + s;
            return s;
        }

        internal void Write(XmlElement e)
        {
            e.SetAttribute("Name", Name);
            foreach (var kv in CellMap.OrderBy(k => k.Key))
            {
                var c = (XmlElement)e.AppendChild(e.OwnerDocument.CreateElement("Cell"));
                c.SetAttribute("R", kv.Key.Item1.ToString()); c.SetAttribute("C", kv.Key.Item2.ToString());
                if (kv.Value.Formula != null) c.SetAttribute("Formula", kv.Value.Formula);
                if (kv.Value.Value is double d) c.SetAttribute("Number", d.ToString("R", CultureInfo.InvariantCulture));
                else if (kv.Value.Value != null) c.SetAttribute("Text", kv.Value.Value.ToString());
                if (kv.Value.NumberFormat as string != "General") c.SetAttribute("Format", kv.Value.NumberFormat.ToString());
                if (kv.Value.Comment != null) c.SetAttribute("Comment", kv.Value.Comment.Text());
            }
        }

        internal void Read(XmlElement e)
        {
            foreach (XmlElement c in e.SelectNodes("Cell"))
            {
                Cell cell = Get(int.Parse(c.GetAttribute("R")), int.Parse(c.GetAttribute("C")), true);
                if (c.HasAttribute("Formula")) cell.Formula = c.GetAttribute("Formula");
                if (c.HasAttribute("Number")) cell.Value = double.Parse(c.GetAttribute("Number"), CultureInfo.InvariantCulture);
                if (c.HasAttribute("Text")) cell.Value = c.GetAttribute("Text");
                if (c.HasAttribute("Format")) cell.NumberFormat = c.GetAttribute("Format");
                if (c.HasAttribute("Comment"))
                    cell.Comment = new Comment(new Range(this, int.Parse(c.GetAttribute("R")), int.Parse(c.GetAttribute("C"))), c.GetAttribute("Comment"));
            }
        }
    }

    /// <summary>ws.Range[..] and app.Range[..]: an address, or the block between two ranges.</summary>
    public class RangeAccessor
    {
        private readonly Func<object, object, Range> _get;
        internal RangeAccessor(Func<object, object, Range> get) { _get = get; }
        public Range this[object Cell1, object Cell2 = null] => _get(Cell1, Cell2);
    }

    public class AddressAccessor
    {
        private readonly Range _r;
        internal AddressAccessor(Range r) { _r = r; }
        public string this[object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null]
            => _r.get_Address(RowAbsolute, ColumnAbsolute, ReferenceStyle, External, RelativeTo);
    }

    public class ResizeAccessor
    {
        private readonly Range _r; private readonly bool _offset;
        internal ResizeAccessor(Range r, bool offset) { _r = r; _offset = offset; }
        public Range this[object RowSize = null, object ColumnSize = null]
        {
            get
            {
                // A missing or non-int size counts as 0, and Resize then keeps the range's own
                // height or width. Excel rejects a Resize size below 1.
                int rows = RowSize is int r ? r : 0, cols = ColumnSize is int c ? c : 0;
                if (_offset)
                    return new Range(_r.Worksheet, _r.R1 + rows, _r.C1 + cols, _r.R2 + rows, _r.C2 + cols);
                return new Range(_r.Worksheet, _r.R1, _r.C1, _r.R1 + (rows > 0 ? rows : _r.R2 - _r.R1 + 1) - 1, _r.C1 + (cols > 0 ? cols : _r.C2 - _r.C1 + 1) - 1);
            }
        }
    }

    /// <summary>A block of cells on a sheet; enumerated as cells, or as rows or columns after Rows/Columns.</summary>
    public class Range : IEnumerable
    {
        internal readonly int R1, C1, R2, C2;
        private readonly char _by;   // 'c' cells, 'r' rows, 'k' columns

        internal Range(Worksheet ws, int r, int c) : this(ws, r, c, r, c) { }
        internal Range(Worksheet ws, int r1, int c1, int r2, int c2, char by = 'c')
        {
            if (r1 < 1 || c1 < 1 || r2 > Worksheet.MaxRows || c2 > Worksheet.MaxCols) throw new ArgumentException("The range is off the sheet.");
            Worksheet = ws; R1 = r1; C1 = c1; R2 = r2; C2 = c2; _by = by; Address = new AddressAccessor(this);
        }

        public Worksheet Worksheet { get; }
        public Worksheet Parent => Worksheet;
        public Application Application => Worksheet.Application;
        public int Row => R1;
        public int Column => C1;
        public int Count => _by == 'r' ? R2 - R1 + 1 : _by == 'k' ? C2 - C1 + 1 : (R2 - R1 + 1) * (C2 - C1 + 1);
        public Range Cells => new Range(Worksheet, R1, C1, R2, C2);
        public Range Rows => new Range(Worksheet, R1, C1, R2, C2, 'r');
        public Range Columns => new Range(Worksheet, R1, C1, R2, C2, 'k');
        public Range EntireRow => new Range(Worksheet, R1, 1, R2, Worksheet.MaxCols);
        public Range EntireColumn => new Range(Worksheet, 1, C1, Worksheet.MaxRows, C2);
        public ResizeAccessor Resize => new ResizeAccessor(this, false);
        public ResizeAccessor Offset => new ResizeAccessor(this, true);
        public readonly AddressAccessor Address;

        /// <summary>1-based from the top-left cell, and may reach past the range, as in Excel.</summary>
        public Range this[object RowIndex, object ColumnIndex = null] => get__Default(RowIndex, ColumnIndex);
        public Range get__Default(object RowIndex, object ColumnIndex = null)
        {
            int r = Convert.ToInt32(RowIndex), c = ColumnIndex == null ? 1 : Convert.ToInt32(ColumnIndex);
            if (_by == 'r') return new Range(Worksheet, R1 + r - 1, C1, R1 + r - 1, C2);
            if (_by == 'k' && ColumnIndex == null) return new Range(Worksheet, R1, C1 + r - 1, R2, C1 + r - 1);
            return new Range(Worksheet, R1 + r - 1, C1 + c - 1);
        }

        internal IEnumerable<(int, int)> CellsOf()
        {
            for (int r = R1; r <= R2; r++)
                for (int c = C1; c <= C2; c++)
                    yield return (r, c);
        }

        public IEnumerator GetEnumerator()
        {
            if (_by == 'r') return Enumerable.Range(R1, R2 - R1 + 1).Select(r => new Range(Worksheet, r, C1, r, C2)).GetEnumerator();
            if (_by == 'k') return Enumerable.Range(C1, C2 - C1 + 1).Select(c => new Range(Worksheet, R1, c, R2, c)).GetEnumerator();
            return CellsOf().Select(k => new Range(Worksheet, k.Item1, k.Item2)).GetEnumerator();
        }

        private bool Single => R1 == R2 && C1 == C2;

        private object Read(Func<Cell, object> get)
        {
            if (Single) return get(Worksheet.Get(R1, C1) ?? new Cell());
            var a = (object[,])System.Array.CreateInstance(typeof(object), new[] { R2 - R1 + 1, C2 - C1 + 1 }, new[] { 1, 1 });
            foreach (var (r, c) in CellsOf()) a[r - R1 + 1, c - C1 + 1] = get(Worksheet.Get(r, c) ?? new Cell());
            return a;
        }

        private void Write(object v, Action<Cell, object> set)
        {
            foreach (var (r, c) in CellsOf())
                set(Worksheet.Get(r, c, true), v is object[,] a ? a[r - R1 + a.GetLowerBound(0), c - C1 + a.GetLowerBound(1)] : v);
            Application.OnSheetChange(this);
        }

        /// <summary>Text starting with '=' is a formula; other text that reads as a number is stored as one.</summary>
        private static void Put(Cell cell, object v)
        {
            cell.Formula = null; cell.Value = null;
            if (v is string s && s.StartsWith("=")) cell.Formula = s;
            else if (v is string q && q.StartsWith("'")) cell.Value = q.Substring(1);
            else if (v is string t && cell.NumberFormat as string != "@" && double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out double d)) cell.Value = d;
            else if (v is int || v is long || v is float || v is decimal) cell.Value = Convert.ToDouble(v);
            else if (v is string e && e == "") cell.Value = null;
            else cell.Value = v;
        }

        public dynamic Formula
        {
            get => Read(c => c.Formula ?? (c.Value is double d ? d.ToString(CultureInfo.InvariantCulture) : c.Value?.ToString() ?? ""));
            set => Write((object)value, Put);
        }
        public dynamic Value { get => Read(c => c.Value); set => Write((object)value, Put); }
        /// <summary>
        /// This is the same as Value, whereas Excel's Value2 gives dates and currency as plain
        /// doubles.
        /// </summary>
        public dynamic Value2 { get => Value; set => Value = value; }
        /// <summary>
        /// NumberFormat is ignored and numbers are shown in the current culture. Excel's Text shows
        /// the value as formatted.
        /// </summary>
        public dynamic Text => Read(c => c.Value is double d ? d.ToString(CultureInfo.CurrentCulture) : c.Value?.ToString() ?? "");
        /// <summary>
        /// A block gives an array of formats here. Excel gives one format, or null when the cells
        /// differ.
        /// </summary>
        public dynamic NumberFormat { get => Read(c => c.NumberFormat); set => Write((object)value, (c, v) => c.NumberFormat = v); }
        /// <summary>
        /// Reads give whatever was written, the name "Normal" by default, while Excel gives a Style
        /// object.
        /// </summary>
        public dynamic Style { get => Read(c => c.Style); set => Write((object)value, (c, v) => c.Style = v); }
        /// <summary>
        /// These properties, along with Font, Interior and Borders, live only on this Range object.
        /// A value set is not seen through another Range on the same cells, unlike Excel, where it
        /// changes the sheet.
        /// </summary>
        public dynamic WrapText { get; set; }
        public dynamic HorizontalAlignment { get; set; }
        public dynamic VerticalAlignment { get; set; }
        public dynamic ColumnWidth { get; set; } = 8.43;
        public dynamic RowHeight { get; set; } = 15.0;
        public dynamic Hidden { get; set; }
        public Font Font { get; } = new Font();
        public Interior Interior { get; } = new Interior();
        public Borders Borders { get; } = new Borders();

        /// <summary>
        /// Positions and sizes use a fixed 48 points per column and 15 per row, whatever widths or
        /// heights were set.
        /// </summary>
        public double Left => (C1 - 1) * 48.0;
        public double Top => (R1 - 1) * 15.0;
        public double Width => (C2 - C1 + 1) * 48.0;
        public double Height => (R2 - R1 + 1) * 15.0;

        public string get_Address(object RowAbsolute = null, object ColumnAbsolute = null, XlReferenceStyle ReferenceStyle = XlReferenceStyle.xlA1, object External = null, object RelativeTo = null)
        {
            bool ra = !(RowAbsolute is bool b1) || b1, ca = !(ColumnAbsolute is bool b2) || b2;
            Range rel = RelativeTo as Range;
            string One(int r, int c) => ReferenceStyle == XlReferenceStyle.xlR1C1
                ? (ra || rel == null ? "R" + r : r == rel.R1 ? "R" : "R[" + (r - rel.R1) + "]") + (ca || rel == null ? "C" + c : c == rel.C1 ? "C" : "C[" + (c - rel.C1) + "]")
                : (ca ? "$" : "") + Worksheet.ColName(c) + (ra ? "$" : "") + r;
            string s = One(R1, C1) + (Single ? "" : ":" + One(R2, C2));
            if (External is bool ext && ext)
            {
                string sheet = "[" + Worksheet.Parent.Name + "]" + Worksheet.Name;
                s = (sheet.IndexOfAny(" -+()".ToCharArray()) >= 0 ? "'" + sheet + "'" : sheet) + "!" + s;
            }
            return s;
        }

        /// <summary>The workbook name on this range; setting a string defines one.</summary>
        public dynamic Name
        {
            get
            {
                string me = get_Address(true, true, XlReferenceStyle.xlA1, true);
                foreach (Name n in Worksheet.Parent.Names)
                {
                    try { if (n.RefersToRange.get_Address(true, true, XlReferenceStyle.xlA1, true) == me) return n; }
                    catch (InvalidOperationException) { }
                }
                throw new InvalidOperationException("The range has no name.");
            }
            set
            {
                string sheet = Worksheet.Name.Contains(" ") ? "'" + Worksheet.Name + "'" : Worksheet.Name;
                Worksheet.Parent.Names.Add(value.ToString(), "=" + sheet + "!" + get_Address());
            }
        }

        public Comment Comment => Worksheet.Get(R1, C1)?.Comment;
        public Comment AddComment(object Text = null)
        {
            Cell cell = Worksheet.Get(R1, C1, true);
            if (cell.Comment != null) throw new InvalidOperationException("The cell has a comment already.");
            return cell.Comment = new Comment(new Range(Worksheet, R1, C1), Text?.ToString() ?? "");
        }
        public void ClearComments() { foreach (var (r, c) in CellsOf()) { Cell cell = Worksheet.Get(r, c); if (cell != null) cell.Comment = null; } }

        public void Clear()
        {
            foreach (var (r, c) in CellsOf()) Worksheet.CellMap.Remove((r, c));
            Application.OnSheetChange(this);
        }

        public FormatConditions FormatConditions => new FormatConditions(this);
        /// <summary>
        /// Across is ignored. In Excel, true merges each row separately.
        /// </summary>
        public void Merge(object Across = null) => Worksheet.Merged.Add((R1, C1, R2, C2));
        public void UnMerge() => Worksheet.Merged.RemoveAll(m => m.Item1 <= R2 && m.Item3 >= R1 && m.Item2 <= C2 && m.Item4 >= C1);
        /// <summary>
        /// No width or height changes here, and Calculate below evaluates nothing.
        /// </summary>
        public object AutoFit() => true;
        public object Group() { for (int r = R1; r <= R2; r++) Worksheet.GroupedRows.Add(r); return true; }
        public object Ungroup() { for (int r = R1; r <= R2; r++) Worksheet.GroupedRows.Remove(r); return true; }
        public object Select() { Application.Select(this); return true; }
        public object Calculate() => true;

        /// <summary>Copies values, formulas, formats and comments, as a user's copy and paste does.</summary>
        public object Copy(object Destination = null)
        {
            // Excel copies to the Clipboard when no Destination is given. This stub has no
            // clipboard, so Destination must be a Range.
            Range to = (Range)Destination;
            foreach (var (r, c) in CellsOf())
            {
                Cell from = Worksheet.Get(r, c);
                int tr = to.R1 + r - R1, tc = to.C1 + c - C1;
                to.Worksheet.CellMap.Remove((tr, tc));
                if (from == null) continue;
                Cell cell = to.Worksheet.Get(tr, tc, true);
                cell.Value = from.Value; cell.Formula = from.Formula; cell.NumberFormat = from.NumberFormat; cell.Style = from.Style;
                if (from.Comment != null) cell.Comment = new Comment(new Range(to.Worksheet, tr, tc), from.Comment.Text());
            }
            Application.OnSheetChange(to.Resize[R2 - R1 + 1, C2 - C1 + 1]);
            return true;
        }
    }

    public class Comment
    {
        private readonly string _text;
        internal Comment(Range parent, string text) { Parent = parent; _text = text; }
        public object Parent { get; }
        /// <summary>
        /// The arguments are ignored and the stored text is returned unchanged. In Excel, passing
        /// Text sets the comment's text.
        /// </summary>
        public string Text(object Text = null, object Start = null, object Overwrite = null) => _text;
        public void Delete() => ((Range)Parent).ClearComments();
    }

    public class Comments : IEnumerable
    {
        private readonly List<Comment> _list;
        internal Comments(List<Comment> list) { _list = list; }
        public int Count => _list.Count;
        public IEnumerator GetEnumerator() => _list.GetEnumerator();
    }

    public enum XlFormatConditionType { xlCellValue = 1, xlExpression = 2, xlTextString = 9 }
    public enum XlPattern { xlPatternGray25 = -4124, xlPatternSolid = 1 }
    public enum XlThemeColor { xlThemeColorDark1 = 1, xlThemeColorLight1, xlThemeColorDark2, xlThemeColorLight2, xlThemeColorAccent1, xlThemeColorAccent2, xlThemeColorAccent3, xlThemeColorAccent4, xlThemeColorAccent5, xlThemeColorAccent6 }
    public enum XlHAlign { xlHAlignCenter = -4108, xlHAlignLeft = -4131, xlHAlignRight = -4152, xlHAlignGeneral = 1, xlHAlignCenterAcrossSelection = 7 }
    public enum XlVAlign { xlVAlignCenter = -4108, xlVAlignTop = -4160, xlVAlignBottom = -4107 }
    public enum XlBordersIndex { xlDiagonalDown = 5, xlDiagonalUp = 6, xlEdgeLeft = 7, xlEdgeTop = 8, xlEdgeBottom = 9, xlEdgeRight = 10 }
    public enum XlLineStyle { xlContinuous = 1, xlLineStyleNone = -4142 }
    public enum XlBorderWeight { xlThin = 2, xlMedium = -4138, xlThick = 4 }

    /// <summary>Conditional formats are recorded on the sheet with the range they cover.</summary>
    public class FormatConditions
    {
        private readonly Range _r;
        internal FormatConditions(Range r) { _r = r; }
        /// <summary>
        /// Operator, Formula2 and TextOperator are ignored, and only Formula1, or String when
        /// Formula1 is null, is kept.
        /// </summary>
        public FormatCondition Add(XlFormatConditionType Type, object Operator = null, object Formula1 = null, object Formula2 = null, object String = null, object TextOperator = null)
        {
            var fc = new FormatCondition(_r, Type, (Formula1 ?? String)?.ToString());
            _r.Worksheet.Conditions.Add(fc);
            return fc;
        }
        public void Delete() => _r.Worksheet.Conditions.RemoveAll(f => f.Range.R1 >= _r.R1 && f.Range.R2 <= _r.R2 && f.Range.C1 >= _r.C1 && f.Range.C2 <= _r.C2);
    }

    public class FormatCondition
    {
        internal FormatCondition(Range r, XlFormatConditionType type, string formula) { Range = r; Type = type; Formula1 = formula; }
        internal Range Range { get; }
        public XlFormatConditionType Type { get; }
        public string Formula1 { get; }
        public Interior Interior { get; } = new Interior();
    }

    public class Style
    {
        internal Style(string name) { Name = name; }
        public string Name { get; }
        public Font Font { get; } = new Font();
        public Interior Interior { get; } = new Interior();
        public Borders Borders { get; } = new Borders();
        public dynamic HorizontalAlignment { get; set; }
        public dynamic VerticalAlignment { get; set; }
        public dynamic NumberFormat { get; set; }
        public override string ToString() => Name;
    }

    public class Font { public dynamic Bold { get; set; } public dynamic Color { get; set; } public dynamic ThemeColor { get; set; } public dynamic Size { get; set; } }
    public class Interior { public dynamic Color { get; set; } public dynamic ThemeColor { get; set; } public dynamic TintAndShade { get; set; } public dynamic Pattern { get; set; } public dynamic PatternThemeColor { get; set; } public dynamic PatternTintAndShade { get; set; } }
    public class Border { public dynamic LineStyle { get; set; } public dynamic Weight { get; set; } public dynamic Color { get; set; } }
    public class Borders : Border
    {
        private readonly Dictionary<XlBordersIndex, Border> _each = new Dictionary<XlBordersIndex, Border>();
        public dynamic ThemeColor { get; set; }
        public Border this[XlBordersIndex Index] => _each.TryGetValue(Index, out Border b) ? b : _each[Index] = new Border();
    }
}

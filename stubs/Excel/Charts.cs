// Stand-in for Excel's object model (Microsoft.Office.Interop.Excel): shapes, charts, series and
// axes recorded as plain objects. Nothing is drawn.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Office.Core;
using Excel = Microsoft.Office.Interop.Excel;

namespace Microsoft.Office.Interop.Excel
{
    public enum XlChartType { xlLine = 4, xlStockHLC = 88, xlStockOHLC = 89, xlStockVHLC = 90, xlStockVOHLC = 91 }
    public enum XlMarkerStyle { xlMarkerStyleNone = -4142 }
    public enum XlAxisType { xlCategory = 1, xlValue = 2 }
    public enum XlAxisGroup { xlPrimary = 1, xlSecondary = 2 }
    public enum XlCategoryType { xlCategoryScale = 2 }
    public enum XlDisplayUnit { xlThousands = -3, xlMillions = -6, xlThousandMillions = -9 }

    public class Shapes : IEnumerable
    {
        private readonly Worksheet _ws;
        private readonly List<Shape> _shapes = new List<Shape>();
        private int _next;
        internal Shapes(Worksheet ws) { _ws = ws; }

        public int Count => _shapes.Count;
        public IEnumerator GetEnumerator() => _shapes.ToList().GetEnumerator();
        public Shape Item(object Index) => _shapes.FirstOrDefault(s => s.Name == Index.ToString()) ?? throw new ArgumentException("No such shape: " + Index);

        public Shape AddChart(object XlChartType = null, object Left = null, object Top = null, object Width = null, object Height = null)
        {
            // Width and Height are ignored in this stub and the shape keeps no size; Excel sizes
            // the chart by them.
            var shape = new Shape(this, "Chart " + (++_next), Convert.ToDouble(Left ?? 0.0), Convert.ToDouble(Top ?? 0.0));
            shape.Chart.ChartType = XlChartType == null ? Excel.XlChartType.xlLine : (Excel.XlChartType)XlChartType;
            _shapes.Add(shape);
            return shape;
        }
        internal void Remove(Shape s) => _shapes.Remove(s);
    }

    public class Shape
    {
        private readonly Shapes _owner;
        internal Shape(Shapes owner, string name, double left, double top) { _owner = owner; Name = name; Left = left; Top = top; Chart = new Chart(); }
        public string Name { get; set; }
        public MsoShapeType Type => MsoShapeType.msoChart;
        public double Left { get; set; }
        public double Top { get; set; }
        public Chart Chart { get; }
        public void Delete() => _owner.Remove(this);
    }

    public class HasAxisAccessor
    {
        private readonly HashSet<(XlAxisType, XlAxisGroup)> _on = new HashSet<(XlAxisType, XlAxisGroup)>();
        public bool this[object Index1, object Index2 = null]
        {
            get => _on.Contains(((XlAxisType)Index1, (XlAxisGroup)(Index2 ?? XlAxisGroup.xlPrimary)));
            set { var k = ((XlAxisType)Index1, (XlAxisGroup)(Index2 ?? XlAxisGroup.xlPrimary)); if (value) _on.Add(k); else _on.Remove(k); }
        }
    }

    public class Chart
    {
        private readonly SeriesCollection _series = new SeriesCollection();
        private readonly Dictionary<(XlAxisType, XlAxisGroup), Axis> _axes = new Dictionary<(XlAxisType, XlAxisGroup), Axis>();
        public XlChartType ChartType { get; set; }
        public bool PlotVisibleOnly { get; set; } = true;
        public bool HasTitle { get; set; }
        public ChartTitle ChartTitle { get; } = new ChartTitle();
        public Legend Legend { get; } = new Legend();
        public HasAxisAccessor HasAxis { get; } = new HasAxisAccessor();
        public object Element { get; private set; }

        /// <summary>The collection, or one series by its 1-based index.</summary>
        public dynamic SeriesCollection(object Index = null) => Index == null ? (object)_series : _series.Item(Index);
        /// <summary>
        /// A missing Type gives the value axis in this stub, while Excel returns the Axes
        /// collection when Type is omitted.
        /// </summary>
        public Axis Axes(object Type = null, XlAxisGroup AxisGroup = XlAxisGroup.xlPrimary)
        {
            var k = ((XlAxisType)(Type ?? XlAxisType.xlValue), AxisGroup);
            return _axes.TryGetValue(k, out Axis a) ? a : _axes[k] = new Axis();
        }
        public void SetElement(MsoChartElementType Element) { this.Element = Element; HasTitle = true; }
    }

    public class ChartTitle { public string Caption { get; set; } public void Delete() => Caption = null; }
    public class Legend { public XlLegendPosition Position { get; set; } public bool Deleted { get; private set; } public void Delete() => Deleted = true; }
    public class TickLabels { public dynamic NumberFormat { get; set; } }

    public class Axis
    {
        public XlCategoryType CategoryType { get; set; }
        public XlTickLabelPosition TickLabelPosition { get; set; }
        public bool HasMajorGridlines { get; set; }
        public bool HasMinorGridlines { get; set; }
        public bool TickLabelSpacingIsAuto { get; set; }
        public int TickMarkSpacing { get; set; }
        public bool ReversePlotOrder { get; set; }
        /// <summary>Excel picks the unit from the plotted values; no values are plotted here.</summary>
        public double MajorUnit { get; set; }
        public XlDisplayUnit DisplayUnit { get; set; }
        public TickLabels TickLabels { get; } = new TickLabels();
    }

    public class SeriesCollection : IEnumerable
    {
        private readonly List<Series> _list = new List<Series>();
        public int Count => _list.Count;
        public IEnumerator GetEnumerator() => _list.ToList().GetEnumerator();
        public Series Item(object Index) => _list[Convert.ToInt32(Index) - 1];

        /// <summary>One series a column (xlColumns) or a row (xlRows) of the source.</summary>
        public Series NewSeries() { var s = new Series(this); _list.Add(s); return s; }
        /// <summary>
        /// SeriesLabels, CategoryLabels and Replace are ignored in this stub, so no series name or
        /// categories are taken from the source; Excel uses them to read names and categories from
        /// its first row or column.
        /// </summary>
        public SeriesCollection Add(object Source, XlRowCol Rowcol = XlRowCol.xlColumns, object SeriesLabels = null, object CategoryLabels = null, object Replace = null)
        {
            var src = (Range)Source;
            foreach (Range part in Rowcol == XlRowCol.xlColumns ? src.Columns : src.Rows)
                NewSeries().Values = "=" + part.Worksheet.Name + "!" + part.get_Address();
            return this;
        }
        internal void Remove(Series s) => _list.Remove(s);
    }

    public class LineFormat { public MsoTriState Visible { get; set; } public float Weight { get; set; } }
    public class ChartFormat { public LineFormat Line { get; } = new LineFormat(); }

    public class Series
    {
        private readonly SeriesCollection _owner;
        private string _formula;
        internal Series(SeriesCollection owner) { _owner = owner; }
        public dynamic Values { get; set; }
        public dynamic XValues { get; set; }
        public string Name { get; set; }
        public XlMarkerStyle MarkerStyle { get; set; }
        public bool Smooth { get; set; }
        public XlChartType ChartType { get; set; }
        public ChartFormat Format { get; } = new ChartFormat();
        public void Delete() => _owner.Remove(this);

        /// <summary>=SERIES(name,categories,values,order) with its A1 references in R1C1.</summary>
        public string FormulaR1C1
        {
            get => _formula ?? "=SERIES(" + R1C1(Name) + "," + R1C1(XValues as string) + "," + R1C1(Values as string) + ")";
            set => _formula = value;
        }

        private static string R1C1(string a1)
        {
            if (a1 == null) return "";
            return Regex.Replace(a1.TrimStart('='), @"\$?([A-Z]{1,3})\$?([0-9]+)", m =>
            {
                int col = 0;
                foreach (char ch in m.Groups[1].Value) col = col * 26 + ch - 'A' + 1;
                return "R" + m.Groups[2].Value + "C" + col;
            });
        }
    }
}

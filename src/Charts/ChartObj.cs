/*
 * Builds and maintains Excel chart shapes that plot a ChartTable's data inside a block of
 * worksheet cells, with a history cell directly below that block. CreateChart records the table's
 * size and series orientation and groups the table's rows. It then adds one or two line charts, or
 * one stock chart per symbol, each placed a whole chart width further right, and keeps every new
 * shape's name. When the table raises Resized, ResizeChartData rewrites the R1C1 ranges in those
 * charts' series formulas to the new period count. StoreXml and LoadXml save and restore the two
 * ranges and the shape names, and Remove deletes the shapes.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Text.RegularExpressions;
using Excel = Microsoft.Office.Interop.Excel;
using Office = Microsoft.Office.Core;

namespace VelneDex.Charts
{
    class ChartObj
    {
        public Excel.Range ChartArea { get; private set; }
        /// <summary>
        /// Cell in the first row after the chart area, in its first column; the copy constructor
        /// positions copies relative to it.
        /// </summary>
        public Excel.Range HistTabCell { get; private set; }

        private ChartTable _chartTable;
        private int _rowCount;
        private int _columnCount;
        /// <summary>
        /// Orientation passed to SeriesCollection.Add: columns for a horizontal table, rows
        /// otherwise.
        /// </summary>
        private Excel.XlRowCol _xlRowCol;
        /// <summary>
        /// Names of the chart shapes this object owns; Remove, ResizeChartData and StoreXml find
        /// shapes only through these names.
        /// </summary>
        private List<string> _chartNames = new List<string>();

        public ChartObj() {}
        public ChartObj(Excel.Range chartArea)
        {
            _chartNames = new List<string>();
            ChartArea = chartArea;

            Excel.Worksheet ws = chartArea.Worksheet;
            // A single cell is widened to a 15-row by 8-column block that starts at that cell, so
            // D5 becomes D5:K19.
            if (chartArea.Count == 1)
            {                
                Excel.Range cell0 = ws.Cells[chartArea.Row, chartArea.Column];
                Excel.Range cell1 = ws.Cells[chartArea.Row + 14, chartArea.Column + 7];
                ChartArea = ws.Range[cell0, cell1];
            }
            // For D5:K19 the history cell is D20.
            HistTabCell = ws.Cells[ChartArea.Row + ChartArea.Rows.Count, ChartArea.Column];
        }

        /// <summary>
        /// Copies another object's table settings; with an anchor, the copy is moved so that the
        /// anchor takes the place of the source's history cell.
        /// </summary>
        public ChartObj(ChartObj obj, ChartTable table=null, Excel.Range anchor=null)
        {
            _chartNames = new List<string>();
            _chartTable = table == null ? obj._chartTable : table;
            _rowCount = obj._rowCount;
            _columnCount = obj._columnCount;
            _xlRowCol = obj._xlRowCol;
            if (anchor == null)
            {
                ChartArea = obj.ChartArea;
                HistTabCell = obj.HistTabCell;
                _chartNames = new List<string>(obj._chartNames);
            }
            else
            {
                HistTabCell = anchor;
                // The area keeps the source's offset from its history cell: an area at rows 5 to
                // 19 over a history cell at row 20 gives nRow = -15, so the new area starts 15
                // rows above the anchor and keeps the same size.
                int nRow = obj.ChartArea.Row - obj.HistTabCell.Row;
                int nCol = obj.ChartArea.Column - obj.HistTabCell.Column;
                ChartArea = anchor.Offset[nRow, nCol].Resize[obj.ChartArea.Rows.Count, obj.ChartArea.Columns.Count];

                _chartNames = new List<string>();
                double nLeft = ChartArea.Left;
                double nTop = ChartArea.Top;
                double nRight = nLeft + ChartArea.Width;
                double nBottom = nTop + ChartArea.Height;
                // Shapes are claimed by position, not by name: a chart whose top-left corner lies
                // inside the new area, with left and top edges inclusive and right and bottom
                // edges exclusive, becomes owned by this copy.
                foreach (Excel.Shape shape in anchor.Worksheet.Shapes)
                {
                    if (shape.Type == Office.MsoShapeType.msoChart && 
                        shape.Top >= nTop && shape.Top < nBottom && shape.Left >= nLeft && shape.Left < nRight)
                    {
                        _chartNames.Add(shape.Name);
                    }
                }
            }
            // Without a table there is no Resized event to follow, so no handler is attached.
            if (_chartTable != null)
            {
                _chartTable.Resized += OnResized;
            }
        }

        public void Remove()
        {
            foreach (string name in _chartNames)
            {
                // Each deletion is guarded on its own, so a name that no longer resolves or fails
                // to delete does not stop the others; the list is cleared either way.
                try
                {
                    ChartArea.Worksheet.Shapes.Item(name).Delete();
                }
                catch { }
            }
            _chartNames.Clear();
        }

        public void CreateChart(ChartTable chartTable)
        {
            _chartTable = chartTable;
            _rowCount = chartTable.TotRows();
            _columnCount = chartTable.TotCols();
            _xlRowCol = _chartTable.IsHorz() ? Excel.XlRowCol.xlColumns : Excel.XlRowCol.xlRows;
            
            _chartTable.Resized += OnResized;

            // A performance table holds a second block of columns for the second chart, so
            // grouping runs to column 2 * _columnCount - 2, for example columns 0 to 10 when
            // _columnCount is 6.
            if (chartTable.ChartType == ChartTypeEnum.Performance)
            {
                _chartTable.GetCells(0, 0, -1, 2 * _columnCount - 2).Rows.Group();
            }
            else
            {
                _chartTable.GetCells(0, 0, -1, -1).Rows.Group();
            }

            switch (chartTable.ChartType)
            {
                case ChartTypeEnum.Line:
                    CreateLineChart();
                    break;
                // Performance draws the data chart and, one chart width to the right, a second
                // chart from the columns shifted by _columnCount - 1, with a percent value axis.
                case ChartTypeEnum.Performance:
                    CreateLineChart();
                    CreateLineChart(1);
                    break;
                case ChartTypeEnum.Bar:
                    CreateStockChart(Excel.XlChartType.xlStockHLC, true);
                    break;
                case ChartTypeEnum.Candlestick:
                    CreateStockChart(Excel.XlChartType.xlStockOHLC, false);
                    break;
                case ChartTypeEnum.Bar_Study:
                    CreateStockChart(Excel.XlChartType.xlStockVHLC, true);
                    break;
                case ChartTypeEnum.Candlestick_Study:
                    CreateStockChart(Excel.XlChartType.xlStockVOHLC, false);
                    break;
            }
        }

        private void CreateLineChart(int offset = 0)
        {
            dynamic left = ChartArea.Left + ChartArea.Width * offset;
            Excel.Shape shape = ChartArea.Worksheet.Shapes.AddChart(Excel.XlChartType.xlLine, left, ChartArea.Top, ChartArea.Width, ChartArea.Height);
            Excel.Chart chart = shape.Chart;
            chart.PlotVisibleOnly = false;
            chart.Legend.Position = Excel.XlLegendPosition.xlLegendPositionTop;
            _chartNames.Add(shape.Name);

            int[] columnMap = GetColumnMap();
            // With shift = (_columnCount - 1) * offset, the series cover columns 1 + shift to the
            // field count + shift; with 5 fields and _columnCount 6, offset 0 uses columns 1 to 5
            // and offset 1 uses columns 6 to 10.
            Excel.SeriesCollection seriesCollection = GetSeriesCollection(chart, 1 + (_columnCount - 1) * offset, columnMap.Length + (_columnCount - 1) * offset);
            Excel.Series series = null;
            string firstDateForCell = null;
            for (int nIx = 0; nIx < columnMap.Length; nIx++)
            {
                int nCol = columnMap[nIx] + (_columnCount - 1) * offset;
                series = seriesCollection.Item(nIx + 1);
                // Values start at table row 3; rows 0 to 2 hold labels used for names and titles.
                series.Values = _chartTable.GetLongAddress(3, nCol, true, true) + ":" + _chartTable.GetAddress(-1, nCol, true, true);
                series.MarkerStyle = Excel.XlMarkerStyle.xlMarkerStyleNone;
                series.Smooth = true;
                
                // The row-0 address is carried across iterations, so a column with an empty row-0
                // cell inherits the last non-empty one seen before it.
                if (_chartTable.GetCell(0, nCol).Value != null)
                {
                    firstDateForCell = _chartTable.GetLongAddress(0, nCol, true, true);
                }
                // A Close column is named by that remembered row-0 cell when there is one; every
                // other column is named by its row-2 header cell.
                if (((string)_chartTable.GetCell(2, nCol).Value).Equals("Close", StringComparison.InvariantCultureIgnoreCase) && firstDateForCell != null)
                {
                    series.Name = firstDateForCell;
                }
                else
                {
                    series.Name = _chartTable.GetLongAddress(2, nCol, true, true);
                }
            }

            // Categories come from column 0 and are assigned once, on the last series of the loop.
            string strX = _chartTable.GetLongAddress(3, 0, true, true) + ":" + _chartTable.GetAddress(-1, 0, true, true);
            series.XValues = strX;

            PrepXAxis(chart.Axes(Excel.XlAxisType.xlCategory, Excel.XlAxisGroup.xlPrimary));
            // offset > 0 marks the second performance chart, whose values get a percent format.
            PrepYAxis(chart.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlPrimary), isPercent: offset > 0);
            if (chart.HasTitle)
            {
                chart.ChartTitle.Delete();
            }
        }

        private void CreateStockChart(Excel.XlChartType xlChartType, bool showLine)
        {
            List<PxSym> symList = _chartTable.m_data.m_Syms;
            // The two volume stock types also need their secondary value axis prepared further
            // down.
            bool isVolStudy = (xlChartType == Excel.XlChartType.xlStockVHLC || xlChartType == Excel.XlChartType.xlStockVOHLC);
            int symbolIx = 0;
            int fieldCount = 0;
            int fieldIx = 0;
            string fieldName;
            foreach (PxSym sym in symList)
            {
                fieldCount = sym.FieldCnt();
                // GetLineChart receives the column offset of the symbol's first field as its
                // fieldIx and the count of symbols before it as its symbolIx.
                Excel.Chart chart = GetLineChart(fieldIx, fieldCount, symbolIx, isVolStudy); //create a lineChart to format the columns and axes first
                // The chart has its series pointed at this symbol's columns by GetLineChart before
                // the type switch.
                chart.ChartType = xlChartType;
                if (showLine)
                {
                    // For HLC and VHLC, which have no open series, the last series, the symbol's
                    // final field, gets a visible 1-point line.
                    Excel.Series series = chart.SeriesCollection(fieldCount);
                    series.Format.Line.Visible = Microsoft.Office.Core.MsoTriState.msoTrue;
                    series.Format.Line.Weight = 1;
                }
                // Row 2 of the symbol's first field column holds its header; when a volume study's
                // first field is neither volume nor a lag of it, series 1 is redrawn as a smoothed
                // line.
                fieldName = _chartTable.GetCell(2, fieldIx + 1).Text;
                if (isVolStudy && fieldName != "Volume" && !fieldName.StartsWith("LAG(Volume("))
                {
                    Excel.Series series = chart.SeriesCollection(1);
                    series.ChartType = Excel.XlChartType.xlLine;
                    series.Smooth = true;
                }

                Excel.Axis axis = chart.Axes(Excel.XlAxisType.xlCategory, Excel.XlAxisGroup.xlPrimary);
                PrepXAxis(axis);
                PrepYAxis(chart.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlPrimary));
                if (isVolStudy)
                {
                    PrepYAxis(chart.Axes(Excel.XlAxisType.xlValue, Excel.XlAxisGroup.xlSecondary));
                    chart.HasAxis[Excel.XlAxisType.xlCategory, Excel.XlAxisGroup.xlSecondary] = true; // show this axis to set its plot order
                    Excel.Axis axis2 = chart.Axes(Excel.XlAxisType.xlCategory, Excel.XlAxisGroup.xlSecondary); // match the primary axis order
                    axis2.ReversePlotOrder = axis.ReversePlotOrder;
                    chart.HasAxis[Excel.XlAxisType.xlCategory, Excel.XlAxisGroup.xlSecondary] = false; // and hide it again
                }
                // fieldIx moves past all field columns of this symbol. symbolIx counts symbols and
                // is used as the horizontal slot for the chart.
                fieldIx += fieldCount;
                symbolIx += 1;
            }
        }

        /// <summary>
        /// Adds one chart for a symbol, placed symbolIx chart widths to the right, with the legend
        /// removed and the series covering only that symbol's fields.
        /// </summary>
        private Excel.Chart GetLineChart(int fieldIx, int fieldCount, int symbolIx, bool dualScale)
        {
            dynamic left = ChartArea.Left + ChartArea.Width * symbolIx;
            Excel.Shape shape = ChartArea.Worksheet.Shapes.AddChart(Excel.XlChartType.xlLine, left, ChartArea.Top, ChartArea.Width, ChartArea.Height);
            Excel.Chart chart = shape.Chart;
            chart.PlotVisibleOnly = false;
            chart.Legend.Delete();
            _chartNames.Add(shape.Name);

            Excel.SeriesCollection seriesCollection = GetSeriesCollection(chart, 1, fieldCount); // 1 cuz column 0 is dates
            Excel.Series series = null;
            for (int nIx = fieldIx; nIx < (fieldIx + fieldCount); nIx++)
            {
                // The collection is always built from columns 1 to fieldCount and then repointed:
                // for a symbol with fieldIx 4 and 4 fields, series 1 to 4 take columns 5 to 8.
                series = seriesCollection.Item(nIx - fieldIx + 1);
                series.Values = _chartTable.GetLongAddress(3, nIx + 1, true, true) + ":" + _chartTable.GetAddress(-1, nIx + 1, true, true);
                series.MarkerStyle = Excel.XlMarkerStyle.xlMarkerStyleNone;
                series.Smooth = true;
            }

            string strX = _chartTable.GetLongAddress(3, 0, true, true) + ":" + _chartTable.GetAddress(-1, 0, true, true);
            series.XValues = strX;
            // With a dual scale the first series is given the dates as well as the last one.
            if (dualScale)
            {
                chart.SeriesCollection(1).XValues = strX;
            }

            chart.SetElement(Office.MsoChartElementType.msoElementChartTitleAboveChart);
            chart.HasTitle = true;
            // The caption is set to the row-1 address of the symbol's first field column.
            chart.ChartTitle.Caption = _chartTable.GetLongAddress(1, 1 + fieldIx, true, true);
            return chart;
        }

        private void PrepXAxis(Excel.Axis axis)
        {
            axis.CategoryType = Excel.XlCategoryType.xlCategoryScale;
            axis.TickLabelPosition = Excel.XlTickLabelPosition.xlTickLabelPositionLow;
            axis.HasMajorGridlines = true;
            axis.HasMinorGridlines = true;
            axis.TickLabelSpacingIsAuto = true;
            // Aims at about 20 tick marks: 250 rows give 12.5, which Math.Round's default
            // round-to-even turns into 12, and 10 rows or fewer round to 0 and are raised to 1.
            axis.TickMarkSpacing = Math.Max(1, (int)Math.Round((double)_rowCount / 20));

            bool reversePlotOrder = _chartTable.m_interval.m_bNewest;
            // For a fixed range the date list decides: descending dates, or a first date equal to
            // the last, reverse the axis; otherwise the interval's newest flag decides.
            if (_chartTable.m_interval.m_RangeSelection == RangeEnum.FixedRange)
            {
                reversePlotOrder = _chartTable.m_interval.m_dDateList.First() >= _chartTable.m_interval.m_dDateList.Last();
            }
            axis.ReversePlotOrder = reversePlotOrder;
        }

        private void PrepYAxis(Excel.Axis axis, bool isPercent=false)
        {
            // Display units use strict thresholds on the raw major unit: 2,000,000 switches to
            // millions, while exactly 1000 gets no display unit.
            if (axis.MajorUnit > 1000000000)
            {
                axis.DisplayUnit = Excel.XlDisplayUnit.xlThousandMillions;
            }
            else if (axis.MajorUnit > 1000000)
            {
                axis.DisplayUnit = Excel.XlDisplayUnit.xlMillions;
            }
            else if (axis.MajorUnit > 1000)
            {
                axis.DisplayUnit = Excel.XlDisplayUnit.xlThousands;
            }

            // Decimals are also chosen from the unscaled major unit, so the 2,000,000 case gets
            // "0", a major unit of 0.5 gets "0.00", and zero or less leaves the format unchanged.
            if (isPercent)
            {
                axis.TickLabels.NumberFormat = "0.00%";
            }
            else if (axis.MajorUnit > 10)
            {
                axis.TickLabels.NumberFormat = "0";
            }
            else if (axis.MajorUnit > 1)
            {
                axis.TickLabels.NumberFormat = "0.0";
            }
            else if (axis.MajorUnit > 0.1)
            {
                axis.TickLabels.NumberFormat = "0.00";
            }
            else if (axis.MajorUnit > 0)
            {
                axis.TickLabels.NumberFormat = "0.000";
            }
        }

        /// <summary>
        /// Removes the series the new chart starts with, then adds series from the row-3 cells
        /// between column1 and column2 in the _xlRowCol orientation, without names or categories
        /// from the range; callers then overwrite Values, Name and XValues.
        /// </summary>
        private Excel.SeriesCollection GetSeriesCollection(Excel.Chart chart, int column1, int column2)
        {
            dynamic seriesCollection = chart.SeriesCollection();
            foreach(var item in seriesCollection)
            {
                ((Excel.Series)item).Delete();
            }

            // The formulas are read before the cells are set to 0 for the Add and are written back
            // right after it, so the table's content ends as it began.
            var formulas = _chartTable.GetCells(3, column1, 3, column2).Formula; //necessary for some unknown strange excel reason
            _chartTable.GetCells(3, column1, 3, column2).Value = 0;
            seriesCollection.Add(_chartTable.GetCells(3, column1, 3, column2), _xlRowCol, false, false, false);
            _chartTable.GetCells(3, column1, 3, column2).Formula = formulas;
            return seriesCollection;
        }

        /// <summary>
        /// Numbers every field of every symbol consecutively from column 1, since column 0 holds
        /// dates: field counts 3 and 2 give [1, 2, 3, 4, 5].
        /// </summary>
        private int[] GetColumnMap()
        {
            List<PxSym> symList = _chartTable.m_data.m_Syms;
            List<int> columns = new List<int>();
            int column = 1;
            int fldCnt = 0;

            foreach (PxSym sym in symList)
            {
                fldCnt = sym.FieldCnt();
                for (int nField = 0; nField < fldCnt; nField++)
                {
                    columns.Add(column++);
                }
            }

            return columns.ToArray();
        }

        /// <summary>
        /// Handler for the table's Resized event; nOldSize is the period count the series ranges
        /// were built with.
        /// </summary>
        internal void OnResized(int nOldSize)
        {
            ResizeChartData(_chartTable, nOldSize);
        }

        internal void ResizeChartData(ChartTable table, int nOldSize)
        {
            // A performance table is rebuilt from the old size before the regrouping and the
            // formula rewrite.
            if (table.ChartType == ChartTypeEnum.Performance)
            {
                table.CreatePerformanceTable(nOldSize);
            }
            if (table.Layout.StartsWith("H"))
            {
                dynamic range;
                if (table.ChartType == ChartTypeEnum.Performance)
                {
                    range = table.GetCells(0, 0, -1, 2 * table.TotCols() - 2).Rows;
                }
                else
                {
                    range = table.GetCells(0, 0, -1, -1).Rows;
                }
                // Ungrouping and then grouping again makes the row outline cover the table's new
                // extent.
                range.Ungroup();
                range.Group();
            }

            // Matches R1C1 range references such as R4C2:R103C2 inside each series formula.
            Regex rowColRx = new Regex(@"R(\d+)C(\d+):R(\d+)C(\d+)");
            // Only ranges whose length equals nOldSize are resized, to the interval's current
            // period count.
            RowColumnReplacer replacer = new RowColumnReplacer(nOldSize, table.m_interval.m_nPeriods, table.Layout.StartsWith("H"));
            Excel.Shape shape;
            Excel.Chart chart;
            Excel.Series series;
            string formula;

            foreach (var shapeItem in this.ChartArea.Worksheet.Shapes)
            {
                shape = (Excel.Shape)shapeItem;
                // Charts not recorded in _chartNames keep their formulas.
                if (_chartNames.Contains(shape.Name))
                {
                    chart = shape.Chart;
                    if (chart != null)
                    {
                        foreach (dynamic seriesItem in chart.SeriesCollection())
                        {
                            series = (Excel.Series)seriesItem;
                            formula = rowColRx.Replace(series.FormulaR1C1, new MatchEvaluator(replacer.Replacer));
                            // Assigning only on change leaves formulas without a resized range
                            // untouched.
                            if (formula != series.FormulaR1C1)
                            {
                                series.FormulaR1C1 = formula;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the ChartObj element written by StoreXml; the addresses carry the sheet name and
        /// are resolved through the application. Names are appended to the current list, and the
        /// table, counts and orientation are not restored here.
        /// </summary>
        public void LoadXml(XmlNode root)
        {
            XmlNode node = root["ChartObj"];
            ChartArea = AppX.GetApp().Range[node["ChartArea"].InnerText];
            HistTabCell = AppX.GetApp().Range[node["HistTabCell"].InnerText];
            foreach (XmlNode item in root["ChartObj"].SelectNodes("ChartName"))
            {
                _chartNames.Add(item.InnerText);
            }
        }

        public void StoreXml(XmlNode root)
        {
            XmlNode xn = XmlX.InsTag(root, "ChartObj");
            // The chart area is stored with the history cell's sheet name, so both are assumed to
            // be on the same sheet. The name is quoted, as a name with a space must be.
            string worksheetName = "'" + this.HistTabCell.Worksheet.Name + @"'!";
            XmlX.InsVal(xn, "ChartArea", worksheetName + this.ChartArea.get_Address(true, true));
            XmlX.InsVal(xn, "HistTabCell", worksheetName + this.HistTabCell.get_Address(true, true));
            // One ChartName element per owned shape, the form LoadXml selects.
            foreach (string name in _chartNames)
            {
                XmlX.InsVal(xn, "ChartName", name);
            }
        }

        /// <summary>
        /// Rewrites one R1C1 range so that a run of m_nFrom cells along the data direction becomes
        /// m_nTo cells long, keeping its starting cell.
        /// </summary>
        protected class RowColumnReplacer
        {
            private int m_nFrom;
            private int m_nTo;
            private bool m_bHorizontalLayout;
            internal RowColumnReplacer(int nFrom, int nTo, bool bHorizontalLayout)
            {
                m_nFrom = nFrom;
                m_nTo = nTo;
                m_bHorizontalLayout = bHorizontalLayout;
            }
            internal string Replacer(Match m)
            {
                string val = m.Groups[0].Value;
                int row1 = Int32.Parse(m.Groups[1].Value);
                int col1 = Int32.Parse(m.Groups[2].Value);
                int row2 = Int32.Parse(m.Groups[3].Value);
                int col2 = Int32.Parse(m.Groups[4].Value);

                // Horizontal layout runs data down the rows: R4C2:R103C2, with 100 old and 250 new
                // periods, becomes R4C2:R253C2.
                if (m_bHorizontalLayout && (row2 - row1 + 1) == m_nFrom)
                {
                    val = $"R{row1}C{col1}:R{row1 + m_nTo - 1}C{col2}";
                }
                else if (!m_bHorizontalLayout && (col2 - col1 + 1) == m_nFrom)
                {
                    val = $"R{row1}C{col1}:R{row2}C{col1 + m_nTo - 1}";
                }
                // A range of any other length is returned unchanged.
                return val;
            }
        }
    }
}

using System;
using System.Xml;
using VelneDex.UserSettings;
using Excel = Microsoft.Office.Interop.Excel;

namespace VelneDex.Charts
{
    /// <summary>
    /// A history table with charts over it: the ChartObj holds the chart area above the table
    /// and the charts drawn from it; a performance chart also gets a %-change block to the right.
    /// </summary>
    class ChartTable : TableHistory
    {
        internal static new string StaticTypeName = "VelneDex.ChartTable";

        internal ChartTypeEnum ChartType;
        private ChartObj m_chartObj;

        /// <summary>
        /// A table rebuilt from its control cell has no chart object yet: its area is the cell 15
        /// rows above the anchor, from which ChartObj grows the area down to the table.
        /// </summary>
        internal Excel.Range ChartArea => m_chartObj?.ChartArea ?? m_anchor?.XlRange()?.Offset[-15, 0];

        internal ChartTable()
        {
        }

        internal ChartTable(string sComp, string sItvl)
            : base(sComp, sItvl)
        {
        }

        internal ChartTable(ChartObj chartObj, Excel.Range tableAnchor)
            : base(tableAnchor, 1, null)
        {
            m_chartObj = chartObj;
        }

        internal override string TypeName()
        {
            return StaticTypeName;
        }

        internal override void Copy(TableObj obj, Excel.Range newrange = null)
        {
            base.Copy(obj, newrange);
            if (obj is ChartTable chTable && m_anchor != null)
            {
                ChartType = chTable.ChartType;
                if (chTable.m_chartObj != null)
                    m_chartObj = new ChartObj(chTable.m_chartObj, this, newrange == null ? null : m_anchor.XlRange());
            }
        }

        internal override TableObj Clone(Excel.Range range = null)
        {
            ChartTable newChart = new ChartTable();
            newChart.Copy(this, range);
            if (newChart.m_anchor == null)
                newChart = null;
            return newChart;
        }

        /// <summary>
        /// Removes the charts and the performance block, then the table itself.
        /// </summary>
        internal override int Remove()
        {
            m_chartObj?.Remove();
            if (ChartType == ChartTypeEnum.Performance && GetCell(0, 0) != null)
                ClearRng(GetCells(0, TotCols(), -1, 2 * TotCols() - 2));
            return base.Remove();
        }

        /// <summary>
        /// Writes each data column's change from the oldest row as a percentage, one column per
        /// data column to the right of the table. Rows before nOldSize are already written.
        /// </summary>
        internal void CreatePerformanceTable(int nOldSize)
        {
            int nCols = TotCols();
            int nFirst = m_nDesc + 2;
            int nOldest = m_interval.m_bNewest ? nFirst + m_interval.m_nPeriods - 1 : nFirst;
            for (int c = 1; c < nCols; c++)
            {
                int pc = c + nCols - 1;
                if (nOldSize == 0)
                {
                    for (int r = 0; r < nFirst; r++)
                        GetCell(r, pc).Formula = "=" + GetAddress(r, c, false, false);
                    PxStyles.Apply(PxStyleEnum.Title, GetCells(0, pc, nFirst - 1, pc));
                }
                string sBase = GetAddress(nOldest, c, true, false);
                for (int r = nFirst + nOldSize; r < nFirst + m_interval.m_nPeriods; r++)
                {
                    Excel.Range cell = GetCell(r, pc);
                    cell.Formula = FormatFormula("=IFERROR({0}/{1}-1,``)", GetAddress(r, c, false, false), sBase);
                    cell.NumberFormat = "0.00%";
                }
            }
        }

        internal override void LoadXml(XmlNode node)
        {
            base.LoadXml(node);
            string sType = null;
            XmlX.GetVal(node, "ChartType", ref sType);
            Enum.TryParse(sType, out ChartType);
            if (node["ChartObj"] != null)
            {
                ChartObj chObj = new ChartObj();
                chObj.LoadXml(node);
                m_chartObj = new ChartObj(chObj, this);
            }
        }

        internal override void StoreXml(XmlNode node)
        {
            base.StoreXml(node);
            XmlX.InsVal(node, "ChartType", ChartType);
            m_chartObj?.StoreXml(node);
        }
    }
}

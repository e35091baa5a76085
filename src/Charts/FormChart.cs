/*
 * Extends the history dialog with a chart type picker: a drop-down filled from the enum's names
 * goes into the options panel, and ChartType reads and writes it by index.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace VelneDex.Charts
{
    /// <summary>
    /// The chart dialog: the history dialog with the chart type.
    /// </summary>
    internal class FormChart : FormHistory
    {
        private ComboBox m_comboChartType;

        internal FormChart() : base(true, "Chart", "Chart")
        {
            m_comboChartType = new ComboBox { Name = "m_comboChartType", DropDownStyle = ComboBoxStyle.DropDownList, Location = new Point(10, 20), Size = new Size(130, 21) };
            m_comboChartType.Items.AddRange(Array.ConvertAll(Enum.GetNames(typeof(ChartTypeEnum)), n => (object)n));
            m_comboChartType.SelectedIndex = 0;
            GroupBox group = new GroupBox { Name = "m_groupChartType", Text = "Chart Type", Size = new Size(150, 55) };
            group.Controls.Add(m_comboChartType);
            m_panelOptions.Controls.Add(group);
        }

        /// <summary>
        /// The index stands for the enum value, which holds only while the enum's values run 0, 1,
        /// 2 in name order; a value outside the list makes the setter throw.
        /// </summary>
        internal ChartTypeEnum ChartType {
            get { return (ChartTypeEnum)m_comboChartType.SelectedIndex; }
            set { m_comboChartType.SelectedIndex = (int)value; }
        }
    }
}

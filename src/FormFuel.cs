/*
 * Adapts the quote dialog for fuel tables: it hides the layout group, sets the field list defaults
 * and adds a By Type check box, kept in the registry as 0 or 1 after the base settings.
 */
using System.Drawing;
using System.Windows.Forms;

namespace VelneDex
{
    /// <summary>
    /// The fuel (rack) table dialog: a quote dialog whose table has a fixed layout, with the
    /// table's ByType setting.
    /// </summary>
    internal class FormFuel : FormQuote
    {
        private CheckBox m_checkByType;

        internal FormFuel() : base("Fuel", "Fuel")
        {
            m_groupLayout.Visible = false;
            m_fidList.Defaults = new[] { "ProductName", "EffectiveDate", "Last", "Change" };
            m_checkByType = new CheckBox { Name = "m_checkByType", Text = "By Type", Size = new Size(100, 24) };
            m_panelOptions.Controls.Add(m_checkByType);
        }

        internal int ByType {
            get { return m_checkByType.Checked ? 1 : 0; }
            // Any nonzero value checks the box, so a stored 5 reads back as 1.
            set { m_checkByType.Checked = value != 0; }
        }

        internal override void LoadFromReg()
        {
            base.LoadFromReg();
            // The box's current state is the fallback when the registry holds no ByType value.
            ByType = m_regUser.GetInt(m_strRegKey, "ByType", ByType);
        }

        internal override void SaveToReg()
        {
            base.SaveToReg();
            m_regUser.SetVal(m_strRegKey, "ByType", ByType);
        }
    }
}

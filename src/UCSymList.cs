/*
 * Wraps a VirtualListView that shows each chosen symbol as a SymListItem row, with only the Symbol
 * and Description columns visible. Setting Symbols replaces every row and clears the undo history.
 * Getting it returns clones that carry only the fields not dimmed. Add appends rows either
 * straight into Data or through the list view's undoable CAdd. The key handler maps Ctrl+A, Z, Y,
 * Ctrl+Up/Down and Delete onto the list view's selection, undo stacks and move and delete actions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using VelneDex.Utils;

namespace VelneDex
{
    /**
     * @class UCSymList
     * @brief the chosen symbols, one SymListItem a row, with
     *        keys for moving, deleting and undoing
     */
    internal class UCSymList : UserControl
    {
        private GroupBox groupBox1;
        private VirtualListView m_listView;

        public UCSymList()
        {
            InitializeComponent();

            // Setting HeaderStrings disables every column, so the two wanted columns are enabled
            // afterwards. EnabledColumns returns a copy, so the edited list must be assigned back
            // to rebuild the columns.
            m_listView.HeaderStrings = SymListItem.Labels.ToList();
            List<bool> enabled_columns = m_listView.EnabledColumns;
            enabled_columns[(int)SymListItem.Index.Symbol] = true;
            enabled_columns[(int)SymListItem.Index.Description] = true;
            m_listView.EnabledColumns = enabled_columns;
            // Columns holds only the enabled headers, in header order, so these two widths apply
            // to the two enabled columns.
            m_listView.Columns[0].Width = 100;
            m_listView.Columns[1].Width = 200;
        }

        /// <summary>
        /// Raised when the user selects other rows.
        /// </summary>
        internal event EventHandler SelectionChanged;

        /// <summary>
        /// Builds a fresh list on each call; the cast throws if any row in Data is not a
        /// SymListItem.
        /// </summary>
        internal List<SymListItem> Items {
            get {
                return m_listView.Data.Cast<SymListItem>().ToList();
            }
        }

        /// <summary>
        /// Selection is sorted ascending, so the items come in row order, not in the order they
        /// were clicked.
        /// </summary>
        internal List<SymListItem> SelectedItems {
            get {
                return m_listView.Selection.Select(i => (SymListItem)m_listView.Data[i]).ToList();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal List<PxSym> Symbols {
            get {
                // Copies, each with its row's fields that are not dimmed.
                return Items.Select(sli => {
                    // The field list is replaced on the clone, not on the row's stored symbol.
                    PxSym sym = sli.m_Baggage.Clone();
                    sym.m_Fields = sli.m_Fields.Where(f => !f.m_bDim).Select(f => f.m_Baggage).ToList();
                    return sym;
                }).ToList();
            }
            set {
                m_listView.Data.Clear();
                // The history is cleared because its actions refer to rows that are no longer in
                // Data; the new rows are then added without undo.
                m_listView.ResetUndo();
                Add(value, false);
            }
        }

        /// <summary>
        /// Appends the symbols, each row with the symbol's fields; with bUndoable each one can be taken back with Ctrl+Z.
        /// </summary>
        internal void Add(List<PxSym> syms, bool bUndoable)
        {
            foreach (PxSym sym in syms) {
                SymListItem item = new SymListItem(sym);
                item.m_Fields = sym.m_Fields.Select(f => new UCFidList.FidListItem(f)).ToList();
                if (bUndoable) {
                    // Each symbol is its own action and selects its row, so undoing a three-symbol
                    // add takes three Ctrl+Z.
                    m_listView.Do(new VirtualListView.CAdd(item));
                }
                else {
                    m_listView.Data.Add(item);
                }
            }
            // Needed for the direct path, where rows go straight into Data and the virtual size
            // would otherwise stay at the old count.
            m_listView.VirtualListSize = m_listView.Data.Count;
            m_listView.Invalidate();
        }

        private void ProcessKeyDown(object sender, KeyEventArgs e)
        {
            bool bCtrl = (e.Modifiers & Keys.Control) != 0;
            // Marked handled first and reset only in the final branch, so a recognised key does
            // not also reach the list view's default handling.
            e.Handled = true;
            if (bCtrl && e.KeyCode == Keys.A) {
                m_listView.SelectAll();
            }
            else if (bCtrl && e.KeyCode == Keys.Z) {
                m_listView.Undo();
            }
            else if (bCtrl && e.KeyCode == Keys.Y) {
                m_listView.Redo();
            }
            else if (bCtrl && e.KeyCode == Keys.Up && m_listView.OkToMoveUp) {
                m_listView.Do(new VirtualListView.CMove(-1));
            }
            else if (bCtrl && e.KeyCode == Keys.Down && m_listView.OkToMoveDown) {
                m_listView.Do(new VirtualListView.CMove(+1));
            }
            else if (e.KeyCode == Keys.Delete && m_listView.OkToDelete) {
                // Delete needs no Ctrl; it is refused when AllowClear is false and every row is
                // selected.
                m_listView.Do(new VirtualListView.CDelete());
            }
            else {
                e.Handled = false;
            }
        }

        private void InitializeComponent()
        {
            groupBox1 = new GroupBox();
            m_listView = new VirtualListView();
            groupBox1.SuspendLayout();
            SuspendLayout();
            //
            // m_listView
            //
            m_listView.Dock = DockStyle.Fill;
            m_listView.FullRowSelect = true;
            m_listView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            m_listView.HideSelection = false;
            m_listView.Name = "m_listView";
            m_listView.TabIndex = 0;
            m_listView.UseCompatibleStateImageBehavior = false;
            m_listView.View = View.Details;
            m_listView.KeyDown += new KeyEventHandler(ProcessKeyDown);
            m_listView.SelectedIndexChanged += (s, e) => SelectionChanged?.Invoke(this, e);
            m_listView.VirtualItemsSelectionRangeChanged += (s, e) => SelectionChanged?.Invoke(this, e);
            //
            // groupBox1
            //
            groupBox1.Controls.Add(m_listView);
            groupBox1.Dock = DockStyle.Fill;
            groupBox1.Name = "groupBox1";
            groupBox1.TabStop = false;
            groupBox1.Text = "Symbols (Del deletes, Ctrl+Up/Down moves, Ctrl+Z undoes)";
            //
            // UCSymList
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(groupBox1);
            MinimumSize = new Size(200, 120);
            Name = "UCSymList";
            Padding = new Padding(3);
            Size = new Size(320, 190);
            groupBox1.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}

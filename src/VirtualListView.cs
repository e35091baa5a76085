/*
 * Runs a ListView in virtual mode over Data, a list of rows that each supply one string per
 * header. Only the enabled headers become columns, and OnRetrieveVirtualItem picks each row's
 * matching strings when the control asks for them. Undoable changes go through Do with an action
 * object (CAdd, CMove or CDelete). The action edits Data, then calls ShowRows to resize the
 * virtual list, reselect and repaint. Undo and Redo move actions between the two stacks and replay
 * Undo or Do on the same object, so each action must be able to run Do again after its Undo.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace VelneDex
{
    /**
     * @class VirtualListView
     * @brief ListView in virtual mode over a list of rows that give their own strings,
     *        with undoable add, move and delete
     */
    internal class VirtualListView : ListView
    {
        /// <summary>
        /// A row: one string per header.
        /// </summary>
        internal interface IStrings
        {
            string[] Strings { get; }
        }

        /// <summary>
        /// A row that may be shown dimmed.
        /// </summary>
        internal interface IDimmable
        {
            bool Dim { get; set; }
        }

        /// <summary>
        /// A change of the rows that can be undone.
        /// </summary>
        internal interface IListViewAction
        {
            void Do(VirtualListView lv);
            void Undo(VirtualListView lv);
        }

        private List<string> m_Headers = new List<string>();
        private List<bool> m_Enabled = new List<bool>();
        /// <summary>
        /// Actions keep what they captured on their first Do, so a redone action repeats exactly
        /// the same change.
        /// </summary>
        private readonly Stack<IListViewAction> m_Undo = new Stack<IListViewAction>();
        private readonly Stack<IListViewAction> m_Redo = new Stack<IListViewAction>();

        /// <summary>
        /// Callers may also change Data directly; VirtualListSize must then be set to Data.Count,
        /// since the control asks only for indexes below it.
        /// </summary>
        internal List<IStrings> Data { get; } = new List<IStrings>();

        /// <summary>
        /// When false, a delete may not take the last rows away.
        /// </summary>
        internal bool AllowClear { get; set; } = true;
        /// <summary>
        /// When false, OkToMoveUp and OkToMoveDown report false.
        /// </summary>
        internal bool AllowMove { get; set; } = true;

        internal VirtualListView()
        {
            // In virtual mode the ListView holds no items of its own; it raises
            // RetrieveVirtualItem for each index it needs to draw.
            VirtualMode = true;
        }

        internal List<string> HeaderStrings {
            get {
                return new List<string>(m_Headers);
            }
            set {
                // New headers start with every column disabled, so callers enable the ones they
                // want afterwards through EnabledColumns.
                m_Headers = new List<string>(value);
                m_Enabled = m_Headers.Select(h => false).ToList();
                SetColumns();
            }
        }

        /// <summary>
        /// One flag a header; only enabled headers are shown as columns.
        /// </summary>
        internal List<bool> EnabledColumns {
            get {
                return new List<bool>(m_Enabled);
            }
            set {
                // The list needs at least one flag per header, because SetColumns indexes it by
                // header position.
                m_Enabled = new List<bool>(value);
                SetColumns();
            }
        }

        private void SetColumns()
        {
            // Columns are rebuilt from scratch in header order, so column positions shift whenever
            // a header is enabled or disabled.
            Columns.Clear();
            for (int i = 0; i < m_Headers.Count; i++) {
                if (m_Enabled[i]) {
                    Columns.Add(m_Headers[i]);
                }
            }
        }

        internal List<int> Selection {
            get {
                // Sorted ascending so that [0] is the topmost selected row and Last() the bottom
                // one; the move checks and the actions rely on this.
                return SelectedIndices.Cast<int>().OrderBy(i => i).ToList();
            }
        }

        internal bool OkToMoveUp {
            get {
                // The block moves as a whole, so the topmost selected row must be below row 0; for
                // example, with rows 0 and 3 selected, nothing moves up.
                return AllowMove && SelectedIndices.Count > 0 && Selection[0] > 0;
            }
        }

        internal bool OkToMoveDown {
            get {
                return AllowMove && SelectedIndices.Count > 0 && Selection.Last() < Data.Count - 1;
            }
        }

        internal bool OkToDelete {
            get {
                // With AllowClear false, deleting is refused only when every row is selected; for
                // example, 3 of 3.
                return SelectedIndices.Count > 0 && (AllowClear || SelectedIndices.Count < Data.Count);
            }
        }

        internal void SelectIndex(int index)
        {
            Select(new[] { index });
            // EnsureVisible needs the window handle, so before the control is shown only the
            // selection is set.
            if (IsHandleCreated) {
                EnsureVisible(index);
            }
        }

        internal void SelectAll()
        {
            Select(Enumerable.Range(0, Data.Count));
        }

        private void Select(IEnumerable<int> indices)
        {
            SelectedIndices.Clear();
            foreach (int i in indices) {
                SelectedIndices.Add(i);
            }
            // Raised after the whole new selection is in place, so listeners such as UCSymList's
            // SelectionChanged see the final set.
            OnSelectedIndexChanged(EventArgs.Empty);
        }

        protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs e)
        {
            string[] strings = Data[e.ItemIndex].Strings;
            List<string> shown = new List<string>();
            // Only strings whose header is enabled are shown, in header order; a row shorter than
            // the header list leaves the later columns out, and a null string shows as empty.
            for (int i = 0; i < m_Enabled.Count && i < strings.Length; i++) {
                if (m_Enabled[i]) {
                    shown.Add(strings[i] ?? "");
                }
            }
            // A row with nothing to show still gets one empty string as its item text.
            e.Item = new ListViewItem(shown.Count > 0 ? shown.ToArray() : new[] { "" });
            if (Data[e.ItemIndex] is IDimmable dim && dim.Dim) {
                e.Item.ForeColor = SystemColors.GrayText;
            }
            base.OnRetrieveVirtualItem(e);
        }

        internal void Do(IListViewAction action)
        {
            // Any new action empties the redo stack, since the older redo actions were recorded
            // against rows that may have changed since.
            action.Do(this);
            m_Undo.Push(action);
            m_Redo.Clear();
        }

        internal void Undo()
        {
            if (m_Undo.Count > 0) {
                IListViewAction action = m_Undo.Pop();
                action.Undo(this);
                m_Redo.Push(action);
            }
        }

        internal void Redo()
        {
            if (m_Redo.Count > 0) {
                IListViewAction action = m_Redo.Pop();
                action.Do(this);
                m_Undo.Push(action);
            }
        }

        internal void ResetUndo()
        {
            m_Undo.Clear();
            m_Redo.Clear();
            // Also resyncs VirtualListSize, because callers change Data directly around this call.
            VirtualListSize = Data.Count;
        }

        /// <summary>
        /// Shows the rows as they are now and selects the given ones.
        /// </summary>
        private void ShowRows(IEnumerable<int> selected)
        {
            VirtualListSize = Data.Count;
            // Indexes past the end are dropped; for example, a saved selection that is larger than
            // the list after an undo.
            Select(selected.Where(i => i < Data.Count));
            Invalidate();
        }

        /// <summary>
        /// Appends a row and selects it.
        /// </summary>
        internal class CAdd : IListViewAction
        {
            private readonly IStrings m_Item;

            internal CAdd(IStrings item)
            {
                m_Item = item;
            }

            public void Do(VirtualListView lv)
            {
                // The appended row becomes the only selection.
                lv.Data.Add(m_Item);
                lv.ShowRows(new[] { lv.Data.Count - 1 });
            }

            public void Undo(VirtualListView lv)
            {
                // Removed through List.Remove, by value rather than by index.
                lv.Data.Remove(m_Item);
                lv.ShowRows(new int[0]);
            }
        }

        /// <summary>
        /// Moves the selected rows up (negative) or down by delta.
        /// </summary>
        internal class CMove : IListViewAction
        {
            private readonly int m_Delta;
            private List<int> m_Moved;

            internal CMove(int delta)
            {
                m_Delta = delta;
            }

            public void Do(VirtualListView lv)
            {
                // The selection is captured on the first Do only; a redo moves the same rows,
                // whatever is selected at that time.
                if (m_Moved == null) {
                    m_Moved = lv.Selection;
                }
                lv.ShowRows(Move(lv, m_Moved, m_Delta));
            }

            public void Undo(VirtualListView lv)
            {
                // Starts from the moved positions and moves them back by -delta, then reselects
                // the original rows; for example, rows [2,3] moved up by 1 sit at [1,2], and undo
                // moves [1,2] down by 1 back to [2,3].
                Move(lv, m_Moved.Select(i => i + m_Delta).ToList(), -m_Delta);
                lv.ShowRows(m_Moved);
            }

            private static List<int> Move(VirtualListView lv, List<int> rows, int delta)
            {
                // Rows are moved one at a time, nearest the direction of travel first.
                List<int> order = delta < 0 ? rows.OrderBy(i => i).ToList() : rows.OrderByDescending(i => i).ToList();
                // Handling the leading row first means each row is inserted into a slot no other
                // selected row still occupies. For example, moving [2,3] up sends row 2 to 1, then
                // row 3 to 2; the other order would drop row 3 onto the unmoved row 2.
                foreach (int i in order) {
                    IStrings item = lv.Data[i];
                    lv.Data.RemoveAt(i);
                    lv.Data.Insert(i + delta, item);
                }
                // The new positions let ShowRows keep the moved block selected.
                return rows.Select(i => i + delta).ToList();
            }
        }

        /// <summary>
        /// Deletes the selected rows.
        /// </summary>
        internal class CDelete : IListViewAction
        {
            private List<int> m_Rows;
            private List<IStrings> m_Items;

            public void Do(VirtualListView lv)
            {
                if (m_Rows == null) {
                    // Positions and items are captured on the first Do only, so a redo deletes the
                    // same positions again.
                    m_Rows = lv.Selection;
                    m_Items = m_Rows.Select(i => lv.Data[i]).ToList();
                }
                // Removing from the highest index down keeps the lower indexes still to be removed
                // valid; m_Rows is ascending because Selection is sorted.
                for (int i = m_Rows.Count - 1; i >= 0; i--) {
                    lv.Data.RemoveAt(m_Rows[i]);
                }
                // Selects the row now at the first deleted position, clamped to the last row; for
                // example, deleting rows 4 and 5 of 6 leaves 4 rows and selects row 3.
                lv.ShowRows(lv.Data.Count > 0 ? new[] { Math.Min(m_Rows[0], lv.Data.Count - 1) } : new int[0]);
            }

            public void Undo(VirtualListView lv)
            {
                // Reinserting in ascending order puts each row back at its original index, since
                // every earlier row is already in place; for example, [1,3] go back to 1, then to
                // 3.
                for (int i = 0; i < m_Rows.Count; i++) {
                    lv.Data.Insert(m_Rows[i], m_Items[i]);
                }
                lv.ShowRows(m_Rows);
            }
        }
    }
}

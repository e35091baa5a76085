/*
 * Keeps an editable, ordered list of fields in a virtual list view, with add, move-up, move-down
 * and delete buttons, a context menu offering the same moves and keyboard shortcuts. Each row is a
 * FidListItem wrapping a PxField. User edits go through the list view's undoable actions via Do,
 * Undo and Redo, which then notify the optional IFidConsumer. Content can come from Defaults on
 * load, from the registry under RegKey, from the Fids or FidStrings setters, or from Aggregate,
 * and each of these paths filters names through FidForm.ValidateFidName, so FidForm must be set
 * before any of them runs. Aggregate merges a new field set into the current one, dimming names it
 * no longer contains, and ApplyChanges later turns the edited list back into a field list for the
 * caller.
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
     * @class UCFidList
     * @brief list of fields and buttons for adding, moving
     *        and deleting fields
     */

    internal class UCFidList : UserControl, IFidCallback
    {
        /// <summary>
        /// Win32 index that GetWindowLong takes to read a window's style bits; OnLoad tests the
        /// WS_VSCROLL bit in that style to see whether the list shows a vertical scroll bar.
        /// </summary>
        private const int GWL_STYLE = -16;
        private const uint WS_VSCROLL = 0x00200000u;

        /// <summary>
        /// Created on first use by LoadFromReg or SaveToReg.
        /// </summary>
        private RegUser m_regUser;
        private string m_strRegKey;
        private string[] m_Defaults;
        private IFidConsumer m_Consumer;

        private IContainer components;
        private GroupBox groupBox1;
        private VirtualListView m_listView;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader2;
        private TableLayoutPanel tableLayoutPanel1;
        private Button m_buttonAdd;
        private TableLayoutPanel tableLayoutPanel2;
        private Button m_buttonUp;
        private Button m_buttonDown;
        private Button m_buttonDelete;
        private ToolTip toolTip1;

        public UCFidList()
        {
            m_listView = new VirtualListView();
            InitializeComponent();

            // These settings are applied after InitializeComponent, so they act on the list view
            // that the designer code placed in the layout.
            m_listView.AllowClear = false;
            // The menu's items call this control's OnMoveUp, OnMoveDown and OnDelete, so menu,
            // buttons and keys share one path.
            m_listView.ContextMenuStrip = new FidMenu(this, m_listView);

            m_listView.HeaderStrings = FidListItem.Labels.ToList<string>();
            // EnabledColumns is read, changed and assigned back as a whole list; changing the
            // returned list alone is not relied on to take effect.
            List<bool> enabled_columns = m_listView.EnabledColumns;
            enabled_columns[(int)FidListItem.Index.Field] = true;
            m_listView.EnabledColumns = enabled_columns;
        }

        internal string RegKey {
            set {
                m_strRegKey = value;
            }
        }

        internal IFidForm FidForm { get; set; }

        internal string[] Defaults {
            set {
                m_Defaults = value;
            }
        }

        /// <summary>
        /// One row of the list: the field, its display name, and flags for "added since last shown"
        /// and "dimmed", a state that Aggregate sets for names missing from one of the two sets it
        /// merges.
        /// </summary>
        internal class FidListItem : VirtualListView.IStrings, VirtualListView.IDimmable
        {
            internal enum Index
            {
                Field = 0
            }

            internal static string[] Labels = new string[] { "Field" };
            internal PxField m_Baggage;
            internal string m_FieldName;
            /// <summary>
            /// if the bool flag is true, this item has been added
            /// since this control was last visible
            /// </summary>
            internal bool m_bAdded;
            /// <summary>
            /// if the bool flag is true, this item should be dimmed
            /// </summary>
            internal bool m_bDim;

            /// <summary>
            /// Builds a fresh PxField from only a name and data type, passing empty strings and
            /// null for its other constructor arguments.
            /// </summary>
            internal FidListItem(string strName, string strDataType)
            {
                m_Baggage = new PxField(strName, "", "", null);
                m_Baggage.DataType = strDataType;
                m_FieldName = strName;
                m_bAdded = false;
                m_bDim = false;
            }

            internal FidListItem(PxField f, bool bNew = false, bool bDim = false)
            {
                m_Baggage = f;
                m_FieldName = f.FidName;
                m_bAdded = bNew;
                m_bDim = bDim;
            }

            /// <summary>
            /// Copy constructor used by Clone; the flags are copied, so changing the clone's
            /// m_bAdded or m_bDim leaves the source row as it was.
            /// </summary>
            internal FidListItem(FidListItem f)
            {
                m_Baggage = f.m_Baggage;
                m_FieldName = f.m_FieldName;
                m_bAdded = f.m_bAdded;
                m_bDim = f.m_bDim;
            }

            /// <summary>
            /// One string per entry in Labels, in the order given by Index.
            /// </summary>
            public string[] Strings {
                get {
                    return new string[] { m_FieldName};
                }
            }

            public bool Dim
            {
                get {
                    return m_bDim;
                }
                set {
                    m_bDim = value;
                }
            }

            internal FidListItem Clone()
            {
                return new FidListItem(this);
            }
        }

        private class FidMenu : ContextMenuStrip
        {
            private ToolStripItem m_itemMoveUp;
            private ToolStripItem m_itemMoveDown;
            private ToolStripItem m_itemDelete;
            private VirtualListView m_lv;

            internal FidMenu(UCFidList parent, VirtualListView lv)
            {
                m_lv = lv;
                m_itemMoveUp = Items.Add("Move Up");
                m_itemMoveUp.Click += parent.OnMoveUp;
                m_itemMoveDown = Items.Add("Move Down");
                m_itemMoveDown.Click += parent.OnMoveDown;
                m_itemDelete = Items.Add("Delete");
                m_itemDelete.Click += parent.OnDelete;
                Opening += OnOpening;
            }

            /// <summary>
            /// Menu item states are refreshed from the list view each time the menu opens, so they
            /// match the selection at that moment.
            /// </summary>
            internal void OnOpening(object sender, CancelEventArgs e)
            {
                m_itemMoveUp.Enabled = m_lv.OkToMoveUp;
                m_itemMoveDown.Enabled = m_lv.OkToMoveDown;
                m_itemDelete.Enabled = m_lv.OkToDelete;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        internal List<PxField> Fids {
            get {
                // Returns the fields in the list's current display order.
                List<PxField> retlist = new List<PxField>(m_listView.Data.Count);
                foreach (FidListItem fli in m_listView.Data) {
                    retlist.Add(fli.m_Baggage);
                }
                return retlist;
            }
            set {
                // Names rejected by FidForm.ValidateFidName are dropped; if none are left, the
                // list is not touched at all, so an empty or wholly invalid input never clears it.
                List<PxField> validated = new List<PxField>();
                foreach (PxField f in value) {
                    if (FidForm.ValidateFidName(f.FidName)) {
                        validated.Add(f);
                    }
                }
                if (validated.Count != 0) {
                    m_listView.Data.Clear();
                    foreach (PxField f in validated) {
                        m_listView.Data.Add(new FidListItem(f));
                    }

                    // Before the handle exists the virtual size is not set here; it is only
                    // updated once the list view window has been created.
                    if (m_listView.IsHandleCreated) {
                        m_listView.VirtualListSize = m_listView.Data.Count;
                        if (m_listView.VirtualListSize > 0) {
                            m_listView.SelectIndex(0);
                        }
                    }

                    // A full replacement makes the list's order the reference again, so moving is
                    // allowed even if Aggregate had turned it off.
                    m_listView.AllowMove = true;
                }
            }
        }

        internal string[] FidStrings
        {
            get {
                List<string> retlist = new List<string>(m_listView.Data.Count);
                foreach (FidListItem fli in m_listView.Data) {
                    retlist.Add(fli.m_FieldName);
                }
                return retlist.ToArray();
            }
            // Each name becomes a PxField through FidForm.FromString, then goes through the Fids
            // setter and its validation.
            set {
                List<PxField> Pxvalue = new List<PxField>();
                foreach (string fname in value) {
                    Pxvalue.Add(FidForm.FromString(fname));
                }
                Fids = Pxvalue;
            }
        }

        internal IFidConsumer Consumer {
            set {
                m_Consumer = value;
            }
        }

        /// <summary>
        /// Clones of the non-dimmed rows only, so later flag changes in the list do not reach the
        /// snapshot.
        /// </summary>
        internal List<FidListItem> InitialFields {
            get {
                List<FidListItem> snapshot = new List<FidListItem>();
                foreach (FidListItem fli in m_listView.Data) {
                    if (!fli.m_bDim) {
                        snapshot.Add(fli.Clone());
                    }
                }
                return snapshot;
            }
        }

        internal void LoadFromReg()
        {
            if (m_regUser == null) {
                m_regUser = new RegUser();
            }
            // Registry values are loaded only into an empty list, so fields already set by code or
            // defaults win.
            if (m_listView.Data.Count == 0) {
                FidStrings = m_regUser.GetVal(m_strRegKey, "FidList");
            }
        }

        internal void SaveToReg()
        {
            if (m_regUser == null) {
                m_regUser = new RegUser();
            }
            m_regUser.SetVal(m_strRegKey, "FidList", FidStrings);
        }

        /// <summary>
        /// Callback from the field picker: the new row is marked as added and inserted as an
        /// undoable action that also notifies the consumer.
        /// </summary>
        public void OnNewFid(PxField fid)
        {
            Do(new VirtualListView.CAdd(new FidListItem(fid,true)));
        }

        /// <summary>
        /// Also drops undo history and re-enables moving; the virtual list size is not updated here
        /// and the consumer is not told.
        /// </summary>
        internal void Clear() {
            m_listView.Data.Clear();
            m_listView.ResetUndo();
            m_listView.AllowMove = true;
        }

        /**
         * @brief add new fields to the list while retaining
         *        old fields and indicating which fields are
         *        no longer available if any
         */
        internal void Aggregate(List<FidListItem> fidlist)
        {
            bool savemove = true;
            List<FidListItem> validated = new List<FidListItem>();
            foreach (FidListItem fli in fidlist) {
                if (FidForm.ValidateFidName(fli.m_FieldName)) {
                    validated.Add(fli);
                }
            }
            // Nothing valid to merge leaves the list and its flags unchanged.
            if (validated.Count == 0) { return; }
            // On an empty list the caller's items themselves are added, not clones, and their dim
            // flag is cleared; savemove stays true.
            if (m_listView.Data.Count == 0) {
                foreach (FidListItem fli in validated) {
                    fli.m_bDim = false;
                    m_listView.Data.Add(fli);
                }
            }
            else {
                // Order is kept only when the incoming names equal the current names one for one,
                // in the same order and count.
                savemove = validated.Count == m_listView.Data.Count;
                for (int i = 0; i < validated.Count & savemove; i++) {
                    savemove = validated[i].m_FieldName == (m_listView.Data[i] as FidListItem).m_FieldName;
                }
            }
            // AllowMove can only be switched off here; it comes back through Clear or the Fids
            // setter.
            m_listView.AllowMove &= savemove;
            // Example: list [A, B] and incoming [B, C] have equal counts but differ at index 0, so
            // A is dimmed, B stays, and C is appended dimmed, giving [A(dim), B, C(dim)].
            if (!savemove) {
                foreach (FidListItem fli in m_listView.Data) {
                    // Rows that are already dimmed stay dimmed even if the incoming set contains
                    // them again.
                    if (!fli.Dim) {
                        bool bReqd = false;
                        for (int i = 0; i < validated.Count && !bReqd; i++) {
                            bReqd = validated[i].m_FieldName == fli.m_FieldName;
                        }
                        fli.Dim = !bReqd;
                    }
                }
                HashSet<string> cur = new HashSet<string>();
                foreach (FidListItem fli in m_listView.Data) {
                    cur.Add(fli.m_FieldName);
                }
                foreach (FidListItem fli in validated) {
                    if (!cur.Contains(fli.m_FieldName)) {
                        var nfli = fli.Clone();
                        nfli.m_bDim = true;
                        m_listView.Data.Add(nfli);
                    }
                }
            }
            // After a merge no row counts as newly added.
            foreach (FidListItem fli in m_listView.Data) {
                fli.m_bAdded = false;
            }
            m_listView.VirtualListSize = m_listView.Data.Count;
            // Selected indices are copied out first and any at or past the new count are dropped,
            // since the collection cannot be changed while it is being enumerated.
            List<int> okselection = new List<int>();
            foreach(int i in m_listView.SelectedIndices) {
                if (i < m_listView.Data.Count) {
                    okselection.Add(i);
                }
            }
            m_listView.SelectedIndices.Clear();
            foreach (int i in okselection) {
                m_listView.SelectedIndices.Add(i);
            }
            if (m_listView.VirtualListSize > 0 && m_listView.SelectedIndices.Count == 0) {
                m_listView.SelectIndex(0);
            }
            m_listView.Invalidate();
        }

        /// <summary>
        /// With moving allowed the list's own order wins and clones of every row are returned,
        /// dimmed ones included.
        /// </summary>
        internal List<FidListItem> ApplyChanges(List<FidListItem> fidlist)
        {
            List<FidListItem> retval = new List<FidListItem>();
            if (m_listView.AllowMove) {
                foreach (FidListItem fli in m_listView.Data) {
                    retval.Add(fli.Clone());
                }
            }
            else {
                // Otherwise the order of fidlist wins: its items whose names are still in the list
                // are kept (the items themselves, not clones), then rows added since the last
                // merge whose names fidlist lacks are appended. Example: fidlist [A, B, C] and
                // list [A(dim), C, D(added)] give [A, C, D].
                HashSet<string> current = new HashSet<string>();
                foreach (FidListItem fli in m_listView.Data) {
                    current.Add(fli.m_FieldName);
                }
                HashSet<string> seen = new HashSet<string>();
                foreach (FidListItem fli in fidlist) {
                    if (current.Contains(fli.m_FieldName)) {
                        retval.Add(fli);
                    }
                    seen.Add(fli.m_FieldName);
                }
                foreach (FidListItem fli in m_listView.Data) {
                    if (fli.m_bAdded && !seen.Contains(fli.m_FieldName)) {
                        retval.Add(fli.Clone());
                    }
                }
            }
            return retval;
        }

        protected override void OnLoad(System.EventArgs e)
        {
            // Defaults are applied before base.OnLoad and only when nothing has been loaded yet.
            if ((m_listView.Data.Count == 0)
                && (m_Defaults != null)) {
                FidStrings = m_Defaults;
            }
            base.OnLoad(e);
            // The single column is stretched to the client width; when the style bits show no
            // vertical scroll bar, the scroll bar's width is subtracted from it.
            if (m_listView.Columns.Count == 1) {
                m_listView.Columns[(int)FidListItem.Index.Field].Width = m_listView.ClientSize.Width;
                if ((WinAPI.GetWindowLong(m_listView.Handle,
                                            GWL_STYLE) & WS_VSCROLL) == 0) {
                    m_listView.Columns[(int)FidListItem.Index.Field].Width -=
                        SystemInformation.VerticalScrollBarWidth;
                }
            }
        }

        private void OnAddFid(object sender, EventArgs e)
        {
            // Compares the X position of the add button's container with that of the list's
            // container: if the button's is further right, the picker drops down just below the
            // add button; otherwise it drops down below the button, aligned 2 pixels left of the
            // list's left edge, with the last argument set to true.
            if (sender == m_buttonAdd) {
                Point pnorm = m_buttonAdd.Parent.Location;
                if (pnorm.X > m_listView.Parent.Location.X) {
                    FidForm.ShowAsDropdown(this,
                        m_buttonAdd.PointToScreen(new Point(0, m_buttonAdd.Height)), this, false);
                }
                else {
                    Point screenpoint = new Point();
                    screenpoint.X = m_listView.PointToScreen(new Point(-2, 0)).X;
                    screenpoint.Y = m_buttonAdd.PointToScreen(new Point(0, m_buttonAdd.Height)).Y;
                    FidForm.ShowAsDropdown(this, screenpoint, this, true);
                }
            }
            else {
                // Any other sender opens the picker as a popup instead of a dropdown.
                FidForm.ShowAsPopup(this, this);
            }
        }

        private void OnMoveUp(object sender, EventArgs e)
        {
            // Move and delete check the list's OkTo flags themselves, because keyboard shortcuts
            // call them even when the buttons are disabled.
            if (m_listView.OkToMoveUp) {
                Do(new VirtualListView.CMove(-1));
            }
        }

        private void OnMoveDown(object sender, EventArgs e)
        {
            if (m_listView.OkToMoveDown) {
                Do(new VirtualListView.CMove(+1));
            }
        }

        private void OnDelete(object sender, EventArgs e)
        {
            if (m_listView.OkToDelete) {
                Do(new VirtualListView.CDelete());
            }
        }

        private void ProcessKeyDown(object sender, KeyEventArgs e)
        {
            // Apart from Delete, these shortcuts act only with Ctrl held; each one handled is
            // marked so the list view does not also act on the key.
            bool bCtrl = (e.Modifiers & Keys.Control) != 0;
            switch (e.KeyCode) {
                case Keys.A:
                    if (bCtrl) {
                        m_listView.SelectAll();
                        e.Handled = true;
                    }
                    break;
                case Keys.Y:
                    if (bCtrl) {
                        Redo();
                        e.Handled = true;
                    }
                    break;
                case Keys.Z:
                    if (bCtrl) {
                        Undo();
                        e.Handled = true;
                    }
                    break;
                case Keys.Up:
                    if (bCtrl) {
                        OnMoveUp(sender, e);
                        e.Handled = true;
                    }
                    break;
                case Keys.Down:
                    if (bCtrl) {
                        OnMoveDown(sender, e);
                        e.Handled = true;
                    }
                    break;
                case Keys.Delete:
                    OnDelete(sender, e);
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// Every user edit passes through here or through Undo and Redo, and each one notifies the
        /// consumer; changes made by the Fids setter, Aggregate or Clear do not.
        /// </summary>
        private void Do(VirtualListView.IListViewAction lva)
        {
            m_listView.Do(lva);
            if (m_Consumer != null) {
                m_Consumer.FidsChanged();
            }
        }

        private void Undo()
        {
            m_listView.Undo();
            if (m_Consumer != null) {
                m_Consumer.FidsChanged();
            }
        }

        private void Redo()
        {
            m_listView.Redo();
            if (m_Consumer != null) {
                m_Consumer.FidsChanged();
            }
        }

        private void OnSelectionChanged(object sender, EventArgs e)
        {
            m_buttonUp.Enabled = m_listView.OkToMoveUp;
            m_buttonDown.Enabled = m_listView.OkToMoveDown;
            m_buttonDelete.Enabled = m_listView.OkToDelete;
        }

        /// <summary>
        /// In virtual mode, a range selection raises this event instead of SelectedIndexChanged, so
        /// it is routed to the same button update.
        /// </summary>
        private void OnVirtualSelectionChanged(object sender, ListViewVirtualItemsSelectionRangeChangedEventArgs e)
        {
            OnSelectionChanged(sender, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a Fields group box holds a two-column table with the list on the left
        /// and a button column on the right, whose stretching second row pushes the move and delete
        /// buttons away from the add button; the list's selection and key events are wired to this
        /// control's handlers.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            m_listView = new VirtualListView();
            groupBox1 = new GroupBox();
            tableLayoutPanel1 = new TableLayoutPanel();
            tableLayoutPanel2 = new TableLayoutPanel();
            m_buttonAdd = new Button();
            m_buttonUp = new Button();
            m_buttonDown = new Button();
            m_buttonDelete = new Button();
            columnHeader1 = new ColumnHeader();
            columnHeader2 = new ColumnHeader();
            toolTip1 = new ToolTip(components);
            groupBox1.SuspendLayout();
            tableLayoutPanel1.SuspendLayout();
            tableLayoutPanel2.SuspendLayout();
            SuspendLayout();
            //
            // m_listView
            //
            m_listView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            m_listView.FullRowSelect = true;
            m_listView.HeaderStyle = ColumnHeaderStyle.Nonclickable;
            m_listView.HideSelection = false;
            m_listView.Location = new Point(6, 3);
            m_listView.Margin = new Padding(6, 3, 4, 4);
            m_listView.Name = "m_listView";
            m_listView.Size = new Size(105, 158);
            m_listView.TabIndex = 0;
            m_listView.UseCompatibleStateImageBehavior = false;
            m_listView.View = View.Details;
            m_listView.VirtualMode = true;
            m_listView.SelectedIndexChanged += new EventHandler(OnSelectionChanged);
            m_listView.VirtualItemsSelectionRangeChanged += new ListViewVirtualItemsSelectionRangeChangedEventHandler(OnVirtualSelectionChanged);
            m_listView.KeyDown += new KeyEventHandler(ProcessKeyDown);
            //
            // groupBox1
            //
            groupBox1.Controls.Add(tableLayoutPanel1);
            groupBox1.Dock = DockStyle.Fill;
            groupBox1.Location = new Point(3, 3);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new Size(157, 184);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            groupBox1.Text = "Fields";
            //
            // tableLayoutPanel1
            //
            tableLayoutPanel1.ColumnCount = 2;
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 20F));
            tableLayoutPanel1.Controls.Add(m_listView, 0, 0);
            tableLayoutPanel1.Controls.Add(tableLayoutPanel2, 1, 0);
            tableLayoutPanel1.Dock = DockStyle.Fill;
            tableLayoutPanel1.Location = new Point(3, 16);
            tableLayoutPanel1.Name = "tableLayoutPanel1";
            tableLayoutPanel1.RowCount = 1;
            tableLayoutPanel1.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel1.Size = new Size(151, 165);
            tableLayoutPanel1.TabIndex = 2;
            //
            // tableLayoutPanel2
            //
            tableLayoutPanel2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanel2.ColumnCount = 1;
            tableLayoutPanel2.ColumnStyles.Add(new ColumnStyle());
            tableLayoutPanel2.Controls.Add(m_buttonAdd, 0, 0);
            tableLayoutPanel2.Controls.Add(m_buttonUp, 0, 2);
            tableLayoutPanel2.Controls.Add(m_buttonDown, 0, 3);
            tableLayoutPanel2.Controls.Add(m_buttonDelete, 0, 4);
            tableLayoutPanel2.Location = new Point(118, 3);
            tableLayoutPanel2.Name = "tableLayoutPanel2";
            tableLayoutPanel2.RowCount = 5;
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            tableLayoutPanel2.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            tableLayoutPanel2.Size = new Size(30, 159);
            tableLayoutPanel2.TabIndex = 1;
            //
            // m_buttonAdd
            //
            m_buttonAdd.Location = new Point(3, 3);
            m_buttonAdd.Name = "m_buttonAdd";
            m_buttonAdd.Size = new Size(25, 23);
            m_buttonAdd.TabIndex = 1;
            m_buttonAdd.Text = "＋";
            toolTip1.SetToolTip(m_buttonAdd, "Add");
            m_buttonAdd.UseVisualStyleBackColor = true;
            m_buttonAdd.Click += new EventHandler(OnAddFid);
            //
            // m_buttonUp
            //
            m_buttonUp.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            m_buttonUp.Location = new Point(3, 72);
            m_buttonUp.Name = "m_buttonUp";
            m_buttonUp.Size = new Size(25, 23);
            m_buttonUp.TabIndex = 2;
            m_buttonUp.Text = "▲";
            toolTip1.SetToolTip(m_buttonUp, "Move Up");
            m_buttonUp.UseVisualStyleBackColor = true;
            m_buttonUp.Click += new EventHandler(OnMoveUp);
            //
            // m_buttonDown
            //
            m_buttonDown.Font = new Font("Microsoft Sans Serif", 10F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            m_buttonDown.Location = new Point(3, 102);
            m_buttonDown.Name = "m_buttonDown";
            m_buttonDown.Size = new Size(25, 23);
            m_buttonDown.TabIndex = 3;
            m_buttonDown.Text = "▼";
            toolTip1.SetToolTip(m_buttonDown, "Move Down");
            m_buttonDown.UseVisualStyleBackColor = true;
            m_buttonDown.Click += new EventHandler(OnMoveDown);
            //
            // m_buttonDelete
            //
            m_buttonDelete.Location = new Point(3, 132);
            m_buttonDelete.Name = "m_buttonDelete";
            m_buttonDelete.Size = new Size(25, 23);
            m_buttonDelete.TabIndex = 4;
            m_buttonDelete.Text = "✕";
            toolTip1.SetToolTip(m_buttonDelete, "Delete");
            m_buttonDelete.UseVisualStyleBackColor = true;
            m_buttonDelete.Click += new EventHandler(OnDelete);
            //
            // UCFidList
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(groupBox1);
            MinimumSize = new Size(140, 160);
            Name = "UCFidList";
            Padding = new Padding(3);
            Size = new Size(163, 190);
            groupBox1.ResumeLayout(false);
            tableLayoutPanel1.ResumeLayout(false);
            tableLayoutPanel2.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}

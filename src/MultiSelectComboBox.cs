using System;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using VelneDex.Utils;

namespace VelneDex
{
    public class MultiSelectComboBox : ComboBox
    {
        internal static char ItemSeparator
        {
            get { return ';'; }
        }

        private static uint WM_CUSTOMDROPDOWN = 0x042A;   // WM_USER + 42
        private const uint CB_SHOWDROPDOWN = 0x014F;
        private DropDownBox m_dropdown; // Control hosting the multi-select list box
        private ListBox m_listbox; // The drop-down list
        private ReplacementEdit m_edit; // Replaces the text area to accept pasting from the clipboard
        private WinAPI.COMBOBOXINFO m_info; // Used to hold the handles of the sub-controls

        //--------------------------------------------------------------------------------------

        public MultiSelectComboBox()
        {
            // We need to intercept the OnDrawItem event from the ComboBox.  Although the event is declared protected
            // and the fix is to say "protected new" it doesn't work because the base code calls the private
            // OnDrawItem method instead of the inherited method.

            HandleCreated += OnHandleCreated;
            Disposed += OnDisposed;
        }

        internal event DrawItemEventHandler DrawItem; // Our renamed event instead of replacing the protected OnDrawItem
        //----------------------------------------------------------------------------------------------

        protected Rectangle DropDownRect
        {
            get
            {
                // Get the window rectangle for the box displaying the list which is where the dropdown is probably going to be.
                // We need to capture the size but not the location so we can use this to determine where to display our code.

                WinAPI.RECT rcWindow;
                // This reads only the native list's screen rectangle; it depends on m_info having
                // been filled when the handle was created.
                WinAPI.GetWindowRect(m_info.hwndList, out rcWindow);

                return new Rectangle(rcWindow.Left, rcWindow.Top, rcWindow.Right - rcWindow.Left, rcWindow.Bottom - rcWindow.Top);
            }
        }

        protected int DropDownBorderHeight
        {
            get
            {
                WinAPI.RECT rcWindow;
                WinAPI.GetWindowRect(m_info.hwndList, out rcWindow);
                WinAPI.RECT rcClient;
                WinAPI.GetClientRect(m_info.hwndList, out rcClient);
                // The window height minus the client height is the total top and bottom border of
                // the native list.
                return (rcWindow.Bottom - rcWindow.Top) - (rcClient.Bottom - rcClient.Top);
            }
        }

        protected override void OnDropDown(EventArgs e)
        {
            // Rather than replacing the drop-down directly, we post a message to ourself and process it when we get it.
            // This means that the original drop-down is created first and we can take its size and position.

            base.OnDropDown(e);

            // Posting instead of calling directly lets the native list finish opening first, so
            // its window rectangle is valid when CustomDropDown reads it.
            WinAPI.PostMessage(Handle, WM_CUSTOMDROPDOWN, IntPtr.Zero, IntPtr.Zero);
        }

        protected void OnHandleCreated(object sender, EventArgs e)
        {
            // Retrieve the handles to the child controls that make up the ComboBox.  We are interested in the
            // list box (the drop-down part) and the edit (actual text) part.

            m_info = new WinAPI.COMBOBOXINFO();
            // cbSize has to hold the structure's marshalled size before GetComboBoxInfo can fill
            // in the handles.
            m_info.cbSize = Marshal.SizeOf(m_info);

            // Retrieve the drop-down box and the text input from the ComboBox.

            WinAPI.GetComboBoxInfo(Handle, ref m_info);

            // Subclass the edit box so that it copes with clipboard pasting.

            m_edit = new ReplacementEdit(m_info.hwndEdit);
        }

        protected void OnDisposed(object sender, EventArgs e)
        {
            // Clean up.

            if (m_dropdown != null && !m_dropdown.IsDisposed)
                m_dropdown.Dispose();
            if (m_listbox != null && !m_listbox.IsDisposed)
                m_listbox.Dispose();
        }

        protected void CustomDropDown()
        {
            // Called after the drop down list has been displayed.  We replace the <ListBox> contained within the ComboBox
            // with a multi-select version.

            if (m_listbox == null || m_dropdown == null)
            {
                // Create our new <ListBox>.

                m_listbox = new ListBox();
                m_dropdown = new DropDownBox(m_listbox);
                // The control is created before its first Show so the hosted list box has a handle
                // when it is displayed.
                m_dropdown.CreateControl();

                m_listbox.DrawItem += DrawListBoxItem;
                m_listbox.SelectedIndexChanged += ListBoxSelectedIndexChanged;
            }

            // Copy Parameters from the combobox itself into the actual list area.

            m_listbox.DrawMode = DrawMode;
            m_listbox.Font = Font;
            m_listbox.ItemHeight = ItemHeight;

            // Get the size and position of the original drop down list.

            Rectangle rc = DropDownRect;

            // The borders of the listbox itself and within the drop down aren't accurate, so take those into account.

            var borderHeight = m_listbox.Size.Height - m_listbox.ClientSize.Height;

            // This is the list box's own border height minus the native list's border height; the
            // result corrects the maximum height below.
            borderHeight -= DropDownBorderHeight;

            // Listbox has to be at least as tall as the combo box itself.

            m_listbox.MaximumSize = new Size(rc.Width, rc.Height + borderHeight);
            // The minimum height is the combo box's own height, so even a short native list never
            // gives a pop-up shorter than the control.
            m_listbox.MinimumSize = new Size(rc.Width, Height);

            // Copy the items into the new list box, which will be transferred to the owner drop down.

            m_listbox.Items.Clear();
            // Items are copied again on every opening, so changes to the combo's Items show up the
            // next time it opens.
            foreach (var item in Items)
                m_listbox.Items.Add(item);

            m_dropdown.Show(rc.Location);
            m_dropdown.Focus();

            // Hide the original drop-down list of the combo box.

            WinAPI.PostMessage(Handle, CB_SHOWDROPDOWN, IntPtr.Zero, IntPtr.Zero);
        }

        protected override void WndProc(ref Message m)
        {
            // The posted custom message is consumed here and never passed to the base ComboBox.
            if (m.Msg == WM_CUSTOMDROPDOWN)
            {
                CustomDropDown();
                return;
            }

            base.WndProc(ref m);
        }

        private void DrawListBoxItem(object sender, DrawItemEventArgs e)
        {
            // Did some other parent control want to see this?

            if (DrawItem != null)
            {
                // A subscriber to DrawItem takes over drawing completely, and the default painting
                // below is skipped.
                DrawItem(sender, e);
                return;
            }

            // Paint the background if it is selected.

            e.DrawBackground();

            // Get the text and calculate where we need to display it.

            string s = GetItemText(Items[e.Index]);

            using (var brush = new SolidBrush(e.ForeColor))
            {
                e.Graphics.DrawString(s, e.Font, brush, e.Bounds);
            }

            // Add a selection rectangle around the selected item.

            e.DrawFocusRectangle();
        }

        private void ListBoxSelectedIndexChanged(object sender, EventArgs e)
        {
            // Calculate the new line of text; this includes the semi-colon separator.

            var cur = "";
            foreach (var item in m_listbox.SelectedItems)
            {
                if (cur.Length != 0)
                    cur += ItemSeparator;
                cur += item;
            }
            // An empty selection leaves Text empty; two items "A" and "B" give "A;B".
            Text = cur;

            // If the user is pressing shift or control, don't close the list.

            if ((ModifierKeys & (Keys.Shift | Keys.Control)) == 0)
            {
                // Focus returns to the edit before disposal; both fields are set to null so the
                // next drop-down rebuilds the list box and pop-up.
                WinAPI.SetFocus(m_edit.Handle);
                m_dropdown.Dispose();
                m_dropdown = null;
                m_listbox.Dispose();
                m_listbox = null;
            }
        }

        //------------------------------------------------------------------------------------------------------------------

        protected class DropDownBox : ToolStripDropDown
        {
            // This class hosts the multi-select list box that replaces the drop down list of the combo box.

            internal DropDownBox(ListBox listbox)
            {
                Margin = Padding = Padding.Empty;
                CanOverflow = true;
                AutoClose = true;
                DropShadowEnabled = true;

                // MultiExtended allows Shift ranges and Ctrl toggles, which the modifier check in
                // ListBoxSelectedIndexChanged relies on.
                listbox.SelectionMode = SelectionMode.MultiExtended;
                listbox.BorderStyle = BorderStyle.FixedSingle;
                listbox.Font = Font;

                // We can't add the listbox directly to the drop down, so we "host" it in the Drop Down.

                var owned = new ToolStripControlHost(listbox);
                owned.Margin = Padding.Empty;
                owned.Padding = Padding.Empty;
                Items.Add(owned);
            }

            protected override void WndProc(ref Message m)
            {
                base.WndProc(ref m);
            }
        }

        //---------------------------------------------------------

        protected class ReplacementEdit : NativeWindow
        {
            private const uint WM_PASTE = 0x0302;
            private const uint EM_REPLACESEL = 0x00C2;

            internal ReplacementEdit(IntPtr hwnd)
            {
                AssignHandle(hwnd);
            }

            protected override void WndProc(ref Message m)
            {
                // This catches messages sent to the edit part of the <ComboBox>; paste requests are handled here
                // instead of by the default handling.

                if (m.Msg == WM_PASTE)
                {
                    PasteMultiLine();
                    return;
                }

                base.WndProc(ref m);
            }

            protected void PasteMultiLine()
            {
                // Handle clipboard pasting, where the clip board has multiple lines with CR-LF delimiters instead of a selection separator.

                string text = Clipboard.GetText();

                // Remove CR, replace LF with semi-colon separator.

                text = text.Replace("\r", string.Empty).Replace('\n', ItemSeparator);

                // Remove any trailing semi-colon separator.

                text = text.TrimEnd(ItemSeparator);

                // Replace the current selection with the converted text.

                WinAPI.SendMessageW(Handle, EM_REPLACESEL, (IntPtr)0x0001, text);
            }
        }
    }
}

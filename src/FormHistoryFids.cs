/*
 * Offers a fixed set of history field names and reports the chosen ones to an IFidCallback as
 * PxField objects. It can appear as a borderless dropdown that closes when it loses focus or on
 * Escape, or as a modal dialog. Double-click and the Add button send every selected name, and with
 * SingleClick set a click or Enter/Space sends one. Each path builds fields through FromString,
 * passes them to the callback and then closes with OK.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

namespace VelneDex
{
    internal partial class FormHistoryFids : Form, IFidForm
    {
        /// <summary>
        /// Maps each offered name to its PxField data type; FromString matches keys exactly, while
        /// ValidateFidName ignores case.
        /// </summary>
        public static readonly Dictionary<string, PxField.FieldTypes> FidTypes = new Dictionary<string, PxField.FieldTypes>
        {
            {"Close", PxField.FieldTypes.Price },
            {"High", PxField.FieldTypes.Price },
            {"Low", PxField.FieldTypes.Price },
            {"Open", PxField.FieldTypes.Price },
            {"OpenInt", PxField.FieldTypes.Int64 },
            {"Volume", PxField.FieldTypes.Int64 }
        };

        /// <summary>
        /// Set by ShowAsDropdown or ShowAsPopup before showing; the selection handlers call it
        /// without a null check.
        /// </summary>
        private IFidCallback m_FidCallback;

        internal FormHistoryFids()
        {
            InitializeComponent();
            SingleClick = false;
        }

        public void ShowAsDropdown(Control parent, Point position, IFidCallback callback, bool bAlignRight=false)
        {
            // A fresh instance is built and shown, so the callback and layout set below apply to
            // that new form, not to this one.
            FormHistoryFids form = new FormHistoryFids();
            form.m_FidCallback = callback;

            form.FormBorderStyle = FormBorderStyle.None;
            // Width is the list width plus equal margins on both sides, e.g. 75 + 2 * 3 = 81 with
            // the designer layout.
            form.Width = form.m_listBoxFIDs.Width + 2 * form.m_listBoxFIDs.Location.X;
            // A FixedSingle-bordered PictureBox sized to the client area draws a frame, since the
            // form itself has no border.
            PictureBox pb = new PictureBox();
            pb.Size = form.ClientSize;
            pb.Location = new Point(form.ClientRectangle.Left, form.ClientRectangle.Top);
            pb.BorderStyle = BorderStyle.FixedSingle;
            form.Controls.Add(pb);

            form.StartPosition = FormStartPosition.Manual;
            // With bAlignRight, position marks the right edge, so the form shifts left by its
            // client width.
            form.Location = new Point(position.X-(bAlignRight ? form.ClientSize.Width : 0), position.Y);
            form.Owner = parent.FindForm();
            // Shown modeless, so the Deactivate and Escape handlers apply and dismiss it.
            form.Show(parent);
        }

        public void ShowAsPopup(Control parent, IFidCallback callback)
        {
            this.m_FidCallback = callback;

            this.StartPosition = FormStartPosition.CenterParent;
            this.FormBorderStyle = FormBorderStyle.Sizable;
            this.Owner = parent.FindForm();
            // Blocks until closed; the Deactivate and Escape handlers skip modal forms, so losing
            // focus does not close it.
            this.ShowDialog(parent);
        }

        public PxField FromString(string strName)
        {
            // Unknown names fall back to Price, e.g. "Bid", and so does "close", because the
            // lookup is case-sensitive.
            PxField field = new PxField(strName, "", "", null);
            if(FidTypes.ContainsKey(strName)) {
                field.DataType = FidTypes[strName].ToString();
            } else {
                field.DataType = PxField.FieldTypes.Price.ToString();
            }
            return field;
        }

        public bool ValidateFidName(string strName)
        {
            foreach(string fidName in FidTypes.Keys) {
                if(fidName.Equals(strName, StringComparison.InvariantCultureIgnoreCase)) {
                    return true;
                }
            }
            return false;
        }

        internal bool SingleClick { get; set; }

        private void OnListboxClick(object sender, EventArgs e)
        {
            // Without SingleClick a click only changes the selection; double-click or Add confirms
            // it.
            if(SingleClick) {
                SelectFid(sender, e);
            }
        }
        private void OnListboxKeyPress(object sender, KeyPressEventArgs e)
        {
            if (SingleClick) {
                if (e.KeyChar == '\r' || e.KeyChar == ' ') {
                    e.Handled = SelectFid(sender, e);
                }
            }
        }

        /// <summary>
        /// Returns true only when an item was selected and sent, letting the key handler mark the
        /// key as handled.
        /// </summary>
        private bool SelectFid(object sender, EventArgs e)
        {
            ListBox lb = sender as ListBox;
            if (lb != null && lb.SelectedItem != null) {
                string strFid = lb.SelectedItem.ToString();
                PxField field = FromString(strFid);
                m_FidCallback.OnNewFid(field);
                DialogResult = DialogResult.OK;
                Close();
                return true;
            }
            return false;
        }

        private void OnFormDeactivate(object sender, EventArgs e)
        {
            // Closing here is what dismisses the dropdown when the user clicks elsewhere.
            if(!Modal) {
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }

        private void OnClickAdd(object sender, EventArgs e)
        {
            // Each selected item reaches the callback; with nothing selected the form still closes
            // with OK and no callback runs.
            foreach (object item in m_listBoxFIDs.SelectedItems) {
                string strFid = item.ToString();
                PxField field = FromString(strFid);
                m_FidCallback.OnNewFid(field);
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        protected override bool ProcessDialogKey(Keys keyData)
        {
            // Escape cancels only the modeless dropdown; every other key gets the default
            // handling.
            if (keyData == Keys.Escape && !Modal) {
                DialogResult = DialogResult.Cancel;
                Close();
                return true;
            }
            return base.ProcessDialogKey(keyData);
        }
   }
}

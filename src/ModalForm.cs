/*
 * Places a modal form near the mouse cursor and keeps it inside the bounds of the monitor the
 * cursor is on, on single- or multi-monitor desktops.
 */
using System.Windows.Forms;

namespace VelneDex
    {
    public class ModalForm : Form
        {
        /// <summary>
        /// Make sure that the form is bounded on the desktop.
        /// Support multi-monitor.
        /// </summary>
        public void SetModalFormLocation()
            {
            // Manual start position is needed, or the form's StartPosition setting would override
            // the location set at the end.
            StartPosition = FormStartPosition.Manual;

            System.Drawing.Point FormLoc = new System.Drawing.Point(Cursor.Position.X, Cursor.Position.Y);

            // If the cursor lies inside no screen's bounds, CurrScreen stays 0 and the first
            // screen in AllScreens is used.
            int CurrScreen = 0;
            int CtrScreen = 0;
            foreach (Screen s in Screen.AllScreens)
                {
                if (FormLoc.X >= s.Bounds.Left && (FormLoc.X <= s.Bounds.Right &&
                    FormLoc.Y >= s.Bounds.Top && FormLoc.Y <= s.Bounds.Bottom))
                    {
                    CurrScreen = CtrScreen;
                    break;
                    }
                CtrScreen++;
                }

            // Bound to current screen
            System.Drawing.Rectangle ScreenRect = Screen.AllScreens[CurrScreen].Bounds;
            
            // Offset of 20 pixels puts the form's corner beside the cursor, not under it.
            FormLoc.X += 20; FormLoc.Y += 20;

            int Right = FormLoc.X + this.Width;
            int Bottom = FormLoc.Y + this.Height;

            // Bound to right/bottom
            if (Right > ScreenRect.Right) FormLoc.X -= Right - ScreenRect.Right;
            if (Bottom > ScreenRect.Bottom) FormLoc.Y -= Bottom - ScreenRect.Bottom;

            // Bound to left/top
            if (FormLoc.X < ScreenRect.Left) FormLoc.X = ScreenRect.Left;
            if (FormLoc.Y < ScreenRect.Top) FormLoc.Y = ScreenRect.Top;

            SetDesktopLocation(FormLoc.X, FormLoc.Y);
            }

        }
    }

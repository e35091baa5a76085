using System;
using System.Windows.Forms;
using VelneDex.Utils;

namespace VelneDex
{
	/// <summary>
	///  A ListView with the VScroll Event
	/// </summary>
	class ScrollingListView : ListView
	{
		#region Win32 constants

		internal static readonly uint WM_HSCROLL = 0x114;
		internal static readonly uint WM_VSCROLL = 0x115;
		internal static readonly uint LVM_GETTOPINDEX = 0x1027;

		#endregion

		#region Events

		/// <summary>
		///  Occurs when the control is vertically scrolled.
		/// </summary>
		internal event ScrollEventHandler VScroll;

		#endregion

		#region Properties

		/// <summary>
		/// Returns the index of the top visible item (LVM_GETTOPINDEX).
		/// </summary>
		internal int ScrollPos
		{
			// LVM_GETTOPINDEX returns the index of the first visible item, which stands for the
			// vertical scroll position.
			get { return WinAPI.SendMessage(this.Handle, LVM_GETTOPINDEX, (IntPtr) 0, (IntPtr) 0).ToInt32(); }
		}
		#endregion

		#region Methods

		protected virtual void OnVScroll(ScrollEventArgs e)
		{
			ScrollEventHandler handler = VScroll;
			if (handler != null) handler(this, e);
		}

		/// <summary>
		/// VScroll is raised before base processing, so handlers see the position from before the
		/// scroll takes effect.
		/// </summary>
		protected override void WndProc(ref Message m)
		{
			if (m.Msg == WM_VSCROLL)
			{
				// The low word of WParam holds the scroll request code, which maps onto
				// ScrollEventType; the new value is not decoded and is always 0.
				ScrollEventArgs se = new ScrollEventArgs((ScrollEventType) (m.WParam.ToInt32() & 0xffff), 0);
				OnVScroll(se);
			}
			base.WndProc(ref m);
		}

		#endregion
	}
}

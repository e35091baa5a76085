/*
 * Declares the user32 P/Invoke signatures and structs used to query and send messages to native
 * list and combo box windows. The structs mirror the native layouts field by field so they can be
 * filled by the window-rectangle and combo box info calls.
 */
using System.Runtime.InteropServices;

namespace VelneDex
{
    /// <summary>
    /// The user32 calls the list and combo box controls make. Names without A/W resolve to the
    /// ANSI entry point, as Mono's own user32 provides GetWindowLongA and SendMessageA.
    /// </summary>
    internal static class WinAPI
    {
        /// <summary>
        /// Four ints in sequential layout match the native RECT, so GetWindowRect and GetClientRect
        /// can fill it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        internal struct COMBOBOXINFO
        {
            /// <summary>
            /// Must be set to Marshal.SizeOf of this struct before calling GetComboBoxInfo.
            /// </summary>
            public int cbSize;
            public RECT rcItem;
            public RECT rcButton;
            public int stateButton;
            public IntPtr hwndCombo;
            public IntPtr hwndEdit;
            public IntPtr hwndList;
        }

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        internal static extern uint GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        internal static extern IntPtr SendMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// The Unicode variant, for messages whose lParam is a string; the string is marshalled as
        /// a null-terminated UTF-16 pointer.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        internal static extern IntPtr SendMessageW(IntPtr hWnd, uint msg, IntPtr wParam, string lParam);

        /// <summary>
        /// Queues the message and returns at once, unlike SendMessage, which waits until the window
        /// has handled it.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Ansi)]
        internal static extern bool PostMessage(IntPtr hWnd, uint msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        internal static extern bool GetWindowRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32.dll")]
        internal static extern bool GetClientRect(IntPtr hWnd, out RECT rect);

        [DllImport("user32.dll")]
        internal static extern bool GetComboBoxInfo(IntPtr hWnd, ref COMBOBOXINFO info);

        /// <summary>
        /// Returns the window that had the focus before, or IntPtr.Zero.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern IntPtr SetFocus(IntPtr hWnd);
    }
}

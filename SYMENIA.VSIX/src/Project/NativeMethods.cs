/*
 * Declares the Win32 SetParent import for reparenting a window handle under another window.
 */
using System;
using System.Runtime.InteropServices;

namespace SYMENIA.VSIX.Project
{
    static class NativeMethods
    {
        /// <summary>
        /// ExactSpelling stops the runtime from looking for A/W suffixed names. The function
        /// returns the previous parent handle, or IntPtr.Zero if it fails.
        /// </summary>
        [DllImport("User32", EntryPoint = "SetParent", ExactSpelling = true, CharSet = CharSet.Auto)]
        public static extern IntPtr SetParent(IntPtr hWnd, IntPtr hWndParent);
    }
}

using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace PreCad.Utility
{
    /// <summary>
    /// Writes raw bytes to the Win32 clipboard under a format ID. SetClipboardData adds one format
    /// and leaves the other formats on the clipboard, so several copy handlers can each put their own
    /// format after the clipboard has been cleared once.
    /// </summary>
    public static class ClipboardUtility
    {
        private const uint GMEM_MOVEABLE = 0x0002;

        [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern uint RegisterClipboardFormatW(string lpszFormat);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool OpenClipboard(IntPtr hWndNewOwner);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool CloseClipboard();

        [DllImport("user32.dll", EntryPoint = "EmptyClipboard", SetLastError = true)]
        private static extern bool EmptyClipboardNative();

        [DllImport("user32.dll", EntryPoint = "SetClipboardData", SetLastError = true)]
        private static extern IntPtr SetClipboardDataNative(uint uFormat, IntPtr hMem);

        [DllImport("user32.dll", EntryPoint = "GetClipboardData", SetLastError = true)]
        private static extern IntPtr GetClipboardDataNative(uint uFormat);

        [DllImport("user32.dll", EntryPoint = "IsClipboardFormatAvailable")]
        private static extern bool IsClipboardFormatAvailableNative(uint format);

        [DllImport("kernel32.dll")]
        private static extern UIntPtr GlobalSize(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GlobalAlloc(uint uFlags, UIntPtr dwBytes);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GlobalLock(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GlobalUnlock(IntPtr hMem);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr GlobalFree(IntPtr hMem);

        /// <summary>
        /// Returns the ID of a named clipboard format, registering it on first use; registering the
        /// same name again gives the same ID. 0 means the registration failed.
        /// </summary>
        public static int RegisterClipboardFormat(string format)
        {
            return (int)RegisterClipboardFormatW(format);
        }

        /// <summary>
        /// Empties the clipboard and makes the main window its owner, which the following
        /// SetClipboardData calls need.
        /// </summary>
        public static void Clear()
        {
            OpenClipboardWithRetry();
            try
            {
                if (!EmptyClipboardNative())
                {
                    throw new ExternalException("EmptyClipboard failed.", Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                CloseClipboard();
            }
        }

        public static void SetClipboardData(int format, byte[] data)
        {
            SetClipboardData((uint)format, data);
        }

        /// <summary>
        /// Copies data into a movable global block and hands it to the clipboard, which then owns
        /// it. Throws ExternalException when the clipboard cannot be opened or refuses the data.
        /// </summary>
        public static void SetClipboardData(uint format, byte[] data)
        {
            OpenClipboardWithRetry();
            try
            {
                // A zero-size block is not allowed, so an empty array still gets one byte.
                var hMem = GlobalAlloc(GMEM_MOVEABLE, (UIntPtr)Math.Max(data.Length, 1));
                if (hMem == IntPtr.Zero)
                {
                    throw new OutOfMemoryException();
                }
                var p = GlobalLock(hMem);
                if (p == IntPtr.Zero)
                {
                    GlobalFree(hMem);
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                Marshal.Copy(data, 0, p, data.Length);
                GlobalUnlock(hMem);

                if (SetClipboardDataNative(format, hMem) == IntPtr.Zero)
                {
                    // The clipboard did not take the block, so it is still ours to free.
                    var error = Marshal.GetLastWin32Error();
                    GlobalFree(hMem);
                    throw new ExternalException("SetClipboardData failed.", error);
                }
            }
            finally
            {
                CloseClipboard();
            }
        }

        /// <summary>
        /// True when the clipboard holds data in the given format, including formats Windows
        /// converts to on request (e.g. DIB from a bitmap).
        /// </summary>
        public static bool IsClipboardFormatAvailable(int format)
        {
            return format != 0 && IsClipboardFormatAvailableNative((uint)format);
        }

        /// <summary>
        /// The clipboard data of a format as bytes, or null when the clipboard has none. An enhanced
        /// metafile (CF_ENHMETAFILE) is a handle, so its metafile bits are returned; every other
        /// format is read from its global memory block.
        /// </summary>
        public static byte[]? GetClipboardData(int format)
        {
            const uint CF_ENHMETAFILE = 14;

            OpenClipboardWithRetry();
            try
            {
                var handle = GetClipboardDataNative((uint)format);
                if (handle == IntPtr.Zero)
                {
                    return null;
                }
                if ((uint)format == CF_ENHMETAFILE)
                {
                    var size = Win32.GetEnhMetaFileBits(handle, 0, null);
                    var bits = new byte[size];
                    Win32.GetEnhMetaFileBits(handle, size, bits);
                    return bits;
                }

                var length = (int)GlobalSize(handle).ToUInt64();
                var p = GlobalLock(handle);
                if (p == IntPtr.Zero)
                {
                    return null;
                }
                try
                {
                    var data = new byte[length];
                    Marshal.Copy(p, data, 0, length);
                    return data;
                }
                finally
                {
                    GlobalUnlock(handle);
                }
            }
            finally
            {
                CloseClipboard();
            }
        }

        /// <summary>
        /// Another program may hold the clipboard for a moment, so opening is tried a few times. The
        /// main window becomes the owner when there is one.
        /// </summary>
        private static void OpenClipboardWithRetry()
        {
            var owner = IntPtr.Zero;
            var mainWindow = System.Windows.Application.Current?.MainWindow;
            if (mainWindow != null)
            {
                owner = new WindowInteropHelper(mainWindow).Handle;
            }

            for (var i = 0; i < 10; i++)
            {
                if (OpenClipboard(owner))
                {
                    return;
                }
                System.Threading.Thread.Sleep(50);
            }
            throw new ExternalException("The clipboard could not be opened.", Marshal.GetLastWin32Error());
        }
    }
}

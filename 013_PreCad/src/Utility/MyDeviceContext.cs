/*
 * Implements IDeviceContext over a Graphics object, by default one created for the zero window
 * handle, and hands out that object's HDC. The handle is fetched once and cached, so repeated
 * GetHdc calls return the same value until ReleaseHdc gives it back to the Graphics. Disposing
 * performs the same release.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.InteropServices;

namespace PreCad.Utility
{
    partial class MyDeviceContext : IDeviceContext, IDisposable
    {
        private Graphics graphics;
        private IntPtr hdc = IntPtr.Zero;
        private IntPtr hfont = IntPtr.Zero;
        private Font? selectedFont;
        public MyDeviceContext()
            : this(Graphics.FromHwnd(IntPtr.Zero))
        {
        }

        public MyDeviceContext(Graphics g)
        {
            this.graphics = g;
        }

        public Font? SelectedFont
        {
            get
            {
                return selectedFont;
            }
        }

        public IntPtr GetHdc()
        {
            // Because of the cache, every GetHdc after the first returns the same handle without
            // asking the Graphics again.
            if (hdc == IntPtr.Zero)
            {
                hdc = graphics.GetHdc();
            }
            return hdc;
        }

        public void ReleaseHdc()
        {
            // Hands the cached handle back, so the Graphics can draw again.
            if (hdc != IntPtr.Zero)
            {
                graphics.ReleaseHdc(hdc);
                // Clearing the field lets a later GetHdc fetch a fresh handle and turns a second
                // release into a no-op.
                hdc = IntPtr.Zero;
            }
        }
        void IDisposable.Dispose()
        {
            ReleaseHdc();
        }

        private class UnsafeNativeMethods
        {
            [DllImport("Gdi32", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
            public static extern IntPtr SelectObject(HandleRef hdc, HandleRef obj);
            [DllImport("Gdi32", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
            public static extern bool DeleteObject(HandleRef hObject);
        }
    }
}

// Part of the stand-in device (no Android API): its keys and its touch screen on the game's window. The game draws in
// an X window (DesktopGL, under Xvfb here) that nobody can type or tap into, so the console's `key <name>` and
// `tap <x> <y>` send the key or the touch to the X server through its XTest extension (libX11, libXtst; $DISPLAY).
// With no window manager the keyboard goes to the window under the pointer, so the pointer is moved onto it first.
using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework;

namespace Android.Device
{
    /// <summary>Presses keys and touches the game's window.</summary>
    internal static class WindowInput
    {
        /// <summary>Presses and releases the key with that X key name (e.g. S, Escape, space, Left).</summary>
        internal static void Key(string name)
        {
            Send((display, window) =>
            {
                var code = XKeysymToKeycode(display, XStringToKeysym(name));
                if (code == 0)
                {
                    Console.WriteLine("[keyboard] no key named " + name);
                    return;
                }
                XTestFakeMotionEvent(display, -1, window.X, window.Y, 0);
                XFlush(display);
                Thread.Sleep(100);
                XTestFakeKeyEvent(display, code, true, 0);
                XFlush(display);
                Thread.Sleep(150);
                XTestFakeKeyEvent(display, code, false, 0);
            });
        }

        /// <summary>Touches the window's pixel (x, y) and lifts the finger 0.3 s later (a button clicks on a press that lasts a frame or two).</summary>
        internal static void Tap(int x, int y)
        {
            Send((display, window) =>
            {
                XTestFakeMotionEvent(display, -1, window.X + x, window.Y + y, 0);
                XFlush(display);
                Thread.Sleep(100);
                XTestFakeButtonEvent(display, 1, true, 0);
                XFlush(display);
                Thread.Sleep(300);
                XTestFakeButtonEvent(display, 1, false, 0);
            });
        }

        private static void Send(Action<IntPtr, Rectangle> input)
        {
            var window = GameWindowExtensions.Window;
            var display = window == null ? IntPtr.Zero : XOpenDisplay(null);
            if (display == IntPtr.Zero)
            {
                Console.WriteLine(window == null ? "[keyboard] the game's window is not open" : "[keyboard] no X display");
                return;
            }
            try
            {
                input(display, window.ClientBounds);
                XFlush(display);
            }
            finally
            {
                XCloseDisplay(display);
            }
        }

        [DllImport("libX11.so.6")]
        private static extern IntPtr XOpenDisplay(string name);

        [DllImport("libX11.so.6")]
        private static extern int XCloseDisplay(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern int XFlush(IntPtr display);

        [DllImport("libX11.so.6")]
        private static extern nuint XStringToKeysym(string name);

        [DllImport("libX11.so.6")]
        private static extern byte XKeysymToKeycode(IntPtr display, nuint keysym);

        [DllImport("libXtst.so.6")]
        private static extern int XTestFakeKeyEvent(IntPtr display, uint keycode, bool isPress, nuint delay);

        [DllImport("libXtst.so.6")]
        private static extern int XTestFakeMotionEvent(IntPtr display, int screen, int x, int y, nuint delay);

        [DllImport("libXtst.so.6")]
        private static extern int XTestFakeButtonEvent(IntPtr display, uint button, bool isPress, nuint delay);
    }
}

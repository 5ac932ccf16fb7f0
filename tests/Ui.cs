using System;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Test helper: a window made on a UI thread of its own, which runs the window's message loop as
/// the program's main thread does. Tests reach the window only through Invoke / BeginInvoke, so
/// no test thread makes, shows or pumps a window. Close disposes the window and ends the loop.
/// </summary>
public static class Ui
{
    public static T Make<T>(Func<T> make) where T : Control
    {
        T window = null;
        ManualResetEvent made = new ManualResetEvent(false);
        Thread t = new Thread(() => { window = make(); IntPtr h = window.Handle; made.Set(); Application.Run(); });
        t.IsBackground = true;
        t.Start();
        made.WaitOne();
        return window;
    }

    public static void Close(Control window)
    {
        window.Invoke((MethodInvoker)delegate { window.Dispose(); Application.ExitThread(); });
    }
}

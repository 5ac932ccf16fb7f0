using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Test helper: a window made on a UI thread of its own, which runs the window's message loop as
/// the program's main thread does. Tests reach the window only through Invoke / BeginInvoke, so
/// no test thread makes, shows or pumps a window. The loop ends when the window is closed or
/// disposed: a loop left running would go on reading X events beside the next test's windows.
/// </summary>
public static class Ui
{
    public static T Make<T>(Func<T> make) where T : Form
    {
        T window = null;
        ManualResetEvent made = new ManualResetEvent(false);
        Thread t = new Thread(() =>
        {
            window = make();
            IntPtr h = window.Handle;
            // Mono posts the loop's quit to the context's main form; set once the loop runs, so
            // that the loop does not show the window
            ApplicationContext loop = new ApplicationContext();
            window.BeginInvoke((MethodInvoker)delegate { loop.MainForm = window; made.Set(); });
            Application.Run(loop);
        });
        t.IsBackground = true;
        t.Start();
        // the test host ends a thread that throws without a word, so the wait is bounded
        Xunit.Assert.True(made.WaitOne(20000), "the window was not made");
        return window;
    }

    // disposes the window and the other windows its thread still has open (forms it showed)
    public static void Close(Form window)
    {
        window.Invoke((MethodInvoker)delegate
        {
            foreach (Form other in Application.OpenForms.Cast<Form>().Where(x => x != window && !x.InvokeRequired).ToArray())
                other.Dispose();
            window.Dispose();
        });
    }
}

/*
 * Removes an installed package through msiexec and waits for the installer to finish. When the
 * installer reports success, it deletes a settings file stored beside this executable, plus
 * shortcuts on the desktop, in the Start menu and in Quick Launch. It then shows a completion
 * message in Turkish or English. The language comes from the first line of the settings file, so
 * it is read before that file is deleted. Each deletion has its own try block, so one failure does
 * not stop the later ones.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace Uninstall
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // A failure code skips all cleanup below, so this default keeps the settings and
            // shortcuts in place if msiexec cannot be started.
            int exitCode = 1602;
            // The desktop shortcut path is built here and used by the first deletion below; s is
            // then reassigned to each Start menu and Quick Launch path in turn.
            string s = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory) + "\\ElveTro.lnk";
          

            try
            {
                Process p = new Process();
                p.StartInfo.FileName = "msiexec.exe";
                // The /x switch with a braced product code asks msiexec to remove that installed
                // product.
                p.StartInfo.Arguments = "/x {A2D5DF98-1849-4BDE-BC52-6D1EE9CEC8D8}";
                p.Start();
                // Polling every 500 ms blocks until the installer exits, so ExitCode is read only
                // once it is valid; if Start throws, the catch leaves exitCode at its default.
                while (!p.HasExited)
                {
                    Thread.Sleep(500);
                }
                exitCode = p.ExitCode;
            }
            catch (Exception e)
            { ;}
         

                // Cleanup runs only when the installer reports success (0, or 3010 / 1641 when a
                // restart is needed); a cancelled or failed removal leaves everything untouched.
                if (exitCode == 0 || exitCode == 3010 || exitCode == 1641)
                {
                   

                    // The language is read before userSettings is deleted below.
                    String lang = "tr";
                    if (File.Exists(System.Windows.Forms.Application.ExecutablePath.Substring(0, System.Windows.Forms.Application.ExecutablePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)) + "\\userSettings"))
                    {
                        using (FileStream fs = File.OpenRead(System.Windows.Forms.Application.ExecutablePath.Substring(0, System.Windows.Forms.Application.ExecutablePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)) + "\\userSettings"))
                        {
                            StreamReader sr = new StreamReader(fs);
                            // ReadLine returns null on an empty file, so an empty settings file
                            // falls back to "tr" just like a missing one.
                            lang = sr.ReadLine() ?? "tr";
                        }
                    }

                    try
                    {
                        // The settings file sits in the same folder as this executable, found by
                        // cutting the path at its last directory separator.
                        if (File.Exists(System.Windows.Forms.Application.ExecutablePath.Substring(0, System.Windows.Forms.Application.ExecutablePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)) + "\\userSettings"))
                        {
                            File.Delete(System.Windows.Forms.Application.ExecutablePath.Substring(0, System.Windows.Forms.Application.ExecutablePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)) + "\\userSettings");
                        }

                    }
                    catch (Exception e)
                    { ;}


                    try
                    {
                        // File.Delete does not throw for a missing file, but it does throw for a
                        // missing folder or a locked file; the catch keeps the other deletions
                        // running.
                        File.Delete(s);
                    }
                    catch( Exception e){;}
                      
          

                    try
                    {
                        // The path is relative to the per-user Start menu; only the shortcut is
                        // removed, and its Programs subfolder is left in place.
                        s = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), @"Programs\Ralrovan\ElveTro.lnk");
                        File.Delete(s);

                    }
                    catch (Exception e)
                    { ;}

                    try
                    {
                        s = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs\\Ralrovan\\ElveTro Uninstall.lnk");
                        File.Delete(s);

                    }
                    catch (Exception e)
                    { ;}
                   

                    try
                    {
                        // Quick Launch shortcuts live under the roaming application data folder.
                        s = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                       @"Microsoft\Internet Explorer\Quick Launch\ElveTro.lnk");
                        File.Delete(s);
                    }
                    catch (Exception e)
                    {;}
                   

                    // Only the exact, case-sensitive text "tr" selects Turkish; any other value,
                    // such as "en" or "TR", shows the English message.
                    if (lang.CompareTo("tr") == 0)
                    {
                        MessageBox.Show("Kaldırma işlemi tamamlandı");
                    }
                    else
                    {
                        MessageBox.Show("Uninstall complete");
                    }

                    
                }
            
            
         }
    }
}

/*
 * Finds the serial ports that belong to known modems. The constructor reads modems.txt from the
 * executable's directory, one name fragment per line. getAvailablePorts walks the devices of the
 * "Ports" class through DeviceInfo.EnumerateDevices and keeps each device whose description
 * contains a listed fragment and the text COM. For each kept device it records both the full
 * description and the port name cut out of it, rebuilding both lists from scratch on every call.
 */
using System;
using System.Text;
using DevInfo;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace ElveTro
{
    public class PortsManager
    {
        public List<string> comPorts;
        List<string> comPortDefinitions;

        ArrayList DevCl;

        List<string> availableModems;

        public PortsManager()
        {
            comPorts = new List<string>();
            comPortDefinitions = new List<string>();
            availableModems = new List<string>();

            string line;

            // The directory is taken as everything before the last separator of the executable
            // path, and modems.txt is expected there.
            System.IO.StreamReader sr = new System.IO.StreamReader(System.Windows.Forms.Application.ExecutablePath.Substring(0, System.Windows.Forms.Application.ExecutablePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)) + "\\modems.txt");
            while ((line = sr.ReadLine()) != null)
            {
                availableModems.Add(line);
            }
            sr.Close();
        }

        /// <summary>
        /// Both the method-level synchronization and the locks on the two lists keep concurrent
        /// callers from interleaving the clear-and-refill.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public List<string> getAvailablePorts()
        {
            lock (comPorts)
            {
                lock (comPortDefinitions)
                {
                    comPorts.Clear();
                    comPortDefinitions.Clear();
                    DevCl = new ArrayList();
                    StringBuilder sb = new StringBuilder("");
                    uint devNo = 0;
                    int i = 0;

                    while (true)
                    {

                        i = DeviceInfo.EnumerateDevices(devNo, "Ports", sb);
                        devNo++;

                        // A result of -2 shows a message and ends the scan, and -1 ends it
                        // silently. Any other value means sb holds the next device's description.
                        if (i == -2)
                        {
                            MyDialogBox.ShowBox(Program.staticStrings[60],1);
                            break;
                        }

                        else if (i == -1)
                            break;

                        foreach (string port in availableModems)
                        {
                            // Blank lines from modems.txt are skipped. The break after the first
                            // matching fragment adds each device only once.
                            if (port.Length > 0 && sb.ToString().IndexOf(port) != -1 && sb.ToString().IndexOf("COM") != -1)
                            {

                                comPortDefinitions.Add(sb.ToString());
                                // The port name runs from "COM" up to, but not including, the last
                                // character. For example, "USB Modem (COM4)" has COM at 11 and
                                // length 16, so Substring(11, 4) gives "COM4".
                                comPorts.Add(sb.ToString().Substring(sb.ToString().IndexOf("COM"), sb.ToString().Length - sb.ToString().IndexOf("COM") - 1));
                                break;
                            }
                        }
                    }
                    // A copy is returned, so callers cannot alter the internal list.
                    return new List<string>(comPortDefinitions);
                }
            }
        }
    }
}

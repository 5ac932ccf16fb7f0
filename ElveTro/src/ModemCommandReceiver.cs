/*
 * Reads modem output byte by byte on a background thread and splits it into lines, ending a line
 * at a carriage return or at a '>' prompt. Each non-empty line that is not an echoed command goes
 * to every registered listener in the order they were added. Callers construct the receiver, add
 * listeners and call start; stop aborts the reader thread.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;
using System.Threading;

namespace ElveTro
{
    public class ModemCommandReceiver
    {

        Connection mainConnection;
        private String command;
        public  Thread readerThread = null;
        List<AtCommandListener> listeners;

        public ModemCommandReceiver(Connection connection)
        {
         
            listeners = new List<AtCommandListener>();
            mainConnection = connection;
        }
        public void start()
        {
            readerThread = new Thread(readLines);
            readerThread.Start();
        }


        /// <summary>
        /// Returns the index the listener takes in the list, which is the count before adding;
        /// duplicates are not checked, so a listener added twice is notified twice per line.
        /// </summary>
        public int addListener(AtCommandListener al) { 
            int retVal = listeners.Count;
            listeners.Add(al);
            return retVal;  }

        public void readLines()
        {
         
            try
            {
                while (true)
                {
                    
                    command = "";
                    while (true)
                    {
                        byte p = Convert.ToByte(mainConnection.modemPort.ReadByte());
                        // A '>' prompt is not followed by a carriage return, so it is kept in the
                        // line and ends it at once; Form1.smsMetin is set to 1 at that point.
                        if (Convert.ToChar(p) == '>')
                        {
                            Form1.smsMetin = 1;
                            command += Convert.ToChar(p); ;
                            break;
                        }
                        else if (p == 13)
                            break;
                        else
                            command += Convert.ToChar(p);
                    }
                    // Drops the line feed left over from the previous CRLF ending and any
                    // surrounding spaces, so "\nOK" becomes "OK".
                    command = command.Trim(new char[] { '\r', '\n', ' ' });
                    Program.writeLog("dinleyici:" + command);
                
                    // Lines beginning with "at+" in any letter case, or exactly "ATE0", are echoes
                    // of sent commands and are not passed on.
                    if (command.Length > 0)
                        if (!command.ToLower().StartsWith("at+") && command.CompareTo("ATE0") != 0)
                            foreach (AtCommandListener al in listeners)
                                al.receivedCommand(command);

                    Thread.Sleep(100);
                }
            }
            catch(TimeoutException timeout)
            {
                // A port read timeout ends the whole program; any other exception is only logged,
                // and the thread then ends, so no further lines reach the listeners.
                MessageBox.Show(timeout.Message);
                Program.exit();
            }
            catch (Exception x) { 
                Program.writeLog(x.Message);
            }

        }


        internal void stop()
        {
            if (readerThread != null)
                try
                {
                    readerThread.Abort();
                }
                catch (ThreadStartException) { }           
        }

    }
}

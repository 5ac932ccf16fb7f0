/*
 * Dials a Windows RAS phonebook entry and reads traffic statistics from the connection. A
 * constructor settles the entry name and phonebook path. connect or connectVPN then builds a new
 * RasConnection each time and dials it. disconnect and the stat getters act on the last connection
 * made, so one of the dial methods must run before them.
 */
using System;
using Ras;
using System.Windows.Forms;
namespace ElveTro
{
    public class InternetConnector
    {
        RasConnection rc;
        RasStats rs;
        RasNotifyEventHandler handler;
        private string connectionName="";
        private string pBook="";
        private ConnectionListener listener;



        public InternetConnector(string entryName, string phonebookPath, ConnectionListener eventListener)
        {
            // IndexOf finds ".pro" anywhere in the name, not only at the end, so "Work.pro"
            // becomes "Work" and "my.pro.x" becomes "my". A null name throws here.
            if (entryName.IndexOf(".pro") != -1)
            {
                connectionName = entryName.Substring(0, entryName.IndexOf(".pro"));
            }
            else
            {
                connectionName = entryName;
            }
            pBook = phonebookPath;
            listener = eventListener;
        }

        /// <summary>
        /// No listener is stored here, so connect, which subscribes to listener events, needs one
        /// of the other constructors; connectVPN does not use the listener.
        /// </summary>
        public InternetConnector(string entryName, string phonebookPath)
        {
            if (entryName.IndexOf(".pro") != -1)
            {
                connectionName = entryName.Substring(0, entryName.IndexOf(".pro"));
            }
            else
            {
                connectionName = entryName;
            }
            pBook = phonebookPath;
            
        }
        public InternetConnector(string entryName, ConnectionListener eventListener)
        {
            if (entryName.IndexOf(".pro") != -1)
            {
                connectionName = entryName.Substring(0, entryName.IndexOf(".pro"));
            }
            else
            {
                connectionName = entryName;
            }
            string path = "";
            // Prefers rasphone.pbk under the user's Documents\ElveTro folder and falls back to the
            // copy beside the executable.
            if(System.IO.File.Exists(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\ElveTro\rasphone.pbk"))
            {
                path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\ElveTro\rasphone.pbk";
            }
            else
            {
                path = Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)) + @"\rasphone.pbk";
            }
            pBook = path;
            listener = eventListener;
        }

        public void connect()
        {
            
            rs = new RasStats();
            rc = new RasConnection();
            rc.EntryName = connectionName;
            rc.Phonebook = pBook;
            
            // Credentials are set only when the active profile has a non-empty APN user name;
            // otherwise the entry is dialled with whatever the phonebook holds.
            if (ProfileManager.getActiveProfile().APNusername.Length!=0)
            {
                rc.UserName = ProfileManager.getActiveProfile().APNusername;
                rc.Password = ProfileManager.getActiveProfile().getApnPassword();
            }

            // Handlers are attached before Dial so that no connect, error or progress event is
            // missed.
            rc.Disconnected+= new EventHandler(listener.rasConn_Disconnected);
            rc.Error += new RasErrorEventHandler(listener.rasConn_Error);
            rc.DialNotify1 += new RasDialNotify1EventHandler(listener.rasConn_DialNotify1);
            rc.Connected += new EventHandler(listener.rasConn_Connected);
            handler = new RasNotifyEventHandler(listener.rcnNotify_Notify);
            rc.Dial();
            
        }

        /// <summary>
        /// Dials the same entry without attaching any listener handlers or profile credentials.
        /// </summary>
        public void connectVPN()
        {

            rs = new RasStats();
            rc = new RasConnection();
            rc.EntryName = connectionName;
            rc.Phonebook = pBook;
          
            rc.Dial();

        }

        /// <summary>
        /// Hangs up the connection created by the latest connect or connectVPN call.
        /// </summary>
        public void disconnect()
        {
            rc.HandUp();
        }

        public int getReceivedBytesNumber()
        {
            // Each getter fetches fresh statistics from the connection and replaces the cached rs,
            // so consecutive calls may read different snapshots.
            rs = rc.GetStats();
            return rs.dwBytesRcved;
        }

        public int getSentBytesNumber()
        {
            rs = rc.GetStats();
            return rs.dwBytesXmited;
        }

        public int getDuration()
        {
            rs = rc.GetStats();
            return rs.dwConnectDuration;
        }

        public int getSpeed()
        {
            rs = rc.GetStats();
            return rs.dwBps;
        }

    }
}

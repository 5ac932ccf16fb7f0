using System;
using Ras;

namespace ElveTro
{
    /// <summary>
    /// Receives the dial-up events that InternetConnector attaches to its RAS connection.
    /// </summary>
    public interface ConnectionListener
    {
        void rasConn_Disconnected(object sender, EventArgs e);
        void rasConn_Error(object sender, RasErrorEventArgs e);
        void rasConn_DialNotify1(object sender, RasDialNotify1EventArgs e);
        void rasConn_Connected(object sender, EventArgs e);
        void rcnNotify_Notify(object sender, RasNotifyEventArgs e);
    }
}

using System;

namespace ElveTro
{
    /// <summary>
    /// Receives every line that ModemCommandReceiver reads from the modem.
    /// </summary>
    public interface AtCommandListener
    {
        void receivedCommand(String command);
    }
}

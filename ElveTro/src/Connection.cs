/*
 * Opens a serial link to a modem at 921600 baud, 8 data bits, no parity and one stop bit. It turns
 * off command echo with ATE0 and only then creates the ModemCommandReceiver that reads replies.
 * Outgoing AT commands go through komutGonder as UTF-8, and listening is started and stopped
 * through that receiver.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace ElveTro
{
    public class Connection
    {
        public SerialPort modemPort;
        public ModemCommandReceiver receiver;

        public Connection(String modem)
        {
            try
            {
                modemPort = new SerialPort(modem, 921600, Parity.None, 8, StopBits.One);
                modemPort.Open();
                // The short pause gives the freshly opened port time to settle before the first
                // command is written.
                System.Threading.Thread.Sleep(200);
                komutGonder("ATE0");
                receiver = new ModemCommandReceiver(this);
            }
            catch (Exception e)
            {
               Program.writeLog(e.Message);
               // Any failure while opening the port or building the receiver is logged and
               // rethrown, so no half-built Connection reaches the caller.
               throw;
            }
        }

        public void close()
        {
            modemPort.Close();
        }

        public void startListening()
        {
            receiver.start();
        }

        public void stopListening()
        {
            receiver.stop();
        }

        public void komutGonder(String data)        // send AT command to modem
        {
            // Every command is terminated with CR LF. Exceptions from Write are caught and
            // dropped, so a failed send gives the caller no signal.
            data += '\r';
            data += '\n';
            byte[] dizi = StrToByteArray(data);
            Program.writeLog("Gonder: " + data);
            try
            {
                modemPort.Write(dizi, 0, dizi.Length);
            }
            catch (Exception e) { }
        }

        public static byte[] StrToByteArray(String str)
        {
            System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
            return encoding.GetBytes(str);
        }

        public static String ByteToStr(byte[] dBytes)
        {
            System.Text.UTF8Encoding enc = new System.Text.UTF8Encoding();
            return enc.GetString(dBytes);
        }

    }

}

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using SMSPDULib;

namespace ElveTro
{
    /// <summary>
    /// Holds the SIM and PC message lists and sends messages through the modem connection.
    /// </summary>
    public class SmsManager
    {
        public static int readFromSim;
        public static bool unreadMessageExists;
        public static int simCount;
        public static int simStorage;
        public static List<string> serviceShortNumbers = new List<string>();
        public List<SmsH> simMessages = new List<SmsH>();
        /// <summary>
        /// Messages moved to the PC; SmsReceiver deletes them from the SIM, so sms.xml is their only copy.
        /// </summary>
        public List<SmsH> pcMessages = new List<SmsH>();
        SmsReceiver receiver;
        SmsSender sender;
        static string pcFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\ElveTro";
        string pcFile = pcFolder + @"\sms.xml";

        public SmsManager(Connection c)
        {
            if (File.Exists(pcFile))
            {
                using (StreamReader sr = new StreamReader(pcFile))
                {
                    pcMessages = (List<SmsH>)new XmlSerializer(typeof(List<SmsH>)).Deserialize(sr);
                }
            }
            receiver = new SmsReceiver(c, this);
            sender = new SmsSender(c);
        }

        /// <summary>
        /// SmsReceiver passes the same SmsH object every time, so a copy is kept.
        /// </summary>
        public void addMessage(SmsH s)
        {
            simMessages.Add(new SmsH(s.ind, s.date, s.no, s.statu, s.text));
        }

        public void addMessageToPcList(SmsH s)
        {
            lock (pcMessages)
            {
                pcMessages.Add(new SmsH(s.ind, s.date, s.no, s.statu, s.text));
                Directory.CreateDirectory(pcFolder);
                using (StreamWriter sw = new StreamWriter(pcFile))
                {
                    new XmlSerializer(typeof(List<SmsH>)).Serialize(sw, pcMessages);
                }
            }
        }

        public void updateList()
        {
            simMessages.Clear();
            receiver.updateList();
        }

        /// <summary>
        /// Sends text to no in PDU mode, as UCS2 when it has a non-ASCII character. Returns the
        /// message reference, or the modem's error code.
        /// </summary>
        public int sendMessage(string no, string text, bool storeInSim)
        {
            SMS.SMSEncoding encoding = SMS.SMSEncoding._7BIT;
            foreach (char ch in text)
            {
                if (ch > 127)
                {
                    encoding = SMS.SMSEncoding._UCS2;
                    break;
                }
            }
            int result = sender.sendSms(new SmsH(0, "", no, SmsStatusCodes.STO_UNSENT, text), storeInSim, true, encoding);
            // sendSms leaves the flag set after a stored or concatenated send, which would hold
            // back the receiver.
            SmsSender.smsSendingMethod = false;
            return result;
        }
    }
}

/*
 * Turns the modem's AT replies into stored SMS records. Each line arrives in receivedCommand:
 * header lines such as +CMGL, +CMGR and +CDS fill the s field and set waitingForText, and the next
 * line is decoded as a PDU through SMSPDULib. Parts of concatenated messages are gathered in
 * static tables until all have arrived, then handed to SmsManager. Unsolicited +CMTI and +CDSI
 * indications start a thread that waits until the static receiving flag and
 * SmsSender.smsSendingMethod are clear, selects the storage and sends AT+CMGR. That read's reply
 * comes back through receivedCommand, which clears receiving again.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Threading;
using SMSPDULib;

namespace ElveTro
{
    public class SmsReceiver : AtCommandListener
    {
        /// <summary>
        /// Set by a header line so that the following line is treated as a message body, and
        /// cleared once that body has been handled.
        /// </summary>
        bool waitingForText;
        bool gettingconcatsms;
        /// <summary>
        /// Shared by all instances and keyed by the concatenation reference byte. It holds the
        /// record under assembly, whose messageCount counts distinct parts received so far.
        /// </summary>
        static Hashtable concatMsgArray = new Hashtable();
        static Hashtable concatMsgParts = new Hashtable(); // the part texts of each message in concatMsgArray, by part number
         Connection connection;
         SmsManager manager;
         SmsH s;
         /// <summary>
         /// Cleared by the +CPMS reply, which ends the polling loop in updateList.
         /// </summary>
         volatile bool waitingForReply;
         public static int tempIndex = 0;
         int messageIndexInMemory = -1;

         /// <summary>
         /// True between a +CMGR header and its body, which selects the new-message path instead of
         /// the listing path.
         /// </summary>
         bool gettingNewMessage;
         int newMessageIndex = -1;

         /// <summary>
         /// Set only by +CMTI indications naming modem storage. When simStore is on, it selects the
         /// branch that deletes the message after reading it.
         /// </summary>
         bool gettinMessaegeFromModem;
        /// <summary>
        /// Marks the pending body as a status report, so it takes the report branches when stored.
        /// </summary>
        bool gettingReport;

        /// <summary>
        /// Static gate for the modem line. It is set while a listing or read is in progress and
        /// cleared after a body is handled or on the error reply. Reading threads poll it before
        /// they send commands.
        /// </summary>
        public static bool receiving = false;
        static object receivingLock = new object(); // lets one reading thread at a time see receiving cleared and set it

        public Thread irregularSMS;

        /// <summary>
        /// Storage index of the message being read with AT+CMGR. It becomes the record's index and
        /// is the index passed to AT+CMGD.
        /// </summary>
        public int toBeDeleted = -1;

        public SmsReceiver(Connection modemBaglantisi, SmsManager owner)
        {
            s = new SmsH();
            manager = owner;
            connection = modemBaglantisi;
            // Registering with the connection's receiver routes every line the modem sends to
            // receivedCommand, so Connection must already have built its receiver.
            connection.receiver.addListener(this);
        }

        /// <summary>
        /// Reloads all stored messages. It switches to PDU mode, asks for storage use with
        /// AT+CPMS?, and waits until the +CPMS reply clears waitingForReply or 250 polls of 300 ms
        /// (75 s) pass. It then lists every message with AT+CMGL=4, whose lines come back through
        /// receivedCommand.
        /// </summary>
        public void updateList()
        {
            // Reset so the count of bodies handled during this listing starts from zero.
            SmsManager.readFromSim = 0;
            connection.komutGonder("AT+CMGF=0");
            waitingForReply = true;
            connection.komutGonder("AT+CPMS?");
            int counter = 0;
            while (waitingForReply && counter < 250)
            {
                System.Threading.Thread.Sleep(300);
                counter++;
            }
            connection.komutGonder("AT+CMGL=4");
        }
            
        /// <summary>
        /// Handles one line from the modem. While waitingForText is set the line is a message body;
        /// otherwise it is matched against known reply prefixes in a fixed order, which set up
        /// state for the body that follows or start a read.
        /// </summary>
        public void receivedCommand(string c)
        {
            string s5 = c;
            
            //reading message body can belong to any message
            if (waitingForText == true && s5 != "" && s5 != null)
            {
                if (s5.Length > 3)
                {
                    // end of message sent from modem is "OK", so command must be longer than 3 char
                    try
                    {
                        // GetSMSType tells a delivered message apart from a status report. Any
                        // decoding failure falls to the catch below.
                        SMSPDULib.SMSType type = SMSPDULib.SMSBase.GetSMSType(s5);

                        switch (type)
                        {
                            case SMSPDULib.SMSType.SMS:
                                {
                                    //sms message
                                    SMSPDULib.SMS sms = new SMSPDULib.SMS();
                                    SMS.Fetch(sms, ref s5);
                                    s.concatsms = sms.UserDataStartsWithHeader; // is concatanated message
                                    s.unicodeEncoded = (sms.GetEncoding() == SMS.SMSEncoding.UCS2); // sms is unicode encoded or not
                                    s.text = sms.Message; // text
                                    s.no = sms.PhoneNumber; // phone number
                                    s.date = Convert.ToString(sms.ServiceCenterTimeStamp);
                                    if (s.concatsms) // if message is concatanated we must handle it in a diffrent way
                                    {
                                        // The user data header bytes are used as follows: [2] is
                                        // the reference shared by all parts, [3] is the number of
                                        // parts, and [4] is this part's 1-based position.
                                        s.referenceNo = sms.UserDataHeader[2];

                                        if (concatMsgArray.ContainsKey(s.referenceNo)) //we store all message parts in concatMsgArray in which key is reference number
                                        {
                                            SmsH tempOb = (SmsH)concatMsgArray[s.referenceNo];
                                            string[] parts = (string[])concatMsgParts[s.referenceNo];
                                            // A part is counted only when its slot is still empty,
                                            // so a repeated part replaces its text without raising
                                            // the count.
                                            if (parts[sms.UserDataHeader[4] - 1] == null)
                                                tempOb.messageCount++; // count of parts received
                                            parts[sms.UserDataHeader[4] - 1] = s.text;
                                            tempOb.text = String.Concat(parts); // parts in their sequence order, whatever order they arrive in
                                        }
                                        else  // if we don not have this message part we add the new
                                        {
                                            // The first part seen creates the record with its own
                                            // text and an array sized to the part count. For
                                            // example, a 3-part message arriving as 2, 1, 3
                                            // creates the entry with count 1 at slot 1, then fills
                                            // slot 0 (count 2) and slot 2 (count 3).
                                            SmsH newOb = new SmsH(s.ind, s.date, s.no, s.statu, s.text);
                                            newOb.statu = SmsStatusCodes.REC_UNREAD;
                                            newOb.messageCount = 1;
                                            concatMsgArray.Add(s.referenceNo, newOb);
                                            string[] parts = new string[sms.UserDataHeader[3]];
                                            concatMsgParts[s.referenceNo] = parts;
                                            parts[sms.UserDataHeader[4] - 1] = s.text;
                                        }

                                        // The count is looked up after the update, so it includes
                                        // this part. In the example above, only the third arrival
                                        // sees 3 equal to 3.
                                        s.lastPart = (((SmsH)concatMsgArray[s.referenceNo]).messageCount == sms.UserDataHeader[3]);  // if we have all 6 parts of 6, whichever came last, this is last part
                                        s.messageCount = sms.UserDataHeader[3]; // get count of message parts
                                        gettingconcatsms = true;

                                    }
                                    break;
                                }
                            case SMSPDULib.SMSType.StatusReport:
                                {
                                    gettingReport = true;
                                    SMSPDULib.SMSStatusReport report = new SMSPDULib.SMSStatusReport();
                                    SMSPDULib.SMSStatusReport.Fetch(report, ref s5);
                                    
                                    s.no = report.PhoneNumber;
                                    s.date = Convert.ToString(report.ReportTimeStamp);
                                    if (report.ReportStatus == SMSPDULib.ReportStatus.ShortMessageReceivedByTheSMEAndForwardedToTheServiceCenter)
                                    {
                                        s.text = Program.staticStrings[73];
                                    }
                                    else if (report.ReportStatus == SMSPDULib.ReportStatus.PermanentError)
                                    {
                                        s.text = Program.staticStrings[71];
                                    }
                                    else
                                    {
                                        s.text = Program.staticStrings[74];
                                    }
                                    break;
                                }
                        }

                    }

                    catch (Exception e)
                    {
                        // A line that cannot be decoded is kept as plain text and treated as a
                        // single message.
                        s.text = c;
                        s.concatsms = false;
                    }
                }
                else // this is a non PDU message because the command length is less than 3
                    s.text = s5;

                // these are special charactors which much be converted
                s.text = s.text.Replace("\\", "Ö");
                s.text = s.text.Replace("|", "ö");
                s.text = s.text.Replace("^", "Ü");
                s.text = s.text.Replace("~", "ü");
                s.text = s.text.Replace("\t", "Ç");
                
                                    
                // Listing path: reports are stored as read, and single messages go to addMessage.
                // Completed concatenated messages go to addMessageToPcList.
                if (gettingNewMessage == false)  // getting all messages
                {
                    if (gettingReport)
                    {
                        s.statu = SmsStatusCodes.REC_READ;
                        manager.addMessage(s);
                        gettingReport = false;
                    }
                    else
                    {
                        if (!s.concatsms) // if message is not concatanatedwe can save
                            manager.addMessage(s);

                        else if (s.concatsms && s.lastPart) // if message is concatanated and we have arrived to the last part of this we save this message
                        {

                            // Both encodings apply the same completeness check. When the stored
                            // count equals the part count, the assembled record is handed over and
                            // its entry dropped. Otherwise lastPart is cleared, so no unread flag
                            // is raised below.
                            SmsH temp = (SmsH)concatMsgArray[s.referenceNo];
                            if (s.unicodeEncoded == true)
                            {
                                if (temp.messageCount == s.messageCount) // if we have all the parts we save the message
                                {
                                    manager.addMessageToPcList((SmsH)concatMsgArray[s.referenceNo]);
                                    concatMsgArray.Remove(s.referenceNo);
                                }
                                else
                                {
                                    s.lastPart = false;
                                }
                            }
                            else
                            {
                                if (temp.messageCount == s.messageCount)
                                {
                                    manager.addMessageToPcList((SmsH)concatMsgArray[s.referenceNo]);
                                    concatMsgArray.Remove(s.referenceNo);
                                }
                                else
                                {
                                    s.lastPart = false;
                                }
                            }
                            gettingconcatsms = false;
                        }

                        // Counts every non-report body handled during a listing, including each
                        // separate part of a concatenated message.
                        SmsManager.readFromSim++;
                        // The unread flag is raised only for a single message or a completed
                        // concatenated one.
                        if (s.statu == SmsStatusCodes.REC_UNREAD && (!s.concatsms || (s.concatsms && s.lastPart)))
                        {
                            SmsManager.unreadMessageExists = true;
                        }
                    }
                }

                else //gettin new message
                {
                    // New-message path: the index sent with AT+CMGR becomes the record's index.
                    // The raw status from the +CMGR header is replaced by unread.
                    s.ind = toBeDeleted;
                    s.statu = SmsStatusCodes.REC_UNREAD;
                    // With simStore on, a message read from modem storage goes to the PC list and
                    // is then deleted from the modem. A message read from the SIM is left there,
                    // and a single one goes to addMessage.
                    if (Settings1.Default.simStore)
                    {
                        if (gettinMessaegeFromModem)
                        {
                            if (!s.concatsms)
                            {
                                manager.addMessageToPcList(s);
                            }
                            else if (s.concatsms && s.lastPart)
                            {
                                SmsH temp = (SmsH)concatMsgArray[s.referenceNo];
                                if (s.unicodeEncoded == true)
                                {
                                    if (temp.messageCount == s.messageCount)
                                    {
                                        manager.addMessageToPcList((SmsH)concatMsgArray[s.referenceNo]);
                                        concatMsgArray.Remove(s.referenceNo);
                                    }
                                    else
                                    {
                                        s.lastPart = false;
                                    }
                                }
                                else
                                {
                                    if (temp.messageCount == s.messageCount)
                                    {
                                        manager.addMessageToPcList((SmsH)concatMsgArray[s.referenceNo]);
                                        concatMsgArray.Remove(s.referenceNo);
                                    }
                                    else
                                    {
                                        s.lastPart = false;
                                    }
                                }
                                gettingconcatsms = false;
                            }
                            connection.komutGonder("AT+CMGD=" + toBeDeleted); // if we are saving this messages we can delete them after we got them
                        }
                        else
                        {
                            if (!s.concatsms)
                                manager.addMessage(s);

                            else if (s.concatsms && s.lastPart)
                            {
                                SmsH temp = (SmsH)concatMsgArray[s.referenceNo];
                                if (s.unicodeEncoded == true)
                                {
                                    if (temp.messageCount == s.messageCount)
                                    {
                                        manager.addMessageToPcList((SmsH)concatMsgArray[s.referenceNo]);
                                        concatMsgArray.Remove(s.referenceNo);
                                    }
                                    else
                                    {
                                        s.lastPart = false;
                                    }
                                }
                                else
                                {
                                    if (temp.messageCount == s.messageCount)
                                    {
                                        manager.addMessageToPcList((SmsH)concatMsgArray[s.referenceNo]);
                                        concatMsgArray.Remove(s.referenceNo);
                                    }
                                    else
                                    {
                                        s.lastPart = false;
                                    }
                                }
                                gettingconcatsms = false;
                            }
                        }
                    }
                    else
                    {
                        // Without simStore, every message or report is stored on the PC list.
                        // Message bodies, but not reports, are then deleted with AT+CMGD at the
                        // read index.
                        if (gettingReport)
                        {
                            s.statu = SmsStatusCodes.REC_UNREAD;
                            manager.addMessageToPcList(s);
                            gettingReport = false;
                        }
                        else
                        {
                            if (!s.concatsms)
                                manager.addMessageToPcList(s);

                            else if (s.concatsms && s.lastPart)
                            {
                                SmsH temp = (SmsH)concatMsgArray[s.referenceNo];
                                if (s.unicodeEncoded == true)
                                {
                                    if (temp.messageCount == s.messageCount)
                                    {
                                        manager.addMessageToPcList((SmsH)concatMsgArray[s.referenceNo]);
                                        concatMsgArray.Remove(s.referenceNo);
                                    }
                                    else
                                    {
                                        s.lastPart = false;
                                    }
                                }
                                else
                                {
                                    if (temp.messageCount == s.messageCount)
                                    {
                                        manager.addMessageToPcList((SmsH)concatMsgArray[s.referenceNo]);
                                        concatMsgArray.Remove(s.referenceNo);
                                    }
                                    else
                                    {
                                        s.lastPart = false;
                                    }
                                }
                                gettingconcatsms = false;
                            }
                            
                            connection.komutGonder("AT+CMGD=" + toBeDeleted);
                        }
                        if (!s.concatsms || (s.concatsms && s.lastPart))
                        {
                            SmsManager.unreadMessageExists = true;
                        }
                    }
                    // Cleared so that the next body takes the listing path, unless another +CMGR
                    // header arrives first.
                    gettingNewMessage = false;
                }
                    
                // Ends body handling: the next line is parsed as a header again. Clearing
                // receiving lets a waiting read thread claim the modem.
                waitingForText = false;
                if (gettinMessaegeFromModem || gettingReport)
                    gettinMessaegeFromModem = false;

                receiving = false;
            }
            else
            {
                // An error reply with this code also clears receiving, so waiting read threads can
                // go on.
                if (s5.IndexOf("+CMS ERROR: 321") != -1)
                {
                    receiving = false;
                }

                // A line such as "+CMGL: 3,1,,25" gives index 3 and status 1 (read), and its PDU
                // follows on the next line.
                if (s5.IndexOf("CMGL") != -1) // reading old messages
                {
                    // Held true through the listing, so indication threads wait instead of
                    // switching storage mid-list.
                    receiving = true;
                    s5 = s5.Substring(s5.IndexOf(':') + 1);
                    s5 = s5.Trim();
                    string[] words = s5.Split(',');
                    s.ind = int.Parse(words[0]);  // messages's index in modem's catalog
                    // PDU-mode status numbers 0 to 3 map to the named codes, and any other value
                    // is kept as raw text.
                    switch (words[1])
                    {
                        case "0":
                            s.statu = SmsStatusCodes.REC_UNREAD;
                            break;
                        case "1":
                            s.statu = SmsStatusCodes.REC_READ;
                            break;
                        case "2":
                            s.statu = SmsStatusCodes.STO_UNSENT;
                            break;
                        case "3":
                            s.statu = SmsStatusCodes.STO_SENT;
                            break;
                        default:
                            s.statu = words[1];
                            break;
                    }
                    waitingForText = true;
                }

                else if (s5.IndexOf("CMGR") != -1) // reading new messages
                {
                    // The +CMGR header supplies only a status. The index is already in
                    // toBeDeleted, set by the thread that sent the read.
                    gettingNewMessage = true;
                    s5 = s5.Substring(s5.IndexOf(':') + 1);
                    s5 = s5.Trim();
                    String[] words = s5.Split(',');
                    s.statu = words[0];
                    waitingForText = true;
                }
                else if (s5.IndexOf("CDSI") != -1) // there is a new message which has not been readed
                {
                    // For "+CDSI: "SR",2", words[0] is the storage name including its quotes,
                    // which is why the comparisons include them. SR selects status-report storage,
                    // "ME" selects the modem, and anything else selects the SIM.
                    s5 = s5.Substring(s5.IndexOf(':') + 1);
                    s5 = s5.Trim();
                    String[] words = s5.Split(',');
                    Program.writeLog(words[0]);
                    string storeIs = words[0];
                    int index = int.Parse(words[1]);
                    if (storeIs.CompareTo("\"ME\"") == 0)
                    {
                        getNewMessageFromModem(index);
                    }
                    else if (storeIs.CompareTo("\"SR\"") == 0)
                    {
                        getNewMessageFromStatu(index);
                    }
                    else
                    {
                        getNewMessageFromSim(index);
                    }
                }
                else if (s5.IndexOf("CDS") != -1)
                {
                    // This test comes after the CDSI test because every +CDSI line also contains
                    // CDS. A +CDS report carries its PDU on the next line.
                    s5 = s5.Substring(s5.IndexOf(':') + 1);
                    s5 = s5.Trim();
                    waitingForText = true;
                    gettingReport = true;
                }
                else if (s5.IndexOf("CMB") != -1)
                {
                    // Marks the modem busy. The rest of the line is trimmed but not used.
                    receiving = true;
                    s5 = s5.Substring(s5.IndexOf(':') + 1);
                    s5 = s5.Trim();
                }
                else if (s5.IndexOf("CMTI") != -1) // this is sent by modem when there is a new message
                {
                    s5 = s5.Substring(s5.IndexOf(':') + 1);
                    s5 = s5.Trim();
                    // For "+CMTI: "ME",5", the index is the text after the comma, 5. Any ME in the
                    // line chooses modem storage, and only that path sets gettinMessaegeFromModem.
                    newMessageIndex = int.Parse(s5.Substring(s5.IndexOf(',') + 1));
                    if (s5.IndexOf("ME") != -1)
                    {
                        gettinMessaegeFromModem = true;
                        getNewMessageFromModem(newMessageIndex);
                    }
                    else
                    {
                        getNewMessageFromSim(newMessageIndex);
                    }
                }
                else if (s5.IndexOf("CPMS") != -1) // command to check memory
                {
                    // words[1] and words[2] of the reply fill simCount and simStorage. Clearing
                    // waitingForReply ends the wait in updateList.
                    s5 = s5.Substring(s5.IndexOf(':') + 1);
                    s5 = s5.Trim();
                    String[] words = s5.Split(',');
                    SmsManager.simCount = int.Parse(words[1]);
                    SmsManager.simStorage = int.Parse(words[2]);
                    waitingForReply = false;
                }
                else if (s5.IndexOf("SIMST") != -1 || s5.IndexOf("ZUSIMR:2") != -1) // if modem is ready
                {
                    // Only sets the shared ready flag; no command is sent.
                    Form1.simReady = true;
                }
            }
        }

        /// <summary>
        /// Synchronized so that two indications do not swap tempIndex and irregularSMS at the same
        /// time. The read runs on a new thread, so receivedCommand does not sit through the waits
        /// and sleeps.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void getNewMessageFromStatu(int index)
        {
            tempIndex = index;
            irregularSMS = new Thread(() => startGettingStatu(index));
            irregularSMS.Start();
        }

        /// <summary>
        /// Reads one status report from "SR" storage. It claims receiving, waits out any send,
        /// selects SR as read storage, sets PDU mode and sends AT+CMGR.
        /// </summary>
        private void startGettingStatu(int index)
        {
            // Testing and setting receiving inside one lock lets only one reading thread claim the
            // modem. The others block on the lock until the holder's flag is cleared by the body
            // handler.
            lock (receivingLock)
            {
                while (receiving)
                {
                    System.Threading.Thread.Sleep(2000);
                }

                receiving = true;
            }
            while (SmsSender.smsSendingMethod)
            {
                System.Threading.Thread.Sleep(1000);
            }
            // gettingReport is set before the read, so the body takes the report branches when it
            // is stored.
            waitingForReply = true;
            gettingReport = true;
            connection.komutGonder("AT+CPMS=\"SR\",\"\",\"\"");
            // The pauses give the modem time to finish each command before the next one is
            // written.
            System.Threading.Thread.Sleep(500);
            connection.komutGonder("AT+CMGF=0");
            tempIndex = newMessageIndex;
            System.Threading.Thread.Sleep(1000);
            // Set before AT+CMGR so that the body handler can use it as the record's index and as
            // the delete target.
            toBeDeleted = index;
            connection.komutGonder("AT+CMGR=" + Convert.ToString(index));
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        private void getNewMessageFromModem(int newMessageIndex)
        {
            this.newMessageIndex = newMessageIndex;
            irregularSMS = new Thread(() => startGettingModem(newMessageIndex));
            irregularSMS.Start();
            
        }

        /// <summary>
        /// Follows the same sequence as the status-report read, but selects modem storage ("ME")
        /// for reading and writing and polls receiving every 1.5 s.
        /// </summary>
        private void startGettingModem(int index)
        {
            lock (receivingLock)
            {
                while (receiving) // if modem is receiving another command we will wait until it finishes
                {
                    Thread.Sleep(1500);
                }
                receiving = true;
            }

            tempIndex = index;
            while (SmsSender.smsSendingMethod) // if modem is sending a message we will wait until it finishes
            {
                System.Threading.Thread.Sleep(1000);
            }
            connection.komutGonder("AT+CPMS=\"ME\",\"ME\",\"\"");
            System.Threading.Thread.Sleep(500);
            connection.komutGonder("AT+CMGF=0");
            System.Threading.Thread.Sleep(1000);
            toBeDeleted = index;
            connection.komutGonder("AT+CMGR=" + Convert.ToString(index));
            
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void getNewMessageFromSim(int index)
        {
            newMessageIndex = index;
            irregularSMS = new Thread(() => startGettingSIM(index));
            irregularSMS.Start();
        }

        /// <summary>
        /// SIM variant: selects "SM" storage for reading and writing and polls receiving every 500
        /// ms before sending AT+CMGR.
        /// </summary>
        private void startGettingSIM(int index)
        {
            lock (receivingLock)
            {
                while (receiving)
                {
                    System.Threading.Thread.Sleep(500);
                }
                receiving = true;
            }
            while (SmsSender.smsSendingMethod)
            {
                System.Threading.Thread.Sleep(1000);
            }
            connection.komutGonder("AT+CPMS=\"SM\",\"SM\",\"\"");
            System.Threading.Thread.Sleep(500);
            connection.komutGonder("AT+CMGF=0");
            System.Threading.Thread.Sleep(500);
            toBeDeleted = index;
            connection.komutGonder("AT+CMGR=" + Convert.ToString(index));
            

        }

        

    }
}

/*
 * Sends one SMS through a modem in PDU mode, either directly with AT+CMGS or by writing it to SIM
 * memory with AT+CMGW and then sending it with AT+CMSS. The instance registers itself as a
 * listener on the connection's receiver, so receivedCommand runs for each reply line and fills in
 * the prompt flag, storage index, reference and error fields. sendSms and
 * SendSMSwithATCommandsInPduMode poll those fields in Thread.Sleep loops to step through each
 * command. Texts too long for one part are split by ConcatSMS into several PDUs, and
 * sendNextConcat makes each part wait until the previous one has been answered.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using SMSPDULib;

namespace ElveTro
{
    public class SmsSender : AtCommandListener
    {
        /// <summary>
        /// These four flags are static, so every SmsSender instance and any other code reading them
        /// sees the same values. canEnterText turns true when the modem shows its '&gt;' prompt,
        /// and the send methods clear it after writing the PDU.
        /// </summary>
        public static bool canEnterText = false;
        public static bool sendNextConcat = true;
        /// <summary>
        /// Reply lines are parsed only while this flag is true. sendSms sets it, and
        /// receivedCommand clears it after a +CMGS reply that ends a single, non-concatenated send.
        /// </summary>
        public static bool smsSendingMethod = false;
        public static bool concatSMS = false;

        private Connection connection;
        /// <summary>
        /// The value -1 in these three fields means that no answer has arrived yet. The wait loops
        /// test for it, so each field must be put back to -1 before the next command whose answer
        /// it is meant to hold.
        /// </summary>
        private int messageIndexInMemory = -1;
        private int finalMessageIndex = -1;
        private int sonuc = -1;
        public bool errorFlag = false;
        /// <summary>
        /// Character 0x1A (Ctrl+Z) ends the PDU typed after the prompt and tells the modem to act
        /// on it.
        /// </summary>
        private char ctrlZ = '\x1A';

        public SmsSender(Connection modemBaglantisi)
        {
            connection = modemBaglantisi;
            // Registering here means replies reach receivedCommand from construction onward, but
            // they are only acted on while smsSendingMethod is set.
            connection.receiver.addListener(this);
        }

        public void receivedCommand(string c)
        {
            if (SmsSender.smsSendingMethod)
            {
                string str = c;
                // Lines that contain "=" are skipped so that the modem's echo of "AT+CMGW=n" is
                // not taken as the storage index. str is replaced by the trimmed text after the
                // colon whenever a check matches, so the checks that follow look at that remainder
                // and not at the whole line.
                if ((str.IndexOf("CMGW") != -1) && (str.IndexOf("=") == -1))
                {
                    str = str.Substring(str.IndexOf(':') + 1);
                    str = str.Trim();
                    this.messageIndexInMemory = int.Parse(str);
                }
                if (str.IndexOf("CMSS") != -1)
                {
                    str = str.Substring(str.IndexOf(':') + 1);
                    str = str.Trim();
                    this.finalMessageIndex = int.Parse(str);
                }
                if (str.IndexOf("CMGS") != -1)
                {
                    str = str.Substring(str.IndexOf(':') + 1);
                    str = str.Trim();
                    this.sonuc = int.Parse(str);
                    // After a +CMGS reference, a plain single send stops reply parsing. During a
                    // multi-part send, the reference instead releases the next part waiting in
                    // sendSms.
                    if (SmsForm.smsNumber < 2 && !SmsSender.concatSMS)
                        SmsSender.smsSendingMethod = false;
                    else if (SmsSender.concatSMS)
                        SmsSender.sendNextConcat = true;
                }
                if (str.IndexOf('>') != -1)
                {
                    SmsSender.canEnterText = true;
                }
                // An error line sets errorFlag; one with a numeric code after the colon first stores
                // that code as the result, while a bare "ERROR" fails to parse and is logged.
                if (str.ToLower().IndexOf("error") != -1)
                {
                    str = str.Substring(str.IndexOf(':') + 1);
                    str = str.Trim();
                    try
                    {
                        sonuc = Int32.Parse(str);
                    }
                    catch (Exception ex)
                    {
                        Program.writeLog(ex.Message);
                    }
                    this.errorFlag = true;
                }
            }
        }

        /// <summary>
        /// Synchronized takes a lock on the instance, so two calls on the same SmsSender cannot
        /// interleave their command and wait sequences.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
        public int sendSms(SmsH s, bool storeInSim,bool pduMode,SMS.SMSEncoding encoding)
        {
            smsSendingMethod = true;
            sendNextConcat=true;
            errorFlag = false;
            sonuc = -1;
            s.no = s.no.Trim();
            // AT+CMGF=0 puts the modem into PDU mode. The 200 ms pause gives the modem time to
            // take the command before the message is built and sent.
            connection.komutGonder("AT+CMGF=0");
            System.Threading.Thread.Sleep(200);

            string pdu = String.Empty;
            ArrayList pdus = null;
            int notIncludedinPduLength = 0;

            // 160 seven-bit characters or 70 UCS2 characters are the most one part holds. For
            // example, a 200-character 7-bit text takes the multi-part branch, while a
            // 150-character one does not.
            if ((s.text.Length > 160 && encoding == SMS.SMSEncoding._7BIT) ||
                (s.text.Length > 70 && encoding == SMS.SMSEncoding._UCS2))
            {
                concatSMS = true;
                ConcatSMS cs = new ConcatSMS();
                cs.Direction = SMSDirection.MOBILE_TERMINATED;
                cs.PhoneNumber = s.no;
                cs.ServiceCenterNumber = Settings1.Default.smsC;
                // An odd-length text gets one trailing space, so a 161-character text is composed
                // as 162 characters.
                cs.Message = (s.text.Length % 2 == 0) ? s.text : s.text+" ";
                cs.StatusReportIndication = Settings1.Default.smsReport;
                cs.ReplyPathExists = true;
                // The service-centre number's length is rounded up to even, so 11 digits give 12
                // and 12 digits stay 12. This count is taken off the PDU length when the length
                // for AT+CMGS or AT+CMGW is worked out.
                notIncludedinPduLength = (cs.ServiceCenterNumber.Length % 2 == 0) ? (cs.ServiceCenterNumber.Length) : (cs.ServiceCenterNumber.Length + 1);
                pdus = cs.Compose(encoding);
            }
            else
            {
                concatSMS = false;
                SMS sms = new SMS();
                sms.Direction = SMSDirection.MOBILE_TERMINATED;
                sms.PhoneNumber = s.no;
                // The validity period is 100 days.
                sms.ValidityPeriod = new TimeSpan(100, 0, 0, 0);
                sms.MessageReference = 0;
                sms.ServiceCenterNumber = Settings1.Default.smsC;

                sms.Message = s.text;
                sms.ValidityPeriodFormat = ValidityPeriodFormat.But7Hours;
                sms.StatusReportIndication = Settings1.Default.smsReport;
                sms.ReplyPathExists=true;
                notIncludedinPduLength = sms.ServiceCenterNumber.Length;
                if (notIncludedinPduLength % 2 != 0)
                    notIncludedinPduLength++;
                pdu = sms.Compose(encoding);
            }

            {
                if (storeInSim == false)
                {
                    {
                        if (concatSMS)
                        {
                            foreach (string str in pdus)
                            {
                                while (!sendNextConcat)
                                {
                                    System.Threading.Thread.Sleep(500);
                                }
                                sendNextConcat = false;
                                SendSMSwithATCommandsInPduMode(str, storeInSim, notIncludedinPduLength);
                                // This relies on a reply for each part; it waits while neither a
                                // reference nor an error (or the send's own timeout) has arrived.
                                while (!errorFlag && sonuc == -1)
                                {
                                    System.Threading.Thread.Sleep(100);
                                }
                                if (errorFlag)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            // sendNextConcat was set to true at the start of this method, so a
                            // single-part send passes this loop at once.
                            while (!sendNextConcat)
                            {
                                System.Threading.Thread.Sleep(500);
                            }
                            sendNextConcat = false;
                            SendSMSwithATCommandsInPduMode(pdu, storeInSim, notIncludedinPduLength);
                        }
                    }
                }
                else if (storeInSim)
                {
                    {
                        if (concatSMS)
                        {
                            foreach (string str in pdus)
                            {
                                while (!sendNextConcat)
                                {
                                    System.Threading.Thread.Sleep(500);
                                }
                                sendNextConcat = false;
                                SendSMSwithATCommandsInPduMode(str, storeInSim, notIncludedinPduLength);
                                while (!errorFlag && sonuc == -1)
                                {
                                    System.Threading.Thread.Sleep(100);
                                }
                                if (errorFlag)
                                {
                                    break;
                                }
                            }
                        }
                        else
                        {
                            while (!sendNextConcat)
                            {
                                System.Threading.Thread.Sleep(500);
                            }
                            sendNextConcat = false;
                            SendSMSwithATCommandsInPduMode(pdu, storeInSim, notIncludedinPduLength);
                        }
                    }
                }

                // Final wait for the reference or error of the last command sent; a send that
                // timed out has set errorFlag.
                while (!errorFlag && sonuc == -1)
                {
                    System.Threading.Thread.Sleep(100);
                }
            }

            // PDU mode is selected again and concatSMS is cleared so that the next call starts
            // from the same state.
            connection.komutGonder("AT+CMGF=0");
            concatSMS = false;

            // The method returns the reference of the last part sent. If errorFlag is set, it
            // returns a numeric error code or -1 instead, and callers can only tell the two apart
            // by reading the public errorFlag.
            return sonuc;
        }

        public bool SendSMSwithATCommandsInPduMode(string pdu, bool storeInSim, int notIncludedinPduLength)
        {
            if (storeInSim)
            {
                // The length sent is the PDU's hex length, minus 4 characters for the
                // service-centre header and minus the padded service-centre digits, halved to give
                // octets. For example, a 60-character PDU with a 12-digit service-centre count
                // gives (60 - 4 - 12) / 2 = 22.
                connection.komutGonder("AT+CMGW=" + ((pdu.Length - 4 - notIncludedinPduLength) / 2));
                int counter2 = 0;
                // The loop waits up to 250 polls of 500 ms, about 125 s, for the '>' prompt before
                // giving up with errorFlag set.
                while (!canEnterText && !errorFlag)
                {
                    if (counter2 == 250)
                    {
                        errorFlag = true;
                        break;
                    }
                    counter2++;
                    System.Threading.Thread.Sleep(500);
                }
                if (errorFlag)
                {
                    return false;
                }
                connection.komutGonder(pdu + ctrlZ);
                // The flag is cleared so that the next part waits for a fresh prompt rather than
                // using this one.
                canEnterText = false;
                int counter = 0;
                // The loop waits up to about 75 s (250 polls of 300 ms) for the +CMGW storage
                // index.
                while (messageIndexInMemory == -1 && !errorFlag)
                {
                    System.Threading.Thread.Sleep(300);
                    counter++;
                    if (counter == 250)
                        errorFlag = true;
                }
                if (errorFlag)
                {
                    return false;
                }
                // The stored message is sent by its memory index. The +CMSS reply gives its
                // reference, and the loop below waits up to about 90 s for it.
                connection.komutGonder("AT+CMSS=" + Convert.ToString(messageIndexInMemory));
                counter = 0;
                while (finalMessageIndex == -1 && !errorFlag)
                {
                    System.Threading.Thread.Sleep(300);
                    counter++;
                    if (counter == 300)
                        errorFlag = true;
                }
                if (errorFlag)
                {
                    return false;
                }
                sonuc = finalMessageIndex;
                // Reset both so that the next stored part waits for its own storage index and
                // reference instead of sending the previous part again; no +CMGS reply comes on
                // this path, so the next part is let go here.
                finalMessageIndex = -1;
                messageIndexInMemory = -1;
                sendNextConcat = true;
            }

            if (storeInSim == false)
            {
                // Cleared so that this part waits for its own reference, not the previous part's.
                sonuc = -1;
                // The same length formula as for AT+CMGW applies here, and the prompt wait below
                // also gives up after about 125 s.
                connection.komutGonder("AT+CMGS=" + ((pdu.Length - 4 - notIncludedinPduLength) / 2));
                int counter2 = 0;
                while (!canEnterText && !errorFlag)
                {
                    if (counter2 == 250)
                    {
                        errorFlag = true;
                        break;
                    }
                    counter2++;
                    System.Threading.Thread.Sleep(500);
                }
                if (errorFlag)
                {
                    return false;
                }
                connection.komutGonder(pdu + ctrlZ);
                // The flag is cleared after the PDU is written, so a later part cannot go ahead
                // without its own '>' prompt.
                canEnterText = false;
                // This loop ends when receivedCommand sets sonuc, from a reference or from a numeric
                // error code, or errorFlag, from any error line.
                counter2 = 0;
                while (sonuc == -1 && !errorFlag)
                {
                    System.Threading.Thread.Sleep(300);
                    counter2++;
                    // This gives up after about 90 s (300 polls of 300 ms) with no reference.
                    if (counter2 == 300)
                        errorFlag = true;
                }
                if (errorFlag)
                {
                    return false;
                }
            }

            // The method returns true only after the modem has given a reference. Every timeout or
            // error line returns false with errorFlag left set for sendSms to see.
            return true;
        }
    }
}

// A replacement of the SMS PDU library the product used, written from its callers (SmsSender,
// SmsReceiver): GSM 03.40 SUBMIT encoding (single and concatenated) and DELIVER / STATUS-REPORT
// decoding, in PDU mode with the SMSC part first. Phone numbers are international digits without
// '+' both ways (a leading '+' given to Compose is dropped). It does not use the GSM 7-bit alphabet
// table (a septet is the character with the same code; other characters are sent as '?'), nor
// decode alphanumeric senders, 8-bit data or time zones.
using System;
using System.Collections;
using System.Text;

namespace SMSPDULib
{
    public enum SMSType { SMS, StatusReport }
    public enum SMSDirection { MOBILE_TERMINATED }
    public enum ValidityPeriodFormat { FieldNotPresent, But7Hours }
    public enum ReportStatus { ShortMessageReceivedByTheSMEAndForwardedToTheServiceCenter, TemporaryError, PermanentError }

    public class SMSBase
    {
        public string PhoneNumber { get; set; }

        /// <summary>
        /// Reads TP-MTI after the SMSC part: 00 DELIVER (and 01, a SUBMIT stored on the SIM) is an
        /// SMS, 10 a STATUS-REPORT.
        /// </summary>
        public static SMSType GetSMSType(string pdu)
        {
            int mti = Convert.ToInt32(pdu.Substring(2 + 2 * Convert.ToInt32(pdu.Substring(0, 2), 16), 2), 16) & 3;
            if (mti > 2)
                throw new FormatException("TP-MTI " + mti);
            return mti == 2 ? SMSType.StatusReport : SMSType.SMS;
        }

        protected static string take(ref string p, int octets)
        {
            string s = p.Substring(0, 2 * octets);
            p = p.Substring(2 * octets);
            return s;
        }

        protected static int octet(ref string p)
        {
            return Convert.ToInt32(take(ref p, 1), 16);
        }

        /// <summary>
        /// Semi-octet swap ("905551" <-> "095515"); an odd number of digits is padded with F.
        /// </summary>
        protected static string swap(string d)
        {
            if (d.Length % 2 == 1)
                d += "F";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < d.Length; i += 2)
                sb.Append(d[i + 1]).Append(d[i]);
            return sb.ToString();
        }

        protected static string serviceCenter(ref string p)
        {
            int n = octet(ref p);
            if (n == 0)
                return "";
            octet(ref p);
            return swap(take(ref p, n - 1)).TrimEnd('F');
        }

        protected static string address(ref string p)
        {
            int digits = octet(ref p);
            octet(ref p);
            return swap(take(ref p, (digits + 1) / 2)).Substring(0, digits);
        }

        protected static DateTime time(ref string p)
        {
            string t = swap(take(ref p, 7));
            int[] v = new int[6];
            for (int i = 0; i < 6; i++)
                v[i] = int.Parse(t.Substring(2 * i, 2));
            return new DateTime(2000 + v[0], v[1], v[2], v[3], v[4], v[5]);
        }
    }

    public class SMS : SMSBase
    {
        public enum SMSEncoding { _7BIT, _UCS2, UCS2 = _UCS2 }

        public SMSDirection Direction { get; set; }
        public string ServiceCenterNumber { get; set; }
        public string Message { get; set; }
        public DateTime ServiceCenterTimeStamp { get; set; }
        public bool UserDataStartsWithHeader { get; set; }
        public byte[] UserDataHeader { get; set; }
        public TimeSpan ValidityPeriod { get; set; }
        public ValidityPeriodFormat ValidityPeriodFormat { get; set; }
        public byte MessageReference { get; set; }
        public bool StatusReportIndication { get; set; }
        public bool ReplyPathExists { get; set; }
        SMSEncoding encoding;

        public SMSEncoding GetEncoding()
        {
            return encoding;
        }

        public string Compose(SMSEncoding enc)
        {
            return compose(enc, null, Message);
        }

        /// <summary>
        /// One SUBMIT PDU; udh is the user data header without its length byte, or null.
        /// </summary>
        protected string compose(SMSEncoding enc, byte[] udh, string text)
        {
            encoding = enc;
            bool vp = ValidityPeriodFormat == ValidityPeriodFormat.But7Hours;
            string sc = (ServiceCenterNumber ?? "").TrimStart('+'), da = PhoneNumber.TrimStart('+');
            int fo = 0x01 | (vp ? 0x10 : 0) | (StatusReportIndication ? 0x20 : 0) | (udh != null ? 0x40 : 0) | (ReplyPathExists ? 0x80 : 0);
            StringBuilder p = new StringBuilder(sc.Length == 0 ? "00" : ((sc.Length + 1) / 2 + 1).ToString("X2") + "91" + swap(sc));
            p.Append(fo.ToString("X2")).Append(MessageReference.ToString("X2"));
            p.Append(da.Length.ToString("X2")).Append("91").Append(swap(da));
            p.Append("00").Append(enc == SMSEncoding._7BIT ? "00" : "08");
            if (vp)
                p.Append(relative(ValidityPeriod).ToString("X2"));
            int hl = udh == null ? 0 : udh.Length + 1, udl;
            byte[] ud;
            if (enc == SMSEncoding._7BIT)
            {
                // The header is followed by fill bits up to a septet boundary.
                int start = (hl * 8 + 6) / 7 * 7;
                udl = start / 7 + text.Length;
                ud = new byte[(udl * 7 + 7) / 8];
                for (int i = 0; i < text.Length; i++)
                {
                    int c = text[i] < 128 ? text[i] : '?', b = start + 7 * i;
                    ud[b >> 3] |= (byte)(c << (b & 7));
                    if ((b & 7) > 1)
                        ud[(b >> 3) + 1] |= (byte)(c >> (8 - (b & 7)));
                }
            }
            else
            {
                byte[] t = Encoding.BigEndianUnicode.GetBytes(text);
                udl = hl + t.Length;
                ud = new byte[udl];
                Array.Copy(t, 0, ud, hl, t.Length);
            }
            if (udh != null)
            {
                ud[0] = (byte)udh.Length;
                Array.Copy(udh, 0, ud, 1, udh.Length);
            }
            p.Append(udl.ToString("X2")).Append(BitConverter.ToString(ud).Replace("-", ""));
            return p.ToString();
        }

        /// <summary>
        /// TP-VP relative: 5 minute steps to 12 h, 30 minute steps to 24 h, days to 30, then weeks.
        /// </summary>
        static int relative(TimeSpan t)
        {
            int m = (int)t.TotalMinutes, d = (int)t.TotalDays;
            if (m <= 720)
                return Math.Max(0, m / 5 - 1);
            if (m <= 1440)
                return 143 + (m - 720) / 30;
            return d <= 30 ? 166 + d : Math.Min(255, 192 + d / 7);
        }

        /// <summary>
        /// Reads a DELIVER PDU (or a SUBMIT stored on the SIM, which has no time stamp) into sms.
        /// </summary>
        public static void Fetch(SMS sms, ref string pdu)
        {
            sms.ServiceCenterNumber = serviceCenter(ref pdu);
            int fo = octet(ref pdu);
            if ((fo & 3) == 1)
                octet(ref pdu);
            sms.PhoneNumber = address(ref pdu);
            octet(ref pdu);
            int dcs = octet(ref pdu);
            if ((fo & 3) == 0)
                sms.ServiceCenterTimeStamp = time(ref pdu);
            else if ((fo & 0x18) != 0)
                take(ref pdu, (fo & 0x18) == 0x10 ? 1 : 7);
            sms.encoding = (dcs & 0x0C) == 0x08 ? SMSEncoding._UCS2 : SMSEncoding._7BIT;
            sms.UserDataStartsWithHeader = (fo & 0x40) != 0;
            int udl = octet(ref pdu);
            byte[] ud = new byte[pdu.Length / 2];
            for (int i = 0; i < ud.Length; i++)
                ud[i] = (byte)octet(ref pdu);
            int hl = sms.UserDataStartsWithHeader ? ud[0] + 1 : 0;
            if (hl > 0)
            {
                sms.UserDataHeader = new byte[hl - 1];
                Array.Copy(ud, 1, sms.UserDataHeader, 0, hl - 1);
            }
            if (sms.encoding == SMSEncoding._UCS2)
            {
                sms.Message = Encoding.BigEndianUnicode.GetString(ud, hl, udl - hl);
                return;
            }
            StringBuilder sb = new StringBuilder();
            for (int b = (hl * 8 + 6) / 7 * 7; b < udl * 7; b += 7)
            {
                int c = ud[b >> 3] >> (b & 7);
                if ((b & 7) > 1)
                    c |= ud[(b >> 3) + 1] << (8 - (b & 7));
                sb.Append((char)(c & 0x7F));
            }
            sms.Message = sb.ToString();
        }
    }

    /// <summary>
    /// A long message as SUBMIT parts with the header 00 03 ref n i: 153 septets (7-bit) or 66
    /// characters (UCS2) each.
    /// </summary>
    public class ConcatSMS : SMS
    {
        static byte reference = (byte)Environment.TickCount;

        public new ArrayList Compose(SMSEncoding enc)
        {
            int size = enc == SMSEncoding._7BIT ? 153 : 66, n = (Message.Length + size - 1) / size;
            byte r = reference++;
            ArrayList pdus = new ArrayList();
            for (int i = 0; i < n; i++)
                pdus.Add(compose(enc, new byte[] { 0, 3, r, (byte)n, (byte)(i + 1) },
                    Message.Substring(i * size, Math.Min(size, Message.Length - i * size))));
            return pdus;
        }
    }

    public class SMSStatusReport : SMSBase
    {
        public DateTime ReportTimeStamp { get; set; }
        public ReportStatus ReportStatus { get; set; }

        /// <summary>
        /// Reads a STATUS-REPORT PDU: recipient, discharge time (TP-DT) and TP-ST.
        /// </summary>
        public static void Fetch(SMSStatusReport report, ref string pdu)
        {
            serviceCenter(ref pdu);
            take(ref pdu, 2);
            report.PhoneNumber = address(ref pdu);
            time(ref pdu);
            report.ReportTimeStamp = time(ref pdu);
            int st = octet(ref pdu);
            report.ReportStatus = st < 0x20 ? ReportStatus.ShortMessageReceivedByTheSMEAndForwardedToTheServiceCenter
                : (st >= 0x40 && st < 0x60) ? ReportStatus.PermanentError : ReportStatus.TemporaryError;
        }
    }
}

/*
 * Text values for the four message states: received unread or read, stored unsent or sent.
 */
namespace ElveTro
{
    public class SmsStatusCodes
    {
        public const string REC_UNREAD = "REC UNREAD";
        public const string REC_READ = "REC READ";
        public const string STO_UNSENT = "STO UNSENT";
        public const string STO_SENT = "STO SENT";
    }
}

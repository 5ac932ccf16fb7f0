using System;

namespace ElveTro
{
    /// <summary>
    /// One short message: its SIM index, time, number, status and text, and the parts of a
    /// concatenated message.
    /// </summary>
    [Serializable]
    public class SmsH
    {
        public int ind;
        public string date = "";
        public string no = "";
        public string statu = "";
        public string text = "";
        public bool concatsms;
        public bool unicodeEncoded;
        public bool lastPart;
        public byte referenceNo;
        public int messageCount;

        public SmsH() { }

        public SmsH(int ind, string date, string no, string statu, string text)
        {
            this.ind = ind;
            this.date = date;
            this.no = no;
            this.statu = statu;
            this.text = text;
        }
    }
}

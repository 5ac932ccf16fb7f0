using System;

namespace ElveTro
{
    /// <summary>
    /// One campaign of campaigns.xml: the panel texts, the tooltip texts, and the short number
    /// and message that join it.
    /// </summary>
    [Serializable]
    public class CampaignItem
    {
        public string head;
        public string desc;
        public string mainH;
        public string mainDes;
        public string sNum;
        public string mText;
    }
}

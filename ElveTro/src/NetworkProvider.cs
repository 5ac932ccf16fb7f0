namespace ElveTro
{
    /// <summary>
    /// One operator of the +COPS=? list; definer is its numeric code, used to select it.
    /// </summary>
    public class NetworkProvider
    {
        public string act;
        public string definer;
        public string shortName;
        public string longName;
        public int status;

        public NetworkProvider(string act, string definer, string shortName, string longName, int status)
        {
            this.act = act;
            this.definer = definer;
            this.shortName = shortName;
            this.longName = longName;
            this.status = status;
        }
    }
}

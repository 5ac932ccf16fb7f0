namespace ElveTro
{
    /// <summary>
    /// Sets the modem's network mode; each modem family sends its own commands.
    /// </summary>
    public abstract class BandwidthSelector
    {
        protected Connection connection;

        public BandwidthSelector(Connection modemConnection)
        {
            connection = modemConnection;
        }

        public abstract void gprsPreffered();
        public abstract void ThirdGenGPreffered();
        public abstract void gprsOnly();
        public abstract void ThirdGenOnly();
    }
}

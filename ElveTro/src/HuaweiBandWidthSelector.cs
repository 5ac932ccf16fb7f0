/*
 * Maps each network-mode choice declared by BandwidthSelector to a single AT^SYSCFG command sent
 * over the base class's connection; the four commands differ only in their first two parameters.
 */
namespace ElveTro
{
    class HuaweiBandWidthSelector : BandwidthSelector
    {
        public HuaweiBandWidthSelector(Connection modemConnection)
            : base(modemConnection)
        {

        }
        public override void gprsPreffered()
        {
            connection.komutGonder("AT^SYSCFG=2,1,3FFFFFFF,1,2");
        }

        public override void ThirdGenGPreffered()
        {
            connection.komutGonder("AT^SYSCFG=2,2,3FFFFFFF,1,2");

        }


        public override void gprsOnly()
        {
            connection.komutGonder("AT^SYSCFG=13,1,3FFFFFFF,1,2");
        }
        public override void ThirdGenOnly()
        {
            connection.komutGonder("AT^SYSCFG=14,2,3FFFFFFF,1,2");
        }
    }

}

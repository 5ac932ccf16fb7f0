namespace ElveTro
{
    class HuaweiOperatorManager : OperatorManager,AtCommandListener
    {
       

        public HuaweiOperatorManager(Connection modemConnection)
            : base(modemConnection){
        
        }

        public override void automaticSelectionOn() {

            // Clears the ready flag before the command so that retrieveOperatorWhenSimReady waits for
            // a fresh ready signal instead of a stale one.
            Form1.simReady = false; 
            connection.komutGonder("AT+COPS=0,2,\"\"");
            System.Threading.Thread.Sleep(1000);
            retOp = new System.Threading.Thread(retrieveOperatorWhenSimReady);
            retOp.Start(); 



        }

       /// <summary>
       /// Polls every 2 seconds with no time limit; if the flag never turns true, this thread never
       /// ends.
       /// </summary>
       public void retrieveOperatorWhenSimReady()
        {
 
            do{
                System.Threading.Thread.Sleep(2000);
            }while(!Form1.simReady);

            retrieveCurrentOperator();
        }


    }


}

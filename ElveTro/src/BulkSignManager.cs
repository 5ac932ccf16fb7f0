using System;

namespace ElveTro
{
    /// <summary>
    /// Follows a bulk signing run of the SIM toolkit. The SIM sends texts of the form
    /// ?BULK-session-signNo-signCount-prompt; the password asked at the first signature is kept so
    /// the later signatures of the same session are answered without the user.
    /// </summary>
    public class BulkSignManager
    {
        public static bool waitingForPassword = false;
        public static bool savedPasswordiIsTrue = false;
        public int currentSignID;
        public int maxSignsInSession;
        private StkManager stk;
        private string password = "";

        public BulkSignManager(StkManager stk, Form1 owner)
        {
            this.stk = stk;
        }

        /// <summary>
        /// Returns false for a text that is not a valid bulk command. Signature 1 starts a new
        /// session, so the password is asked again.
        /// </summary>
        public bool handleBulkCommand(string command)
        {
            string[] fields = command.Split('-');
            int signNo, signCount;
            // StkManager shows the fifth field, so five fields are needed.
            if (fields.Length < 5 || !int.TryParse(fields[2], out signNo) || !int.TryParse(fields[3], out signCount))
                return false;
            if (signNo < 1 || signNo > signCount)
                return false;
            currentSignID = signNo;
            maxSignsInSession = signCount;
            if (signNo == 1)
            {
                waitingForPassword = true;
                savedPasswordiIsTrue = false;
            }
            return true;
        }

        public void setPassword(string p)
        {
            password = p;
            waitingForPassword = false;
        }

        public string getPassword()
        {
            return password;
        }

        public void endCurrentSession(int choice)
        {
            stk.menuBack(choice);
            password = "";
        }
    }
}

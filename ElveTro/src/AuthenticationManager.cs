using System;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;

//namespace to which this class belongs
namespace ElveTro
{
    /// <summary>
    /// Provides methods to perform security operations like unlocking sim card, entering pin and puk code on daily
    /// basis on a new sim card or etc.
    /// </summary>
    public class AuthenticationManager : AtCommandListener
    {
        private Connection connection; //connection object through which communication will be established
        /// <summary>
        /// This is returned unchanged when no reply updates it. It starts as the literal "READY",
        /// which is not necessarily equal to AuthCodes.READY.
        /// </summary>
        private String status = "READY"; // status of the simcard
        private Boolean lockOpen; // lock status of sim card
        /// <summary>
        /// This is set by the calling thread and cleared in receivedCommand. It is a plain field
        /// that the polling loops read repeatedly.
        /// </summary>
        private Boolean waiting; // variable to identify whether it is waiting for an response from sim card
        // or the security operation is carried on

        /// <summary>
        /// creates an authentication manager object for querying authentication.
        /// </summary>
        /// <param name="modemConnection">the modem connection</param>
        public AuthenticationManager(Connection modemConnection)
        {
            this.connection = modemConnection;
            // Registering here means every modem line reaches receivedCommand for the lifetime of
            // the connection.
            this.connection.receiver.addListener(this);
        }
        /// <summary>
        /// checks whether the lock on sim card is on
        /// </summary>
        /// <returns>whether lock on sim card is active</returns>
        public Boolean getCLCKState()
        {
            // A reply containing "CLCK: 0" or "CLCK: 1", or another recognised marker, releases
            // this wait; without one it gives up after 200 polls of 100 ms. lockOpen keeps its
            // previous value if a different marker ends the wait or none comes.
            waiting = true;
            connection.komutGonder("AT+CLCK=\"SC\",2");
            Thread.Sleep(500);
            int i = 0;
            while (waiting)
            {
                if (i == 200)
                {
                    break;
                }
                Thread.Sleep(100);
                i++;
            }
            return lockOpen;
        }
        /// <summary>
        /// changes pin to new pin.
        /// </summary>
        /// <param name="pin">current pin</param>
        /// <param name="newPin">desired new pin</param>
        /// <returns>the status of the sim card</returns>
        public String changePin(String pin, String newPin)
        {
            waiting = true;
            connection.komutGonder("AT+CPWD=\"SC\",\"" + pin + "\",\"" + newPin + "\"");
            Thread.Sleep(500);
            int i = 0;
            while (waiting)
            {
                // The command gets 200 polls of 100 ms, about 20 seconds plus the initial 500 ms.
                // After that the card state is queried again so a status can still be returned.
                if (i == 200)
                {
                    break;
                }
                Thread.Sleep(100);
                i++;
            }
            // If i reached 200 the command got no matching reply. getPinStatus then sends its own
            // query and sets status, so the following loop normally exits immediately. It is
            // capped at a further 100 polls.
            if (i == 200)
            {
                i = 0;
                getPinStatus();
                while (waiting)
                {
                    if (i == 100)
                    {
                        break;
                    }
                    Thread.Sleep(100);
                    i++;
                }
            }


            return status;
        }
        /// <summary>
        /// enters the pin of the sim card.
        /// </summary>
        /// <param name="pin">pin to be entered</param>
        /// <returns>the status of the sim card</returns>
        public String enterPin(String pin)
        {
            waiting = true;
            connection.komutGonder("AT+CPIN=" + pin);
            Thread.Sleep(500);
            // If no reply arrived within 500 ms, the state is queried explicitly. getPinStatus
            // returns only once a matching reply or its own timeout has cleared waiting.
            if (waiting)
            {
                getPinStatus();
            }
            while (waiting)
            {
                Thread.Sleep(100);
            }
            waiting = false;

            return status;
        }
        /// <summary>
        /// opens pin lock if closed.
        /// </summary>
        /// <param name="pin1">the current pin</param>
        /// <returns>the status of the sim card.</returns>
        public String openPinLock(String pin1)
        {
            waiting = true;
            connection.komutGonder("AT+CLCK=\"SC\",1,\"" + pin1 + "\"");
            Thread.Sleep(500);

            int i = 0;
            while (waiting)
            {
                if (i == 200)
                {
                    break;
                }
                Thread.Sleep(100);
                i++;
            }
            if (i == 200)
            {
                i = 0;
                getPinStatus();
                while (waiting)
                {
                    if (i == 100)
                    {
                        break;
                    }
                    Thread.Sleep(100);
                    i++;
                }
            }

            return status;
        }
        /// <summary>
        /// closes the pin lock
        /// </summary>
        /// <param name="pin1">the current pin</param>
        /// <returns>the status of the sim card</returns>
        public String closePinLock(String pin1)
        {
            waiting = true;
            connection.komutGonder("AT+CLCK=\"SC\",0,\"" + pin1 + "\"");
            Thread.Sleep(500);
            int i = 0;
            while (waiting)
            {
                if (i == 200)
                {
                    break;
                }
                Thread.Sleep(100);
                i++;
            }
            if (i == 200)
            {
                i = 0;
                getPinStatus();
                while (waiting)
                {
                    if (i == 100)
                    {
                        break;
                    }
                    Thread.Sleep(100);
                    i++;
                }
            }

            return status;
        }
        /// <summary>
        /// Send a command to card to newly get the status.
        /// </summary>
        /// <returns>the request status</returns>
        public String getPinStatus()
        {

            // A reply is awaited in 20 slices of 200 ms, about 4 seconds per attempt. The query is
            // resent up to 3 more times, so about 16 seconds pass before the card is reported as
            // needed.
            waiting = true;
            connection.komutGonder("AT+CPIN?");
            int i = 0;
            int tryCount = 0;
            while (waiting)
            {
                Thread.Sleep(200);
                i++;
                if (i == 20)
                {
                    if (tryCount < 3)
                    {
                        connection.komutGonder("AT+CPIN?");
                        i = 0;
                        tryCount++;
                    }
                    else
                    {
                        status = AuthCodes.CARD_NEEDED;
                        waiting = false;
                        break;
                    }

                }
            }
            return status;
        }
        /// <summary>
        /// perform unlock of sim card with puk and new pin.
        /// </summary>
        /// <param name="puk">puk code of sim card</param>
        /// <param name="newPin">the new pin</param>
        /// <returns>the status of sim card</returns>
        public String unLockPin(String puk, String newPin)
        {
            waiting = true;

            // This is a lock query sent before the PUK command. Its reply may clear waiting before
            // the PUK result arrives.
            connection.komutGonder("AT+CLCK=\"SC\",2");

            Thread.Sleep(500);

            connection.komutGonder("AT+CPIN=\"" + puk + "\",\"" + newPin + "\"");
            // The state query runs right after the PUK command, so the returned status reflects
            // whichever recognised reply comes first.
            getPinStatus();
            while (waiting)
            {
                Thread.Sleep(100);
            }
            return status;
        }
        /// <summary>
        /// Triggered when a message is received from modem.
        /// </summary>
        /// <param name="command">the message received</param>
        public void receivedCommand(String command)
        {
            // Replies arriving while no request is pending are ignored. Every matched branch
            // clears waiting, which is what releases the polling loop in the calling method.
            if (waiting)
            {

                // Branch order matters because the first match wins. A reply holding several of
                // these markers is classified by the earliest test, so reordering changes the
                // reported state.
                if (command.IndexOf("ERROR: 13") != -1)
                {
                    this.status = AuthCodes.CARD_NEEDED;
                    waiting = false;
                }
                else if (command.IndexOf("SIM PIN") != -1 || command.IndexOf("ERROR: 11") != -1)
                {
                    this.status = AuthCodes.PIN_REQUIRED;
                    waiting = false;
                }
                else if (command.IndexOf("CPIN: READY") != -1 || command.IndexOf("ZUSIMR:2") != -1)
                {
                    this.status = AuthCodes.READY;
                    waiting = false;
                }
                else if (command.IndexOf("ERROR: 16") != -1)
                {
                    this.status = AuthCodes.WRONG_PIN;

                    waiting = false;
                }
                else if (command.IndexOf("CLCK: 0") != -1)
                {
                    lockOpen = false;
                    waiting = false;
                }
                else if (command.IndexOf("CLCK: 1") != -1)
                {
                    lockOpen = true;
                    waiting = false;
                }
                else if (command.IndexOf("incorrect password") != -1)
                {
                    this.status = AuthCodes.WRONG_PIN;
                    waiting = false;
                }
                else if (command.IndexOf("SIM PUK") != -1 || command.IndexOf("ERROR: 12") != -1)
                {
                    this.status = AuthCodes.PUK_REQUIRED;
                    waiting = false;
                }
            }

        }


    }
}

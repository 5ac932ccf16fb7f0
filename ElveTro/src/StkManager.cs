/*
 * Runs a menu session over a modem connection, with this class registered as a listener on the
 * connection's receiver. The public methods send AT commands built from positions in the parsed
 * menu arrays. receivedCommand takes each reply line, matches it by tag or shape, refills the
 * menus or props and the static flags, and then asks the owning form to show a menu, text, input
 * or wait window. The main menu must be requested through getMainMenu first, because its reply
 * carries no tag and is recognised only while incomingMainMenu is set. A "?BULK" text hands
 * control to BulkSignManager, and while autoSign holds, matching texts and input prompts are
 * answered with the saved password without showing anything.
 */
using System;

namespace ElveTro
{
    public class StkManager : AtCommandListener
    {
        /// <summary>
        /// Set when a command that expects a reply is sent, and cleared once a menu, text, input,
        /// wait or unsupported reply has been handled.
        /// </summary>
        public static bool wait = false;
        public static bool noMove = false;
        public static bool getInput = false;
        public static bool showText = false;
        public static bool showWait = false;
        public static bool sessionEnded = false;
        /// <summary>
        /// Set when a "?BULK" text arrives, and cleared together with autoSign when a shown text
        /// lacks "parmak izi".
        /// </summary>
        public static bool bulkFlag = false;
        public static bool autoSign = false;
        /// <summary>
        /// Keeps the whole bulk text while a password is asked for, because props[1] is then
        /// replaced by its fifth '-'-separated field for display.
        /// </summary>
        public static string bulkCommand = "";

        public StkMenuItem[] menuArray;
        public StkMenuItem[] mainMenuArray;
        private Connection baglanti;
        public string menuTitle = "";
        public string mainMenuTitle = "";
        private bool mainMenuShow;
        /// <summary>
        /// Marks that the next untagged reply shaped like a menu list is the main menu, not some
        /// other line.
        /// </summary>
        private bool incomingMainMenu = false;
        /// <summary>
        /// Records that a ZSMSR reply opened the wait form, so the next ZEND closes that form
        /// instead of showing the operations form.
        /// </summary>
        private bool sms = false;
        /// <summary>
        /// Fields of the last parsed reply: ';' groups for menu replies, ',' fields for text and
        /// input replies.
        /// </summary>
        public string[] props;
        private Form1 owner;
        public BulkSignManager bulkManager;
        public StkManager(Connection modemConnection, Form1 manager)
        {
            baglanti = modemConnection;
            owner = manager;
            bulkManager = new BulkSignManager(this, manager);
            // Registering here is what routes every reply line into receivedCommand.
            modemConnection.receiver.addListener(this);
        }
        public void getMainMenu()
        {
            incomingMainMenu = true;
            wait = true;
            baglanti.komutGonder("AT+ZSTM");
        }
        public void selectMainMenuItem(int id)
        {
            wait = true;
            // The argument is a position in mainMenuArray, and the command carries that item's
            // stored id; for example, position 0 holding id 3 sends "AT+ZSELM=3".
            selectMainMenuItemSend(mainMenuArray[id].id);

        }
        private void selectMainMenuItemSend(int id)
        {
            baglanti.komutGonder("AT+ZSELM=" + Convert.ToString(id));
        }
        public void selectSubMenuItem(int id)
        {
            wait = true;
            selectSubMenuItemSend(menuArray[id].id);

        }
        private void selectSubMenuItemSend(int id)
        {
            baglanti.komutGonder("AT+ZSELI=" + Convert.ToString(id));
        }
        /// <summary>
        /// Choice 1 expects a further screen, so wait is set; any other choice marks the session as
        /// ended before the command goes out.
        /// </summary>
        public void menuBack(int choice)
        {
            if (choice == 1)
            {
                wait = true;
            }
            else
            {
                sessionEnded = true;

            }
            baglanti.komutGonder("AT+ZBK=" + Convert.ToString(choice));
        }
        public void validateTextDisplay()
        {
            baglanti.komutGonder("AT+ZDISTR");
        }

        public void sendText(int type, string text)
        {
            // The text may be a signing password, so only its length is logged.
            Program.writeLog(new string('*', text.Length));
            // The text follows the comma unchanged; the automatic signing path uses type 2.
            baglanti.komutGonder("AT+ZINPR=" + Convert.ToString(type) + "," + text);
        }
        public void receivedCommand(string c)
        {
            string response = c;
            // The tags are tested in a fixed order, and only the first branch whose test matches
            // runs.
            if (response.IndexOf("ZSTI") != -1)
            {
                response = response.Substring(response.IndexOf(':') + 1);
                response = response.Trim();
                // Example: "+ZSTI: 2,Title;1,A;2,B" splits into "2,Title", "1,A" and "2,B"; the
                // count 2 sizes the array, and the items get ids 1 and 2 with converted titles.
                props = response.Split(';');
                string[] details = props[0].Split(',');
                menuArray = new StkMenuItem[int.Parse(details[0])];
                menuTitle = PhoneBookManager.ZTEConversion(details[1]);

                for (int i = 0; i < menuArray.Length; i++)
                {
                    details = props[i + 1].Split(',');
                    StkMenuItem it = new StkMenuItem(PhoneBookManager.ZTEConversion(details[1]), int.Parse(details[0]));
                    menuArray[i] = it;
                }
                wait = false;
                sessionEnded = false;
                owner.showOpForm(false);
            }
            else
                if (response.IndexOf("ZDIST") != -1)
                {
                    response = response.Substring(response.IndexOf(':') + 1);
                    response = response.Trim();
                    props = response.Split(',');
                    props[1] = PhoneBookManager.ZTEConversion(props[1]);
                    // During bulk signing, a text containing "hatali sifre" discards the saved
                    // password and sets waitingForPassword, so the user is shown the text and
                    // asked again.
                    if (props[1].ToLower().IndexOf("hatali sifre") != -1 && bulkFlag)
                    {
                        BulkSignManager.savedPasswordiIsTrue = false;
                        BulkSignManager.waitingForPassword = true;
                        showText = true;
                        noMove = true;
                        wait = false;
                        owner.showTextForm();
                    }
                    else if (props[1].StartsWith("?BULK"))
                    {
                        bulkFlag = true;

                        // When BulkSignManager refuses the command, the menu goes back with choice
                        // 1 and automatic answering stops.
                        if (bulkManager.handleBulkCommand(props[1]))
                        {
                            autoSign = true;
                            if (BulkSignManager.waitingForPassword)
                            {
                                bulkCommand = props[1];
                                props[1] = bulkCommand.Split('-')[4];
                                showText = true;
                                noMove = true;
                                wait = false;
                                owner.showTextForm();
                            }
                            else
                            {
                                BulkSignManager.savedPasswordiIsTrue = true;
                                validateTextDisplay();
                            }
                        }
                        else
                        {
                            menuBack(1);
                            autoSign = false;
                        }
                    }
                    else if ((autoSign == true) && props[1].IndexOf("parmak izi") != -1 && (BulkSignManager.waitingForPassword == false)&& (BulkSignManager.savedPasswordiIsTrue==true))
                    {
                        validateTextDisplay();
                    }
                    else
                    {
                        // A shown "parmak izi" text leaves the bulk flags set, so auto signing can
                        // resume after it.
                        if (props[1].IndexOf("parmak izi") == -1)
                        {
                            bulkFlag = false;
                            autoSign = false; 
                        }
                         showText = true;
                    noMove = true;
                   
                    wait = false;
                    owner.showTextForm();
                    
                    }




                }
                else
                    if (response.IndexOf("ZGINP") != -1)
                    {
                        response = response.Substring(response.IndexOf(':') + 1);
                        response = response.Trim();
                        props = response.Split(',');
                        // Only the prompt text is logged here; the entered value is masked later
                        // by sendText.
                        Program.writeLog(PhoneBookManager.ZTEConversion(props[0]));
                        props[0] = PhoneBookManager.ZTEConversion(props[0]);
                        // The saved password is sent unprompted, and once currentSignID reaches
                        // maxSignsInSession the bulk session is closed with 0.
                        if (autoSign == true && BulkSignManager.waitingForPassword==false && BulkSignManager.savedPasswordiIsTrue==true)
                    {
                       sendText(2, bulkManager.getPassword());
                        if (bulkManager.currentSignID == bulkManager.maxSignsInSession)
                            bulkManager.endCurrentSession(0);
                    }
                        else
                        {
                            noMove = true;
                            getInput = true;
                            wait = false;
                            owner.showFormI();
                        }
                    }
                    else
                       if (response.IndexOf("Zunsupport")!=-1)
                        {
                            // Going back with 0 also sets sessionEnded, and the unsupported flag
                            // is raised for the operations form.
                            menuBack(0);
                            // Shown on the main window's thread, since a dialog disables the open windows.
                            owner.Invoke((System.Windows.Forms.MethodInvoker)delegate { MyDialogBox.ShowBox(Program.staticStrings[130], 1); });

                            owner.showOpForm(false);
                            sessionEnded = true;
                            STKOperationsForm.unsupported = true;

                           
                            wait = false;

                        }


                        else
                            if (incomingMainMenu == true && response.IndexOf(';') != -1 && response.IndexOf(',') != -1 && response.IndexOf('+') == -1)
                            {

                                props = response.Split(';');

                                string[] details = props[0].Split(',');
                                mainMenuArray = new StkMenuItem[int.Parse(details[0])];
                                mainMenuTitle = PhoneBookManager.ZTEConversion(details[1]);
                                for (int i = 0; i < mainMenuArray.Length; i++)
                                {

                                    details = props[i + 1].Split(',');
                                    StkMenuItem it = new StkMenuItem(PhoneBookManager.ZTEConversion(details[1]), int.Parse(details[0]));
                                    mainMenuArray[i] = it;

                                }
                                // The menu is left right after parsing, so only the stored list
                                // and title remain.
                                baglanti.komutGonder("AT+ZBK=0");

                                incomingMainMenu = false;

                                wait = false;
                            }
                            else

                                if (response.IndexOf("ZEND") != -1)
                            {
                                if (sms == true)
                                {
                                    sms = false;
                                    showWait = false;
                                    owner.closeWaitForm();
                                }
                                else
                                    owner.showOpForm(true);
                            }
                                else
                                    if (response.IndexOf("ZSMSR") != -1)
                                    {

                                        response = response.Substring(response.IndexOf(':') + 1);
                                        response = response.Trim();
                                        // A payload of two characters or fewer after the prefix is
                                        // ignored, and no wait form opens.
                                        if (response.Length > 2)
                                        {
                                            owner.showWaitForm();
                                            sms = true;
                                            showWait = true;
                                            wait = false;
                                        }
                                    }
        }
        /// <summary>
        /// Only resets form flags; no command is sent to the modem.
        /// </summary>
        internal void Exit()
        {
            Form1.noForm = true;
            owner.opFormIsShown = false;
        }
    }
}

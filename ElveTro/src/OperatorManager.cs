/*
 * Tracks a modem's network operator, registration state, signal strength and network type by
 * sending AT commands over a Connection and parsing the replies passed to receivedCommand. Query
 * methods block their caller in sleep loops, polling fields that receivedCommand sets as replies
 * arrive: currentReady with currentOperatorName, and the static registrationStatus. start runs a
 * background loop that asks for signal quality every 5 s, and the replies update rssi and
 * noNetwork. The ZTE subclass changes only how the operator list is parsed.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace ElveTro {
    //Satışta kullanılması gereken ayarlamaları yapan, kullanıcıdan gelen ayar dışı istekleri kapatan sınıf.
    public class OperatorManager:AtCommandListener {

        /// <summary>
        /// Static, so all instances share it; -1 means no +CREG reply has been parsed since the
        /// last reset, and checkRegStatus and selectOperator reset it before querying.
        /// </summary>
        public static int registrationStatus = -1;

        public Connection connection;
        public List<NetworkProvider> networkProviders;
        /// <summary>
        /// Cleared by retrieveOperatorList and set by receivedCommand once a list reply has been
        /// parsed, so callers can poll it.
        /// </summary>
        public bool refreshed;
        /// <summary>
        /// Stays true until a CSQ reply gives an rssi from 1 to 98.
        /// </summary>
        public bool noNetwork = true;
        public Thread signalThread;
        public Thread retOp;
        /// <summary>
        /// Besides signalling the waiting caller, receivedCommand reads it to decide whether a
        /// "COPS:" line without "(" is the current-operator reply.
        /// </summary>
        public bool currentReady = true;
        /// <summary>
        /// 99 is the starting value; operator replies lift 99 to 6, and ZPASR replies naming edge
        /// or gsm set 20.
        /// </summary>
        public int rssi = 99;
        public string currentOperatorName = "";
        public string type = "";

        /// <summary>
        /// Registers the new instance as a listener so that modem replies reach receivedCommand.
        /// </summary>
        public OperatorManager(Connection modemConnection) {
            connection = modemConnection;
            networkProviders = new List<NetworkProvider>();
            // manager işlemlerini yapmak için, AtCommandListener'dan dinlemeye başla.
            connection.receiver.addListener(this);
        }

        // operatörlerin listesini istener.
        public void retrieveOperatorList() {
            refreshed = false;
            // Returns at once; the reply is parsed later in receivedCommand.
            connection.komutGonder("AT+COPS=?");
        }

        // ana cihaz operatorunu istener ve bunu bekler(blockeder).
        public string retrieveCurrentOperator() {
            currentReady = false;
            connection.komutGonder("AT+COPS?");
            // Waits in 100 ms steps and resends the query at z = 100, 200, 300 and 400, giving up
            // at z = 500 (about 50 s). On timeout it returns whatever currentOperatorName already
            // held.
            int z = 1;
            do {
                if (z % 100 == 0)
                    connection.komutGonder("AT+COPS?");
                z++; Thread.Sleep(100);
            } while (!currentReady && z != 500);
            return currentOperatorName;
        }

        // operatörün otomatik ayarını yapar.
        public virtual void automaticSelectionOn() {
            // Mode 0 requests automatic selection; the reply is not checked, only a 500 ms pause
            // follows.
            connection.komutGonder("AT+COPS=0,2,\"\"");
            Thread.Sleep(500);
        }

        // network registration status'i istener, +CREG cevabını bekler.
        public int checkRegStatus() {
            // This keeps looping until a +CREG reply sets the field. The query is resent on every
            // fourth 200 ms wait. After 50 waits (about 10 s) it gives up and returns -1.
            int x = 1; registrationStatus = -1; connection.komutGonder("AT+CREG?");
            while (registrationStatus == -1 && x != 50) {
                Thread.Sleep(200); if (x % 4 == 0)
                    connection.komutGonder("AT+CREG?"); x++;
            }
            return registrationStatus;
        }


        // Verilen operatör, manager'ın artık çalıştıracağı operatör olur.
        public int selectOperator(NetworkProvider np) {
            registrationStatus = -1;
            // Mode 1 requests manual selection of np.definer; the 4 s wait comes before the first
            // registration check.
            connection.komutGonder("AT+COPS=1,2,\"" + np.definer + "\"");
            Thread.Sleep(4000);
            checkRegStatus();
            int x = 0;
            // While the status is 2 or 4 it rechecks every 5 s; after 19 rechecks x reaches 20 and
            // the status is forced to 3. Any other value, including -1 from a timed-out check,
            // ends the loop at once.
            while (registrationStatus == 4 ||
                registrationStatus == 2) {
                x++;
                if (x == 20) {
                    registrationStatus = 3;
                    break;
                }
                Thread.Sleep(5000);
                checkRegStatus();
            }
            // Makes the next "COPS:" reply without "(" be read as the current operator.
            currentReady = false;
            return registrationStatus;
        }
        
        /// <summary>
        /// Virtual so subclasses can replace it; the ZTE override has the same body.
        /// </summary>
        public virtual void start() {
            signalThread = new Thread(new ThreadStart(pollSignal));
            signalThread.Start();
        }

        public void pollSignal() {
            try {
                while (true) {
                    // The query is skipped while SmsSender.smsSendingMethod is true, but the 5 s
                    // sleep still happens.
                    if (!SmsSender.smsSendingMethod)
                        connection.komutGonder("AT+CSQ");
                    Thread.Sleep(5000);
                }
            } catch (InvalidOperationException) {
                // Any exception ends the polling loop.
                signalThread.Abort();
            } catch (Exception) {
                signalThread.Abort();
            }
        }

        // Modemden gelen network operator cevabını parse eder
        public virtual void parseOperatorsString(string c) {
            // Splits the reply on ')' so each piece holds one tuple; after "(" and a leading comma
            // are removed, fields are passed in reverse order with field 0 parsed as an int.
            // Example: (2,"A","B","N",0) gives NetworkProvider("0", "N", "B", "A", 2).
            networkProviders.Clear();
            String[] s1 = c.Split(new Char[] { ')' });

            // The last three pieces are not read as providers.
            for (int i = 0; i < s1.Length - 3; i++) {
                s1[i] = s1[i].Replace("(", "");
                if (s1[i].StartsWith(",")) {
                    s1[i] = s1[i].Substring(1);
                    String[] s3 = s1[i].Split(new Char[] { ',' });
                    networkProviders.Add(new NetworkProvider(
                        s3[4],
                        s3[3].Replace("\"", ""),
                        s3[2].Replace("\"", ""),
                        s3[1].Replace("\"", ""),
                        int.Parse(s3[0])));
                } else {
                    String[] s3 = s1[i].Split(new Char[] { ',' });
                    networkProviders.Add(new NetworkProvider(
                        s3[4],
                        s3[3].Replace("\"", ""),
                        s3[2].Replace("\"", ""),
                        s3[1].Replace("\"", ""),
                        int.Parse(s3[0])));
                }
            }
        }

        // Verilen +COPS? cevabını parse ederek
        // main thread'in elindeki operatör değerini değiştirir.
        private void parseCurrent(String s) {

            // With quotes stripped, "1,0,NAME" splits into three fields and NAME becomes the
            // operator. A reply with no comma leaves currentReady false, so a blocked
            // retrieveCurrentOperator keeps waiting while the query is resent after 1 s.
            s = s.Replace("\"", "");

            if (s.IndexOf(',') != -1) {
                String[] s3 = s.Split(new Char[] { ',' });
                try {
                    // A numeric third field means an operator code. Only one code is mapped to a
                    // name; other numbers become the name as they are. A non-numeric field becomes
                    // the name itself.
                    int p = int.Parse(s3[2].Replace("\"", ""));
                    if (p == 28601)
                        currentOperatorName = "TR TCELL";
                    else
                        currentOperatorName = s3[2];
                } catch (Exception) {
                    // A non-numeric field also lifts rssi from 99 to 6.
                    currentOperatorName = s3[2];
                    if (rssi == 99)
                        rssi = 6;
                }
                currentReady = true;
            } else {
                Thread.Sleep(1000);
                connection.komutGonder("AT+COPS?");
            }
        }

        /// <summary>
        /// Dispatches each modem line by substring; the first matching branch handles it and
        /// returns.
        /// </summary>
        public void receivedCommand(string str) {
            String c = str;
            if (c.IndexOf("COPS:") != -1) {
                c = c.Substring(c.IndexOf(':') + 1).Trim();
                // A "COPS:" line without "(" goes to parseCurrent only while currentReady is
                // false; every other "COPS:" line is parsed as an operator list and sets
                // refreshed.
                if (!currentReady && c.IndexOf("(") == -1) {
                    parseCurrent(c);
                    return;
                }
                parseOperatorsString(c);
                refreshed = true;
                return;
            }

            if (c.IndexOf("CSQ:") != -1) {
                c = c.Substring(c.IndexOf(':') + 1).Trim();
                // "+CSQ: 17,99" leaves "17,99", so rssi is 17 and noNetwork becomes false; 0 or 99
                // and above set noNetwork.
                rssi = int.Parse(c.Substring(0, c.IndexOf(',')));
                if (rssi >= 99 || rssi == 0)
                    noNetwork = true;
                else
                    noNetwork = false;
                return;
            }

            // Needs an exact match on the CMS error text, but "no network" matches anywhere,
            // ignoring case.
            if (c.CompareTo("+CMS ERROR: 30") == 0
                || c.IndexOf("no network", StringComparison.CurrentCultureIgnoreCase) != -1) {
                noNetwork = true;
                return;
            }

            if (c.IndexOf("CREG:") != -1) {
                c = c.Substring(c.IndexOf(':') + 1).Trim();
                // Reads only the single character after the first comma: "+CREG: 0,1" gives 1.
                registrationStatus = int.Parse(c.Substring(c.IndexOf(',') + 1, 1));
                return;
            }

            // An edge or gsm type sets rssi to 20 whatever its current value.
            if (c.IndexOf("ZPASR:") != -1) {
                c = c.Substring(c.IndexOf(':') + 1).Trim();
                type = c.Replace("\"", "");
                if (type.ToLower().IndexOf("edge") != -1
                    || type.ToLower().IndexOf("gsm") != -1)
                    rssi = 20;
                Program.writeLog(type);
                return;
            }

            // A ZDONR reply without a comma sets nothing and reaches the final return.
            if (c.IndexOf("ZDONR:") != -1) {
                c = c.Substring(c.IndexOf(':') + 1).Trim();
                if (c.IndexOf(',') != -1) {
                    currentOperatorName = c.Split(',')[0];
                    if (rssi == 99)
                        rssi = 6;
                    currentReady = true;
                    return;
                }
            } else if (c.IndexOf("SIMST:1") != -1 || c.IndexOf("ZUSIMR:2") != -1 || c.IndexOf("SRVST:2") != -1) {
                // Sim valid oldu..
                Form1.simReady = true;
                return;
            } else if (c.IndexOf("ZDON:") != -1) {
                c = c.Substring(c.IndexOf(':') + 1).Trim();
                currentOperatorName = c.Split(',')[0];

                // If the first field is empty, the fourth field supplies the name.
                if (currentOperatorName.CompareTo("") == 0)
                    currentOperatorName = c.Split(',')[3];

                if (rssi == 99)
                    rssi = 6;
                currentReady = true;
                return;
            } else
                if (c.IndexOf("SYSINFO") != -1) {
                    // Maps the fourth SYSINFO field to a type label, leaving type unchanged for
                    // unlisted values, then asks for SYSCFG. A short or non-numeric reply is
                    // ignored and SYSCFG is not requested.
                    int networkTypeInt = -1;

                    c = c.Substring(c.IndexOf(':') + 1).Trim();
                    Program.writeLog(c);
                    String[] tokens = c.Split(',');
                    try {
                        Program.writeLog(tokens[3]);
                        networkTypeInt = int.Parse(tokens[3]);
                        switch (networkTypeInt) {
                            case 0:
                                type = "No Service";
                                break;
                            case 1:
                                type = "AMPS";
                                break;
                            case 2:
                                type = "GPRS";
                                break;
                            case 3:
                                type = "EDGE";
                                break;
                            case 4:
                                type = "HDR";
                                break;
                            case 5:
                                type = "3G";
                                break;
                            case 6:
                                type = "GPS";
                                break;
                            case 7:
                                type = "3G Dual";
                                break;
                        }
                        connection.komutGonder("AT^SYSCFG?");
                    } catch (Exception) {
                    }
                } else if (c.IndexOf("SYSCFG") != -1) {
                    // SYSCFG replies are only logged.
                    c = c.Substring(c.IndexOf(':') + 1).Trim();
                    Program.writeLog(c);
                }
                return;
        }
    }

    /// <summary>
    /// Behaves like OperatorManager except for operator-list parsing.
    /// </summary>
    class ZTEOperatorManager : OperatorManager, AtCommandListener {

        public ZTEOperatorManager(Connection modemConnection)
            : base(modemConnection) {
        }

        public override void start() {
            signalThread = new Thread(new ThreadStart(pollSignal));
            signalThread.Start();
        }

        public override void parseOperatorsString(string c) {
            networkProviders.Clear();
            String[] s1 = c.Split(new Char[] { ')' });

            // Reads every piece except the last, unlike the base class, which skips three.
            for (int i = 0; i < s1.Length - 1; i++) {
                s1[i] = s1[i].Replace("(", "");
                if (s1[i].StartsWith(",")) {
                    s1[i] = s1[i].Substring(1);
                    String[] s3 = s1[i].Split(new Char[] { ',' });
                    // Entries whose third field is an empty quoted string are not added.
                    if (s3[2].CompareTo("\"\"") != 0) {
                        networkProviders.Add(new NetworkProvider(
                            s3[4],
                            s3[3].Replace("\"", ""),
                            s3[2].Replace("\"", ""),
                            s3[1].Replace("\"", ""),
                            int.Parse(s3[0])));
                    }
                } else {
                    String[] s3 = s1[i].Split(new Char[] { ',' });
                    if (s3[2].CompareTo("\"\"") != 0) {
                        networkProviders.Add(new NetworkProvider(
                            s3[4],
                            s3[3].Replace("\"", ""),
                            s3[2].Replace("\"", ""),
                            s3[1].Replace("\"", ""),
                            int.Parse(s3[0])));
                    }
                }
            }
        }
    }
}

/*
 * Keeps two phone books: one read from the modem's SIM through AT commands, and one stored on the
 * PC as an XML-serialized list. It also converts entry names between plain text and the hex forms
 * that different modem families use. The constructor registers this object with the connection's
 * receiver, selects SIM storage and loads the PC book. receivedCommand then parses replies: a CPBW
 * reply fills the size limits and releases getSizeInfo's wait loop, and each CPBR line is turned
 * into a SIM entry. getSizeInfo must run before renewSimList or addNewEntryToSim, because
 * simStorageSize and the simKeys occupancy array come from its reply.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO.Ports;
using System.IO;
using System.Threading;
using System.Xml;
using System.Xml.Serialization;
using System.Windows.Forms;
using System.Runtime.CompilerServices;


namespace ElveTro
{
    /// <summary>
    /// Receives modem reply lines through the AtCommandListener contract, so replies to the
    /// commands sent below arrive asynchronously in receivedCommand rather than as return values.
    /// </summary>
    public class PhoneBookManager : AtCommandListener
    {
        private Connection connection; //AT komutlarının gönderileceği port
        public int maxNameL; //SIM rehberi isim alanı uzunluğu
        public int maxNumberL; //SIM rehberi numara alanı uzunluğu
        public int simStorageSize; //SIM rehberi max girdi sayısı
        /// <summary>
        /// Set only for ZTE, ONDA and ZTE HS-USB ports, from the part of the CPBW reply's third
        /// field before '-', and falls back to 0 when that part is not a number.
        /// </summary>
        public int existingEntryNum;
        private Form1 owner;
        public List<PhoneBookEntry> simPhoneBook; //simden alınan rehber
        public List<PhoneBookEntry> pcPhoneBook; //pc de bulunan rehber
        /// <summary>
        /// getSizeInfo spins while this is true, receivedCommand clears it on a CPBW reply, and
        /// getSizeInfo sets it back afterwards so the next call waits again.
        /// </summary>
        private bool wait = true; //Komut sonrası otomatik yanıt alınıp alınmadığı
        /// <summary>
        /// Indexed directly by SIM location number: -1 marks a free location and 1 a used one. The
        /// array is sized simStorageSize + 1 so location numbers starting at 1 fit without an
        /// offset.
        /// </summary>
        private int[] simKeys; //Id si sim den gelen girdilerin yerlerini tutan dizi
        private List<int> pcKeys;
        /// <summary>
        /// Maps each of twelve Turkish letters to a two-digit hex code used by HuaweiConversion;
        /// the next dictionary holds the reverse mapping for ConvertFromHuawei.
        /// </summary>
        public Dictionary<String, String> huaweiSpecialHexChars;
        public Dictionary<String, String> huaweiSpecialHexCharsVice;
        /// <summary>
        /// These tables are static but are filled in the constructor, so the static ZTEConversion
        /// only works after an instance has been built, and each new instance replaces them.
        /// </summary>
        public static Dictionary<String, String> ZTESpecialHexChars81;
        public static Dictionary<String, String> ZTESpecialHexCharsVice81;
        /// <summary>
        /// Holds the background thread started by renewSimList; each call replaces it.
        /// </summary>
        public Thread simBookUpdater;
        public PhoneBookManager(Connection modemBaglantisi,Boolean addFromFile,String path, Form1 caller)
        {
            owner = caller;
            simPhoneBook = new List<PhoneBookEntry>();
            pcPhoneBook = new List<PhoneBookEntry>();
            pcKeys = new List<int>();
            connection = modemBaglantisi;
            // Registering before the first command is sent lets the replies to it and to later
            // commands reach receivedCommand.
            connection.receiver.addListener(this);
            connection.komutGonder("AT+CPBS=\"SM\""); //Modem sim modu
            /*Pc deki rehberi aktarma*/
            StreamReader pcrReader;
            XmlSerializer mySerializer = new XmlSerializer(typeof(List<PhoneBookEntry>));
            // Without a file path, the saved book replaces pcPhoneBook as it is, keeping its
            // stored ids. The Personal folder copy is preferred, and the executable's folder is
            // used otherwise.
            if (!addFromFile) {
                if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\pc.pbl")) {
                    pcrReader = new StreamReader(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\pc.pbl", true);
                }
                else {
                    // The executable's folder is found by cutting ExecutablePath at its last
                    // directory separator; if pc.pbl is missing there too, StreamReader throws.
                    pcrReader = new StreamReader(Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)) + "\\pc.pbl", true);
                }
                pcPhoneBook = (List<PhoneBookEntry>)mySerializer.Deserialize(pcrReader);
            }
            else
            {
                // Imported entries go through addPcEntry instead, so with the list still empty
                // they are renumbered 1..n in file order and then sorted by name.
                pcrReader = new StreamReader(path, true);
                List<PhoneBookEntry> tempEntries = (List<PhoneBookEntry>)mySerializer.Deserialize(pcrReader);
                foreach (PhoneBookEntry entry in tempEntries)
                {
                    addPcEntry(entry);
                }
            }
            pcrReader.Close();
            huaweiSpecialHexChars = new Dictionary<String, String>(15);
            huaweiSpecialHexChars.Add("Ş", "5E");
            huaweiSpecialHexChars.Add("ş", "5F");
            huaweiSpecialHexChars.Add("İ", "30");
            huaweiSpecialHexChars.Add("ı", "31");
            huaweiSpecialHexChars.Add("Ğ", "1E");
            huaweiSpecialHexChars.Add("ğ", "1F");
            huaweiSpecialHexChars.Add("Ö", "D6");
            huaweiSpecialHexChars.Add("ö", "F6");
            huaweiSpecialHexChars.Add("Ç", "C7");
            huaweiSpecialHexChars.Add("ç", "E7");
            huaweiSpecialHexChars.Add("ü", "FC");
            huaweiSpecialHexChars.Add("Ü", "DC");
            huaweiSpecialHexCharsVice = new Dictionary<String, String>(15);
            huaweiSpecialHexCharsVice.Add("5E", "Ş");
            huaweiSpecialHexCharsVice.Add("5F", "ş");
            huaweiSpecialHexCharsVice.Add("30", "İ");
            huaweiSpecialHexCharsVice.Add("31", "ı");
            huaweiSpecialHexCharsVice.Add("1E", "Ğ");
            huaweiSpecialHexCharsVice.Add("1F", "ğ");
            huaweiSpecialHexCharsVice.Add("D6", "Ö");
            huaweiSpecialHexCharsVice.Add("F6", "ö");
            huaweiSpecialHexCharsVice.Add("C7", "Ç");
            huaweiSpecialHexCharsVice.Add("E7", "ç");
            huaweiSpecialHexCharsVice.Add("FC", "ü");
            huaweiSpecialHexCharsVice.Add("DC", "Ü");

            // Ç and ç share the code "09" here, so the reverse table below has one key fewer and
            // turns "09" back into Ç; adding "09" twice would make Dictionary.Add throw.
            ZTESpecialHexChars81 = new Dictionary<String, String>(15);
            ZTESpecialHexChars81.Add("Ş", "DE");
            ZTESpecialHexChars81.Add("ş", "DF");
            ZTESpecialHexChars81.Add("İ", "B0");
            ZTESpecialHexChars81.Add("ı", "B1");
            ZTESpecialHexChars81.Add("Ğ", "9E");
            ZTESpecialHexChars81.Add("ğ", "9F");
            ZTESpecialHexChars81.Add("Ö", "5C");
            ZTESpecialHexChars81.Add("ö", "7C");
            ZTESpecialHexChars81.Add("Ç", "09");
            ZTESpecialHexChars81.Add("ç", "09");
            ZTESpecialHexChars81.Add("ü", "7E");
            ZTESpecialHexChars81.Add("Ü", "5E");

            ZTESpecialHexCharsVice81 = new Dictionary<String, String>(15);
            ZTESpecialHexCharsVice81.Add("DE", "Ş");
            ZTESpecialHexCharsVice81.Add("DF", "ş");
            ZTESpecialHexCharsVice81.Add("B0", "İ");
            ZTESpecialHexCharsVice81.Add("B1", "ı");
            ZTESpecialHexCharsVice81.Add("9E", "Ğ");
            ZTESpecialHexCharsVice81.Add("9F", "ğ");
            ZTESpecialHexCharsVice81.Add("5C", "Ö");
            ZTESpecialHexCharsVice81.Add("7C", "ö");
            ZTESpecialHexCharsVice81.Add("09", "Ç");
            ZTESpecialHexCharsVice81.Add("7E", "ü");
            ZTESpecialHexCharsVice81.Add("5E", "Ü");
        }

        /*SIM bilgilerini alan metod*/
        public void getSizeInfo()
        {
            // Polls the wait flag every 500 ms and resends the query after 50 polls, about 25
            // seconds, with no reply. It only returns once a CPBW reply has cleared the flag.
            connection.komutGonder("AT+CPBW=?");
            int ix = 0;
            while (wait)
            {
                Thread.Sleep(500);
                ix++;
                if(ix==50)
                {
                    connection.komutGonder("AT+CPBW=?");
                    ix = 0;
                }
            }
            wait = true;
        }

        public void receivedCommand(String p)
        {
            String p2 = p;
            if (p2.IndexOf("CPBW") != -1)
            {
                // For example, "+CPBW: (1-250),40,(0-10),20" becomes "250,40,(0-10,20" after these
                // steps, so the split gives 250 (storage size), 40 (name length), "(0-10" and 20
                // (number length).
                p2 = p2.Substring(p2.IndexOf('(') + 1);
                p2 = p2.Trim();
                p2 = p2.Substring(p2.IndexOf('-') + 1);
                p2 = p2.Replace(")", "");
                try
                {
                    string[] tempSplit = p2.Split(',');
                    Program.writeLog(tempSplit[0]);
                    Program.writeLog(tempSplit[1]);
                    Program.writeLog(tempSplit[2]);
                    Program.writeLog(tempSplit[3]);
                    simStorageSize = Int32.Parse(tempSplit[0]);
                    // A fresh array marks every location free; CPBR replies read afterwards mark
                    // the used ones again.
                    simKeys = new int[simStorageSize + 1];
                    for (int ix = 0; ix < simKeys.Length;ix++ )
                    {
                        simKeys[ix] = -1;
                    }
                    maxNameL = Int32.Parse(tempSplit[1]);
                    // The device family is decided from the text of the port the owner form has
                    // selected in its list, not from the modem name that simBookEntryPoint uses.
                    if (owner.poManager.getAvailablePorts().ToArray()[owner.listBox1SelectedIndex].IndexOf("ZTE NMEA") != -1 ||
                             owner.poManager.getAvailablePorts().ToArray()[owner.listBox1SelectedIndex].IndexOf("ONDA") != -1 ||
                             owner.poManager.getAvailablePorts().ToArray()[owner.listBox1SelectedIndex].IndexOf("ZTE HS-USB") != -1)
                    {
                        tempSplit[2] = tempSplit[2].Replace("(", "");
                        tempSplit[2] = tempSplit[2].Replace(")", "");
                        // In the example above, "(0-10" loses its parentheses and is cut at '-',
                        // which leaves "0".
                        tempSplit[2] = tempSplit[2].Substring(0,tempSplit[2].IndexOf('-'));
                        try
                        {
                            existingEntryNum = Int32.Parse(tempSplit[2]);
                        }
                        catch (Exception ez)
                        {
                            existingEntryNum = 0;
                        }
                        maxNumberL = Int32.Parse(tempSplit[3]);
                    }
                    else
                    {
                        maxNumberL = Int32.Parse(tempSplit[3]); 
                    }
               }
                catch (Exception ez) { }
                // Runs whether or not parsing succeeded, so getSizeInfo is released even by a
                // malformed reply.
                wait = false;
            }
            /*CPBR satırda bilgileri parse edip sim listesine ekliyor*/
            else if(p2.IndexOf("CPBR") != -1)
            {
                // For '+CPBR: 3,"5551234",129,"Ali"', the text after the colon, with quotes
                // removed, splits into id 3, number 5551234, type 129 and name Ali.
                p2 = p2.Substring(p2.IndexOf(":") + 1);
                p2 = p2.Trim();
                p2 = p2.Replace("\"", "");
                String[] temp = p2.Split(',');
                List<String> availablePorts = owner.poManager.getAvailablePorts();
                try
                {
                    if (availablePorts.ToArray()[owner.listBox1SelectedIndex].IndexOf("ZTE NMEA") != -1 ||
                        availablePorts.ToArray()[owner.listBox1SelectedIndex].IndexOf("ONDA") != -1 ||
                        availablePorts.ToArray()[owner.listBox1SelectedIndex].IndexOf("ZTE HS-USB") != -1)
                    {
                        try
                        {
                            // A name that fails to decode keeps its raw hex text.
                            temp[3] = ZTEConversion(temp[3]);
                        }
                        catch (Exception ezeıa) { }
                    }
                    else{
                        // A name is decoded from Huawei form only when a fifth field is present
                        // and numeric. With four fields, reading temp[4] throws, the catch below
                        // logs it, and the character replacements are skipped.
                        if (Program.IsNumeric(temp[4]))
                        {
                            try
                            {
                                temp[3] = ConvertFromHuawei(temp[3]);
                            }
                            catch (Exception lsdeı) { }
                        }
                    
                    }
                    // These replacements run after decoding, so a decoded name also has backslash,
                    // '|', '^', '~' and tab turned into Ö, ö, Ü, ü and Ç.
                    temp[3] = temp[3].Replace("\\", "Ö");
                    temp[3] = temp[3].Replace("|", "ö");
                    temp[3] = temp[3].Replace("^", "Ü");
                    temp[3] = temp[3].Replace("~", "ü");
                    temp[3] = temp[3].Replace("\t", "Ç");
                }
                catch (Exception ez)
                {
                    Program.writeLog(ez.Message);
                }
                finally {
                    // Because this is in finally, the entry is stored and its location marked used
                    // even when conversion failed; a non-numeric or out-of-range id throws out of
                    // receivedCommand.
                    simKeys[Int32.Parse(temp[0])] = 1;
                    addSimEntryToList(new PhoneBookEntry(Int32.Parse(temp[0]), temp[1], temp[2], temp[3]));   
                }

            }
        }
        /*sim rehberini güncelleeme*/
        public void renewSimList()
        {
            // Reading runs on its own thread so the caller is not held up by the pauses between
            // range reads. Entries arrive later through receivedCommand, and entries already in
            // simPhoneBook are kept.
            simBookUpdater = new Thread(new ThreadStart(simBookEntryPoint));
            simBookUpdater.Start();
        }

        /*CPBR komutları*/
        public void simBookEntryPoint()
        {
            // Reads in ranges of 50 locations. For simStorageSize 120, sayi is 2, so ranges 1-50
            // and 51-100 are sent, each followed by a one-second pause, and then the remainder
            // 101-120.
            int sayi = simStorageSize / 50;
            int i = 0;
            for (i = 0; i < sayi; i++)
            {
                // ZTE and ONDA modems, matched on the modem's device name, get the standard
                // AT+CPBR; all other modems get AT^CPBR.
                if (Form1.selectedModem.DeviceName.ToLower().IndexOf("zte") != -1 || Form1.selectedModem.DeviceName.ToLower().IndexOf("onda") != -1)
                {
                    connection.komutGonder("AT+CPBR=" + Convert.ToString(i * 50 + 1) + "," + Convert.ToString(i * 50 + 50));
                }
                else
                {
                    connection.komutGonder("AT^CPBR=" + Convert.ToString(i * 50 + 1) + "," + Convert.ToString(i * 50 + 50));
                }
                Thread.Sleep(1000);
            }
            // Runs only when the storage size is not a multiple of 50; i equals sayi here after
            // the loop.
            if (simStorageSize > i * 50)
            {
                if (Form1.selectedModem.DeviceName.ToLower().IndexOf("zte") != -1 || Form1.selectedModem.DeviceName.ToLower().IndexOf("onda") != -1)
                {
                    connection.komutGonder("AT+CPBR=" + Convert.ToString((i) * 50 + 1) + "," + Convert.ToString(simStorageSize));
                }
                else
                {
                    connection.komutGonder("AT^CPBR=" + Convert.ToString((i) * 50 + 1) + "," + Convert.ToString(simStorageSize));
                }
            }
        }
        /*Girdiyi rehbere ekleme*/
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void addNewEntryToSim(string name, string number)
        {
            // The type is 129 for numbers without '+' and 146 for numbers containing one.
            String type = "129";
            String id = "-1";
            if (number.IndexOf("+") == -1)
            {
                type = "129"; 
            }
            else{
                type = "146";
            }
            // getUnusedKey returns -1 when no location is free; then the full book is reported and
            // left as it is.
            id = Convert.ToString(getUnusedKey());
            if (id == "-1")
            {
                MyDialogBox.ShowBox(new ErrorCodes().statu[(int)ErrorCodes.sonuclar.MEMORY_FULL], 1);
                return;
            }
            // The location is marked used and the entry added locally before the write command is
            // sent, and the modem's reply is not checked.
            simKeys[Int32.Parse(id)] = 1;
            PhoneBookEntry temp = new PhoneBookEntry(Int32.Parse(id), number, type, name);
            simPhoneBook.Add(temp);
            // On Huawei ports, a name containing any of the twelve Turkish letters is sent through
            // AT^CPBW in HuaweiConversion form with a trailing ",1". Other names go as plain text.
            if (owner.poManager.getAvailablePorts().ToArray()[owner.listBox1SelectedIndex].IndexOf("HUAWEI") != -1 ||
                owner.poManager.getAvailablePorts().ToArray()[owner.listBox1SelectedIndex].IndexOf("Huawei") != -1)
            {
                if (name.IndexOf("Ç") != -1 || name.IndexOf("ç") != -1 || name.IndexOf("Ö") != -1 || name.IndexOf("ö") != -1 || name.IndexOf("Ş") != -1 || name.IndexOf("ş") != -1 || name.IndexOf("ı") != -1 || name.IndexOf("İ") != -1 || name.IndexOf("Ğ") != -1 || name.IndexOf("ğ") != -1 || name.IndexOf("ü") != -1 || name.IndexOf("Ü") != -1)
                    connection.komutGonder("AT^CPBW=" + id + ",\"" + number + "\"," + type + ",\"" + HuaweiConversion(name) + "\",1");
                else
                    connection.komutGonder("AT+CPBW=" + id + ",\"" + number + "\"," + type + ",\"" + name + "\"");
            }
            else
            {
                // Other modems receive the name as hex ASCII, after Program.excludeTurkish has
                // processed it.
                name = makeHexASCII(name);
                connection.komutGonder("AT+CPBW=" + id + ",\"" + number + "\"," + type + ",\"" + name + "\"");
            }

            // The comparator returns exactly what name.CompareTo returns, so the SIM list stays
            // ordered by name after each addition.
            simPhoneBook.Sort(delegate(PhoneBookEntry li1, PhoneBookEntry li2) { return li1.name.CompareTo(li2.name) == -1 ? -1 : li1.name.CompareTo(li2.name); });
        }
        /// <summary>
        /// Each character becomes its ASCII byte in uppercase hex without padding; for example,
        /// "Al" gives "41" + "6C" = "416C". Characters outside ASCII are encoded by Encoding.ASCII
        /// as '?'.
        /// </summary>
        public static String makeHexASCII(String name)
        {
            String a = "";
            name = Program.excludeTurkish(name);
            for (int i = 0; i < name.Length; i++)
            {
                byte[] b = Encoding.ASCII.GetBytes(name.Substring(i, 1));
                
                a += b[0].ToString("X");
            }
            return a;
        }

        /// <summary>
        /// Builds "80" followed by four hex digits per character. Ş, ş, ı, İ, ğ and Ğ get the
        /// prefix "01", and all other characters get "00", followed by the table code or the first
        /// UTF-8 byte. For example, "Aş" gives "80" + "0041" + "015F".
        /// </summary>
        private String HuaweiConversion(String name)
        {
            String b = "80";
            for(int i =0 ;i<name.Length;i++) {
                if (name.Substring(i, 1).Contains("Ş") || name.Substring(i, 1).Contains("ş") || name.Substring(i, 1).Contains("ı") || name.Substring(i, 1).Contains("İ") || name.Substring(i, 1).Contains("ğ") || name.Substring(i, 1).Contains("Ğ")) {
                    b += "01";
                    String x ="";
                    huaweiSpecialHexChars.TryGetValue(name.Substring(i, 1),out x);
                    b += x;
                }
                else if (name.Substring(i, 1).Contains("ç") || name.Substring(i, 1).Contains("Ç") || name.Substring(i, 1).Contains("Ö") || name.Substring(i, 1).Contains("ö") || name.Substring(i, 1).Contains("ü") || name.Substring(i, 1).Contains("Ü"))
                {
                    b += "00";
                    String x = "";
                    huaweiSpecialHexChars.TryGetValue(name.Substring(i, 1), out x);
                    b += x;
                }
                else
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(name.Substring(i, 1));
                    b += "00";
                    b += bytes[0].ToString("X");
                }
            }
            return b;
        }

        /*Girdiyi pc rehberine ekle*/
        public int addPcEntry(PhoneBookEntry pbe)
        {
            // The new id is the count plus one, so with ids 1..n the entry gets n + 1. A copy is
            // stored, and the list is re-sorted by name.
            PhoneBookEntry temp = new PhoneBookEntry(pcPhoneBook.Count + 1, pbe.number, pbe.type, pbe.name);
            pcPhoneBook.Add(temp);
            pcPhoneBook.Sort(delegate(PhoneBookEntry li1, PhoneBookEntry li2) { return li1.name.CompareTo(li2.name) == -1 ? -1 : li1.name.CompareTo(li2.name); });
            return temp.id;
        }
        /*Girdiyi sim listesine ekle*/
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void addSimEntryToList(PhoneBookEntry pbe)
        {
            // Stores a copy and keeps the SIM list sorted by name. The method is synchronized on
            // this instance, like addNewEntryToSim and deleteFromSim, so these changes to
            // simPhoneBook do not overlap.
            PhoneBookEntry temp = new PhoneBookEntry(pbe.id, pbe.number, pbe.type, pbe.name);
            simPhoneBook.Add(temp);
            simPhoneBook.Sort(delegate(PhoneBookEntry li1, PhoneBookEntry li2) { return li1.name.CompareTo(li2.name) == -1 ? -1 : li1.name.CompareTo(li2.name); });
        }
        /*SIM rehberinden silme*/
        [MethodImpl(MethodImplOptions.Synchronized)]
        public void deleteFromSim(int id)
        {
            int i = 0;
            // Under the standard AT+CPBW, writing a location with no number clears it. Only the
            // first local entry with the id is removed, and the break ends the foreach before the
            // changed list is enumerated again.
            connection.komutGonder("AT+CPBW=" + Convert.ToString(id));
            foreach (PhoneBookEntry pbe in simPhoneBook)
            {
                if (pbe.id == id)
                {
                    simPhoneBook.RemoveAt(i);
                    break;
                }
                i++;
            }
        }
        /*Pc rehberinden seçili olan asıl id'den silme*/
        public void deleteFromPc(int[] ids)
        {
            int i = 0;
            int j = 0;
            //Silinen girdiler rehberden siliniyor
            for (i = 0; i < ids.Length; i++)
            {
                j = 0;
                foreach (PhoneBookEntry pbe in pcPhoneBook)
                {
                    if (pbe.id == ids[i])
                    {
                        // The break is required because continuing a foreach over a list just
                        // changed by RemoveAt throws.
                        pcPhoneBook.RemoveAt(j);
                        break;
                    }
                    j++;
                }
            }
            // The ids are sorted descending before renumbering. For example, with ids 1..5,
            // deleting {2,4} leaves 1,3,5. Id 4 shifts 5→4, then id 2 shifts 3→2 and 4→3, giving
            // 1,2,3.
            Program.bubble_sort(ids);
            //Kalan girdilerin idleri değiştiriliyor
            for (i = 0; i < ids.Length; i++)
            {
                // Each deleted id lowers every larger remaining id by one, so the PC ids stay
                // contiguous from 1.
                foreach (PhoneBookEntry pbe in pcPhoneBook)
                {
                    if (pbe.id > ids[i])
                    {
                        pbe.id--;
                    }
                }
            }
        }
        public void deleteFromPc(int id)
        {
            // Expects the id to be present. j ends as the list position of the matching entry,
            // which is removed after the renumbering loop, since removing it inside the foreach
            // would throw.
            int i = 0;
            int j = 0;
            // Entries with a larger id than the deleted one get their id decremented, wherever
            // they are in the list order, which is by name.
            foreach (PhoneBookEntry pbe in pcPhoneBook)
            {
                if (pbe.id > id)
                {
                    pbe.id--;
                }
                else if (pbe.id == id)
                {
                    j = i;
                }
                i++;
            }
            pcPhoneBook.RemoveAt(j);
        }
        
        /*simdeki ilk uygun boş idyi alma*/
        private int getUnusedKey()
        {
            // Scans from location 1 upward and returns the lowest free one; with simKeys [-1, 1,
            // 1, -1, ...] it returns 3. simKeys must already have been built by a CPBW reply.
            for (int i = 1; i < simKeys.Length; i++)
            {
                if (simKeys[i] == -1)
                {
                    return i;
                }
            }
            return -1;
        }

        /*PC rehberini kaydetme*/
        public void saveInstance()
        {
            StreamWriter pcrWriter;
            // Saves to whichever of the two folders the constructor prefers, the Personal folder
            // when pc.pbl exists there and the executable's folder otherwise, then rewrites the
            // file in UTF-8. File.Delete does not throw when the file is missing.
            if (File.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\pc.pbl"))
            {
                File.Delete(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\pc.pbl");
                pcrWriter = new StreamWriter(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\pc.pbl", false, Encoding.UTF8);
            }
            else{
                File.Delete(Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)) + "\\pc.pbl");
                pcrWriter = new StreamWriter(Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)) + "\\pc.pbl", false, Encoding.UTF8);
            }
            XmlSerializer mySerializer = new XmlSerializer(typeof(List<PhoneBookEntry>));
            mySerializer.Serialize(pcrWriter, pcPhoneBook);
            pcrWriter.Close();
        }
        private static int ParseHexDigit(char c)
        {
            // Turns one hex character into its value, so 'c' or 'C' gives 12; any other character
            // throws ArgumentException.
            if (c >= '0' && c <= '9') return c - '0';
            if (c >= 'a' && c <= 'f') return c - 'a' + 10;
            if (c >= 'A' && c <= 'F') return c - 'A' + 10;
            throw new ArgumentException("Invalid hex character");
        }

        public static String ConvertFromHex(String hex, int encodingType)
        {
            // Two hex characters make each byte, and a trailing odd character is ignored; for
            // example, "41" gives byte 0x41 and then "A". encodingType 16 selects UTF-16
            // little-endian, and every other value selects UTF-8.
            byte[] raw = new byte[hex.Length / 2];
            int hexIdx = 0;
            int rawIdx;
            for (rawIdx = 0; rawIdx < raw.Length; rawIdx++)
                raw[rawIdx] = (byte)((ParseHexDigit(hex[hexIdx++]) << 4)
                                          + ParseHexDigit(hex[hexIdx++]));
            Encoding encoding;
            switch (encodingType)
            {
                case 8: encoding = Encoding.UTF8; break;
                case 16: encoding = Encoding.Unicode; break;
                default: encoding = Encoding.UTF8; break;
            }
            return encoding.GetString(raw, 0, raw.Length);
        }
        public static String ZTEConversion(String p)
        {
          String returnString="";
          // Names starting with '8' lose their first six hex characters. Each remaining pair is
          // looked up in the ZTE reverse table, and otherwise decoded as one UTF-8 byte. An
          // odd-length remainder makes Substring throw, which receivedCommand catches.
          if (p.StartsWith("8"))
          {
              p = p.Substring(6, p.Length- 6);
          }
          for (int i = 0; i < p.Length; i=i+2)
          {
              if (ZTESpecialHexCharsVice81.ContainsKey(p.Substring(i,2))) {
                  String x = "";
                  ZTESpecialHexCharsVice81.TryGetValue(p.Substring(i,2), out x);
                  returnString += x;
              }
              else
              {
                  returnString += ConvertFromHex(p.Substring(i,2),8);
               }
          }
          return returnString;
        }

        private String ConvertFromHuawei(String p) {
            String returnString = "";
            // Skips the leading two characters, then reads four hex digits per character but uses
            // only the last two, stopping at "FF". For "800041015F", i = 2 reads "41" as "A" and i
            // = 6 reads "5F" as "ş", giving "Aş", the reverse of HuaweiConversion.
            for (int i = 2; i < p.Length; i = i + 4)
            {
                if (p.Substring(i+2, 2).Equals("FF"))
                {
                    break;
                }
                if (huaweiSpecialHexCharsVice.ContainsKey(p.Substring(i+2, 2)))
                {
                    String x = "";
                    huaweiSpecialHexCharsVice.TryGetValue(p.Substring(i +2, 2), out x);
                    returnString += x;
                }
                else
                {
                    returnString += ConvertFromHex(p.Substring(i +2, 2), 8);
                }
            }
            return returnString;
        }
    }
}

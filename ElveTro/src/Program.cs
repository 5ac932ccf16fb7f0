/*
 * Holds the program's shared state and helpers: the start-up path in Main, the log writer, the
 * loaded text lines and small conversions. Main empties the log, reads the language choice, loads
 * the matching text file into staticStrings, and only then opens the main window or the first-run
 * Setup form, so every form reading staticStrings relies on that order. writeLog and exit share
 * logFile. encrypt and decrypt derive key and IV the same way, so decrypt reads back only what
 * encrypt made with the same password.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;

namespace ElveTro
{
    static class Program
    {

        /// <summary>
        /// One entry per line of the language file, indexed by position. It stays empty when the
        /// language is neither tr nor en, and exit clears it.
        /// </summary>
        public static string[] staticStrings;
        /// <summary>
        /// Empty until Main picks a folder; until then writeLog fails inside its own try and logs
        /// nothing.
        /// </summary>
        private static string logFilePath = "";
        public static StreamReader file;
        /// <summary>
        /// Passed as the password to encrypt and decrypt. Only its first 16 UTF-8 bytes count, and
        /// changing it makes stored APN passwords unreadable.
        /// </summary>
        public static string encryptionKey = "CHANGE_ME_ENCRYPTION_KEY";
        public static StreamWriter logFile;

        public static string[] supportedModemKeys = { "ZTE", "ONDA", "Huawei", "Huaweı" };

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            try
            {
                //application support folder
                if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ElveTro")) ;
                else
                {
                    Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ElveTro");
                }
                // if supprt does not exist then it logs in application path
                if (Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ElveTro"))
                {
                    // The log is emptied at each start.
                    logFilePath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\ElveTro\\cclog.txt";
                    if (File.Exists(logFilePath))
                    {
                        File.Delete(logFilePath);
                    }
                    File.Create(logFilePath).Close();
                    logFile = new StreamWriter(logFilePath); ;
                }
                else
                {
                    // The log goes beside the executable when the folder could not be made; the
                    // folder is the path up to its last separator.
                    logFilePath = Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)) + "\\cclog.txt";
                    if (File.Exists(logFilePath))
                    {
                        File.Delete(logFilePath);
                    }
                    File.Create(logFilePath).Close();
                    logFile = new StreamWriter(logFilePath); ;
                }

                //reading language
                string line;
                List<string> lines = new List<string>();

                // A missing userSettings is ignored, so lang keeps its saved value ("tr" by
                // default). An empty file sets lang to null, and the CompareTo below then throws
                // into the outer catch.
                try
                {
                    FileStream fs = File.Open(Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)) + "\\userSettings", FileMode.Open);
                    StreamReader reader = new StreamReader(fs);
                    Settings1.Default.lang = reader.ReadLine();
                    reader.Close();
                    fs.Close();
                }
                catch (Exception e) { }

                // settings compatibility problem
                Settings1.Default.Save();
                
                // tr reads the file strings and en reads the file en, both beside the executable.
                // Any other value leaves file null, so the Close below throws and the outer catch
                // reports it.
                if (Settings1.Default.lang.CompareTo("tr") == 0)
                {
                    file = new StreamReader(Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)) + "\\strings");
                    Program.writeLog("TR");
                    while ((line = file.ReadLine()) != null)
                        lines.Add(line);
                }
                else if (Settings1.Default.lang.CompareTo("en") == 0)
                {
                    file = new StreamReader(Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)) + "\\en");
                    Program.writeLog("EN");
                    while ((line = file.ReadLine()) != null)
                        lines.Add(line);
                }

                staticStrings = lines.ToArray();

                file.Close();
                file.Dispose();

                writeLog(Settings1.Default.version);
                writeLog(Convert.ToString(DateTime.Now));
                // Setup writes userSettings, so a start without it goes to Setup.
                if (File.Exists(Application.ExecutablePath.Substring(0, Application.ExecutablePath.LastIndexOf(System.IO.Path.DirectorySeparatorChar)) + "\\userSettings"))
                {
                    Application.Run(new Form1());
                }
                else
                {
                    Application.Run(new Setup());
                }
            }
            catch (Exception e)
            {

                // Any start-up error ends the program after one message.
                MyDialogBox.ShowBox(e.Message,1);
                Application.Exit();
            }
        }

        /// <summary>
        /// A log that is already closed or never opened is ignored.
        /// </summary>
        public static void exit()
        {
            try
            {
                logFile.Close();
            }
            catch (Exception e)
            {

            }
            staticStrings = null;
            Application.Exit();
        }



        /// <summary>
        /// True for any text that parses as a double in the invariant culture with
        /// NumberStyles.Any, e.g. "1,234.5" or "-3e2". Null becomes "", which gives false.
        /// </summary>
        public static bool IsNumeric(object Expression)
        {
            bool isNum;
            double retNum;

            isNum = Double.TryParse(Convert.ToString(Expression), System.Globalization.NumberStyles.Any, System.Globalization.NumberFormatInfo.InvariantInfo, out retNum);
            return isNum;
        }

        /// <summary>
        /// Maps twelve Turkish letters to ASCII look-alikes, e.g. "Işık" becomes "Isik"; other
        /// characters pass unchanged.
        /// </summary>
        public static string excludeTurkish(string word)
        {
            word = word.Replace("Ğ", "G");
            word = word.Replace("ğ", "g");
            word = word.Replace("ü", "u");
            word = word.Replace("Ü", "U");
            word = word.Replace("ş", "s");
            word = word.Replace("Ş", "S");
            word = word.Replace("ı", "i");
            word = word.Replace("İ", "I");
            word = word.Replace("Ç", "C");
            word = word.Replace("ç", "c");
            word = word.Replace("ö", "o");
            word = word.Replace("Ö", "O");
            return word;
        }

        /// <summary>
        /// Gives the hex of each character's ASCII code without padding, e.g. "A1" gives "4131". A
        /// code below 0x10 gives one digit, and a leftover non-ASCII character gives the code of
        /// "?".
        /// </summary>
        public static string makeHexASCII(string name)
        {
            string temp = "";
            name = excludeTurkish(name);
            for (int i = 0; i < name.Length; i++)
            {
                byte[] a = System.Text.Encoding.ASCII.GetBytes(name.Substring(i, 1));
                temp += a[0].ToString("X");
            }
            return temp;
        }

        public static void writeLog(string logText)
        {
            try
            {
                FileInfo fi = new FileInfo(logFilePath);

                // Above 2 MiB (2,097,152 bytes) the log is deleted and started again empty.
                if (fi.Length > 2 * 1024 * 1024)
                {
                    logFile.Close();
                    File.Delete(logFilePath);
                    File.Create(logFilePath).Close();
                    logFile = new StreamWriter(logFilePath); ;
                }
                // Lines containing CPWD, CPIN or ZINPR, in any letter case, are never written.
                if (logText.ToUpper().IndexOf("CPWD") == -1 && logText.ToUpper().IndexOf("CPIN") == -1 && logText.ToUpper().IndexOf("ZINPR") == -1)
                {
                    logFile.WriteLine(logText);
                    logFile.Flush();
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Sorts in place into descending order, with n shrinking to the last swap position and the
        /// loop stopping when a pass swaps nothing. E.g. the first pass turns {1,3,2} into {3,1,2}
        /// and then {3,2,1}, and the second pass swaps nothing. An empty array ends after one pass.
        /// </summary>
        public static void bubble_sort(int[] array)
        {
            long n = array.Length - 1;

            do
            {
                long newn = 0;
                for (long i = 0; i < n; i++)
                {
                    if (array[i] < array[i + 1])
                    {
                        int temp = array[i];
                        array[i] = array[i + 1];
                        array[i + 1] = temp;
                        newn = i;
                    }
                }
                n = newn;
            }
            while (n > 0);
        }


        /// <summary>
        /// Reads pairs of hex digits, e.g. "0AFF" gives {10, 255}. A trailing odd digit is ignored,
        /// and a non-hex pair throws.
        /// </summary>
        public static byte[] String_To_Bytes(string strInput)
        {
            int i = 0;
            int j = 0;
            byte[] bytes = new byte[strInput.Length / 2];
            while (strInput.Length > i + 1)
            {
                Int64 highValue = Convert.ToInt32(strInput.Substring(i, 2), 16);
                bytes[j] = Convert.ToByte(highValue);
                i = i + 2;
                j = j + 1;
            }
            return bytes;
        }

        /// <summary>
        /// Gives two uppercase hex digits per byte, e.g. {10, 255} gives "0AFF", which
        /// String_To_Bytes reads back.
        /// </summary>
        public static string Bytes_To_String(byte[] bytes_Input)
        {
            string StrInput = "";
            for (int i = 0; i <= bytes_Input.GetUpperBound(0); i++)
            {
                int value = int.Parse(bytes_Input[i].ToString());
                StrInput = StrInput + value.ToString("X").PadLeft(2, '0');
            }
            return StrInput;
        }

        /// <summary>
        /// AES-128 in CBC mode with PKCS7 padding, returned as Base64 text.
        /// </summary>
        public static string encrypt(string text, string password)
        {
            System.Security.Cryptography.RijndaelManaged rijndaelCipher = new System.Security.Cryptography.RijndaelManaged();
            rijndaelCipher.Mode = System.Security.Cryptography.CipherMode.CBC;
            rijndaelCipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

            rijndaelCipher.KeySize = 128;
            rijndaelCipher.BlockSize = 128;
            byte[] pwdBytes = System.Text.Encoding.UTF8.GetBytes(password);
            byte[] keyBytes = new byte[16];
            int len = pwdBytes.Length;
            // The key is the password's first 16 UTF-8 bytes, padded with zero bytes when shorter;
            // e.g. a 5-byte password fills bytes 0 to 4.
            if (len > keyBytes.Length)
            {
                len = keyBytes.Length;
            }
            System.Array.Copy(pwdBytes, keyBytes, len);
            rijndaelCipher.Key = keyBytes;
            // decrypt sets the same bytes as its IV, which it must do to read the text back.
            rijndaelCipher.IV = keyBytes;
            System.Security.Cryptography.ICryptoTransform transform = rijndaelCipher.CreateEncryptor();
            byte[] plainText = System.Text.Encoding.UTF8.GetBytes(text);
            byte[] cipherBytes = transform.TransformFinalBlock(plainText, 0, plainText.Length);
            return Convert.ToBase64String(cipherBytes);
        }

        /// <summary>
        /// Throws on text that is not Base64, and usually on text encrypted under another password,
        /// when the padding check fails.
        /// </summary>
        public static string decrypt(string text, string password)
        {
            System.Security.Cryptography.RijndaelManaged rijndaelCipher = new System.Security.Cryptography.RijndaelManaged();
            rijndaelCipher.Mode = System.Security.Cryptography.CipherMode.CBC;
            rijndaelCipher.Padding = System.Security.Cryptography.PaddingMode.PKCS7;

            rijndaelCipher.KeySize = 128;
            rijndaelCipher.BlockSize = 128;
            byte[] encryptedData = Convert.FromBase64String(text);
            byte[] pwdBytes = System.Text.Encoding.UTF8.GetBytes(password);
            byte[] keyBytes = new byte[16];
            int len = pwdBytes.Length;
            if (len > keyBytes.Length)
            {
                len = keyBytes.Length;
            }
            System.Array.Copy(pwdBytes, keyBytes, len);
            rijndaelCipher.Key = keyBytes;
            rijndaelCipher.IV = keyBytes;
            System.Security.Cryptography.ICryptoTransform transform = rijndaelCipher.CreateDecryptor();
            byte[] plainText = transform.TransformFinalBlock(encryptedData, 0, encryptedData.Length);
            return System.Text.Encoding.UTF8.GetString(plainText);
        }

        /// <summary>
        /// Writes the current user's Internet Settings. True sets ProxyServer to strProxy and turns
        /// the proxy on; false only turns it off and leaves ProxyServer as it was.
        /// </summary>
        public static void Change_IE_Settings(string strProxy, bool action)
        {
            Microsoft.Win32.RegistryKey INTERNET_SETTINGS;
            INTERNET_SETTINGS = Microsoft.Win32.Registry.CurrentUser.OpenSubKey("Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings", true);
            //\\HKEY_CURRENT_USER\\Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings

            if (action)
            {
                INTERNET_SETTINGS.SetValue("ProxyServer", strProxy); //the idea of the form is telling windows to use the proxy settings
                INTERNET_SETTINGS.SetValue("ProxyEnable", 1); //writing these values we change the settings
            }
            else
            {
                INTERNET_SETTINGS.SetValue("ProxyEnable", 0);
            }
            INTERNET_SETTINGS.Close();

        }
    }
}

/*
 * Holds one profile's settings and moves them between memory and a plain text file. The file
 * constructor reads nineteen lines in a fixed order, and saveProfile writes the same nineteen
 * values in that order, so the two must change together. The value constructors build a profile
 * from form input: one adds proxy fields, the other a vpn flag. The APN password goes through
 * Program.encrypt on the way in and Program.decrypt on the way out, so the field and the file hold
 * Base64 ciphertext.
 */
using System;
using System.IO;

namespace ElveTro
{
    /// <summary>
    /// One dial-up profile, kept as a file of one value per line in Personal\ElveTro; the APN
    /// password is held and stored only encrypted.
    /// </summary>
    public class Profile
    {
        /// <summary>
        /// This is appended to name to form the file name, so a profile named Home is stored as
        /// Home.pro.
        /// </summary>
        public static string extension = ".pro";
        public string name;
        public string connectionName;
        public string pbkPath;
        public string apn;
        public bool compression;
        public string APNusername;
        /// <summary>
        /// Holds Base64 ciphertext, as set by setApnPassword or read from the file; getApnPassword
        /// gives the plain text.
        /// </summary>
        private string apnPassword;
        public int dailyLimitMinute, dailyLimitByte, weeklyLimitMinute, weeklyLimitByte, monthlyLimitMinute, monthlyLimitByte;
        public string phoneNumber;
        public Ras.DeviceInfo di;
        public string proxyServer = "";
        public string proxyPort = "";
        public bool vpn;

        /// <summary>
        /// fileName is relative to Personal\ElveTro. In a short file ReadLine returns null, and
        /// bool.Parse and int.Parse then throw, so a truncated profile cannot be loaded.
        /// </summary>
        public Profile(string fileName)
        {
            StreamReader sr = new StreamReader(Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)
                                     + @"\ElveTro\" + fileName);
            name = sr.ReadLine();
            connectionName = sr.ReadLine();
            pbkPath = sr.ReadLine();
            apn = sr.ReadLine();
            compression = bool.Parse(sr.ReadLine());
            APNusername = sr.ReadLine();
            // Kept as read, still encrypted.
            apnPassword = sr.ReadLine();
            dailyLimitMinute = int.Parse(sr.ReadLine());
            dailyLimitByte = int.Parse(sr.ReadLine());
            weeklyLimitMinute = int.Parse(sr.ReadLine());
            weeklyLimitByte = int.Parse(sr.ReadLine());
            monthlyLimitMinute = int.Parse(sr.ReadLine());
            monthlyLimitByte = int.Parse(sr.ReadLine());
            phoneNumber = sr.ReadLine();
            di = new Ras.DeviceInfo();
            di.DeviceName = sr.ReadLine();
            di.DeviceType = sr.ReadLine();
            proxyServer = sr.ReadLine();
            proxyPort = sr.ReadLine();
            vpn = bool.Parse(sr.ReadLine());
            sr.Close();
        }

        /// <summary>
        /// Chains to the vpn constructor with vpn false, then sets the proxy fields.
        /// </summary>
        public Profile(string visualName, string entryName, string phoneBookPath, string accesPointName, bool headerCompression,
                       string apnUserName, string apnPassword,
                       int dailyMinute, int dailyByte, int weeklyMinute, int weeklyByte, int monthlyMinute, int monthlyByte,
                       string phoneNumber, Ras.DeviceInfo dInfo, string pName, string pPort)
            : this(visualName, entryName, phoneBookPath, accesPointName, headerCompression, apnUserName, apnPassword,
                   dailyMinute, dailyByte, weeklyMinute, weeklyByte, monthlyMinute, monthlyByte, phoneNumber, dInfo, false)
        {
            proxyServer = pName;
            proxyPort = pPort;
        }

        /// <summary>
        /// Used directly for vpn profiles, so proxyServer and proxyPort keep their empty initial
        /// values.
        /// </summary>
        public Profile(string visualName, string entryName, string phoneBookPath, string accesPointName, bool headerCompression,
                       string apnUserName, string apnPassword,
                       int dailyMinute, int dailyByte, int weeklyMinute, int weeklyByte, int monthlyMinute, int monthlyByte,
                       string phoneNumber, Ras.DeviceInfo dInfo, bool vpn)
        {
            name = visualName;
            connectionName = entryName;
            pbkPath = phoneBookPath;
            apn = accesPointName;
            compression = headerCompression;
            APNusername = apnUserName;
            // Encrypted at once, so the field holds only ciphertext.
            setApnPassword(apnPassword);
            dailyLimitMinute = dailyMinute;
            dailyLimitByte = dailyByte;
            weeklyLimitMinute = weeklyMinute;
            weeklyLimitByte = weeklyByte;
            monthlyLimitMinute = monthlyMinute;
            monthlyLimitByte = monthlyByte;
            this.phoneNumber = phoneNumber;
            di = dInfo;
            this.vpn = vpn;
        }

        public string getApnPassword()
        {
            // Throws if apnPassword is not Base64 or does not decrypt under Program.encryptionKey.
            return Program.decrypt(apnPassword, Program.encryptionKey);
        }

        public void setApnPassword(string password)
        {
            apnPassword = Program.encrypt(password, Program.encryptionKey);
        }

        /// <summary>
        /// Writes the values in the order the file constructor reads them.
        /// </summary>
        public void saveProfile()
        {
            // The file is named after name. A renamed profile writes a new file, and an existing
            // file of the same name is overwritten.
            StreamWriter sw = new StreamWriter(Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)
                                     + @"\ElveTro\" + name + extension);
            sw.WriteLine(name);
            sw.WriteLine(connectionName);
            sw.WriteLine(pbkPath);
            sw.WriteLine(apn);
            // Booleans are written as "True" or "False", which bool.Parse reads back.
            sw.WriteLine(compression);
            sw.WriteLine(APNusername);
            sw.WriteLine(apnPassword);
            sw.WriteLine(dailyLimitMinute);
            sw.WriteLine(dailyLimitByte);
            sw.WriteLine(weeklyLimitMinute);
            sw.WriteLine(weeklyLimitByte);
            sw.WriteLine(monthlyLimitMinute);
            sw.WriteLine(monthlyLimitByte);
            sw.WriteLine(phoneNumber);
            sw.WriteLine(di.DeviceName);
            sw.WriteLine(di.DeviceType);
            sw.WriteLine(proxyServer);
            sw.WriteLine(proxyPort);
            sw.WriteLine(vpn);
            sw.Close();
        }
    }
}

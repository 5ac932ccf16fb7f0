/*
 * Keeps the program's connection profiles in a static list loaded from the profile files in the
 * ElveTro folder under the user's Personal folder, and tracks the active profile by its visual
 * name. Adding or updating a profile also writes its dial-up entry to the shared rasphone.pbk
 * through pbkM. retreiveExistingProfiles must run before the other list methods, because it is
 * what creates profileList; until then the list is null. Updates save every profile, while adds do
 * not save.
 */
using System;
using System.Collections.Generic;

using System.IO;
using System.Windows.Forms;

namespace ElveTro {
    public class ProfileManager
    {
       public static List<Profile> profileList;      
       /// <summary>
       /// Used until an instance is constructed, since only the constructor replaces it with the
       /// name stored in settings.
       /// </summary>
       public static string activeProfileVisualName = "Ralrovan Internet";
       public static PbkManager pbkM = new PbkManager(Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)
                                       + @"\ElveTro\rasphone.pbk");
       public ProfileManager()
        {
             activeProfileVisualName = Settings1.Default.activeProfileName;
        }

        public static Profile getActiveProfile()
        {
            // Names are matched with CompareTo, and the first profile whose name matches wins;
            // null is returned when none matches.
            foreach (Profile p in profileList)
                if(p.name.CompareTo(activeProfileVisualName)==0)
                return p;
                return null;
        }

        public static void setActiveProfile(string visualName)
        {
                // Does not check that a profile with this name exists; if none does,
                // getActiveProfile then returns null.
                activeProfileVisualName = visualName;
        }

        /// <returns>Number of the profiles in the current list</returns>
        public static int retreiveExistingProfiles()
        {
            profileList = new List<Profile>();
            profileList.Clear();
            DirectoryInfo di = new DirectoryInfo(
                        Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)
                                     + @"\ElveTro\"
                    );
            // Each file with the profile extension becomes one Profile built from its file name,
            // extension included.
            foreach (FileInfo f in di.GetFiles("*" + Profile.extension))
            {
                    profileList.Add(new Profile(f.Name));
            }
            return profileList.Count;
        }

        /// <summary>
        /// The phone-book entry is written before the profile is added. Neither the list nor the
        /// files are saved here, and duplicate visual names are not rejected, so later lookups by
        /// name find the earlier profile.
        /// </summary>
        public static void addNewProfile(string visualName, string entryName, string phoneBookPath,string accesPointName, bool headerCompression,
                                         string apnUserName, string apnPassword,
                                         int dailyMinute, int dailyByte, int weeklyMinute, int weeklyByte, int monthlyMinute, int monthlyByte,
                                         string phoneNumber, Ras.DeviceInfo dInfo, string pName, string pPort)
        {
            pbkM.addOrChangeEntry(entryName, phoneNumber, dInfo, headerCompression);
            profileList.Add(new Profile(visualName, entryName, phoneBookPath, accesPointName, headerCompression, apnUserName, apnPassword,
                                        dailyMinute, dailyByte, weeklyMinute, weeklyByte, monthlyMinute, monthlyByte, phoneNumber, dInfo,pName,pPort
                                        ));
        }
        /// <summary>
        /// Same as the proxy variant, except that this one takes a vpn flag instead of proxy name
        /// and port.
        /// </summary>
        public static void addNewProfile(string visualName, string entryName, string phoneBookPath, string accesPointName, bool headerCompression,
                                         string apnUserName, string apnPassword,
                                         int dailyMinute, int dailyByte, int weeklyMinute, int weeklyByte, int monthlyMinute, int monthlyByte,
                                         string phoneNumber, Ras.DeviceInfo dInfo, bool vpn)
        {
            pbkM.addOrChangeEntry(entryName, phoneNumber, dInfo, headerCompression);
            profileList.Add(new Profile(visualName, entryName, phoneBookPath, accesPointName, headerCompression, apnUserName, apnPassword,
                                        dailyMinute, dailyByte, weeklyMinute, weeklyByte, monthlyMinute, monthlyByte, phoneNumber, dInfo, vpn));
        }
         

        public static void updateProfile(string visualName, string entryName, string phoneBookPath, string accesPointName, bool headerCompression,
                                         string apnUserName, string apnPassword,
                                         int dailyMinute, int dailyByte, int weeklyMinute, int weeklyByte, int monthlyMinute, int monthlyByte,
                                         string phoneNumber, Ras.DeviceInfo dInfo, string pName, string pPort)
        {
            // Only the first profile with a matching visual name is changed; with no match,
            // neither the phone book nor any profile file is touched.
            foreach (Profile p in profileList)
            {
                if (p.name.CompareTo(visualName) == 0)
                {
                    pbkM.addOrChangeEntry(entryName, phoneNumber, dInfo, headerCompression);
                    p.connectionName = entryName;
                    p.pbkPath = phoneBookPath;
                    p.apn = accesPointName;
                    p.compression = headerCompression;
                    p.APNusername = apnUserName;
                    p.setApnPassword(apnPassword);
                    p.dailyLimitByte = dailyByte;
                    p.dailyLimitMinute = dailyMinute;
                    p.weeklyLimitByte = weeklyByte;
                    p.weeklyLimitMinute = weeklyMinute;
                    p.monthlyLimitByte = monthlyByte;
                    p.monthlyLimitMinute = monthlyMinute;
                    p.phoneNumber = phoneNumber;
                    p.di = dInfo;
                    p.proxyPort = pPort;
                    p.proxyServer = pName;
                    // Saves every profile in the list, not only the one just changed.
                    saveAll();
                    break;
                }
            }

        }

        public static void deleteProfile(string profileName)
        {
            string fileName = profileName;
            // Accepts the name with or without the extension: for "Home", the file is "Home" plus
            // the extension, and for "Home" plus the extension, the list is searched for "Home".
            if (!profileName.EndsWith(Profile.extension))
                fileName += Profile.extension;
            else
                profileName = profileName.Substring(0, profileName.Length - Profile.extension.Length);
            foreach (Profile p in profileList)
            {
                if (p.name.CompareTo(profileName) == 0)
                {
                    // Removing inside the foreach is followed at once by break, so the enumeration
                    // never continues over the changed list.
                    profileList.Remove(p);
                    break;
                }
            }
            try
            {
                // The file is deleted even when no list entry matched the name, and any failure is
                // only logged.
                File.Delete(Environment.GetFolderPath(System.Environment.SpecialFolder.Personal)
                                     + @"\ElveTro\" + fileName);
            }
            catch (Exception exp)
            {
                Program.writeLog(exp.Message);
            }
        }

        public static void saveAll()
        {
            foreach (Profile p in profileList)
            {
                p.saveProfile();
            }

        }
    }
}

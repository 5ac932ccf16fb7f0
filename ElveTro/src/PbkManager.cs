using System;
using System.Collections.Generic;
using System.IO;

namespace ElveTro
{
    /// <summary>
    /// Writes the dial-up entries of the profiles into one RAS phone book file.
    /// </summary>
    public class PbkManager
    {
        private string pbkPath;

        public PbkManager(string path)
        {
            pbkPath = path;
        }

        /// <summary>
        /// Drops the entry's old section, if any, and appends it anew at the end of the file.
        /// </summary>
        public void addOrChangeEntry(string entryName, string phoneNumber, Ras.DeviceInfo di, bool headerCompression)
        {
            List<string> lines = new List<string>();
            if (File.Exists(pbkPath))
            {
                bool skip = false;
                foreach (string line in File.ReadAllLines(pbkPath))
                {
                    if (line.StartsWith("["))
                        skip = line.CompareTo("[" + entryName + "]") == 0;
                    if (!skip)
                        lines.Add(line);
                }
            }
            else
            {
                Directory.CreateDirectory(Path.GetDirectoryName(pbkPath));
            }
            lines.Add("[" + entryName + "]");
            lines.Add("MEDIA=rastapi");
            lines.Add("Device=" + di.DeviceName);
            lines.Add("DEVICE=" + di.DeviceType);
            lines.Add("PhoneNumber=" + phoneNumber);
            lines.Add("IpHeaderCompression=" + (headerCompression ? "1" : "0"));
            lines.Add("");
            File.WriteAllLines(pbkPath, lines.ToArray());
        }
    }
}

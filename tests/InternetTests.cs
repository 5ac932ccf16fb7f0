/*
 * Tests for ProfileManager and InternetConnector, run against files in the ElveTro folder under
 * the Personal directory. Profiles are saved to .pro files and a rasphone.pbk phone book, then
 * read back, updated and deleted. Dialing is checked through the events that a recording
 * ConnectionListener collects. Each test adds a profile under its own name and reloads the list
 * from disk before looking anything up. The tests therefore share the folder but never read each
 * other's profiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using ElveTro;
using Ras;
using Xunit;

// Profiles and dial-up through ProfileManager / InternetConnector. Personal (HOME) is read once per
// process, so the run script points HOME at a temp folder for the whole test run.
public class InternetTests
{
    /// <summary>
    /// The folder that ProfileManager writes the .pro files and rasphone.pbk into, and that the
    /// tests read back directly.
    /// </summary>
    static string dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "ElveTro");

    /// <summary>
    /// Records the connection events in the order they arrive. A dial notification adds its State
    /// string, so the connect test can compare the whole sequence. Notify events are ignored.
    /// </summary>
    class Listener : ConnectionListener
    {
        public List<string> events = new List<string>();
        public void rasConn_Disconnected(object sender, EventArgs e) { events.Add("Disconnected"); }
        public void rasConn_Error(object sender, RasErrorEventArgs e) { events.Add("Error " + e.ErrorCode); }
        public void rasConn_DialNotify1(object sender, RasDialNotify1EventArgs e) { events.Add(e.State); }
        public void rasConn_Connected(object sender, EventArgs e) { events.Add("Connected!"); }
        public void rcnNotify_Notify(object sender, RasNotifyEventArgs e) { }
    }

    /// <summary>
    /// A fixed device whose name must appear again on the Device= line that the update test expects
    /// in the phone book.
    /// </summary>
    static DeviceInfo modem()
    {
        DeviceInfo d = new DeviceInfo();
        d.DeviceName = "HUAWEI Mobile Connect - 3G PC UI Interface (COM5)";
        d.DeviceType = "modem";
        return d;
    }

    /// <summary>
    /// Reloads from disk before searching, so the assertions see what was saved rather than the
    /// in-memory list. List.Find returns null when no profile has the name.
    /// </summary>
    static Profile find(string name)
    {
        ProfileManager.retreiveExistingProfiles();
        return ProfileManager.profileList.Find(p => p.name == name);
    }

    /// <summary>
    /// Creates the folder and loads the existing profiles before adding one, then saves everything.
    /// In the argument list, the sixth number (60) is the value later read back as
    /// monthlyLimitByte, compression is true, and the proxy is proxy.local:8080.
    /// </summary>
    static void addProxyProfile(string name, string entry, string phone)
    {
        Directory.CreateDirectory(dir);
        ProfileManager.retreiveExistingProfiles();
        ProfileManager.addNewProfile(name, entry, "", "internet", true, "apnuser", "s3cret",
                                     10, 20, 30, 40, 50, 60, phone, modem(), "proxy.local", "8080");
        ProfileManager.saveAll();
    }

    [Fact]
    public void ProfilesSurviveSaveAndReloadWithPasswordEncrypted()
    {
        addProxyProfile("T Proxy", "tproxy", "*99#");
        // This overload takes a pbk path and a trailing true for vpn instead of a proxy server and
        // port. It is saved with an empty APN password.
        ProfileManager.addNewProfile("T Vpn", "tvpn", @"\vpn.pbk", "vpnapn", false, "", "", 0, 0, 0, 0, 0, 0,
                                     "*99***1#", modem(), true);
        ProfileManager.saveAll();

        Profile p = find("T Proxy");
        Assert.Equal("tproxy", p.connectionName);
        Assert.Equal("internet", p.apn);
        Assert.True(p.compression);
        Assert.Equal("apnuser", p.APNusername);
        Assert.Equal("s3cret", p.getApnPassword());
        Assert.Equal(60, p.monthlyLimitByte);
        Assert.Equal("*99#", p.phoneNumber);
        Assert.Equal(modem().DeviceName, p.di.DeviceName);
        Assert.Equal("proxy.local:8080", p.proxyServer + ":" + p.proxyPort);
        Assert.False(p.vpn);
        // The saved .pro file must not contain the plain password, yet getApnPassword must still
        // return it.
        Assert.DoesNotContain("s3cret", File.ReadAllText(Path.Combine(dir, "T Proxy.pro")));
        Profile v = find("T Vpn");
        Assert.True(v.vpn);
        Assert.Equal(@"\vpn.pbk", v.pbkPath);
        Assert.Equal("", v.getApnPassword());
    }

    [Fact]
    public void UpdateRewritesProfileAndPhoneBookEntryAndDeleteRemovesIt()
    {
        addProxyProfile("T Upd", "tupd", "*99#");
        ProfileManager.updateProfile("T Upd", "tupd", "", "newapn", false, "u2", "p2", 1, 2, 3, 4, 5, 6,
                                     "*98#", modem(), "", "");
        Profile p = find("T Upd");
        Assert.Equal("newapn", p.apn);
        Assert.Equal("p2", p.getApnPassword());
        Assert.Equal("", p.proxyServer);
        string pbk = File.ReadAllText(Path.Combine(dir, "rasphone.pbk"));
        // The update must replace the [tupd] section rather than append a second one, so searching
        // again after the first hit finds nothing.
        int at = pbk.IndexOf("[tupd]");
        Assert.Equal(-1, pbk.IndexOf("[tupd]", at + 1));
        // The section lines are joined by '\n' in exactly this order. Compression false is written
        // as IpHeaderCompression=0 and the new phone number replaces *99#.
        Assert.Contains("[tupd]\nMEDIA=rastapi\nDevice=" + modem().DeviceName + "\nDEVICE=modem\nPhoneNumber=*98#\nIpHeaderCompression=0", pbk);

        // deleteProfile takes the file name with its .pro extension, whereas find takes the
        // profile name.
        ProfileManager.deleteProfile("T Upd.pro");
        Assert.False(File.Exists(Path.Combine(dir, "T Upd.pro")));
        Assert.Null(find("T Upd"));
    }

    [Fact]
    public void ConnectReportsDialStepsThenConnectedAndCountsDuration()
    {
        addProxyProfile("T Conn", "tconn", "*99#");
        ProfileManager.setActiveProfile("T Conn");
        Listener l = new Listener();
        InternetConnector ic = new InternetConnector("tconn.pro", l);
        // connect() must have reported the whole dial sequence by the time it returns, since the
        // events are checked with no wait. That means six dial steps, the Connected state, and
        // then the Connected event.
        ic.connect();
        Assert.Equal(new[] { "OpenPort", "PortOpened", "ConnectDevice", "DeviceConnected", "Authenticate",
                             "Authenticated", "Connected", "Connected!" }, l.events);
        int d1 = ic.getDuration();
        Thread.Sleep(50);
        // getDuration keeps growing with wall-clock time: after a 50 ms sleep it must be at least
        // 50 higher.
        Assert.True(ic.getDuration() >= d1 + 50);
        ic.disconnect();
        Assert.Equal("Disconnected", l.events[l.events.Count - 1]);
    }

    [Fact]
    public void EntryMissingFromPhoneBookGivesError623()
    {
        addProxyProfile("T Err", "terr", "*99#");
        ProfileManager.setActiveProfile("T Err");
        Listener l = new Listener();
        new InternetConnector("no such entry", l).connect();
        // An entry name missing from the phone book must give only error 623, with no dial steps
        // before it.
        Assert.Equal(new[] { "Error 623" }, l.events);
    }

    [Fact]
    public void ConnectWithoutActiveProfileThrows()
    {
        addProxyProfile("T None", "tnone", "*99#");
        ProfileManager.setActiveProfile("not a profile");
        // With no profile matching the active name, connect() is expected to fail with a
        // NullReferenceException rather than an error event.
        Assert.Throws<NullReferenceException>(() => new InternetConnector("tnone", new Listener()).connect());
    }
}

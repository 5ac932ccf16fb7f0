// Stands in for a 3G USB modem (Huawei or ZTE, its PC UI port) with its SIM card: a console
// program speaking AT commands on stdin/stdout, put on a pty by socat:
//   socat PTY,link=COM5,raw,echo=0 EXEC:"mono Modem.exe --huawei|--zte <sim file>"
// The SIM (PIN/PUK, lock, own number, operators, phone book, messages, ZTE SIM toolkit menu) comes
// from the data file, which it rewrites when the SIM changes. It answers only the commands ElveTro
// sends; it has no radio, does not dial, and delivers SMS only to its own number (back to itself).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

class Modem
{
    class Msg { public int st; public string pdu, plain; }

    static readonly object L = new object();
    static bool zte, ready, pasr, cmee = true;
    static string file, syscfg = "2,2,3FFFFFFF,1,2", shown;
    static Stream inp = Console.OpenStandardInput(), outp = Console.OpenStandardOutput();
    static List<string> lines = new List<string>();
    static Dictionary<string, string> kv = new Dictionary<string, string>();
    static List<string[]> ops = new List<string[]>(), stk = new List<string[]>();
    static SortedDictionary<int, string[]> pb = new SortedDictionary<int, string[]>();
    static Dictionary<string, SortedDictionary<int, Msg>> mem = new Dictionary<string, SortedDictionary<int, Msg>>();
    static string[] cpms = { "SM", "SM", "SM" }, bulk;
    static int cur, creg, manual, mr, sess, sig, sub;
    const string TR = "ŞşİıĞğÖöÇçüÜ";
    static readonly string[] TRH = { "DE", "DF", "B0", "B1", "9E", "9F", "5C", "7C", "09", "09", "7E", "5E" };

    static void Main(string[] args)
    {
        zte = args[0] == "--zte";
        file = args[1];
        foreach (string l in File.ReadAllLines(file))
        {
            int e = l.IndexOf('=');
            string k = e < 0 || l.StartsWith("#") ? "" : l.Substring(0, e), v = l.Substring(e + 1);
            string[] p = v.Split(',');
            if (k == "pb") pb[I(p[0])] = v.Split(new[] { ',' }, 4).Skip(1).ToArray();
            else if (k == "sms") store("SM")[I(p[0])] = new Msg { st = I(p[1]), plain = v.Substring(p[0].Length + p[1].Length + 2) };
            else if (k == "msg") store(p[0])[I(p[1])] = new Msg { st = I(p[2]), pdu = p[3] };
            else
            {
                lines.Add(l);
                if (k == "op") ops.Add(p);
                else if (k == "stk") stk.Add(v.Split(new[] { ',' }, 5));
                else if (k != "") kv[k] = v;
            }
        }
        foreach (Msg m in store("SM").Values.Where(x => x.plain != null))
        {
            string[] p = m.plain.Split(new[] { ',' }, 3);
            bool u = p[2].Any(c => c > 127);
            m.pdu = smsc() + "04" + addr(p[0]) + "00" + (u ? "08" : "00") + swap(p[1] + "00")
                + (u ? p[2].Length * 2 : p[2].Length).ToString("X2") + (u ? hex(Encoding.BigEndianUnicode.GetBytes(p[2])) : pack(p[2]));
        }
        ready = kv["lock"] == "0";
        creg = I(ops[0][3]);
        var buf = new List<byte>();
        int b;
        while ((b = inp.ReadByte()) >= 0)
            if (b != 13 && b != 10) buf.Add((byte)b);
            else if (buf.Count > 0)
            {
                string l = Encoding.UTF8.GetString(buf.ToArray()).Trim();
                buf.Clear();
                lock (L) handle(l);
            }
    }

    static void handle(string l)
    {
        int e = l.IndexOf('=');
        string n = (e < 0 ? l : l.Substring(0, e)).ToUpper(), v = e < 0 ? "" : l.Substring(e + 1), r = "OK";
        if (zte ? n.StartsWith("AT^") : n.StartsWith("AT+Z") || n == "AT+CPBR") n = "";
        List<string> a = split(v);
        int tries = I(kv["tries"]);
        Msg m;
        try
        {
            switch (n)
            {
                // These commands are answered OK but change nothing: no echo is ever produced, the
                // phone book storage is not switched, and messages stay in PDU form. On a real
                // modem they turn echo off, select the storage, and switch between text and PDU
                // mode.
                case "ATE0": case "AT+CPBS": case "AT+CMGF": break;
                case "AT+CPIN?":
                    send("+CPIN: " + (ready ? "READY" : tries == 0 ? "SIM PUK" : "SIM PIN"));
                    if (ready) setReady();
                    break;
                case "AT+CPIN":
                    if (a.Count > 1 || !ready && tries > 0 && a[0] == kv["pin"])
                    {
                        if (a.Count > 1 && a[0] != kv["puk"]) { r = "+CME ERROR: 16"; break; }
                        if (a.Count > 1) kv["pin"] = a[1];
                        kv["tries"] = "3";
                        setReady();
                        save();
                    }
                    else if (ready) { }
                    else if (tries == 0) r = "+CME ERROR: 12";
                    else { kv["tries"] = (tries - 1).ToString(); save(); r = "+CME ERROR: 16"; }
                    break;
                case "AT+CLCK":
                    if (a[1] == "2") send("+CLCK: " + kv["lock"]);
                    else if (a.Count < 3 || a[2] != kv["pin"]) r = "+CME ERROR: 16";
                    else { kv["lock"] = a[1]; save(); }
                    break;
                case "AT+CPWD":
                    if (a[1] != kv["pin"]) r = "+CME ERROR: 16";
                    else { kv["pin"] = a[2]; save(); }
                    break;
                // The signal quality is fixed at 17,99. A real modem reports the signal strength
                // it currently receives.
                case "AT+CSQ": send("+CSQ: 17,99"); break;
                // The first field is always 0, because AT+CREG=n is not handled here and falls to
                // ERROR. A real modem reports the n set by AT+CREG=n.
                case "AT+CREG?": send("+CREG: 0," + creg); break;
                case "AT+COPS?": send(ready ? "+COPS: " + manual + ",0,\"" + ops[cur][1] + "\",2" : "+COPS: 0"); break;
                case "AT+COPS":
                    if (v == "?")
                        send("+COPS: " + string.Join(",", ops.Select(o => "(" + (o == ops[cur] ? 2 : o[3] == "3" ? 3 : 1)
                            + ",\"" + o[1] + "\",\"" + o[2] + "\",\"" + o[0] + "\",2)"))
                            + (zte ? ",(1,\"\",\"\",\"28604\",0)" : ",,(0,1,2,3,4),(0,1,2)"));
                    else if (a[0] == "0")
                    {
                        manual = cur = 0;
                        creg = I(ops[0][3]);
                        if (!zte) later(1500, () => send("^SRVST:2"));
                    }
                    else
                    {
                        int i = ops.FindIndex(o => o[0] == a[2]);
                        if (i < 0) { r = "ERROR"; break; }
                        manual = 1;
                        creg = I(ops[i][3]);
                        if (creg != 3) cur = i;
                    }
                    break;
                // Any value other than 0 turns on numeric error codes, including 2. On a real
                // modem, 2 selects verbose text errors instead of numbers.
                case "AT+CMEE": cmee = v != "0"; break;
                case "AT^SYSINFO": send("^SYSINFO: 2,3,0," + (syscfg.StartsWith("13,") ? 3 : 5) + ",1"); break;
                case "AT^SYSCFG?": send("^SYSCFG: " + syscfg); break;
                case "AT^SYSCFG": syscfg = v; break;
                case "AT+CPBW": case "AT^CPBW":
                    if (v == "?") { send("+CPBW: (1-250),40,(128-255),20"); break; }
                    if (a.Count == 1) pb.Remove(I(a[0]));
                    else pb[I(a[0])] = new[] { a[1], a[2], n == "AT^CPBW" ? fromUcs(a[3].Substring(2)) : zte ? fromZte(a[3]) : a[3] };
                    save();
                    break;
                case "AT^CPBR": case "AT+CPBR":
                    foreach (var p in pb.Where(x => x.Key >= I(a[0]) && x.Key <= I(a[a.Count - 1])))
                        send(n.Substring(2) + ": " + p.Key + ",\"" + p.Value[0] + "\"," + p.Value[1] + ",\""
                            + (zte ? toZte(p.Value[2]) + "\"" : "80" + string.Concat(p.Value[2].Select(x => ((int)x).ToString("X4"))) + "\",1"));
                    break;
                case "AT+CPMS?": send("+CPMS: " + string.Join(",", cpms.Select(x => "\"" + x + "\"," + store(x).Count + ",20"))); break;
                case "AT+CPMS":
                    for (int i = 0; i < a.Count && i < 3; i++)
                        if (a[i] != "") cpms[i] = a[i];
                    break;
                case "AT+CMGL":
                    foreach (var p in store(cpms[0]))
                    {
                        send("+CMGL: " + p.Key + "," + p.Value.st + ",," + tlen(p.Value.pdu), p.Value.pdu);
                        if (p.Value.st == 0) p.Value.st = 1;
                    }
                    save();
                    break;
                case "AT+CMGR":
                    if (!store(cpms[0]).TryGetValue(I(a[0]), out m)) { r = "+CMS ERROR: 321"; break; }
                    send("+CMGR: " + m.st + ",," + tlen(m.pdu), m.pdu);
                    if (m.st == 0) m.st = 1;
                    save();
                    break;
                case "AT+CMGD": store(cpms[0]).Remove(I(a[0])); save(); break;
                case "AT+CMGS": case "AT+CMGW":
                    w("\r\n> ");
                    var pdu = new List<byte>();
                    int c;
                    while ((c = inp.ReadByte()) >= 0 && c != 26) pdu.Add((byte)c);
                    string s = Encoding.ASCII.GetString(pdu.ToArray()).Trim();
                    r = "+CMS ERROR: 304";
                    try { if (tlen(s) != I(a[0]) || (Convert.ToInt32(s.Substring(2 + 2 * Convert.ToInt32(s.Substring(0, 2), 16), 2), 16) & 3) != 1) break; }
                    catch (Exception) { break; }
                    r = "OK";
                    if (n == "AT+CMGS") { send("+CMGS: " + transmit(s)); break; }
                    int f = free(cpms[1]);
                    if (f < 0) { r = "+CMS ERROR: 322"; break; }
                    store(cpms[1])[f] = new Msg { st = 2, pdu = s };
                    save();
                    send("+CMGW: " + f);
                    break;
                case "AT+CMSS":
                    if (!store(cpms[1]).TryGetValue(I(a[0]), out m)) { r = "+CMS ERROR: 321"; break; }
                    send("+CMSS: " + transmit(m.pdu));
                    m.st = 3;
                    save();
                    break;
                case "AT+ZSTM": send(menu(0, kv["stkmenu"])); break;
                case "AT+ZSELM": case "AT+ZSELI":
                    string[] it = stk.Find(x => x[0] == v && x[1] == (n == "AT+ZSELM" ? "0" : sub.ToString()));
                    if (it == null) { r = "ERROR"; break; }
                    send("OK");
                    r = null;
                    if (it[2] == "sub") { sub = I(it[0]); shown = null; send("+ZSTI: " + menu(sub, it[3])); }
                    else if (it[2] == "text") dist("text", it[4]);
                    else if (it[2] == "input") { shown = "input"; send("+ZGINP: " + toZte(it[4]) + ",1"); }
                    else if (it[2] == "sms") { send("+ZSMSR: \"SENDING\""); later(1000, () => send("+ZEND")); }
                    else if (it[2] == "unsup") send("+Zunsupport");
                    else { bulk = it; sess++; sig = 1; bulkText(); }
                    break;
                case "AT+ZDISTR":
                    send("OK");
                    r = null;
                    if (shown == "bulk" || shown == "bad") { shown = "pw"; send("+ZGINP: " + toZte("Şifre") + ",2"); }
                    else if (shown == "fp" && sig < 2) { sig++; bulkText(); }
                    else if (shown == "text" || shown == "fp") { shown = null; sub = 0; send("+ZEND"); }
                    break;
                case "AT+ZINPR":
                    send("OK");
                    r = null;
                    string t = v.Substring(v.IndexOf(',') + 1);
                    if (shown == "input") dist("text", "Kaydedildi: " + t);
                    else if (shown == "pw" && t == bulk[4]) dist("fp", "İmza " + sig + " parmak izi: " + (sess * 7919 + sig * 104729).ToString("X6"));
                    else if (shown == "pw") dist("bad", "Hatali sifre");
                    break;
                case "AT+ZBK":
                    if (v == "1" && shown != null && sub != 0) { send("OK", "+ZSTI: " + menu(sub, stk.Find(x => x[0] == sub.ToString())[3])); r = null; }
                    else if (v == "1") { send("OK", "+ZEND"); r = null; sub = 0; }
                    shown = null;
                    break;
                default: r = "ERROR"; break;
            }
        }
        catch (Exception) { r = "ERROR"; }
        // AT+CMEE=0 turns error codes off: every error is a bare ERROR.
        if (r != null) send(cmee || !r.Contains("ERROR") ? r : "ERROR");
    }

    static void setReady()
    {
        ready = true;
        if (zte && !pasr) later(500, () => send("+ZPASR: \"UMTS\""));
        pasr = true;
    }

    // Sends a SUBMIT; one to the own number comes back 3 s later as a DELIVER (and, with the
    // status report bit, 3 s after that as a STATUS-REPORT with TP-ST 0).
    static int transmit(string p)
    {
        mr = mr % 255 + 1;
        string t = p.Substring(2 + 2 * Convert.ToInt32(p.Substring(0, 2), 16));
        int fo = Convert.ToInt32(t.Substring(0, 2), 16), dl = Convert.ToInt32(t.Substring(4, 2), 16), i = 8 + (dl + 1) / 2 * 2, vpf = fo >> 3 & 3, r = mr;
        if (swap(t.Substring(8, i - 8)).Substring(0, dl) != kv["number"]) return r;
        string me = addr("+" + kv["number"]), d = smsc() + (fo & 0x40 | 4).ToString("X2") + me + t.Substring(i, 4) + ts() + t.Substring(i + 4 + (vpf == 0 ? 0 : vpf == 2 ? 2 : 14));
        later(3000, () =>
        {
            int f = free("SM");
            if (f < 0) return;
            store("SM")[f] = new Msg { pdu = d };
            save();
            send("+CMTI: \"SM\"," + f);
            if ((fo & 0x20) != 0) later(3000, () =>
            {
                int g = free("SR");
                if (g < 0) return;
                store("SR")[g] = new Msg { pdu = smsc() + "06" + r.ToString("X2") + me + ts() + ts() + "00" };
                save();
                send("+CDSI: \"SR\"," + g);
            });
        });
        return r;
    }

    static void bulkText() { dist("bulk", "?BULK-" + sess + "-" + sig + "-2-" + (sig == 1 ? "Toplu imza: şifrenizi giriniz" : "İmza " + sig)); }
    static void dist(string what, string text) { shown = what; send("+ZDIST: 1," + toZte(text)); }
    static string menu(int parent, string title)
    {
        var k = stk.Where(x => x[1] == parent.ToString()).ToList();
        return k.Count + "," + toZte(title) + string.Concat(k.Select(x => ";" + x[0] + "," + toZte(x[3])));
    }

    static string toZte(string s) { return string.Concat(s.Select(c => TR.IndexOf(c) < 0 ? ((int)c).ToString("X2") : TRH[TR.IndexOf(c)])); }
    static string fromZte(string h)
    {
        var sb = new StringBuilder();
        for (int i = 0; i + 1 < h.Length; i += 2)
            sb.Append(Array.IndexOf(TRH, h.Substring(i, 2)) < 0 ? (char)Convert.ToInt32(h.Substring(i, 2), 16) : TR[Array.IndexOf(TRH, h.Substring(i, 2))]);
        return sb.ToString();
    }
    static string fromUcs(string h)
    {
        var sb = new StringBuilder();
        for (int i = 0; i + 3 < h.Length; i += 4) sb.Append((char)Convert.ToInt32(h.Substring(i, 4), 16));
        return sb.ToString();
    }

    static string smsc() { string d = kv["smsc"]; return (1 + (d.Length + 1) / 2).ToString("X2") + "91" + swap(d); }
    static string addr(string no) { string d = no.TrimStart('+'); return d.Length.ToString("X2") + (no[0] == '+' ? "91" : "81") + swap(d); }
    static string ts() { return swap(DateTime.Now.ToString("yyMMddHHmmss") + "00"); }
    static int tlen(string p) { return (p.Length - 2 - 2 * Convert.ToInt32(p.Substring(0, 2), 16)) / 2; }
    static string hex(byte[] b) { return BitConverter.ToString(b).Replace("-", ""); }
    // Semi-octets: swaps each digit pair (an odd digit count is padded with F; F is dropped back).
    static string swap(string d)
    {
        if (d.Length % 2 == 1) d += "F";
        var sb = new StringBuilder();
        for (int i = 0; i < d.Length; i += 2) sb.Append(d[i + 1]).Append(d[i]);
        return sb.ToString().TrimEnd('F');
    }
    static string pack(string s)
    {
        var o = new List<byte>();
        int acc = 0, bits = 0;
        foreach (char c in s)
        {
            acc |= (c & 0x7F) << bits;
            bits += 7;
            if (bits >= 8) { o.Add((byte)acc); acc >>= 8; bits -= 8; }
        }
        if (bits > 0) o.Add((byte)acc);
        return hex(o.ToArray());
    }

    static List<string> split(string v)
    {
        var r = new List<string>();
        var sb = new StringBuilder();
        bool q = false;
        foreach (char c in v)
            if (c == '"') q = !q;
            else if (c == ',' && !q) { r.Add(sb.ToString()); sb.Clear(); }
            else sb.Append(c);
        r.Add(sb.ToString());
        return r;
    }
    static int I(string s) { return int.Parse(s.Trim()); }
    static SortedDictionary<int, Msg> store(string s)
    {
        if (!mem.ContainsKey(s)) mem[s] = new SortedDictionary<int, Msg>();
        return mem[s];
    }
    static int free(string s) { for (int i = 1; i <= 20; i++) if (!store(s).ContainsKey(i)) return i; return -1; }

    static void save()
    {
        var o = lines.Select(l => kv.ContainsKey(l.Split('=')[0]) && !l.StartsWith("#") ? l.Split('=')[0] + "=" + kv[l.Split('=')[0]] : l).ToList();
        o.AddRange(pb.Select(p => "pb=" + p.Key + "," + string.Join(",", p.Value)));
        foreach (var s in mem)
            o.AddRange(s.Value.Select(p => p.Value.plain != null ? "sms=" + p.Key + "," + p.Value.st + "," + p.Value.plain
                : "msg=" + s.Key + "," + p.Key + "," + p.Value.st + "," + p.Value.pdu));
        File.WriteAllLines(file, o);
    }

    static void later(int ms, Action f) { new Thread(() => { Thread.Sleep(ms); lock (L) f(); }) { IsBackground = true }.Start(); }
    static void send(params string[] ls) { lock (L) foreach (string l in ls) w("\r\n" + l + "\r\n"); }
    static void w(string s)
    {
        byte[] b = Encoding.UTF8.GetBytes(s);
        outp.Write(b, 0, b.Length);
        outp.Flush();
    }
}

// Stand-in for the game's servers: the HTTP server at SocialStats.SERVER_URL (request.php, message.php, save.php,
// restore_save.php, confirm_buy(_gp).php, confirm_d2d.php, pvp_log.php, fbdata.php) and the PvP server (Arena.cs), on
// loopback and free ports. It answers each request from what it is sent and what it has stored in its folder: user
// ids given out in turn per device, the events and exceptions recorded, a save stored per user and given back.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public sealed partial class GameServer : IDisposable
{
    readonly string _folder, _data;
    readonly HttpListener _http = new HttpListener();
    readonly object _lock = new object();

    public int HttpPort { get; private set; }

    /// <summary>Starts both servers on loopback; what they store goes to the folder, so a later start finds it. The
    /// game's data (its tables' folder) gives the arena its opponents when no other player is there.</summary>
    public GameServer(string folder, string data)
    {
        _folder = folder;
        _data = data;
        Directory.CreateDirectory(Path.Combine(folder, "saves"));
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        HttpPort = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        _http.Prefixes.Add("http://" + IPAddress.Loopback + ":" + HttpPort + "/");
        _http.Start();
        new Thread(Serve) { IsBackground = true, Name = "game-server http" }.Start();
        StartArena();
    }

    static void Print(string line) { Console.WriteLine("[game server] " + line); }

    void Serve()
    {
        while (_http.IsListening)
        {
            HttpListenerContext c;
            try { c = _http.GetContext(); }
            catch (Exception) { return; }
            byte[] body;
            using (var ms = new MemoryStream()) { c.Request.InputStream.CopyTo(ms); body = ms.ToArray(); }
            string reply = null;
            var status = 404;
            try
            {
                lock (_lock)
                    reply = Answer(c.Request.Url.AbsolutePath.TrimStart('/'), c.Request.QueryString, c.Request.Headers, body);
            }
            catch (Exception e)
            {
                status = 500;
                Print(c.Request.Url.PathAndQuery + ": " + e.Message);
            }
            if (reply == null)
                c.Response.StatusCode = status;
            // a reply's characters are its bytes (a save given back is binary)
            var bytes = Encoding.Latin1.GetBytes(reply ?? "");
            c.Response.OutputStream.Write(bytes, 0, bytes.Length);
            c.Response.Close();
        }
    }

    string Answer(string script, NameValueCollection q, NameValueCollection headers, byte[] body)
    {
        var text = Encoding.UTF8.GetString(body);
        switch (script)
        {
            case "request.php": return Request(Form(text));
            case "message.php":
                Record("message", headers["STARBORN_UID"], text);
                return "{\"status\":0}";
            case "save.php":
                File.WriteAllBytes(SavePath(q["u"]), body);
                File.WriteAllText(SavePath(q["u"]) + ".meta", q["saveGuid"] + "\n" + q["saveIncrement"]);
                Print("save of user " + q["u"] + " stored (" + body.Length + " bytes, increment " + q["saveIncrement"] + ")");
                return "1";
            case "restore_save.php":
                var user = Form(text)["u"];
                Print("save of user " + user + " given back");
                return File.Exists(SavePath(user)) ? Encoding.Latin1.GetString(File.ReadAllBytes(SavePath(user))) : "";
            case "confirm_buy.php":
            case "confirm_buy_gp.php":
                Record("purchase", q["u"], q["tid"] + " " + q["pid"]);
                return q["tid"];
            case "confirm_d2d.php":
                return "1";
            case "pvp_log.php":
                Record("pvp_log", q["u"], text);
                return "1";
            case "fbdata.php":
                Record("fbdata", q["u"], text);
                return "";
        }
        return null;
    }

    static Dictionary<string, string> Form(string text)
    {
        var form = new Dictionary<string, string>();
        foreach (var pair in text.Split('&'))
        {
            int eq = pair.IndexOf('=');
            if (eq > 0)
                form[WebUtility.UrlDecode(pair.Substring(0, eq))] = WebUtility.UrlDecode(pair.Substring(eq + 1));
        }
        return form;
    }

    string SavePath(string user) { return Path.Combine(_folder, "saves", int.Parse(user) + ".txt"); }

    void Record(string kind, string user, string line)
    {
        File.AppendAllText(Path.Combine(_folder, "records.txt"), kind + "\t" + user + "\t" + line.Replace("\n", "\\n") + "\n");
    }

    IEnumerable<string[]> Records(string kind, string user)
    {
        var path = Path.Combine(_folder, "records.txt");
        return (File.Exists(path) ? File.ReadAllLines(path) : new string[0]).Select(l => l.Split('\t')).Where(r => r[0] == kind && r[1] == user);
    }

    /// <summary>The user id of a device (its cid), given out in turn at its first auth.</summary>
    string UserOf(string cid)
    {
        var path = Path.Combine(_folder, "users.txt");
        var users = (File.Exists(path) ? File.ReadAllLines(path) : new string[0]).Select(l => l.Split('\t')).ToList();
        var known = users.FirstOrDefault(u => u[0] == cid);
        if (known != null)
            return known[1];
        var id = (users.Count + 1).ToString();
        File.AppendAllText(path, cid + "\t" + id + "\n");
        return id;
    }

    // request.php: the form's commands d[i][k]; auth gives the device its user id, event and exception are recorded.
    string Request(Dictionary<string, string> form)
    {
        var commands = form.Keys.Where(k => k.StartsWith("d[")).GroupBy(k => k.Substring(0, k.IndexOf(']') + 1))
            .Select(g => g.ToDictionary(k => k.Substring(g.Key.Length + 1).TrimEnd(']'), k => form[k])).ToList();
        string user;
        form.TryGetValue("user_id", out user);
        var reply = new StringBuilder();
        foreach (var cmd in commands)
        {
            if (cmd["cmd"] != "auth")
            {
                Record(cmd["cmd"], user, string.Join(" ", cmd.Select(kv => kv.Key + "=" + kv.Value)));
                continue;
            }
            user = UserOf(form["cid"]);
            Print("auth of device " + form["cid"] + ": user " + user);
            reply.Append("user_id=" + user + "\n");
            reply.Append("server_time=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "\n");
            // the cheat marks that the client reported in its events (z: time, z1: data)
            reply.Append("tc=" + Records("event", user).Count(r => r[2].Contains(" z=1")) + "\n");
            reply.Append("dc=" + (Records("event", user).Any(r => r[2].Contains(" z1=1")) ? 1 : 0) + "\n");
            reply.Append("bc=0\nrc=0\npvp=1\n");
            if (File.Exists(SavePath(user) + ".meta"))
            {
                var meta = File.ReadAllLines(SavePath(user) + ".meta");
                reply.Append("lgid=" + meta[0] + "\nlgr=" + (int.Parse(meta[1]) ^ 628031965) + "\n");
                if (cmd["save"] == "n")
                    reply.Append("restore_user=" + user + "\n");
            }
        }
        return reply.Length > 0 ? reply.ToString() : "1";
    }

    public void Dispose()
    {
        _http.Close();
        StopArena();
    }
}

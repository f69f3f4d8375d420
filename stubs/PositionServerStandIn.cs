// Stand-in for the game's position server: POST /register, /update and /friends on 127.0.0.1, bodies signed with HMAC-SHA1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

public class PositionServerStandIn
{
    readonly byte[] key;
    HttpListener listener;
    readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
    readonly Dictionary<string, Dictionary<string, string>> players = new Dictionary<string, Dictionary<string, string>>();

    public PositionServerStandIn(byte[] key) { this.key = key; }

    public string Start()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        string url = "http://127.0.0.1:" + port;
        listener = new HttpListener();
        listener.Prefixes.Add(url + "/");
        listener.Start();
        var l = listener;
        new Thread(() =>
        {
            while (l.IsListening)
            {
                HttpListenerContext ctx = null;
                try { ctx = l.GetContext(); Handle(ctx); }
                catch (Exception) { try { ctx.Response.StatusCode = 500; ctx.Response.Close(); } catch (Exception) { } }
            }
        }) { IsBackground = true }.Start();
        return url;
    }

    public void Stop() { listener.Close(); }

    void Handle(HttpListenerContext c)
    {
        var ms = new MemoryStream();
        c.Request.InputStream.CopyTo(ms);
        byte[] body = ms.ToArray();
        var form = new Dictionary<string, string>();
        foreach (var pair in Encoding.UTF8.GetString(body).Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            var kv = pair.Split('=', 2);
            form[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
        }
        string F(string k) { string v; return form.TryGetValue(k, out v) ? v : null; }
        string path = c.Request.Url.AbsolutePath, user = F("user"), token = F("token"), text = "", owner;
        int status = 200;
        string sig = Convert.ToHexString(HMACSHA1.HashData(key, body)).ToLowerInvariant();
        if (c.Request.HttpMethod != "POST" || !(path == "/register" || path == "/update" || path == "/friends")) status = 404;
        else if (c.Request.Headers["X-SIGNATURE"] != sig) status = 403;
        else if (path == "/register")
        {
            token = Guid.NewGuid().ToString();
            tokens[token] = user;
            c.Response.Headers["token"] = token;
        }
        else if (token == null || user == null || !tokens.TryGetValue(token, out owner) || owner != user) status = 403;
        else if (path == "/update")
            players[user] = new Dictionary<string, string> { { "id", user }, { "position", F("position") }, { "character", F("character") }, { "push_id", F("push_id") } };
        else
            text = JsonSerializer.Serialize((F("friends") ?? "").Split(',').Where(players.ContainsKey).Select(id => players[id]).ToList());
        byte[] outBytes = Encoding.UTF8.GetBytes(text);
        c.Response.StatusCode = status;
        c.Response.ContentType = status == 200 && path == "/friends" ? "application/json" : "text/plain";
        c.Response.ContentLength64 = outBytes.Length;
        c.Response.OutputStream.Write(outBytes, 0, outBytes.Length);
        c.Response.Close();
    }
}

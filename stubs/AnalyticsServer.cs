// Stands in for the analytics service that TinyLytics talks to: a small HTTP server on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class AnalyticsServer
{
    public class Record
    {
        public Record(string user, string action, string key, string value)
        {
            User = user;
            Action = action;
            Key = key;
            Value = value;
        }

        public string User { get; }
        public string Action { get; }
        public string Key { get; }
        public string Value { get; }
    }

    const string IdChars = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
    readonly HashSet<string> users = new HashSet<string>();
    readonly List<Record> records = new List<Record>();

    public int Port { get; private set; }

    public List<Record> Records
    {
        get
        {
            lock (records)
            {
                return new List<Record>(records);
            }
        }
    }

    public static AnalyticsServer Start()
    {
        AnalyticsServer server = new AnalyticsServer();
        server.listener.Start();
        server.Port = ((IPEndPoint)server.listener.LocalEndpoint).Port;
        new Thread(server.Serve) { IsBackground = true }.Start();
        return server;
    }

    void Serve()
    {
        while (true)
        {
            using (TcpClient client = listener.AcceptTcpClient())
            {
                // A broken request or a client gone away must not end the server thread.
                try
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    // The target is a path or, from a proxy client, an absolute URL.
                    Uri uri = new Uri(new Uri("http://localhost"), reader.ReadLine().Split(' ')[1]);
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    string body = Answer(uri);
                    byte[] content = Encoding.UTF8.GetBytes(body ?? "");
                    string head = (body == null ? "HTTP/1.1 404 Not Found" : "HTTP/1.1 200 OK")
                        + "\r\nContent-Length: " + content.Length + "\r\nConnection: close\r\n\r\n";
                    stream.Write(Encoding.ASCII.GetBytes(head));
                    stream.Write(content);
                }
                catch (Exception)
                {
                }
            }
        }
    }

    // The reply's body, or null for 404.
    string Answer(Uri uri)
    {
        Dictionary<string, string> query = new Dictionary<string, string>();
        foreach (string pair in uri.Query.TrimStart('?').Split('&'))
        {
            int eq = pair.IndexOf('=');
            // Decoded as a form value: '+' is a space, so a value's own '+' must come escaped.
            if (eq > 0)
            {
                query[pair.Substring(0, eq)] = WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
        }

        if (uri.AbsolutePath == "/data/createUser")
        {
            string id = new string(Random.Shared.GetItems<char>(IdChars, 10));
            users.Add(id);
            return "{\"user\":\"" + id + "\"}";
        }
        string path = uri.AbsolutePath;
        if (!(path == "/data/data" || path == "/data/userdata" || path == "/data/payment")
            || !users.Contains(query.GetValueOrDefault("user", "")) || !query.ContainsKey("val"))
        {
            return null;
        }

        string action = uri.AbsolutePath.Substring(6);
        Record record = new Record(query["user"], action, query.GetValueOrDefault("key"),
            Encoding.UTF8.GetString(Convert.FromBase64String(query["val"])));
        lock (records)
        {
            records.Add(record);
        }
        Console.WriteLine("analytics: " + record.User + " " + action + " " + record.Key + "=" + record.Value);
        return "ok";
    }
}

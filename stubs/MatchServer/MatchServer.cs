// Stands in for the game's match server: public matching and private rooms over UDP on 127.0.0.1.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

public class MatchServer
{
    class Queued
    {
        public string id;          // "ip,port" from the message
        public IPEndPoint reply;   // the datagram's source
        public DateTime seen;
    }

    class Room
    {
        public string host;        // "ip,port" of the creator
        public IPEndPoint reply;
    }

    readonly int port;
    readonly string hash;
    readonly List<Queued> queue = new List<Queued>();
    readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
    readonly Random rnd = new Random();
    UdpClient udp;
    Thread thread;
    volatile bool running;

    public MatchServer(int port, string hash)
    {
        this.port = port;
        this.hash = hash;
    }

    public void Start()
    {
        udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
        udp.Client.ReceiveTimeout = 500;
        running = true;
        thread = new Thread(Run) { IsBackground = true };
        thread.Start();
    }

    public void Stop()
    {
        running = false;
        udp.Close();
        thread.Join();
    }

    void Run()
    {
        while (running)
        {
            IPEndPoint from = new IPEndPoint(IPAddress.Any, 0);
            byte[] data;
            try
            {
                data = udp.Receive(ref from);
            }
            catch (SocketException)
            {
                Prune();
                continue;
            }
            catch (ObjectDisposedException)
            {
                break;
            }
            Prune();
            Handle(Encoding.UTF8.GetString(data), from);
        }
    }

    void Prune()
    {
        queue.RemoveAll(q => (DateTime.UtcNow - q.seen).TotalSeconds > 10);
    }

    static string Md5(string s)
    {
        using (MD5 md5 = MD5.Create())
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(s)))
                sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    void Send(string msg, IPEndPoint to)
    {
        byte[] data = Encoding.UTF8.GetBytes(msg);
        udp.Send(data, data.Length, to);
    }

    void Handle(string datagram, IPEndPoint from)
    {
        // signature (29 chars) + rnd (3 digits) + "type&ip&port&cmd"
        string[] parts = datagram.Length > 32 ? datagram.Substring(32).Split(new[] { '&' }, 4) : null;
        if (parts == null || parts.Length < 4)
        {
            Send("-98", from);
            return;
        }
        string mRnd = datagram.Substring(29, 3);
        string msg = datagram.Substring(32);
        string sig = Md5(hash + Md5(hash + mRnd + msg) + mRnd + msg).Substring(0, 29);
        if (sig != datagram.Substring(0, 29))
        {
            Send("-98", from);
            return;
        }
        string id = parts[1] + "," + parts[2];
        string cmd = parts[3];
        Queued queued = queue.Find(q => q.id == id);

        if (parts[0] == "0")
        {
            if (cmd == "000")
            {
                if (queued == null)
                {
                    Send("001", from);
                }
                else
                {
                    queued.seen = DateTime.UtcNow;
                    queued.reply = from;
                    Send("000", from);
                }
            }
            else if (cmd == "001A")
            {
                if (queued == null)
                    queue.Add(new Queued { id = id, reply = from, seen = DateTime.UtcNow });
                else
                    queued.seen = DateTime.UtcNow;
                Send("002", from);
                if (queue.Count >= 2)
                {
                    Queued first = queue[0], second = queue[1];
                    queue.RemoveRange(0, 2);
                    string matchHash = rnd.Next(100000000, 1000000000).ToString();
                    string list = first.id + "|" + second.id;
                    Send("004" + "0&0&" + matchHash + "&" + list, first.reply);
                    Send("003" + "0&1&" + matchHash + "&" + list, second.reply);
                }
            }
        }
        else if (parts[0] == "1")
        {
            if (cmd == "100")
            {
                Send("100", from);
            }
            else if (cmd == "101A")
            {
                string roomId;
                do
                    roomId = rnd.Next(10, 100) + "." + rnd.Next(100000, 1000000);
                while (rooms.ContainsKey(roomId));
                rooms[roomId] = new Room { host = id, reply = from };
                Send("102" + roomId + "," + id, from);
            }
            else if (cmd.StartsWith("110"))
            {
                Room room;
                if (rooms.TryGetValue(cmd.Substring(3), out room))
                {
                    Send("110" + room.host, from);
                    Send("112" + id, room.reply);
                }
                else
                {
                    Send("111", from);
                }
            }
        }
    }
}

public static class Program
{
    public static void Main(string[] args)
    {
        int port = 40000;
        string hash = "SOCKET_HASH_PLACEHOLDER";
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--hash") hash = args[i + 1];
        }
        new MatchServer(port, hash).Start();
        Console.WriteLine("match server on 127.0.0.1:" + port);
        Thread.Sleep(Timeout.Infinite);
    }
}

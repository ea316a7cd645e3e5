// Stand-in for the game's chat-wall TCP server: unframed text, one message per write, spaced apart.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameServer
{
    class Wall
    {
        const string PrivateKey = "CHATWALL_PRIVATE_KEY";
        const int Gap = 80;         // ms between two messages to one client, so that each lands in its own read
        const int SameGap = 1200;   // ms between two messages with the same payload (the client keys its queue by it)
        readonly Server server;
        readonly List<WallConn> live = new List<WallConn>();

        public Wall(Server s) { server = s; }

        class WallConn
        {
            public Socket Socket;
            public volatile int PlayerID;
            public DateTime Opens, Ends;
            public volatile bool Ended;
            public readonly BlockingCollection<string> Out = new BlockingCollection<string>();
        }

        public static void Serve(Server server, Socket s) => server.Wall.Run(new WallConn { Socket = s });

        // Number of logged-in wall connections
        public int Online() { lock (live) return live.Count; }

        void Run(WallConn c)
        {
            var sender = new Thread(() => SendLoop(c)) { IsBackground = true };
            sender.Start();
            string key = Random.Shared.Next(100000, int.MaxValue).ToString();
            c.Out.Add(key);
            var buf = new byte[4096];
            try
            {
                while (true)
                {
                    int n = c.Socket.Receive(buf);
                    if (n <= 0) return;
                    string text = Encoding.UTF8.GetString(buf, 0, n);
                    if (c.PlayerID == 0) { if (!Login(c, text, key)) return; continue; }
                    while (text.StartsWith("CMD_ping")) text = text.Substring(8);
                    if (text == "") continue;
                    if (DateTime.UtcNow < c.Opens || DateTime.UtcNow >= c.Ends) { server.Log($"WALL player {c.PlayerID}: post while closed, dropped"); continue; }
                    if (Encoding.UTF8.GetByteCount(text) > 2000) text = text.Substring(0, 600);
                    int to = Broadcast(text, null);
                    server.Log($"WALL player {c.PlayerID} posts '{text}' -> relayed to {to}");
                }
            }
            finally
            {
                bool was;
                lock (live) was = live.Remove(c);
                c.Out.CompleteAdding();
                if (was)
                {
                    int online = Online();
                    Broadcast("CMD_online:" + online, null);
                    server.Log($"WALL player {c.PlayerID} left -> CMD_online:{online}");
                }
            }
        }

        bool Login(WallConn c, string text, string key)
        {
            var p = text.Split(',');
            if (p.Length != 2 || !int.TryParse(p[0], out int id) || p[1] != Server.Md5(key + PrivateKey))
            {
                server.Log($"WALL bad login '{text}', closed");
                return false;
            }
            c.Opens = DateTime.UtcNow.AddSeconds(server.WallOpenDelay);
            c.Ends = c.Opens.AddSeconds(server.WallDuration);
            c.PlayerID = id;
            int online;
            lock (live) { live.Add(c); online = live.Count; }
            c.Out.Add($"CMD_remind:{server.WallOpenDelay},{online},{server.WallSpeed}");
            Broadcast("CMD_online:" + online, c);
            server.Log($"WALL player {id} logged in -> CMD_remind:{server.WallOpenDelay},{online},{server.WallSpeed}");
            return true;
        }

        int Broadcast(string text, WallConn except)
        {
            WallConn[] to;
            lock (live) to = live.Where(x => x != except).ToArray();
            foreach (var x in to) try { x.Out.Add(text); } catch (InvalidOperationException) { } // gone meanwhile
            return to.Length;
        }

        // One message per Send, Gap ms apart, never the same payload twice within SameGap ms; CMD_end when the time is over
        void SendLoop(WallConn c)
        {
            var last = new Dictionary<string, DateTime>();
            var prev = DateTime.MinValue;
            try
            {
                while (!c.Out.IsCompleted)
                {
                    int until = c.PlayerID == 0 || c.Ended ? Timeout.Infinite : (int)Math.Clamp((c.Ends - DateTime.UtcNow).TotalMilliseconds, 0, int.MaxValue);
                    if (!c.Out.TryTake(out string msg, until))
                    {
                        if (c.Out.IsCompleted || c.PlayerID == 0 || c.Ended || DateTime.UtcNow < c.Ends) continue;
                        c.Ended = true;
                        msg = "CMD_end:over";
                        server.Log($"WALL player {c.PlayerID}: time over -> {msg}");
                    }
                    string k = msg.StartsWith("CMD_online:") || msg.StartsWith("CMD_end:") ? msg.Substring(msg.IndexOf(':') + 1) : msg;
                    var wait = prev.AddMilliseconds(Gap);
                    if (last.TryGetValue(k, out var t) && t.AddMilliseconds(SameGap) > wait) wait = t.AddMilliseconds(SameGap);
                    var ms = (wait - DateTime.UtcNow).TotalMilliseconds;
                    if (ms > 0) Thread.Sleep((int)ms);
                    c.Socket.Send(Encoding.UTF8.GetBytes(msg));
                    prev = last[k] = DateTime.UtcNow;
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException) { }
        }
    }
}

// Stand-in for the game's four servers (HTTP API, push, stage room, chat wall) on 127.0.0.1, usable in-process by tests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace GameServer
{
    public class Server : IDisposable
    {
        public State State { get; } = new State();
        public int HttpPort { get; private set; }
        public int PushPort { get; private set; }
        public int RoomPort { get; private set; }
        public int WallPort { get; private set; }
        public int WallOpenDelay = 0;    // seconds from a wall login until the wall opens (CMD_remind)
        public int WallDuration = 600;   // seconds the wall stays open for a login, then CMD_end
        public int WallSpeed = 20;       // seconds a post takes to fly across the client's screen
        public int ReadyTimeout = 15;    // seconds a performer may take to answer 2005 with 1006
        public int ShowTimeout = 60;     // seconds a show may last without 1005
        public Action<string> Log = Console.WriteLine;

        readonly List<TcpListener> listeners = new List<TcpListener>();
        readonly List<Socket> clients = new List<Socket>();
        internal readonly Api Api;
        internal readonly Push Push;
        internal readonly Room Room;
        internal readonly Wall Wall;
        volatile bool stopped;
        Timer tick;

        // Port 0 = any free port (read the *Port properties after Start). Null paths = the files copied beside the binary.
        public Server(int httpPort = 18080, int pushPort = 19501, int roomPort = 17777, int wallPort = 17778, string seedPath = null, string itemPath = null)
        {
            HttpPort = httpPort; PushPort = pushPort; RoomPort = roomPort; WallPort = wallPort;
            string dir = Path.Combine(AppContext.BaseDirectory, "GameServerData");
            State.LoadItems(itemPath ?? Path.Combine(dir, "ItemXML.xml"));
            State.LoadSeed(seedPath ?? Path.Combine(dir, "seed.json"));
            Api = new Api(this); Push = new Push(this); Room = new Room(this); Wall = new Wall(this);
        }

        public void Start()
        {
            HttpPort = Listen(HttpPort, Http.Serve);
            PushPort = Listen(PushPort, Push.Serve);
            RoomPort = Listen(RoomPort, Room.Serve);
            WallPort = Listen(WallPort, Wall.Serve);
            tick = new Timer(_ => Room.Tick(), null, 1000, 1000);
            Log($"GameServer on 127.0.0.1: http {HttpPort}, push {PushPort}, room {RoomPort}, wall {WallPort}");
        }

        int Listen(int port, Action<Server, Socket> serve)
        {
            var l = new TcpListener(IPAddress.Loopback, port);
            l.Start();
            listeners.Add(l);
            new Thread(() =>
            {
                while (!stopped)
                {
                    Socket s;
                    try { s = l.AcceptSocket(); } catch { return; }
                    s.NoDelay = true;
                    lock (clients) clients.Add(s);
                    new Thread(() =>
                    {
                        try { serve(this, s); }
                        catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException) { }
                        catch (Exception e) { Log("connection dropped: " + e.Message); }
                        finally { lock (clients) clients.Remove(s); s.Close(); }
                    }) { IsBackground = true }.Start();
                }
            }) { IsBackground = true }.Start();
            return ((IPEndPoint)l.LocalEndpoint).Port;
        }

        public void Stop()
        {
            if (stopped) return;
            stopped = true;
            tick?.Dispose();
            foreach (var l in listeners) l.Stop();
            lock (clients) foreach (var s in clients.ToArray()) s.Close();
            Log("GameServer stopped");
        }

        public void Dispose() => Stop();

        public int[] PushOnline() => Push.Online();                                  // players with a live push connection
        public int PushTo(int playerID, int cmd = 2005) => Push.Notify(new[] { playerID }, cmd); // as a 1003 would

        internal static string Md5(string s)
        {
            var sb = new StringBuilder();
            foreach (var b in MD5.HashData(Encoding.UTF8.GetBytes(s))) sb.Append(b.ToString("x2"));
            return sb.ToString();
        }
    }

    // Big-endian frame writer for the push and room protocols: int16 version 1, int16 cmd, int16 body length, body.
    class Be
    {
        readonly MemoryStream ms = new MemoryStream();
        public Be I16(int v) { ms.WriteByte((byte)(v >> 8)); ms.WriteByte((byte)v); return this; }
        public Be I32(int v) { I16(v >> 16); return I16(v); }
        public Be Bytes(byte[] b) { ms.Write(b, 0, b.Length); return this; }
        public byte[] ToArray() => ms.ToArray();

        public static byte[] Frame(int cmd, byte[] body = null)
        {
            body ??= Array.Empty<byte>();
            return new Be().I16(1).I16(cmd).I16(body.Length).Bytes(body).ToArray();
        }

        public static short R16(byte[] b, int o) => (short)(b[o] << 8 | b[o + 1]);
        public static int R32(byte[] b, int o) => b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3];

        // Reads one whole frame (cmd, body) or returns false when the peer has gone
        public static bool Read(Socket s, out int cmd, out byte[] body)
        {
            cmd = 0; body = null;
            var head = new byte[6];
            if (!Fill(s, head)) return false;
            cmd = R16(head, 2);
            body = new byte[Math.Max(0, (int)R16(head, 4))];
            return Fill(s, body);
        }

        static bool Fill(Socket s, byte[] buf)
        {
            for (int got = 0; got < buf.Length;)
            {
                int n = s.Receive(buf, got, buf.Length - got, SocketFlags.None);
                if (n <= 0) return false;
                got += n;
            }
            return true;
        }
    }

    // One client connection whose frames are each sent with one Send
    public class Conn
    {
        public readonly Socket Socket;
        public int PlayerID;
        public Conn(Socket s) { Socket = s; }

        public void Send(byte[] frame)
        {
            try { lock (this) Socket.Send(frame); }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException) { }
        }

        public void Close() { try { Socket.Close(); } catch (ObjectDisposedException) { } }
    }
}

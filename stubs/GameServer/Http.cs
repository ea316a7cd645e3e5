// Stand-in for the game's HTTP server: POST form field "data" → JSON answer (always 200); GET → a blank placeholder PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace GameServer
{
    static class Http
    {
        public static void Serve(Server server, Socket s)
        {
            s.ReceiveTimeout = 15000;
            var buf = new List<byte>();
            var chunk = new byte[8192];
            int headEnd;
            while ((headEnd = IndexOf(buf, "\r\n\r\n")) < 0)
            {
                int n = s.Receive(chunk);
                if (n <= 0) return;
                buf.AddRange(chunk.Take(n));
            }
            var lines = Encoding.ASCII.GetString(buf.ToArray(), 0, headEnd).Split("\r\n");
            var first = lines[0].Split(' ');
            var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var l in lines.Skip(1))
            {
                int c = l.IndexOf(':');
                if (c > 0) headers[l.Substring(0, c).Trim()] = l.Substring(c + 1).Trim();
            }
            if (first[0] == "GET" || first[0] == "HEAD")
            {
                server.Log($"HTTP GET {(first.Length > 1 ? first[1] : "")} -> image/png");
                Reply(s, "image/png", first[0] == "GET" ? Png : Array.Empty<byte>());
                return;
            }
            if (headers.TryGetValue("Expect", out var ex) && ex.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                s.Send(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
            int length = headers.TryGetValue("Content-Length", out var cl) && int.TryParse(cl, out var v) ? v : 0;
            var body = buf.Skip(headEnd + 4).ToList();
            while (body.Count < length)
            {
                int n = s.Receive(chunk);
                if (n <= 0) break;
                body.AddRange(chunk.Take(n));
            }
            string data = FormData(Encoding.UTF8.GetString(body.ToArray()), headers.GetValueOrDefault("Content-Type") ?? "");
            Reply(s, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(server.Api.Handle(data)));
        }

        // The JSON of the form field "data" (urlencoded or multipart); a raw JSON body is taken as is
        static string FormData(string body, string type)
        {
            if (body.TrimStart().StartsWith("{")) return body;
            if (type.Contains("multipart/form-data"))
            {
                var m = Regex.Match(body, "name=\"?data\"?[;\\r]");
                if (!m.Success) return "";
                int name = m.Index;
                int start = body.IndexOf("\r\n\r\n", name) + 4;
                int end = body.IndexOf("\r\n--", start);
                return end < 0 ? body.Substring(start) : body.Substring(start, end - start);
            }
            foreach (var pair in body.Split('&'))
            {
                int eq = pair.IndexOf('=');
                if (eq > 0 && WebUtility.UrlDecode(pair.Substring(0, eq)) == "data") return WebUtility.UrlDecode(pair.Substring(eq + 1));
            }
            return "";
        }

        static void Reply(Socket s, string type, byte[] body)
        {
            var head = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Type: {type}\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n");
            s.Send(head.Concat(body).ToArray());
            s.Shutdown(SocketShutdown.Send);
        }

        static int IndexOf(List<byte> b, string pat)
        {
            for (int i = 0; i + pat.Length <= b.Count; i++)
            {
                int j = 0;
                while (j < pat.Length && b[i + j] == pat[j]) j++;
                if (j == pat.Length) return i;
            }
            return -1;
        }

        // A 16 x 16 white PNG, made here: signature, IHDR, IDAT (zlib of the filtered rows), IEND
        static readonly byte[] Png = MakePng(16, 16);

        static byte[] MakePng(int w, int h)
        {
            var raw = new byte[h * (1 + w * 3)];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w * 3; x++) raw[y * (1 + w * 3) + 1 + x] = 255;
            var z = new MemoryStream();
            using (var zs = new ZLibStream(z, CompressionLevel.Optimal, true)) zs.Write(raw, 0, raw.Length);
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", new Be().I32(w).I32(h).Bytes(new byte[] { 8, 2, 0, 0, 0 }).ToArray());
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void Chunk(MemoryStream png, string type, byte[] data)
        {
            var td = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
            uint crc = 0xFFFFFFFF;
            foreach (var b in td)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            png.Write(new Be().I32(data.Length).Bytes(td).I32((int)~crc).ToArray());
        }
    }
}

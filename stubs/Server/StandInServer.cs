// Stand-in for the web servers the game calls by URL: static files (the settings file, banner images), CSV
// folders zipped on the fly, the connection check, the UTC time service and the log service, on a loopback
// port chosen at start. WWW's host map (EngineLoop.HostMap["*"] = BaseUrl) sends the game's hosts here.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

public class StandInServer
{
    /// <summary>A request the log service received.</summary>
    public class Request
    {
        public string Method { get; internal set; }
        public string Path { get; internal set; }
        public string Query { get; internal set; }
        public string Host { get; internal set; }
        public Dictionary<string, string> Headers { get; internal set; }
        public byte[] Body { get; internal set; }
        public string BodyText { get { return Encoding.UTF8.GetString(Body); } }
    }

    /// <summary>Answer of the connection check (any path ending in InternetConnection.txt).</summary>
    public const string ConnectionCheckAnswer = "YouHaveInternetConnection";
    /// <summary>Path of the UTC time service.</summary>
    public const string TimePath = "/utc/now";
    /// <summary>Paths under this are the log service: POSTs are kept and answered 200.</summary>
    public const string LogServicePath = "/scoreapi/";

    readonly object _gate = new object();
    readonly List<Request> _received = new List<Request>();
    readonly List<TcpClient> _clients = new List<TcpClient>();
    TcpListener _listener;
    Thread _thread;
    string _root;

    public string BaseUrl { get; private set; }

    /// <summary>The log service's requests so far, oldest first (a copy).</summary>
    public List<Request> ReceivedRequests
    {
        get { lock (_gate) return new List<Request>(_received); }
    }

    public void ClearReceivedRequests()
    {
        lock (_gate) _received.Clear();
    }

    /// <summary>Starts serving contentFolder on 127.0.0.1 at a free port; returns the base URL
    /// ("http://127.0.0.1:PORT/").</summary>
    public string Start(string contentFolder)
    {
        if (_listener != null) throw new InvalidOperationException("The server is already started.");
        _root = Path.GetFullPath(contentFolder);
        _listener = new TcpListener(IPAddress.Loopback, 0);
        _listener.Start();
        BaseUrl = "http://127.0.0.1:" + ((IPEndPoint)_listener.LocalEndpoint).Port + "/";
        var listener = _listener;
        _thread = new Thread(() => AcceptLoop(listener)) { IsBackground = true, Name = "StandInServer" };
        _thread.Start();
        return BaseUrl;
    }

    public void Stop()
    {
        var listener = _listener;
        if (listener == null) return;
        _listener = null;
        listener.Stop();
        lock (_gate)
        {
            foreach (var c in _clients) c.Close();
            _clients.Clear();
        }
        _thread.Join(2000);
        _thread = null;
    }

    void AcceptLoop(TcpListener listener)
    {
        while (true)
        {
            TcpClient client;
            try { client = listener.AcceptTcpClient(); }
            catch (SocketException) { return; }
            catch (ObjectDisposedException) { return; }
            catch (InvalidOperationException) { return; }
            lock (_gate) _clients.Add(client);
            ThreadPool.QueueUserWorkItem(_ => Serve(client));
        }
    }

    // ---------------------------------------------------------------- HTTP/1.1 (keep-alive, Content-Length or chunked bodies)

    void Serve(TcpClient client)
    {
        try
        {
            client.ReceiveTimeout = 30000;
            using (var stream = client.GetStream())
            {
                var input = new BufferedStream(stream);
                while (true)
                {
                    var line = ReadLine(input);
                    if (string.IsNullOrEmpty(line)) return;
                    var parts = line.Split(' ');
                    if (parts.Length < 3) { Write(stream, 400, "Bad Request", "text/plain", Encoding.UTF8.GetBytes("Bad request"), true); return; }
                    var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string header;
                    while (!string.IsNullOrEmpty(header = ReadLine(input)))
                    {
                        var colon = header.IndexOf(':');
                        if (colon <= 0) continue;
                        var name = header.Substring(0, colon).Trim();
                        var value = header.Substring(colon + 1).Trim();
                        string before;
                        headers[name] = headers.TryGetValue(name, out before) ? before + ", " + value : value;
                    }
                    if (header == null) return;
                    string expect;
                    if (headers.TryGetValue("Expect", out expect) && expect.Equals("100-continue", StringComparison.OrdinalIgnoreCase))
                    {
                        var cont = Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n");
                        stream.Write(cont, 0, cont.Length);
                    }
                    var body = ReadBody(input, headers);
                    var target = parts[1];
                    var q = target.IndexOf('?');
                    string host;
                    headers.TryGetValue("Host", out host);
                    var request = new Request
                    {
                        Method = parts[0].ToUpperInvariant(),
                        Path = Uri.UnescapeDataString(q < 0 ? target : target.Substring(0, q)),
                        Query = q < 0 ? string.Empty : target.Substring(q + 1),
                        Host = host ?? string.Empty,
                        Headers = headers,
                        Body = body
                    };
                    string connection;
                    var close = (headers.TryGetValue("Connection", out connection) && connection.Equals("close", StringComparison.OrdinalIgnoreCase)) ||
                                parts[2] == "HTTP/1.0";
                    int status;
                    string contentType;
                    var answer = Answer(request, out status, out contentType);
                    Write(stream, status, Reason(status), contentType, request.Method == "HEAD" ? null : answer, close, answer.Length);
                    if (close) return;
                }
            }
        }
        catch (Exception) { }   // a broken or closed connection ends only itself
        finally
        {
            lock (_gate) _clients.Remove(client);
            client.Close();
        }
    }

    static string ReadLine(Stream input)
    {
        var bytes = new List<byte>();
        int b;
        while ((b = input.ReadByte()) >= 0)
        {
            if (b == '\n')
            {
                if (bytes.Count > 0 && bytes[bytes.Count - 1] == '\r') bytes.RemoveAt(bytes.Count - 1);
                return Encoding.UTF8.GetString(bytes.ToArray());
            }
            bytes.Add((byte)b);
        }
        return bytes.Count == 0 ? null : Encoding.UTF8.GetString(bytes.ToArray());
    }

    static byte[] ReadBody(Stream input, Dictionary<string, string> headers)
    {
        string value;
        var body = new MemoryStream();
        if (headers.TryGetValue("Transfer-Encoding", out value) && value.IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            while (true)
            {
                var sizeLine = ReadLine(input);
                if (sizeLine == null) break;
                var semi = sizeLine.IndexOf(';');
                var size = int.Parse(semi < 0 ? sizeLine.Trim() : sizeLine.Substring(0, semi).Trim(), NumberStyles.HexNumber);
                if (size == 0)
                {
                    while (!string.IsNullOrEmpty(ReadLine(input))) { }
                    break;
                }
                Copy(input, body, size);
                ReadLine(input);
            }
        }
        else if (headers.TryGetValue("Content-Length", out value))
        {
            Copy(input, body, long.Parse(value, CultureInfo.InvariantCulture));
        }
        return body.ToArray();
    }

    static void Copy(Stream input, Stream output, long count)
    {
        var buffer = new byte[8192];
        while (count > 0)
        {
            var read = input.Read(buffer, 0, (int)Math.Min(buffer.Length, count));
            if (read <= 0) throw new IOException("The connection closed inside a request body.");
            output.Write(buffer, 0, read);
            count -= read;
        }
    }

    static void Write(Stream stream, int status, string reason, string contentType, byte[] body, bool close, long length = -1)
    {
        if (length < 0) length = body == null ? 0 : body.Length;
        var head = new StringBuilder();
        head.Append("HTTP/1.1 ").Append(status).Append(' ').Append(reason).Append("\r\n");
        head.Append("Content-Type: ").Append(contentType).Append("\r\n");
        head.Append("Content-Length: ").Append(length).Append("\r\n");
        head.Append("Date: ").Append(DateTime.UtcNow.ToString("r", CultureInfo.InvariantCulture)).Append("\r\n");
        head.Append("Connection: ").Append(close ? "close" : "keep-alive").Append("\r\n\r\n");
        var headBytes = Encoding.ASCII.GetBytes(head.ToString());
        stream.Write(headBytes, 0, headBytes.Length);
        if (body != null) stream.Write(body, 0, body.Length);
        stream.Flush();
    }

    static string Reason(int status)
    {
        switch (status)
        {
            case 200: return "OK";
            case 404: return "Not Found";
            case 405: return "Method Not Allowed";
            default: return "Error";
        }
    }

    // ---------------------------------------------------------------- what each path answers

    byte[] Answer(Request request, out int status, out string contentType)
    {
        status = 200;
        contentType = "text/plain; charset=utf-8";
        var path = request.Path;

        if (path.StartsWith(LogServicePath, StringComparison.OrdinalIgnoreCase))
        {
            if (request.Method != "POST")
            {
                status = 405;
                return Encoding.UTF8.GetBytes("The log service takes POST requests.");
            }
            lock (_gate) _received.Add(request);
            contentType = "application/json; charset=utf-8";
            return Encoding.UTF8.GetBytes("{}");
        }
        if (request.Method != "GET" && request.Method != "HEAD")
        {
            status = 405;
            return Encoding.UTF8.GetBytes("Method not allowed.");
        }
        if (path.EndsWith("/InternetConnection.txt", StringComparison.OrdinalIgnoreCase))
            return Encoding.UTF8.GetBytes(ConnectionCheckAnswer);
        if (path.Equals(TimePath, StringComparison.OrdinalIgnoreCase))
            return Encoding.UTF8.GetBytes(DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'+00:00'", CultureInfo.InvariantCulture));
        if (path == "/")
            return Encoding.UTF8.GetBytes("OK");

        var local = LocalPath(path);
        if (local != null && File.Exists(local))
        {
            contentType = ContentType(local);
            return File.ReadAllBytes(local);
        }
        if (local != null && local.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
        {
            var folder = local.Substring(0, local.Length - 4);
            if (Directory.Exists(folder))
            {
                contentType = "application/zip";
                return Zip(folder);
            }
        }
        status = 404;
        return Encoding.UTF8.GetBytes("Not found: " + path);
    }

    /// <summary>The file under the content folder that a URL path names; null when it leads outside.</summary>
    string LocalPath(string urlPath)
    {
        var relative = urlPath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
        if (relative.Length == 0) return null;
        var full = Path.GetFullPath(Path.Combine(_root, relative));
        var root = _root.EndsWith(Path.DirectorySeparatorChar.ToString()) ? _root : _root + Path.DirectorySeparatorChar;
        return full.StartsWith(root, StringComparison.Ordinal) ? full : null;
    }

    /// <summary>A zip of the folder's files, named by their paths inside it.</summary>
    static byte[] Zip(string folder)
    {
        using (var memory = new MemoryStream())
        {
            using (var zip = new ZipArchive(memory, ZipArchiveMode.Create, true))
            {
                foreach (var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                {
                    var name = Path.GetRelativePath(folder, file).Replace(Path.DirectorySeparatorChar, '/');
                    var entry = zip.CreateEntry(name, CompressionLevel.Optimal);
                    using (var output = entry.Open())
                    using (var input = File.OpenRead(file))
                        input.CopyTo(output);
                }
            }
            return memory.ToArray();
        }
    }

    static string ContentType(string file)
    {
        switch (Path.GetExtension(file).ToLowerInvariant())
        {
            case ".json": return "application/json; charset=utf-8";
            case ".png": return "image/png";
            case ".jpg":
            case ".jpeg": return "image/jpeg";
            case ".zip": return "application/zip";
            case ".txt":
            case ".csv": return "text/plain; charset=utf-8";
            default: return "application/octet-stream";
        }
    }
}

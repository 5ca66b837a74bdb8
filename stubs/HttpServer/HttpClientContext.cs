// Stands in for the embedded HTTP server library (namespace HttpServer): its HttpClientContext.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace HttpServer
{
    /// <summary>
    /// One client connection. It stays open until one of the Respond overloads answers it
    /// (from any thread), then the reply is written and the connection closed.
    /// </summary>
    public class HttpClientContext
    {
        private readonly TcpClient _client;
        private readonly Stream _stream;
        private readonly bool _secure;
        private readonly object _sync = new object();
        private bool _closed;

        internal HttpClientContext(TcpClient client, Stream stream, bool secure)
        {
            _client = client;
            _stream = stream;
            _secure = secure;
        }

        /// <summary>One extra raw header line ("Name:value") sent with the reply.</summary>
        public string Headers { get; set; }

        /// <summary>200 OK with the body in the given content type.</summary>
        public void Respond(string body, string contentType)
        {
            Send("HTTP/1.1", HttpStatusCode.OK, "OK", body, contentType);
        }

        public void Respond(HttpStatusCode statusCode, string body)
        {
            Send("HTTP/1.1", statusCode, Regex.Replace(statusCode.ToString(), "(?<=[a-z])(?=[A-Z])", " "), body, "text/plain");
        }

        public void Respond(string httpVersion, HttpStatusCode statusCode, string reason)
        {
            Send(httpVersion, statusCode, reason, "", "text/plain");
        }

        private void Send(string httpVersion, HttpStatusCode statusCode, string reason, string body, string contentType)
        {
            byte[] content = Encoding.UTF8.GetBytes(body ?? "");
            var head = new StringBuilder();
            head.Append(httpVersion).Append(' ').Append((int)statusCode).Append(' ').Append(reason).Append("\r\n");
            head.Append("Content-Type: ").Append(contentType).Append("\r\n");
            head.Append("Content-Length: ").Append(content.Length).Append("\r\n");
            if (!string.IsNullOrEmpty(Headers))
            {
                head.Append(Headers).Append("\r\n");
            }
            head.Append("Connection: close\r\n\r\n");
            byte[] headBytes = Encoding.UTF8.GetBytes(head.ToString());
            lock (_sync)
            {
                if (_closed)
                {
                    return;
                }
                try
                {
                    _stream.Write(headBytes, 0, headBytes.Length);
                    _stream.Write(content, 0, content.Length);
                    _stream.Flush();
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
                Close();
            }
        }

        internal void Close()
        {
            lock (_sync)
            {
                _closed = true;
                _stream.Close();
                _client.Close();
            }
        }

        /// <summary>Reads the request line and headers, and skips any body; null if the client sent no request.</summary>
        internal HttpRequest ReadRequest()
        {
            try
            {
                string requestLine = ReadLine();
                string[] parts = requestLine?.Split(' ');
                if (parts == null || parts.Length < 2)
                {
                    return null;
                }
                var headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                string line;
                while (!string.IsNullOrEmpty(line = ReadLine()))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0)
                    {
                        headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                    }
                }
                // The body is read only to skip it, whereas the library keeps it on the request
                // and parses form data into fields.
                if (headers.TryGetValue("Content-Length", out string length) && int.TryParse(length, out int remaining))
                {
                    var buffer = new byte[4096];
                    int read;
                    while (remaining > 0 && (read = _stream.Read(buffer, 0, Math.Min(buffer.Length, remaining))) > 0)
                    {
                        remaining -= read;
                    }
                }
                string target = parts[1];
                Uri uri = target.StartsWith("/")
                    ? new Uri((_secure ? "https://" : "http://") + (headers.TryGetValue("Host", out string host) ? host : "localhost") + target)
                    : new Uri(target);
                int question = target.IndexOf('?');
                string paramString = question < 0 ? "" : target.Substring(question + 1);
                return new HttpRequest(parts[0].ToUpperInvariant(), uri, HttpInput.Decode(paramString), HttpInput.Parse(paramString));
            }
            catch (Exception)
            {
                return null;
            }
        }

        private string ReadLine()
        {
            var bytes = new List<byte>();
            int b;
            while ((b = _stream.ReadByte()) >= 0 && b != '\n')
            {
                bytes.Add((byte)b);
            }
            if (b < 0 && bytes.Count == 0)
            {
                return null;
            }
            return Encoding.UTF8.GetString(bytes.ToArray()).TrimEnd('\r');
        }
    }
}

// Stands in for the embedded HTTP server library (namespace HttpServer): its HttpListener.
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace HttpServer
{
    /// <summary>
    /// Accepts connections on one address and port (HTTP, or HTTPS when created with a certificate)
    /// and raises <see cref="RequestReceived"/> for each request, with the connection's
    /// <see cref="HttpClientContext"/> as sender.
    /// </summary>
    public class HttpListener
    {
        private readonly TcpListener _listener;
        private readonly X509Certificate _certificate;
        private readonly RemoteCertificateValidationCallback _validation;
        private readonly SslProtocols _protocols;
        private readonly bool _requireClientCerts;

        public event EventHandler<RequestEventArgs> RequestReceived;

        private HttpListener(IPAddress address, int port, X509Certificate certificate,
            RemoteCertificateValidationCallback validation, SslProtocols protocols, bool requireClientCerts)
        {
            _listener = new TcpListener(address, port);
            _certificate = certificate;
            _validation = validation;
            _protocols = protocols;
            _requireClientCerts = requireClientCerts;
        }

        public static HttpListener Create(IPAddress address, int port)
        {
            return new HttpListener(address, port, null, null, SslProtocols.None, false);
        }

        public static HttpListener Create(IPAddress address, int port, X509Certificate certificate,
            RemoteCertificateValidationCallback certificateValidationCallback, SslProtocols protocol, bool requireClientCerts)
        {
            return new HttpListener(address, port, certificate, certificateValidationCallback, protocol, requireClientCerts);
        }

        public void Start(int backlog)
        {
            _listener.Start(backlog);
            _listener.BeginAcceptTcpClient(OnAccept, null);
        }

        public void Stop()
        {
            _listener.Stop();
        }

        private void OnAccept(IAsyncResult ar)
        {
            TcpClient client;
            try
            {
                client = _listener.EndAcceptTcpClient(ar);
            }
            catch (ObjectDisposedException) { return; }
            catch (SocketException) { return; }
            _listener.BeginAcceptTcpClient(OnAccept, null);
            ThreadPool.QueueUserWorkItem(_ => Serve(client));
        }

        private void Serve(TcpClient client)
        {
            HttpClientContext context;
            try
            {
                var stream = client.GetStream();
                if (_certificate == null)
                {
                    context = new HttpClientContext(client, stream, false);
                }
                else
                {
                    var ssl = new SslStream(stream, false, _validation);
                    ssl.AuthenticateAsServer(_certificate, _requireClientCerts, _protocols, false);
                    context = new HttpClientContext(client, ssl, true);
                }
            }
            catch (Exception)
            {
                client.Close();
                return;
            }
            // Only one request is read per connection here, while the library keeps reading
            // further requests on a kept-alive connection.
            var request = context.ReadRequest();
            if (request == null)
            {
                context.Close();
                return;
            }
            try
            {
                RequestReceived?.Invoke(context, new RequestEventArgs(request));
            }
            catch (Exception ex)
            {
                // As in the library, a failing handler sends nothing; the context stays with whoever kept it.
                System.Diagnostics.Trace.WriteLine("HttpServer: request handler failed: " + ex);
            }
        }
    }
}

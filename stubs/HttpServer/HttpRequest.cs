// Stands in for the embedded HTTP server library (namespace HttpServer): IHttpRequest, IHttpResponse, RequestEventArgs.
using System;
using System.IO;
using System.Text;

namespace HttpServer
{
    public interface IHttpRequest
    {
        string Method { get; }
        Uri Uri { get; }
        /// <summary>The URL-decoded query parameters.</summary>
        IHttpInput QueryString { get; }
        /// <summary>The parameter string (the query string after '?'), URL-decoded whole.</summary>
        string ParamString { get; }
        IHttpResponse CreateResponse(HttpClientContext context);
    }

    public interface IHttpResponse
    {
        Encoding Encoding { get; set; }
        Stream Body { get; }
    }

    public class RequestEventArgs : EventArgs
    {
        public RequestEventArgs(IHttpRequest request)
        {
            Request = request;
        }

        public IHttpRequest Request { get; }
    }

    internal class HttpRequest : IHttpRequest
    {
        public HttpRequest(string method, Uri uri, string paramString, IHttpInput queryString)
        {
            Method = method;
            Uri = uri;
            ParamString = paramString;
            QueryString = queryString;
        }

        public string Method { get; }
        public Uri Uri { get; }
        public IHttpInput QueryString { get; }
        public string ParamString { get; }

        public IHttpResponse CreateResponse(HttpClientContext context)
        {
            return new HttpResponse();
        }
    }

    /// <summary>A response body buffer; the program answers through HttpClientContext.Respond instead.</summary>
    internal class HttpResponse : IHttpResponse
    {
        public Encoding Encoding { get; set; } = Encoding.UTF8;
        public Stream Body { get; } = new MemoryStream();
    }
}

// Stands in for Microsoft.Owin's IOwinContext, IOwinRequest, IOwinResponse and IHeaderDictionary (the Microsoft.Owin
// package is not served): typed views over the OWIN environment dictionary ("owin.*" keys).
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Owin
{
    public interface IOwinContext
    {
        IDictionary<string, object> Environment { get; }
        IOwinRequest Request { get; }
        IOwinResponse Response { get; }
        T Get<T>(string key);
        IOwinContext Set<T>(string key, T value);
    }

    public interface IOwinRequest
    {
        IDictionary<string, object> Environment { get; }
        string Method { get; set; }
        string Scheme { get; set; }
        string PathBase { get; set; }
        string Path { get; set; }
        string QueryString { get; set; }
        string Host { get; }
        Uri Uri { get; }
        string RemoteIpAddress { get; }
        IHeaderDictionary Headers { get; }
        Stream Body { get; set; }
    }

    public interface IOwinResponse
    {
        IDictionary<string, object> Environment { get; }
        int StatusCode { get; set; }
        string ReasonPhrase { get; set; }
        IHeaderDictionary Headers { get; }
        string ContentType { get; set; }
        long? ContentLength { get; set; }
        Stream Body { get; set; }
        void Redirect(string location);
    }

    public interface IHeaderDictionary : IDictionary<string, string[]>
    {
        string Get(string key);
        void Set(string key, string value);
        void Append(string key, string value);
    }

    public class HeaderDictionary : Dictionary<string, string[]>, IHeaderDictionary
    {
        public HeaderDictionary() : base(StringComparer.OrdinalIgnoreCase) { }

        public string Get(string key)
        {
            string[] values;
            return TryGetValue(key, out values) && values != null ? string.Join(",", values) : null;
        }

        public void Set(string key, string value)
        {
            if (value == null)
                Remove(key);
            else
                this[key] = new[] { value };
        }

        public void Append(string key, string value)
        {
            string[] values;
            if (TryGetValue(key, out values) && values != null)
            {
                var list = new List<string>(values) { value };
                this[key] = list.ToArray();
            }
            else
            {
                this[key] = new[] { value };
            }
        }
    }

    public class OwinContext : IOwinContext
    {
        public OwinContext(IDictionary<string, object> environment)
        {
            Environment = environment;
            Request = new OwinRequest(environment);
            Response = new OwinResponse(environment);
        }

        public IDictionary<string, object> Environment { get; private set; }
        public IOwinRequest Request { get; private set; }
        public IOwinResponse Response { get; private set; }

        public T Get<T>(string key)
        {
            object value;
            return Environment.TryGetValue(key, out value) ? (T)value : default(T);
        }

        public IOwinContext Set<T>(string key, T value)
        {
            Environment[key] = value;
            return this;
        }
    }

    public class OwinRequest : IOwinRequest
    {
        public OwinRequest(IDictionary<string, object> environment)
        {
            Environment = environment;
        }

        public IDictionary<string, object> Environment { get; private set; }

        private T Get<T>(string key)
        {
            object value;
            return Environment.TryGetValue(key, out value) ? (T)value : default(T);
        }

        public string Method { get { return Get<string>("owin.RequestMethod"); } set { Environment["owin.RequestMethod"] = value; } }
        public string Scheme { get { return Get<string>("owin.RequestScheme"); } set { Environment["owin.RequestScheme"] = value; } }
        public string PathBase { get { return Get<string>("owin.RequestPathBase"); } set { Environment["owin.RequestPathBase"] = value; } }
        public string Path { get { return Get<string>("owin.RequestPath"); } set { Environment["owin.RequestPath"] = value; } }
        public string QueryString { get { return Get<string>("owin.RequestQueryString"); } set { Environment["owin.RequestQueryString"] = value; } }
        public Stream Body { get { return Get<Stream>("owin.RequestBody"); } set { Environment["owin.RequestBody"] = value; } }
        /// <summary>
        /// Casts the environment entry straight to IHeaderDictionary, so a host that puts a plain
        /// string-to-string-array dictionary there makes this throw InvalidCastException; the
        /// library wraps any such dictionary in a HeaderDictionary instead.
        /// </summary>
        public IHeaderDictionary Headers { get { return Get<IHeaderDictionary>("owin.RequestHeaders"); } }
        public string RemoteIpAddress { get { return Get<string>("server.RemoteIpAddress"); } }

        public string Host
        {
            // Falls back to the fixed name localhost when no Host header is sent; the library
            // falls back to the server's local IP address and port, and returns a HostString
            // rather than a string.
            get { return Headers.Get("Host") ?? "localhost"; }
        }

        public Uri Uri
        {
            get
            {
                string query = string.IsNullOrEmpty(QueryString) ? "" : "?" + QueryString;
                return new Uri(Scheme + "://" + Host + PathBase + Path + query);
            }
        }
    }

    public class OwinResponse : IOwinResponse
    {
        public OwinResponse(IDictionary<string, object> environment)
        {
            Environment = environment;
        }

        public IDictionary<string, object> Environment { get; private set; }

        public int StatusCode
        {
            get { object v; return Environment.TryGetValue("owin.ResponseStatusCode", out v) && v != null ? (int)v : 200; }
            set { Environment["owin.ResponseStatusCode"] = value; }
        }

        public string ReasonPhrase
        {
            get { object v; return Environment.TryGetValue("owin.ResponseReasonPhrase", out v) ? (string)v : null; }
            set { Environment["owin.ResponseReasonPhrase"] = value; }
        }

        /// <summary>
        /// Casts the entry to IHeaderDictionary and indexes it directly, so a missing key throws
        /// KeyNotFoundException and a plain dictionary throws InvalidCastException; the library
        /// wraps whatever dictionary the host placed there.
        /// </summary>
        public IHeaderDictionary Headers { get { return (IHeaderDictionary)Environment["owin.ResponseHeaders"]; } }

        public Stream Body
        {
            get { return (Stream)Environment["owin.ResponseBody"]; }
            set { Environment["owin.ResponseBody"] = value; }
        }

        public string ContentType
        {
            get { return Headers.Get("Content-Type"); }
            set { Headers.Set("Content-Type", value); }
        }

        public long? ContentLength
        {
            get { long v; return long.TryParse(Headers.Get("Content-Length"), out v) ? v : (long?)null; }
            set { Headers.Set("Content-Length", value.HasValue ? value.Value.ToString() : null); }
        }

        public void Redirect(string location)
        {
            StatusCode = 302;
            Headers.Set("Location", location);
        }
    }
}

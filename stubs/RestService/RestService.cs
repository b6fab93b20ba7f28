// A stand-in for the REST back end that EvleTo calls; it is not that service. It keeps the bodies
// it is sent in memory, by path, and answers on HttpListener at the prefix its caller gives.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Text;
using EvleTo.Authentication;

namespace Stubs
{
    public class RestService : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly ConcurrentDictionary<string, string> store = new ConcurrentDictionary<string, string>();
        private readonly string userName;
        private readonly string password;

        /// <summary>
        /// Given a user name, every request must carry these credentials in a Basic
        /// Authorization header, or it is answered 401.
        /// </summary>
        public RestService(string prefix, string userName = null, string password = null)
        {
            this.userName = userName;
            this.password = password;
            listener.Prefixes.Add(prefix);
            listener.Start();
            listener.BeginGetContext(OnContext, null);
        }

        private void OnContext(IAsyncResult asyncResult)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(asyncResult);
                listener.BeginGetContext(OnContext, null);
            }
            catch (Exception)
            {
                return;
            }

            var request = context.Request;
            var path = request.Url.AbsolutePath;
            string body;
            using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();

            var status = 200;
            string reply = null;

            if (!Authorized(request.Headers["Authorization"]))
                status = 401;
            else if (request.HttpMethod == "GET")
            {
                if (!store.TryGetValue(path, out reply))
                    status = 404;
            }
            else if (request.HttpMethod == "PUT")
                store[path] = body;
            else if (request.HttpMethod == "POST")
            {
                if (body.Length > 0)
                    store[path] = body;
                store.TryGetValue(path, out reply);
            }
            else if (request.HttpMethod == "DELETE")
            {
                if (!store.TryRemove(path, out _))
                    status = 404;
            }
            else
                status = 405;

            var bytes = Encoding.UTF8.GetBytes(reply ?? string.Empty);
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private bool Authorized(string credentials)
        {
            if (userName == null)
                return true;

            if (credentials == null || !credentials.StartsWith("Basic "))
                return false;

            string user, pass;
            try
            {
                BasicAuthenticationHelper.Decode(credentials.Substring(6), out user, out pass);
            }
            catch (ArgumentNullException)
            {
                return false;
            }
            return user == userName && pass == password;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}

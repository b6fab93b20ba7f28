/*
 * Sends HTTP requests asynchronously through HttpWebRequest and reports the outcome only through
 * callbacks: resultHandler receives the response body as a string, and errorHandler receives an
 * exception. Each verb method builds a request with GetRequest or its XML/JSON variants, which set
 * the method and run the optional headerHandler, and then passes it to SendRequest. When there is
 * a body, SendRequest first opens the request stream. GetRequestStreamCallback then writes the
 * body as UTF-8 and asks for the response. Without a body the request goes straight to
 * GetResponseCallback, which reads the response text and calls resultHandler. A single state
 * object carries the request and both handlers from one callback to the next.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Runtime.Serialization.Json;
using EvleTo.Authentication;

namespace EvleTo.Http
{
    public static class HttpHelper
    {
        /// <summary>
        /// HTTP method names that GetRequest assigns to HttpWebRequest.Method.
        /// </summary>
        public static class Verbs
        {
            public const string GET = "GET";
            public const string POST = "POST";
            public const string PUT = "PUT";
            public const string DELETE = "DELETE";
        }

        /// <summary>
        /// Media types that GetXmlRequest and GetJsonRequest use for both the Content-Type and the
        /// Accept header.
        /// </summary>
        public static class SerializationType
        {
            public const string XML = "application/xml";
            public const string JSON = "application/json";
        }

        #region "PUT"

        /// <summary>
        /// A null or empty body sends no request content at all, because the body-taking
        /// SendRequest then never opens the request stream.
        /// </summary>
        public static void Put(this Uri uri, string body, Action<string> resultHandler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            var request = GetRequest (uri, Verbs.PUT, headerHandler);
            
            SendRequest(request, body, resultHandler, errorHandler);
        }

        /// <summary>
        /// Same as passing a null body, so the request goes straight to the response stage.
        /// </summary>
        public static void Put(this Uri uri, Action<string> resultHandler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            Put (uri, null, resultHandler, errorHandler, headerHandler);
        }

        /// <summary>
        /// Content-Type and Accept are both set to XML, so the body is declared as XML and an XML
        /// reply is asked for.
        /// </summary>
        public static void PutXml(this Uri uri, string body, Action<string> resultHandler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            var request = GetXmlRequest (uri, Verbs.PUT, true, headerHandler);
            
            SendRequest(request, body, resultHandler, errorHandler);
        }

        public static void PutJson(this Uri uri, string body, Action<string> resultHandler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            var request = GetJsonRequest (uri, Verbs.PUT, true, headerHandler);
            
            SendRequest(request, body, resultHandler, errorHandler);
        }

        #endregion

        #region "DELETE"

        /// <summary>
        /// DELETE never uploads a body, but any response text is still passed to resultHandler.
        /// </summary>
        public static void Delete(this Uri uri, Action<string> resultHandler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            var request = GetRequest(uri, Verbs.DELETE, headerHandler);
            
            SendRequest(request, resultHandler, errorHandler);
        }
        #endregion

        #region "POST"
        public static void Post(this Uri uri, string body, Action<string> resultHandler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            var request = GetRequest (uri, Verbs.POST, headerHandler);

            SendRequest(request, body, resultHandler, errorHandler);
        }

        public static void Post(this Uri uri, Action<string> resultHandler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            Post (uri, null, resultHandler, errorHandler, headerHandler);
        }

        public static void PostXml(this Uri uri, string body, Action<string> resultHandler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            var request = GetXmlRequest (uri, Verbs.POST, true, headerHandler);
            
            SendRequest(request, body, resultHandler, errorHandler);
        }

        public static void PostJson(this Uri uri, string body, Action<string> resultHandler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            var request = GetJsonRequest (uri, Verbs.POST, true, headerHandler);
            
            SendRequest(request, body, resultHandler, errorHandler);
        }
        #endregion

        #region "GET"
        public static void Get(this Uri uri, Action<string> resultHandler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            var request = GetRequest(uri, Verbs.GET, headerHandler);
            
            SendRequest(request, resultHandler, errorHandler);
        }

        /// <summary>
        /// For GET, setContentType is false, so only Accept is set, because no request body is
        /// sent.
        /// </summary>
        public static void GetXml(this Uri uri, Action<string> resultHandler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            var request = GetXmlRequest(uri, Verbs.GET, false, headerHandler);
            
            SendRequest(request, resultHandler, errorHandler);
        }

        public static void GetJson(this Uri uri, Action<string> resultHandler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            var request = GetJsonRequest(uri, Verbs.GET, false, headerHandler);
            
            SendRequest(request, resultHandler, errorHandler);
        }

        #endregion

        /// <summary>
        /// headerHandler runs inside GetRequest before the content and accept types are set here. A
        /// non-empty contentType or acceptType therefore overrides whatever the handler assigned,
        /// while an empty one leaves the handler's value in place.
        /// </summary>
        public static void SendRequest(this Uri uri, string verb, string contentType, string acceptType, Action<string> resultHandler, Action<Exception> errorHandler, string body = null, Action<HttpWebRequest> headerHandler = null)
        {
            var request = GetRequest (uri, verb, headerHandler);
            request.SetContentType (contentType);
            request.SetAcceptType (acceptType);

            SendRequest(request, body, resultHandler, errorHandler);
        }

        #region "Send Request"
        
        /// <summary>
        /// Carries the request and the handlers from each Begin call to its callback through
        /// IAsyncResult.AsyncState, because the static callbacks have no other way to reach them.
        /// </summary>
        class AsyncState
        {
            public HttpWebRequest Request { get; set; }
            public Action<string> FinalHandler { get; set; }
            public Action<Exception> ErrorHandler { get; set; }
        }

        /// <summary>
        /// Used when a body has to be written. Because it derives from AsyncState, the same object
        /// can be passed on unchanged to GetResponseCallback.
        /// </summary>
        class AsyncStateWithBody : AsyncState
        {
            public string Body { get; set; }
        }

        /// <summary>
        /// Exceptions thrown while starting the request are caught and passed to errorHandler. If
        /// errorHandler is null they are swallowed, and resultHandler is not called.
        /// </summary>
        public static void SendRequest(this HttpWebRequest request, Action<string> resultHandler = null, Action<Exception> errorHandler = null)
        {
            try
            {
                var state = new AsyncState
                {
                    Request = request,
                    FinalHandler = resultHandler,
                    ErrorHandler = errorHandler
                };

                request.BeginGetResponse(new AsyncCallback(GetResponseCallback), state);
            }
            catch(Exception ex)
            {
                if (errorHandler != null)
					errorHandler(ex);
            }
        }

        /// <summary>
        /// A null or empty body goes through the body-less overload. Any other body first requests
        /// the upload stream, so that GetRequestStreamCallback can write it.
        /// </summary>
        public static void SendRequest(this HttpWebRequest request, string body, Action<string> resultHandler = null, Action<Exception> errorHandler = null)
        {
            try
            {
                if (string.IsNullOrEmpty(body))
                    SendRequest(request, resultHandler, errorHandler);
                else
                {
                    var state = new AsyncStateWithBody
                    {
                        Request = request,
                        Body = body,
                        FinalHandler = resultHandler,
                        ErrorHandler = errorHandler
                    };

                    request.BeginGetRequestStream(new AsyncCallback(GetRequestStreamCallback), state);
                }
            }
            catch (Exception ex)
            {
                if (errorHandler != null)
                    errorHandler(ex);
            }
        }

        /// <summary>
        /// Runs when BeginGetRequestStream completes. The body is written and the stream is closed
        /// before BeginGetResponse, because HttpWebRequest expects the request stream to be
        /// finished before the response is requested.
        /// </summary>
        private static void GetRequestStreamCallback(IAsyncResult asyncResult)
        {
            var state = asyncResult.AsyncState as AsyncStateWithBody;

            try
            {
                using var postStream = state.Request.EndGetRequestStream(asyncResult);

                if (!string.IsNullOrEmpty(state.Body))
                {
                    // The body is encoded as UTF-8 bytes. No charset is added to the Content-Type
                    // header here.
                    var byteArray = Encoding.UTF8.GetBytes(state.Body);
                    postStream.Write(byteArray, 0, byteArray.Length);
                    postStream.Close();
                }
                // Passes the same state object on, so the response callback reaches the same
                // handlers.
                state.Request.BeginGetResponse(new AsyncCallback(GetResponseCallback), state);
            }
            catch (Exception ex)
            {
                if (state.ErrorHandler != null)
					state.ErrorHandler(ex);
            }
        }

        /// <summary>
        /// Exceptions from EndGetResponse (including the WebException raised for error status
        /// codes), from reading the body and from FinalHandler itself all land in the catch and go
        /// to ErrorHandler.
        /// </summary>
        private static void GetResponseCallback(IAsyncResult asyncResult)
        {
            var state = asyncResult.AsyncState as AsyncState;
            
            try
            {
                var response = state.Request.EndGetResponse(asyncResult);
                // WebResponseAsString closes the response, so it is not disposed here.
                var value = response.WebResponseAsString();
                
                if(state.FinalHandler != null)
					state.FinalHandler(value);
            }
            catch (Exception ex)
            {
                if (state.ErrorHandler != null)
					state.ErrorHandler(ex);
            }
        }

        /// <summary>
        /// A null or empty value is ignored, which leaves any Accept value already on the request.
        /// </summary>
        public static void SetAcceptType(this HttpWebRequest request, string acceptType)
        {
            if (!string.IsNullOrEmpty(acceptType))
            {
                request.Accept = acceptType;
            }
        }

        /// <summary>
        /// A null or empty value is ignored, which keeps any Content-Type that a header handler
        /// set.
        /// </summary>
        public static void SetContentType(this HttpWebRequest request, string contentType)
        {
            if (!string.IsNullOrEmpty(contentType))
            {
                request.ContentType = contentType;
            }
        }

        /// <summary>
        /// Throws ArgumentException for a null or empty user name, and treats a null password as
        /// empty. The header built from BasicAuthenticationHelper.Encode replaces any existing
        /// Authorization header.
        /// </summary>
        public static void SetBasicAuthentication(this HttpWebRequest request, string userName, string password)
        {
            if (string.IsNullOrEmpty(userName))
                throw new ArgumentException(string.Format("User name cannot be empty."));

            if (password == null)
                password = string.Empty;

            request.Headers[HttpRequestHeader.Authorization] = "Basic " + BasicAuthenticationHelper.Encode(userName, password);
        }

        /// <summary>
        /// Reads the whole body with StreamReader's default UTF-8 decoding, which honours a byte
        /// order mark. The stream, the reader and the response are closed even if reading throws.
        /// </summary>
        public static string WebResponseAsString(this WebResponse response)
        {
            var stream = response.GetResponseStream();
            var sr = new StreamReader(stream);
            string resp;
            try
            {
                resp = sr.ReadToEnd();
            }
            finally
            {
                stream.Close();
                sr.Close();
                response.Close();
            }
            return resp;
        }
        #endregion

        #region "HttpWebRequest"

        /// <summary>
        /// headerHandler runs after Method is set and before the request is returned, so it can add
        /// headers or call SetBasicAuthentication before anything is sent.
        /// </summary>
        public static HttpWebRequest GetRequest(this Uri uri, string verb, Action<HttpWebRequest> headerHandler = null)
        {
            var request = WebRequest.Create(uri) as HttpWebRequest;
            request.Method = verb;
            if (headerHandler != null)
                headerHandler(request);
            return request;
        }

        /// <summary>
        /// Joins the caller's headerHandler and a step that applies the content and accept types
        /// into one handler through DelegateHelper.Chain, then hands that handler to the basic
        /// GetRequest.
        /// </summary>
        public static HttpWebRequest GetRequest(this Uri uri, string verb, string contentType, string acceptType, Action<HttpWebRequest> headerHandler = null)
        {
            return GetRequest (uri, verb, DelegateHelper.Chain<HttpWebRequest>(headerHandler, new Action<HttpWebRequest>[]
            {
                request =>
                {
                    request.SetContentType (contentType);
                    request.SetAcceptType (acceptType);
                }
            }));
        }

        /// <summary>
        /// When setContentType is false, null is passed as the content type and SetContentType
        /// ignores it, so only Accept becomes application/xml.
        /// </summary>
        internal static HttpWebRequest GetXmlRequest(this Uri uri, string verb, bool setContentType = true, Action<HttpWebRequest> headerHandler = null)
        {
            return GetRequest (uri, verb, setContentType ? SerializationType.XML : null, SerializationType.XML, headerHandler);
        }

        internal static HttpWebRequest GetJsonRequest(this Uri uri, string verb, bool setContentType = true, Action<HttpWebRequest> headerHandler = null)
        {
            return GetRequest(uri, verb, setContentType ? SerializationType.JSON : null, SerializationType.JSON, headerHandler);
        }
        #endregion
    }
}

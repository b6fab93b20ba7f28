/*
 * Provides a typed layer over HttpHelper: callers pass and receive objects, and each method
 * converts them to the string body and string callback that HttpHelper uses. Request bodies are
 * serialized on the calling thread before the request starts, with either a caller-supplied
 * serializer or SerializeXml/SerializeJson. Response text is converted to RESULT inside the result
 * callback. Calls that expect no response content wrap their callback with
 * EnsureEmptyResultHandler, which reports any non-empty response as an error. headerHandler is
 * forwarded to HttpHelper unchanged.
 */
using System;
using System.Net;
using EvleTo.Http;
using EvleTo.Serialization;

namespace EvleTo.TypeSafe
{
	public static class ClientHelper
	{
        #region "PUT"

        /// <summary>
        /// Sends a PUT with no body and no completion callback. The only feedback comes through
        /// errorHandler, which also receives any non-empty response as an error.
        /// </summary>
        public static void Put(this Uri uri, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.Put(uri, EnsureEmptyResultHandler(errorHandler), errorHandler, headerHandler);
        }

        /// <summary>
        /// handler runs once a response arrives, even after errorHandler has been told about
        /// unexpected response text.
        /// </summary>
        public static void Put(this Uri uri, Action handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.Put(uri, EnsureEmptyResultHandler(errorHandler, handler), errorHandler, headerHandler);
        }

        /// <summary>
        /// serializer(body) is evaluated here before HttpHelper is called, so an exception from it
        /// reaches the caller directly and not errorHandler. If the serialized string is empty, no
        /// body is sent.
        /// </summary>
        public static void Put<BODY>(this Uri uri, BODY body, Action<Exception> errorHandler, Func<BODY, string> serializer, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.Put (uri, serializer(body), EnsureEmptyResultHandler(errorHandler), errorHandler, headerHandler);
        }
        
        /// <summary>
        /// Passes a no-op completion action so that the Action-handler overload is chosen. That
        /// overload gives the same XML serialization and empty-result check, just without a
        /// callback.
        /// </summary>
        public static void PutXml<BODY>(this Uri uri, BODY body, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PutXml(body, () => { }, errorHandler, headerHandler);
        }

        public static void PutJson<BODY>(this Uri uri, BODY body, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PutJson(body, () => { }, errorHandler, headerHandler);
        }

        public static void Put<BODY>(this Uri uri, BODY body, Action handler, Action<Exception> errorHandler, Func<BODY, string> serializer, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.Put (uri, serializer(body), EnsureEmptyResultHandler(errorHandler, handler), errorHandler, headerHandler);
        }

        /// <summary>
        /// SerializeXml runs synchronously here, so serialization errors throw to the caller. The
        /// response is still expected to be empty.
        /// </summary>
        public static void PutXml<BODY>(this Uri uri, BODY body, Action handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.PutXml (uri, body.SerializeXml(), EnsureEmptyResultHandler(errorHandler, handler), errorHandler, headerHandler);
        }

        public static void PutJson<BODY>(this Uri uri, BODY body, Action handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.PutJson (uri, body.SerializeJson(), EnsureEmptyResultHandler(errorHandler, handler), errorHandler, headerHandler);
        }

        /// <summary>
        /// Sends no body. The conversion runs inside HttpHelper's response callback, so an
        /// exception from deserializer or handler is caught there and passed to errorHandler.
        /// </summary>
        public static void Put<RESULT>(this Uri uri, Action<RESULT> handler, Action<Exception> errorHandler, Func<string, RESULT> deserializer, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.Put(uri,
                res =>
                {
                    handler(deserializer(res));
                },
                errorHandler,
                headerHandler);
        }

        /// <summary>
        /// Passes a null body, so nothing is uploaded even though Content-Type is still set to
        /// application/xml.
        /// </summary>
        public static void PutXml<RESULT>(this Uri uri, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.PutXml(uri,
                null,
                res =>
                {
                    handler(res.DeserializeXml<RESULT>());
                },
                errorHandler,
                headerHandler);
        }

        public static void PutJson<RESULT>(this Uri uri, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.PutJson(uri,
                null,
                res =>
                {
                    handler(res.DeserializeJson<RESULT>());
                },
                errorHandler,
                headerHandler);
        }

        /// <summary>
        /// Combines both directions. The body is serialized before sending; the response string
        /// then goes through deserializer and the resulting RESULT goes to handler. A serializer
        /// failure throws to the caller, while a deserializer failure goes to errorHandler.
        /// </summary>
        public static void Put<BODY, RESULT>(this Uri uri, BODY body, Action<RESULT> handler, Action<Exception> errorHandler, Func<BODY, string> serializer, Func<string, RESULT> deserializer, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.Put(uri, 
                serializer(body),
                res =>
                {
                    handler(deserializer(res));
                },
                errorHandler,
                headerHandler);
        }

        /// <summary>
        /// Same flow as the serializer-based overload, with XML for the body, the Content-Type and
        /// Accept headers, and the response.
        /// </summary>
        public static void PutXml<BODY, RESULT>(this Uri uri, BODY body, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.PutXml(uri,
                body.SerializeXml(),
                res =>
                {
                    handler(res.DeserializeXml<RESULT>());
                },
                errorHandler,
                headerHandler);
        }

        /// <summary>
        /// Same flow as the XML version, with JSON used in both directions.
        /// </summary>
        public static void PutJson<BODY, RESULT>(this Uri uri, BODY body, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.PutJson(uri,
                body.SerializeJson(),
                res =>
                {
                    handler(res.DeserializeJson<RESULT>());
                },
                errorHandler,
                headerHandler);
        }
        #endregion

        #region "POST"
        /// <summary>
        /// The POST overloads mirror the PUT ones exactly; only the HTTP method differs.
        /// </summary>
        public static void Post(this Uri uri, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.Post (uri, EnsureEmptyResultHandler(errorHandler), errorHandler, headerHandler);
        }

        public static void Post(this Uri uri, Action handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.Post (uri, EnsureEmptyResultHandler(errorHandler, handler), errorHandler, headerHandler);
        }

        public static void Post<BODY>(this Uri uri, BODY body, Action<Exception> errorHandler, Func<BODY, string> serializer, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.Post (uri, serializer(body), EnsureEmptyResultHandler(errorHandler), errorHandler, headerHandler);
        }
        
        /// <summary>
        /// A no-op action selects the Action-handler overload, so the response is still checked to
        /// be empty.
        /// </summary>
        public static void PostXml<BODY>(this Uri uri, BODY body, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PostXml (body, () => { }, errorHandler, headerHandler);
        }

        public static void PostJson<BODY>(this Uri uri, BODY body, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PostJson (body, () => { }, errorHandler, headerHandler);
        }

        public static void Post<BODY>(this Uri uri, BODY body, Action handler, Action<Exception> errorHandler, Func<BODY, string> serializer, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.Post (uri, serializer(body), EnsureEmptyResultHandler(errorHandler, handler), errorHandler, headerHandler);
        }

        public static void PostXml<BODY>(this Uri uri, BODY body, Action handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.PostXml (uri, body.SerializeXml(), EnsureEmptyResultHandler(errorHandler, handler), errorHandler, headerHandler);
        }

        public static void PostJson<BODY>(this Uri uri, BODY body, Action handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.PostJson (uri, body.SerializeJson(), EnsureEmptyResultHandler(errorHandler, handler), errorHandler, headerHandler);
        }

        /// <summary>
        /// Sends no body. Deserialization or handler errors are reported to errorHandler through
        /// the response callback.
        /// </summary>
        public static void Post<RESULT>(this Uri uri, Action<RESULT> handler, Action<Exception> errorHandler, Func<string, RESULT> deserializer, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.Post(uri,
                res =>
                {
                    handler(deserializer(res));
                },
                errorHandler,
                headerHandler);
        }

        /// <summary>
        /// The body is null, so nothing is uploaded, although Content-Type is still
        /// application/xml.
        /// </summary>
        public static void PostXml<RESULT>(this Uri uri, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.PostXml(uri,
                null,
                res =>
                {
                    handler(res.DeserializeXml<RESULT>());
                },
                errorHandler,
                headerHandler);
        }

        public static void PostJson<RESULT>(this Uri uri, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.PostJson(uri,
                null,
                res =>
                {
                    handler(res.DeserializeJson<RESULT>());
                },
                errorHandler,
                headerHandler);
        }

        /// <summary>
        /// A serializer exception throws to the caller synchronously, while a deserializer
        /// exception reaches errorHandler.
        /// </summary>
        public static void Post<BODY, RESULT>(this Uri uri, BODY body, Action<RESULT> handler, Action<Exception> errorHandler, Func<BODY, string> serializer, Func<string, RESULT> deserializer, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.Post(uri, 
                serializer(body),
                res =>
                {
                    handler(deserializer(res));
                },
                errorHandler,
                headerHandler);
        }

        public static void PostXml<BODY, RESULT>(this Uri uri, BODY body, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.PostXml(uri,
                body.SerializeXml(),
                res =>
                {
                    handler(res.DeserializeXml<RESULT>());
                },
                errorHandler,
                headerHandler);
        }

        public static void PostJson<BODY, RESULT>(this Uri uri, BODY body, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.PostJson(uri,
                body.SerializeJson(),
                res =>
                {
                    handler(res.DeserializeJson<RESULT>());
                },
                errorHandler,
                headerHandler);
        }
        #endregion

        #region "GET"
        /// <summary>
        /// GET never sends a body. The response string is converted by deserializer and passed to
        /// handler, and conversion errors go to errorHandler.
        /// </summary>
        public static void Get<RESULT>(this Uri uri, Action<RESULT> handler, Action<Exception> errorHandler, Func<string, RESULT> deserializer, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.Get(uri,
                res =>
                {
                    handler(deserializer(res));
                },
                errorHandler,
                headerHandler);
        }

        /// <summary>
        /// Only Accept is set to XML. Content-Type stays unset for GET.
        /// </summary>
        public static void GetXml<RESULT>(this Uri uri, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.GetXml(uri,
                res =>
                {
                    handler(res.DeserializeXml<RESULT>());
                },
                errorHandler,
                headerHandler);
        }

        public static void GetJson<RESULT>(this Uri uri, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.GetJson(uri,
                res =>
                {
                    handler(res.DeserializeJson<RESULT>());
                },
                errorHandler,
                headerHandler);
        }
        #endregion

        #region "DELETE"
        /// <summary>
        /// All three delegates are optional. Without errorHandler, failures and unexpected response
        /// text are dropped silently. handler still runs whenever a response arrives, but not when
        /// the request fails.
        /// </summary>
        public static void Delete(this Uri uri, Action handler = null, Action<Exception> errorHandler = null, Action<HttpWebRequest> headerHandler = null)
        {
            HttpHelper.Delete(uri, EnsureEmptyResultHandler(errorHandler, handler), errorHandler, headerHandler);
        }
        #endregion

        /// <summary>
        /// Builds the string callback for requests that expect no content. For example, if the
        /// response is "OK" and both delegates are set, errorHandler receives an exception whose
        /// message quotes "OK" and then handler still runs. If the response is "", only handler
        /// runs. Either delegate may be null.
        /// </summary>
        private static Action<string> EnsureEmptyResultHandler(Action<Exception> errorHandler, Action handler = null)
        {
            return res =>
            {
                if (!string.IsNullOrEmpty(res) && errorHandler != null)
                    errorHandler(new Exception(string.Format(@"Invalid result from service. Empty result expected. ""{0}"" received.", res)));

                if (handler != null)
                    handler();
            };

        }
    }
}

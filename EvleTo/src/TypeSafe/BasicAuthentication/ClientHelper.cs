/*
 * Adds HTTP Basic authentication to Uri-based GET, PUT, POST and DELETE calls. Each public
 * overload wraps the caller's optional header handler in a new one that runs it first and then
 * sets the credentials, plus, in the Xml and Json variants, the accept and content types. It then
 * forwards every other argument unchanged to the matching Uri extension from EvleTo.Http. The
 * public methods return void, so results come back through the handler callbacks. The class holds
 * no fields; credentials live only inside the wrapper built for each call.
 */
using System;
using System.Net;
using EvleTo.Http;
using EvleTo.Serialization;

namespace EvleTo.TypeSafe.BasicAuthentication
{
    public static class ClientHelper
    {
        /// <summary>
        /// The caller supplies the deserializer that turns the response text into RESULT;
        /// headerHandler may be null because the wrapper checks it.
        /// </summary>
        public static void Get<RESULT>(this Uri uri, string userName, string password, Action<RESULT> handler, Action<Exception> errorHandler, Func<string, RESULT> deserializer, Action<HttpWebRequest> headerHandler = null)
        {
            uri.Get(handler, errorHandler, deserializer, headerHandler.AppendBasicAuthentication(userName, password));
        }
        /// <summary>
        /// Uses the plain Get with an XML deserializer built here, while the wrapper also sets both
        /// accept and content type to application/xml.
        /// </summary>
        public static void GetXml<RESULT>(this Uri uri, string userName, string password, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.Get(handler, errorHandler, (s) => s.DeserializeXml<RESULT>(), headerHandler.AppendXmlAndBasicAuthentication(userName, password));
        }
        /// <summary>
        /// Same as GetXml but deserializes with DeserializeJson and sets both types to
        /// application/json.
        /// </summary>
        public static void GetJson<RESULT>(this Uri uri, string userName, string password, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.Get(handler, errorHandler, (s) => s.DeserializeJson<RESULT>(), headerHandler.AppendJsonAndBasicAuthentication(userName, password));
        }

        /// <summary>
        /// The Put overloads below differ only in which callbacks and converters they take: no body
        /// or result, a body with a serializer, a result with a deserializer, or both; each
        /// forwards to the Put, PutXml or PutJson of the same shape.
        /// </summary>
        public static void Put(this Uri uri, string userName, string password, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.Put(errorHandler, headerHandler.AppendBasicAuthentication(userName, password));
        }
        /// <summary>
        /// Adds a parameterless success handler to the overload above.
        /// </summary>
        public static void Put(this Uri uri, string userName, string password, Action handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.Put(handler, errorHandler, headerHandler.AppendBasicAuthentication(userName, password));
        }
        /// <summary>
        /// The body is turned into text by the caller's serializer; this wrapper adds only
        /// credentials, setting no content type.
        /// </summary>
        public static void Put<BODY>(this Uri uri, string userName, string password, BODY body, Action<Exception> errorHandler, Func<BODY, string> serializer, Action<HttpWebRequest> headerHandler = null)
        {
            uri.Put(body, errorHandler, serializer, headerHandler.AppendBasicAuthentication(userName, password));
        }
        /// <summary>
        /// Serializing is left to PutXml; the wrapper adds the XML media types on top of the
        /// credentials.
        /// </summary>
        public static void PutXml<BODY>(this Uri uri, string userName, string password, BODY body, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PutXml(body, errorHandler, headerHandler.AppendXmlAndBasicAuthentication(userName, password));
        }
        /// <summary>
        /// JSON counterpart of PutXml above.
        /// </summary>
        public static void PutJson<BODY>(this Uri uri, string userName, string password, BODY body, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PutJson(body, errorHandler, headerHandler.AppendJsonAndBasicAuthentication(userName, password));
        }
        /// <summary>
        /// Like the serializer overload above, plus a parameterless success handler.
        /// </summary>
        public static void Put<BODY>(this Uri uri, string userName, string password, BODY body, Action handler, Action<Exception> errorHandler, Func<BODY, string> serializer, Action<HttpWebRequest> headerHandler = null)
        {
            uri.Put(body, handler, errorHandler, serializer, headerHandler.AppendBasicAuthentication(userName, password));
        }
        public static void PutXml<BODY>(this Uri uri, string userName, string password, BODY body, Action handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PutXml(body, handler, errorHandler, headerHandler.AppendXmlAndBasicAuthentication(userName, password));
        }
        public static void PutJson<BODY>(this Uri uri, string userName, string password, BODY body, Action handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PutJson(body, handler, errorHandler, headerHandler.AppendJsonAndBasicAuthentication(userName, password));
        }

        /// <summary>
        /// PUT without a body, whose response text the given deserializer turns into RESULT.
        /// </summary>
        public static void Put<RESULT>(this Uri uri, string userName, string password, Action<RESULT> handler, Action<Exception> errorHandler, Func<string, RESULT> deserializer, Action<HttpWebRequest> headerHandler = null)
        {
            uri.Put(handler, errorHandler, deserializer, headerHandler.AppendBasicAuthentication(userName, password));
        }
        /// <summary>
        /// PutXml and PutJson with a RESULT handler leave deserialization to the matching
        /// EvleTo.Http overload.
        /// </summary>
        public static void PutXml<RESULT>(this Uri uri, string userName, string password, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PutXml(handler, errorHandler, headerHandler.AppendXmlAndBasicAuthentication(userName, password));
        }
        public static void PutJson<RESULT>(this Uri uri, string userName, string password, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PutJson(handler, errorHandler, headerHandler.AppendJsonAndBasicAuthentication(userName, password));
        }
        /// <summary>
        /// Both directions at once: the serializer for BODY going out, the deserializer for RESULT
        /// coming back.
        /// </summary>
        public static void Put<BODY, RESULT>(this Uri uri, string userName, string password, BODY body, Action<RESULT> handler, Action<Exception> errorHandler, Func<BODY, string> serializer, Func<string, RESULT> deserializer, Action<HttpWebRequest> headerHandler = null)
        {
            uri.Put(body, handler, errorHandler, serializer, deserializer, headerHandler.AppendBasicAuthentication(userName, password));
        }
        /// <summary>
        /// XML form of the body-and-result PUT; the JSON form below differs only in media type.
        /// </summary>
        public static void PutXml<BODY, RESULT>(this Uri uri, string userName, string password, BODY body, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PutXml(body, handler, errorHandler, headerHandler.AppendXmlAndBasicAuthentication(userName, password));
        }
        public static void PutJson<BODY, RESULT>(this Uri uri, string userName, string password, BODY body, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PutJson(body, handler, errorHandler, headerHandler.AppendJsonAndBasicAuthentication(userName, password));
        }

        /// <summary>
        /// Here handler and errorHandler default to null, unlike the other overloads, so a DELETE
        /// can be sent with only credentials.
        /// </summary>
        public static void Delete(this Uri uri, string userName, string password, Action handler = null, Action<Exception> errorHandler = null, Action<HttpWebRequest> headerHandler = null)
        {
            uri.Delete(handler, errorHandler, headerHandler.AppendBasicAuthentication(userName, password));
        }

        /// <summary>
        /// Builds the header handler used by every plain overload: the caller's handler, if any,
        /// runs first, then the credentials are set, so they come after anything the caller set. As
        /// an extension on the delegate type, it works when headerHandler is null.
        /// </summary>
        private static Action<HttpWebRequest> AppendBasicAuthentication(this Action<HttpWebRequest> headerHandler, string userName, string password)
        {
            // userName and password are captured here, so the values given to the public method
            // are the ones used when the request is configured.
            return (request) =>
            {
                if (headerHandler != null)
                    headerHandler(request);

                request.SetBasicAuthentication(userName, password);
            };
        }

        /// <summary>
        /// Same order as AppendBasicAuthentication, with accept and content type set to
        /// application/xml between the caller's handler and the credentials.
        /// </summary>
        private static Action<HttpWebRequest> AppendXmlAndBasicAuthentication(this Action<HttpWebRequest> headerHandler, string userName, string password)
        {
            return (request) =>
            {
                if (headerHandler != null)
                    headerHandler(request);

                // Content type is set even for requests that carry no body, such as those from
                // GetXml.
                request.SetAcceptType("application/xml");
                request.SetContentType("application/xml");

                request.SetBasicAuthentication(userName, password);
            };
        }

        /// <summary>
        /// JSON twin of AppendXmlAndBasicAuthentication; only the media type differs.
        /// </summary>
        private static Action<HttpWebRequest> AppendJsonAndBasicAuthentication(this Action<HttpWebRequest> headerHandler, string userName, string password)
        {
            return (request) =>
            {
                if (headerHandler != null)
                    headerHandler(request);

                request.SetAcceptType("application/json");
                request.SetContentType("application/json");

                request.SetBasicAuthentication(userName, password);
            };

        }

        /// <summary>
        /// The Post overloads mirror the Put set one for one, with identical parameter lists, and
        /// forward to Post, PostXml or PostJson.
        /// </summary>
        public static void Post(this Uri uri, string userName, string password, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.Post(errorHandler, headerHandler.AppendBasicAuthentication(userName, password));
        }
        public static void Post(this Uri uri, string userName, string password, Action handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.Post(handler, errorHandler, headerHandler.AppendBasicAuthentication(userName, password));
        }
        /// <summary>
        /// Body text comes from the caller's serializer; only credentials are added to the headers.
        /// </summary>
        public static void Post<BODY>(this Uri uri, string userName, string password, BODY body, Action<Exception> errorHandler, Func<BODY, string> serializer, Action<HttpWebRequest> headerHandler = null)
        {
            uri.Post(body, errorHandler, serializer, headerHandler.AppendBasicAuthentication(userName, password));
        }
        /// <summary>
        /// Serialization is left to PostXml; the wrapper adds XML media types and credentials.
        /// </summary>
        public static void PostXml<BODY>(this Uri uri, string userName, string password, BODY body, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PostXml(body, errorHandler, headerHandler.AppendXmlAndBasicAuthentication(userName, password));
        }
        public static void PostJson<BODY>(this Uri uri, string userName, string password, BODY body, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PostJson(body, errorHandler, headerHandler.AppendJsonAndBasicAuthentication(userName, password));
        }
        /// <summary>
        /// Serializer overload with an added parameterless success handler.
        /// </summary>
        public static void Post<BODY>(this Uri uri, string userName, string password, BODY body, Action handler, Action<Exception> errorHandler, Func<BODY, string> serializer, Action<HttpWebRequest> headerHandler = null)
        {
            uri.Post(body, handler, errorHandler, serializer, headerHandler.AppendBasicAuthentication(userName, password));
        }
        public static void PostXml<BODY>(this Uri uri, string userName, string password, BODY body, Action handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PostXml(body, handler, errorHandler, headerHandler.AppendXmlAndBasicAuthentication(userName, password));
        }
        public static void PostJson<BODY>(this Uri uri, string userName, string password, BODY body, Action handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PostJson(body, handler, errorHandler, headerHandler.AppendJsonAndBasicAuthentication(userName, password));
        }

        /// <summary>
        /// POST without a body; the given deserializer turns the response text into RESULT.
        /// </summary>
        public static void Post<RESULT>(this Uri uri, string userName, string password, Action<RESULT> handler, Action<Exception> errorHandler, Func<string, RESULT> deserializer, Action<HttpWebRequest> headerHandler = null)
        {
            uri.Post(handler, errorHandler, deserializer, headerHandler.AppendBasicAuthentication(userName, password));
        }
        /// <summary>
        /// Result parsing happens in the PostXml overload this forwards to.
        /// </summary>
        public static void PostXml<RESULT>(this Uri uri, string userName, string password, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PostXml(handler, errorHandler, headerHandler.AppendXmlAndBasicAuthentication(userName, password));
        }
        public static void PostJson<RESULT>(this Uri uri, string userName, string password, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PostJson(handler, errorHandler, headerHandler.AppendJsonAndBasicAuthentication(userName, password));
        }
        /// <summary>
        /// Full form: BODY goes out through the serializer and RESULT comes back through the
        /// deserializer.
        /// </summary>
        public static void Post<BODY, RESULT>(this Uri uri, string userName, string password, BODY body, Action<RESULT> handler, Action<Exception> errorHandler, Func<BODY, string> serializer, Func<string, RESULT> deserializer, Action<HttpWebRequest> headerHandler = null)
        {
            uri.Post(body, handler, errorHandler, serializer, deserializer, headerHandler.AppendBasicAuthentication(userName, password));
        }
        /// <summary>
        /// XML form of the full POST; serialization and parsing are left to PostXml.
        /// </summary>
        public static void PostXml<BODY, RESULT>(this Uri uri, string userName, string password, BODY body, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PostXml(body, handler, errorHandler, headerHandler.AppendXmlAndBasicAuthentication(userName, password));
        }
        /// <summary>
        /// JSON form of the full POST, forwarding to PostJson with JSON media types and
        /// credentials.
        /// </summary>
        public static void PostJson<BODY, RESULT>(this Uri uri, string userName, string password, BODY body, Action<RESULT> handler, Action<Exception> errorHandler, Action<HttpWebRequest> headerHandler = null)
        {
            uri.PostJson(body, handler, errorHandler, headerHandler.AppendJsonAndBasicAuthentication(userName, password));
        }
    }
}

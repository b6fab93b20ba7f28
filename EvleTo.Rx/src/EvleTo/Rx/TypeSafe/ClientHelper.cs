using System;
using System.Reactive.Linq;
using EvleTo.Rx.Http;
using EvleTo.Serialization;

// ReSharper disable once CheckNamespace
namespace EvleTo.Rx.TypeSafe
{
  public static class ClientHelper
  {
    #region general post methods

    /// <summary> simple post method supporting a custom serializer. </summary>
    public static IObservable<string> Post<BODY>(this Uri uri, BODY body, Func<BODY, string> serializer, Action<System.Net.HttpWebRequest> headerHandler = null)
    {
      // The serializer runs here, synchronously, before any request is built, so its exceptions
      // are thrown to the caller rather than delivered through the observable.
      return HttpHelper.Post(uri, serializer(body), headerHandler);
    }

    /// <summary> simple post method honouring the XML serialization attribute. </summary>
    public static IObservable<string> PostXml<BODY>(this Uri uri, BODY body, Action<System.Net.HttpWebRequest> headerHandler = null)
    {
      // SerializeXml runs at call time; a body that cannot be serialized throws here instead of
      // reaching the observable's error channel.
      return HttpHelper.PostXml(uri, body.SerializeXml(), headerHandler);
    }

    /// <summary> simple post method honouring the JSON serialization attribute. </summary>
    public static IObservable<string> PostJson<BODY>(this Uri uri, BODY body, Action<System.Net.HttpWebRequest> headerHandler = null)
    {
      return HttpHelper.PostJson(uri, body.SerializeJson(), headerHandler);
    }

    /// <summary> post method without body deserializing the result with the claller supplied custom deserializer. </summary>
    public static IObservable<RESULT> Post<RESULT>(this Uri uri, Func<string, RESULT> deserializer, Action<System.Net.HttpWebRequest> headerHandler = null)
    {
      // With no body, the request goes straight to BeginGetResponse and never opens a request
      // stream.
      var response = HttpHelper.Post(uri, headerHandler);
      // The deserializer runs once per response text; an exception it throws ends the sequence
      // through OnError.
      return response.Select(s => deserializer(s));
    }

    /// <summary> post method without body deserializing the result using XML serialization. </summary>
    public static IObservable<RESULT> PostXml<RESULT>(this Uri uri, Action<System.Net.HttpWebRequest> headerHandler = null)
    {
      // A null body makes PrepareBody skip writing the request stream.
      var response = HttpHelper.PostXml(uri, null, headerHandler);
      return response.Select(s => s.DeserializeXml<RESULT>());
    }

    /// <summary> post method without body deserializing the result using JSON serialization. </summary>
    public static IObservable<RESULT> PostJson<RESULT>(this Uri uri, Action<RESULT> handler, Action<Exception> errorHandler, Action<System.Net.HttpWebRequest> headerHandler = null)
    {
      // The handler and errorHandler parameters are never invoked here; the caller must subscribe
      // to the returned observable to receive results or errors.
      var response = HttpHelper.PostJson(uri, null, headerHandler);
      return response.Select(s => s.DeserializeJson<RESULT>());
    }

    /// <summary> post method serializing the body and deserializing the result is with the claller supplied custom serializer and deserializer. </summary>
    public static IObservable<RESULT> Post<BODY, RESULT>(this Uri uri, BODY body, Func<BODY, string> serializer, Func<string, RESULT> deserializer, Action<System.Net.HttpWebRequest> headerHandler = null)
    {
      // Serialization happens eagerly, while deserialization is deferred until the response
      // arrives.
      var response = HttpHelper.Post(uri, serializer(body), headerHandler);
      return response.Select(s => deserializer(s));
    }

    /// <summary> post method serializing the body and deserializing the result using XML serialization. </summary>
    public static IObservable<RESULT> PostXml<BODY, RESULT>(this Uri uri, BODY body, Action<System.Net.HttpWebRequest> headerHandler = null)
    {
      var response = HttpHelper.PostXml(uri, body.SerializeXml(), headerHandler);
      return response.Select(s => s.DeserializeXml<RESULT>());
    }

    /// <summary> post method serializing the body and deserializing the result using JSON serialization. </summary>
    public static IObservable<RESULT> PostJson<BODY, RESULT>(this Uri uri, BODY body, Action<RESULT> handler, Action<Exception> errorHandler, Action<System.Net.HttpWebRequest> headerHandler = null)
    {
      // Here too, handler and errorHandler go unused; results reach only subscribers of the
      // returned observable.
      var response = HttpHelper.PostJson(uri, body.SerializeJson(), headerHandler);
      return response.Select(s => s.DeserializeJson<RESULT>());
    }
    #endregion

    #region general get methods
    /// <summary> simple GET post method honouring the supplied custom deserializer. </summary>
    public static IObservable<RESULT> Get<RESULT>(this Uri uri, Func<string, RESULT> deserializer, Action<System.Net.HttpWebRequest> headerHandler = null)
    {
      // Resolves to HttpHelper.Get because that is the overload taking a Uri and a header action;
      // a deserializer failure surfaces as OnError.
      return uri.Get(headerHandler)
        .Select(s => deserializer(s));
    }

    /// <summary> simple GET post method honouring the XML deserialization attribute. </summary>
    public static IObservable<RESULT> GetXml<RESULT>(this Uri uri, Action<System.Net.HttpWebRequest> headerHandler = null)
    {
      return uri.GetXml(headerHandler)
        .Select(s => s.DeserializeXml<RESULT>());
    }

    /// <summary> simple GET post method honouring the JSON deserialization attribute. </summary>
    public static IObservable<RESULT> GetJson<RESULT>(this Uri uri, Action<System.Net.HttpWebRequest> headerHandler = null)
    {
      return uri.GetJson(headerHandler)
        .Select(s => s.DeserializeJson<RESULT>());
    }
    #endregion

    #region general put methods
    /// <summary> simple PUT post method supporting a custom serializer. </summary>
    public static IObservable<string> Put<BODY>(this Uri uri, BODY body, Func<BODY, string> serializer, Action<System.Net.HttpWebRequest> headerHandler = null)
    {
      return HttpHelper.Put(uri, serializer(body), headerHandler);
    }

    /// <summary> simple PUT post method honouring the XML serialization attribute. </summary>
    public static IObservable<string> PutXml<BODY>(this Uri uri, BODY body, Action<System.Net.HttpWebRequest> headerHandler = null)
    {
      return HttpHelper.PutXml(uri, body.SerializeXml(), headerHandler);
    }

    /// <summary> simple PUT post method honouring the JSON serialization attribute. </summary>
    public static IObservable<string> PutJson<BODY>(this Uri uri, BODY body, Action<System.Net.HttpWebRequest> headerHandler = null)
    {
      return HttpHelper.PutJson(uri, body.SerializeJson(), headerHandler);
    }

    /// <summary> put method serializing the body with a custom serializer and deserializing a result is with the claller supplied custom deserializer. </summary>
    public static IObservable<RESULT> Put<BODY, RESULT>(this Uri uri, BODY body, Action<RESULT> handler, Action<Exception> errorHandler, Func<BODY, string> serializer, Func<string, RESULT> deserializer, Action<System.Net.HttpWebRequest> headerHandler = null)
    {
      // The handler and errorHandler arguments are not called; only subscribers of the returned
      // sequence receive the deserialized result.
      var response = uri.Put(serializer(body), headerHandler);
      return response.Select(s => deserializer(s));
    }

    /// <summary> put method serializing the body and deserializing a result using XML serialization. </summary>
    public static IObservable<RESULT> PutXml<BODY, RESULT>(this Uri uri, BODY body, Action<System.Net.HttpWebRequest> headerHandler = null)
    {
      var response = HttpHelper.PutXml(uri, body.SerializeXml(), headerHandler);
      return response.Select(s => s.DeserializeXml<RESULT>());
    }

    /// <summary> put method serializing the body and deserializing the result using JSON serialization. </summary>
    public static IObservable<RESULT> PutJson<BODY, RESULT>(this Uri uri, BODY body, Action<System.Net.HttpWebRequest> headerHandler = null)
    {
      var response = HttpHelper.PutJson(uri, body.SerializeJson(), headerHandler);
      return response.Select(s => s.DeserializeJson<RESULT>());
    }
    #endregion
  }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;
using EvleTo.Http;

// ReSharper disable once CheckNamespace
namespace EvleTo.Rx.Http
{
  public static class HttpHelper
  {
    #region Post methods

    /// <summary> simple POST for a given uri and a body as string. </summary>
    /// <param name="uri"> uri to post the request to. </param>
    /// <param name="body"> body to post. </param>
    /// <param name="headerHandler"> action to handle header of the request. </param>
    /// <returns>response as text</returns>
    public static IObservable<string> Post(this Uri uri, string body, Action<HttpWebRequest> headerHandler = null)
    {
      var request = EvleTo.Http.HttpHelper.GetRequest(uri, "POST", headerHandler);
      return PrepareBody(body, request);
    }

    /// <summary> simple POST method. </summary>
    /// <param name="uri"> uri to post the request to. </param>
    /// <param name="headerHandler"> action to handle header of the request. </param>
    /// <returns>response as text</returns>
    public static IObservable<string> Post(this Uri uri, Action<HttpWebRequest> headerHandler = null)
    {
      return Post(uri, null, headerHandler);
    }

    /// <summary> simple POST method serializing the response body implicitly. </summary>
    /// <param name="uri"> uri to post the request to. </param>
    /// <param name="body"> body to post. </param>
    /// <param name="headerHandler"> action to handle header of the request. </param>
    /// <returns>response as text</returns>
    public static IObservable<string> PostXml(this Uri uri, string body, Action<HttpWebRequest> headerHandler = null)
    {
      var request = EvleTo.Http.HttpHelper.GetXmlRequest(uri, "POST", true, headerHandler);
      return PrepareBody(body, request);
    }

    /// <summary> simple POST method serializing the response body implicitly. </summary>
    /// <param name="uri"> uri to post the request to. </param>
    /// <param name="body"> body to post. </param>
    /// <param name="headerHandler"> action to handle header of the request. </param>
    /// <returns>response as text</returns>
    public static IObservable<string> PostJson(this Uri uri, string body, Action<HttpWebRequest> headerHandler = null)
    {
      var request = EvleTo.Http.HttpHelper.GetJsonRequest(uri, "POST", true, headerHandler);
      return PrepareBody(body, request);
    }
    #endregion

    #region Helper methods
    
    /// <summary>
    /// An empty or null body skips the request stream entirely, so no zero-length write ever
    /// happens before the response is read.
    /// </summary>
    private static IObservable<string> PrepareBody(string body, HttpWebRequest request)
    {
      if (string.IsNullOrEmpty(body))
      {
        return Observable.FromAsyncPattern<WebResponse>(request.BeginGetResponse, request.EndGetResponse)()
          .Select(r => r.WebResponseAsString());
      }

      // The body is always sent as UTF-8 bytes; for example "é" becomes two bytes, so the written
      // length can exceed body.Length.
      var buf = Encoding.UTF8.GetBytes(body);

      // The steps run in a fixed order: open the request stream, write all bytes, and only then
      // ask for the response. Requesting the response earlier would send the request without its
      // body.
      // The request stream is closed after the write, and the response text is produced only after
      // EndWrite completes.
      return Observable.FromAsyncPattern<Stream>(request.BeginGetRequestStream, r1 => request.EndGetRequestStream(r1))()
            .Select(stream => new { stream, write = Observable.FromAsyncPattern(
                                                  (callback, state) => stream.BeginWrite(buf, 0, buf.Length, callback, state), 
                                                  r2 => stream.EndWrite(r2)) })
            .SelectMany(r => r.write(), 
                        (r, s) => { r.stream.Close(); return new {r.stream, write = s}; })
            .Select(r => new {r, response = Observable.FromAsyncPattern<WebResponse>(request.BeginGetResponse, r2 => request.EndGetResponse(r2))})
            .SelectMany(r => r.response(), 
                        (r, response) => response.WebResponseAsString());
    }
    #endregion

    #region Get methods

    /// <summary> simple GET method. </summary>
    /// <param name="uri"> uri to post the request to. </param>
    /// <param name="headerHandler"> action to handle header of the request. </param>
    /// <returns>response as text</returns>
    public static IObservable<string> Get(this Uri uri, Action<HttpWebRequest> headerHandler = null)
    {
      var request = EvleTo.Http.HttpHelper.GetRequest(uri, "GET", headerHandler);
      // The request object is created once when Get is called, but the FromAsyncPattern call
      // starts it immediately. Subscribing twice would reuse that same request.
      return Observable.FromAsyncPattern<WebResponse>(request.BeginGetResponse, request.EndGetResponse)()
        .Select(r => r.WebResponseAsString());
    }

    /// <summary> simple GET method serializing the response body implicitly. </summary>
    /// <param name="uri"> uri to post the request to. </param>
    /// <param name="headerHandler"> action to handle header of the request. </param>
    /// <returns>response as text</returns>
    public static IObservable<string> GetXml(this Uri uri, Action<HttpWebRequest> headerHandler = null)
    {
      // The false flag differs from the POST and PUT variants, which pass true; its meaning is
      // defined in EvleTo.Http.HttpHelper.
      var request = EvleTo.Http.HttpHelper.GetXmlRequest(uri, "GET", false, headerHandler);
      return Observable.FromAsyncPattern<WebResponse>(request.BeginGetResponse, request.EndGetResponse)()
        .Select(r => r.WebResponseAsString());
    }

    /// <summary> simple GET method serializing the response body implicitly. </summary>
    /// <param name="uri"> uri to post the request to. </param>
    /// <param name="headerHandler"> action to handle header of the request. </param>
    /// <returns>response as text</returns>
    public static IObservable<string> GetJson(this Uri uri, Action<HttpWebRequest> headerHandler = null)
    {
      var request = EvleTo.Http.HttpHelper.GetJsonRequest(uri, "GET", false, headerHandler);
      return Observable.FromAsyncPattern<WebResponse>(request.BeginGetResponse, request.EndGetResponse)()
        .Select(r => r.WebResponseAsString());
    }

    /// <summary> 
    /// chained GET method performs a max 2 GET requests. 
    /// the first request is performed, the result of the first request is given to the resultHandler action. 
    /// then the chained GET request is performed after another. 
    /// the result of the chained GET request is then given to the resultHandler action as well. 
    /// after the second request has finished, or any error occured, allDone action is performed. 
    /// </summary>
    /// <param name="uri"> first uri to get. </param>
    /// <param name="chainUris"> chained uris to get afterwards. can be a maximum of one in order to work. </param>
    /// <param name="resultHandler"> reult handler to deliver the result text to. </param>
    /// <param name="errorHandler"> error handler to deliver any occuring error to. </param>
    /// <param name="allDone"> action to perform when the chained methods are done. </param>
    /// <param name="headerHandler"> action to handle header of the request. </param>
    public static void ChainedGet(this Uri uri, IEnumerable<Uri> chainUris, Action<string> resultHandler, Action<Exception> errorHandler, Action allDone, Action<HttpWebRequest> headerHandler = null)
    {
      // Each Get call below builds and starts its request while the chain is being assembled, so
      // Concat orders only how results are delivered, not when requests are sent.
      IObservable<string> observable = uri.Get(headerHandler);
      // An empty chainUris yields just the first request; a null chainUris throws before any
      // subscription is made.
      foreach (Uri u in chainUris)
      {
        observable = observable.Concat(u.Get(headerHandler));
      }

      // The subscription is neither returned nor disposed, so the caller cannot cancel it. The
      // first error stops the chain and invokes errorHandler instead of allDone.
      observable
        .Subscribe(resultHandler, errorHandler, allDone);
    }
    #endregion

    #region Put methods


    /// <summary> PUT HTTP method, performing a PUT request. </summary>
    /// <param name="uri"> uri to put the list to. </param>
    /// <param name="body"> body to write. </param>
    /// <param name="headerHandler"> action to handle header of the request. </param>
    /// <returns>response as text</returns>
    public static IObservable<string> Put(this Uri uri, string body, Action<HttpWebRequest> headerHandler = null)
    {
      var request = EvleTo.Http.HttpHelper.GetRequest(uri, "PUT", headerHandler);

      // PUT shares the body-writing path used by POST, including skipping the stream when the body
      // is empty.
      return PrepareBody(body, request);
    }

    /// <summary> PUT HTTP method, performing a PUT request. </summary>
    /// <param name="uri"> uri to put the list to. </param>
    /// <param name="headerHandler"> action to handle header of the request. </param>
    /// <returns>response as text</returns>
    public static IObservable<string> Put(this Uri uri, Action<HttpWebRequest> headerHandler = null)
    {
      return Put(uri, null, headerHandler);
    }

    /// <summary> PUT HTTP method, performing a PUT request serializing the body implicitly and deserializing the response implicitly. </summary>
    /// <param name="uri"> uri to put the list to. </param>
    /// <param name="body"> body to write. </param>
    /// <param name="headerHandler"> action to handle header of the request. </param>
    /// <returns>response as text</returns>
    public static IObservable<string> PutXml(this Uri uri, string body, Action<HttpWebRequest> headerHandler = null)
    {
      var request = EvleTo.Http.HttpHelper.GetXmlRequest(uri, "PUT", true, headerHandler);

      return PrepareBody(body, request);
    }

    /// <summary> PUT HTTP method, performing a PUT request serializing the body implicitly and deserializing the response implicitly. </summary>
    /// <param name="uri"> uri to put the list to. </param>
    /// <param name="body"> body to write. </param>
    /// <param name="headerHandler"> action to handle header of the request. </param>
    /// <returns>response as text</returns>
    public static IObservable<string> PutJson(this Uri uri, string body, Action<HttpWebRequest> headerHandler = null)
    {
      var request = EvleTo.Http.HttpHelper.GetJsonRequest(uri, "PUT", true, headerHandler);
      
      return PrepareBody(body, request);
    }
    #endregion

    #region Delete methods

    /// <summary> DELETE method deleting the resource at the given uri. </summary>
    /// <param name="uri"> uri to post the request to. </param>
    /// <param name="headerHandler"> action to handle header of the request. </param>
    /// <returns>response as text</returns>
    public static IObservable<string> Delete(this Uri uri, Action<HttpWebRequest> headerHandler = null)
    {
      var request = EvleTo.Http.HttpHelper.GetRequest(uri, "DELETE", headerHandler);
      // DELETE never writes a body and only reads the response text.
      return Observable.FromAsyncPattern<WebResponse>(request.BeginGetResponse, request.EndGetResponse)()
        .Select(r => r.WebResponseAsString());
    }
    #endregion
  }
}

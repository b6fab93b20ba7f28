/*
 * Tests the observable HTTP calls with xUnit: raw string calls from Rx.Http and typed calls from
 * Rx.TypeSafe, each against its own stub service. Each observable is awaited directly; awaiting an
 * IObservable yields its last value or rethrows its error. ChainedGet is adapted through
 * Helpers.Callback because it reports through handlers. The second region expects HTTP errors, a
 * failing link in a chain and deserializer failures to end the sequence with an exception.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reactive.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using EvleTo.Rx.Http;
using EvleTo.Rx.TypeSafe;
using Xunit;
using static EvleTo.Tests.Helpers;

namespace EvleTo.Tests
{
    public class RxTests
    {
        #region "jobs"

        [Fact]
        public async Task ObservablesCallTheService()
        {
            using (StartService(out var baseUri))
            {
                var uri = new Uri(baseUri, "raw");

                // The stub answers PUT and DELETE with an empty body and echoes what it holds for
                // GET and for POST.
                Assert.Equal("", await uri.PutXml("<a/>"));
                Assert.Equal("<a/>", await uri.GetXml());
                Assert.Equal("{}", await uri.PostJson("{}"));
                Assert.Equal("", await uri.Delete());
            }
        }

        [Fact]
        public async Task ChainedGetDeliversInOrderThenAllDone()
        {
            using (StartService(out var baseUri))
            {
                var uris = new[] { new Uri(baseUri, "1"), new Uri(baseUri, "2"), new Uri(baseUri, "3") };
                foreach (var uri in uris)
                    await uri.Put(uri.AbsolutePath);

                var results = new List<string>();
                // The chain starts at uris[0] and follows the array. Each body goes to
                // results.Add, and done is passed as the all-done handler that completes the task.
                await Callback((done, error) => uris[0].ChainedGet(new[] { uris[1], uris[2] }, results.Add, error, done));

                Assert.Equal(new[] { "/1", "/2", "/3" }, results);
            }
        }

        [Fact]
        public async Task TypedObservablesSerializeBodiesAndResults()
        {
            using (StartService(out var baseUri))
            {
                var uri = new Uri(baseUri, "item");

                await uri.PutJson(new Item { Name = "apple", Count = 3 });
                Assert.Equal(3, (await uri.GetJson<Item>()).Count);
                // The stub echoes the posted XML, so the deserialized result carries the posted
                // Name.
                Assert.Equal("pear", (await uri.PostXml<Item, Item>(new Item { Name = "pear" })).Name);
            }
        }
        #endregion

        #region "rules and error paths"

        [Fact]
        public async Task HttpErrorEndsTheSequence()
        {
            using (StartService(out var baseUri))
            {
                // An async lambda is used because awaiting the observable is what rethrows its
                // WebException.
                var error = await Assert.ThrowsAsync<WebException>(async () => await new Uri(baseUri, "missing").Get());
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
            }
        }

        [Fact]
        public async Task ChainedGetReportsAFailureInsteadOfAllDone()
        {
            using (StartService(out var baseUri))
            {
                var found = new Uri(baseUri, "found");
                await found.Put("x");

                // allDone completes the task, so only errorHandler lets the assertion pass.
                var results = new List<string>();
                await Assert.ThrowsAsync<WebException>(() => Callback((done, error) => found.ChainedGet(new[] { new Uri(baseUri, "missing") }, results.Add, error, done)));

                // The first resource's body is delivered before the second GET fails, so it stays
                // in the results.
                Assert.Equal(new[] { "x" }, results);
            }
        }

        [Fact]
        public async Task DeserializerFailureEndsTheSequence()
        {
            using (StartService(out var baseUri))
            {
                await baseUri.PutJson(new Item { Name = "apple" });
                // The body is stored as JSON but read as XML, so the XML deserializer fails and
                // the await rethrows its SerializationException.
                await Assert.ThrowsAsync<SerializationException>(async () => await baseUri.GetXml<Item>());
            }
        }
        #endregion
    }
}

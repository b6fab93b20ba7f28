/*
 * Tests the library with xUnit: Basic credential encoding, delegate chaining, callback-style HTTP
 * helpers and typed clients, XML and JSON serialization, persistence, AES and SecureData. HTTP
 * tests run against a Stubs.RestService started per test on a free loopback port, optionally with
 * required credentials. Helpers.Callback turns each result/error handler pair into a task, so a
 * reported failure surfaces as an exception at the await. The first region covers normal jobs. The
 * second covers rules and error paths: rejected credentials, HTTP status errors, exceptions thrown
 * by handlers, header precedence, replies where none is expected, type mismatches, missing files
 * and wrong passwords.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using EvleTo.Authentication;
using EvleTo.Http;
using EvleTo.Persistence;
using EvleTo.Security;
using EvleTo.Serialization;
using EvleTo.TypeSafe;
using Xunit;
using static EvleTo.Tests.Helpers;
using Credentials = EvleTo.TypeSafe.BasicAuthentication.ClientHelper;

namespace EvleTo.Tests
{
    public class EvleToTests
    {
        #region "jobs"

        [Fact]
        public void BasicCredentialsRoundTrip()
        {
            string userName, password;
            // The password holds a colon and a non-ASCII letter, so the expected values require
            // the decoder to split at the first colon only and to keep non-ASCII characters
            // intact.
            BasicAuthenticationHelper.Decode(BasicAuthenticationHelper.Encode("anna", "pä:55"), out userName, out password);

            Assert.Equal("anna", userName);
            Assert.Equal("pä:55", password);
        }

        [Fact]
        public void ChainRunsEveryActionInOrderAndSkipsANullFirst()
        {
            var calls = new List<string>();
            // A null first action is expected to be skipped, and the remaining actions to run in
            // argument order; the generic chain passes the same argument to each action.
            DelegateHelper.Chain(null, () => calls.Add("a"), () => calls.Add("b"))();
            DelegateHelper.Chain<int>(i => calls.Add("c" + i), i => calls.Add("d" + i))(1);

            Assert.Equal(new[] { "a", "b", "c1", "d1" }, calls);
        }

        [Fact]
        public async Task HttpHelperCallsTheService()
        {
            using (StartService(out var baseUri, "anna", "secret"))
            {
                var uri = new Uri(baseUri, "raw");
                // The service requires anna/secret, so every call below passes this handler to set
                // the Basic header on its request.
                Action<HttpWebRequest> auth = request => request.SetBasicAuthentication("anna", "secret");

                // The stub returns an empty body for PUT, so done receives an empty string.
                Assert.Equal("", await Callback<string>((done, error) => uri.PutJson("{\"a\":1}", done, error, auth)));
                Assert.Equal("{\"a\":1}", await Callback<string>((done, error) => uri.GetJson(done, error, auth)));
                // The stub stores a non-empty POST body and echoes it, so "<b/>" replaces the
                // earlier JSON at this path.
                Assert.Equal("<b/>", await Callback<string>((done, error) => uri.PostXml("<b/>", done, error, auth)));
                // A GET with no body reads back what the POST stored.
                Assert.Equal("<b/>", await Callback<string>((done, error) => uri.SendRequest(HttpHelper.Verbs.GET, null, HttpHelper.SerializationType.XML, done, error, null, auth)));
                // The DELETE reply is empty as well.
                Assert.Equal("", await Callback<string>((done, error) => uri.Delete(done, error, auth)));
            }
        }

        [Fact]
        public async Task TypedClientSerializesBodiesAndResults()
        {
            // This service has no user name, so it accepts requests without credentials.
            using (StartService(out var baseUri))
            {
                var uri = new Uri(baseUri, "item");
                var item = new Item { Name = "apple", Count = 3 };

                // The non-generic Callback serves calls whose result handler takes no value.
                await Callback((done, error) => uri.PutXml(item, done, error));
                Assert.Equal(3, (await Callback<Item>((done, error) => uri.GetXml<Item>(done, error))).Count);

                // The serializer and deserializer are passed explicitly here; because the stub
                // echoes the posted body, the result deserializes to the same item.
                var posted = await Callback<Item>((done, error) => uri.Post<Item, Item>(item, done, error, SerializationHelper.SerializeJson, SerializationHelper.DeserializeJson<Item>));
                Assert.Equal("apple", posted.Name);
            }
        }

        [Fact]
        public async Task TypedClientSendsCredentials()
        {
            using (StartService(out var baseUri, "anna", "secret"))
            {
                var uri = new Uri(baseUri, "item");

                // Credentials aliases the BasicAuthentication ClientHelper, whose calls take the
                // user name and password directly.
                await Callback((done, error) => Credentials.PutJson(uri, "anna", "secret", new Item { Name = "pear" }, done, error));
                var item = await Callback<Item>((done, error) => Credentials.GetJson<Item>(uri, "anna", "secret", done, error));

                Assert.Equal("pear", item.Name);
            }
        }

        [Fact]
        public void SerializationRoundTripsXmlAndJson()
        {
            var item = new Item { Name = "plum", Count = 2 };
            Assert.Equal("plum", item.SerializeXml().DeserializeXml<Item>().Name);
            Assert.Equal("plum", item.SerializeJson().DeserializeJson<Item>().Name);

            using (var stream = new MemoryStream())
            {
                item.SerializeAsJSonToStream(stream);
                // Serializing leaves the stream positioned at its end, so it is rewound before
                // reading.
                stream.Position = 0;
                Assert.Equal(2, SerializationHelper.DeserializeFromJSonStream<Item>(stream).Count);
            }
        }

        [Fact]
        public void PersistenceSavesAndLoads()
        {
            // A fresh name per run keeps files from earlier runs out of the way. The same path is
            // saved three times, and each load expects the latest content, so a save replaces what
            // was there.
            var path = Guid.NewGuid() + ".item";
            new Item { Name = "fig" }.SaveAsXml(path);
            Assert.Equal("fig", PersistenceHelper.LoadAsXml<Item>(path).Name);

            new Item { Name = "kiwi" }.SaveAsJson(path);
            Assert.Equal("kiwi", PersistenceHelper.LoadAsJson<Item>(path).Name);

            "text".Save(path, (stream, text) => stream.Write(Encoding.UTF8.GetBytes(text)));
            Assert.Equal("text", PersistenceHelper.Load(path, stream => new StreamReader(stream).ReadToEnd()));
        }

        [Fact]
        public void AesDecryptsWhatItEncrypts()
        {
            var cipher = AES.Encrypt("plain text", "password", "salt value");

            // This only shows that the cipher text differs from the plain text.
            Assert.NotEqual("plain text", cipher);
            Assert.Equal("plain text", AES.Decrypt(cipher, "password", "salt value"));
        }

        [Fact]
        public void SecureDataEncryptsItsData()
        {
            var secure = new SecureData<Item> { Password = "password", Salt = "salt value" };
            secure.Data = new Item { Name = "lime" };
            // Data was set while Password and Salt were present, and GetData with the same values
            // is expected to return it.
            Assert.Equal("lime", secure.GetData("password", "salt value").Name);

            secure.SetData(new Item { Name = "date" }, "password", "salt value");
            // The Data getter is expected to return what SetData encrypted with the same password
            // and salt.
            Assert.Equal("date", secure.Data.Name);
        }
        #endregion

        #region "rules and error paths"

        [Theory]
        [InlineData("not base64!")]
        [InlineData("YWJj")]
        public void DecodeRejectsBadCredentials(string credentials)
        {
            string userName, password;
            // The first input is not Base64 at all; the second is well-formed Base64 that the
            // decoder still rejects. Both are expected to fail with ArgumentNullException, the
            // only exception the stub's Authorized method catches.
            Assert.Throws<ArgumentNullException>(() => BasicAuthenticationHelper.Decode(credentials, out userName, out password));
        }

        [Fact]
        public async Task HttpErrorsReachErrorHandler()
        {
            using (StartService(out var baseUri))
            {
                var missing = new Uri(baseUri, "missing");
                // A 404 reaches the error handler as a WebException whose Response carries the
                // status.
                var status = await Assert.ThrowsAsync<WebException>(() => Callback<string>((done, error) => missing.Get(done, error)));
                Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)status.Response).StatusCode);

                var thrown = new InvalidOperationException("handler failed");
                // An exception thrown inside the result handler is expected to reach the error
                // handler as the very same instance, which Assert.Same checks.
                var caught = await Assert.ThrowsAsync<InvalidOperationException>(() => Callback<string>((done, error) => baseUri.Post("x", result => throw thrown, error)));
                Assert.Same(thrown, caught);
            }

            // FreePort releases its port at once, so nothing is expected to listen there and the
            // connection fails with a WebException.
            var refused = new Uri(string.Format("http://127.0.0.1:{0}/", FreePort()));
            await Assert.ThrowsAsync<WebException>(() => Callback<string>((done, error) => refused.Get(done, error)));
        }

        [Fact]
        public void GetRequestSetsTypesOverHeaderHandlerAndLeavesNullAlone()
        {
            var uri = new Uri("http://127.0.0.1/");
            Action<HttpWebRequest> headerHandler = request =>
            {
                request.ContentType = "text/plain";
                request.Accept = "text/plain";
            };

            var both = uri.GetRequest(HttpHelper.Verbs.PUT, HttpHelper.SerializationType.JSON, HttpHelper.SerializationType.XML, headerHandler);
            // When serialization types are given, they are expected to override what the header
            // handler set, so the type strings must be applied after the handler runs.
            Assert.Equal(HttpHelper.SerializationType.JSON, both.ContentType);
            Assert.Equal(HttpHelper.SerializationType.XML, both.Accept);

            var none = uri.GetRequest(HttpHelper.Verbs.GET, null, null, headerHandler);
            // Null types leave the handler's values in place.
            Assert.Equal("text/plain", none.ContentType);
            Assert.Equal("text/plain", none.Accept);
        }

        [Fact]
        public async Task NonEmptyReplyToACallWithoutResultIsAnError()
        {
            using (StartService(out var baseUri))
            {
                // PostXml gets only an error handler, but the stub echoes the non-empty XML body.
                // A call without a result handler is expected to treat that reply as an error
                // whose message starts as asserted; done is never used.
                var error = await Assert.ThrowsAsync<Exception>(() => Callback<bool>((done, fail) => baseUri.PostXml(new Item(), fail)));
                Assert.StartsWith("Invalid result from service", error.Message);
            }
        }

        [Fact]
        public async Task CredentialsAreCheckedAndRequired()
        {
            using (StartService(out var baseUri, "anna", "secret"))
            {
                var refused = await Assert.ThrowsAsync<WebException>(() => Callback<Item>((done, error) => Credentials.GetXml<Item>(baseUri, "anna", "wrong", done, error)));
                // The wrong password makes the stub answer 401, which arrives as a WebException.
                Assert.Equal(HttpStatusCode.Unauthorized, ((HttpWebResponse)refused.Response).StatusCode);

                // An empty user name is expected to throw ArgumentException at once, before any
                // request is sent.
                Assert.Throws<ArgumentException>(() => Credentials.Delete(baseUri, "", "secret"));
            }
        }

        [Fact]
        public void DeserializingAnotherRootTypeThrows()
        {
            // XML whose root is a string does not deserialize as Item. ThrowsAny accepts any
            // exception type, since the exact one is not pinned down.
            Assert.ThrowsAny<Exception>(() => "text".SerializeXml().DeserializeXml<Item>());
        }

        [Fact]
        public void LoadingAPathNeverSavedThrows()
        {
            // Loading a path that was never saved is expected to fail inside isolated storage.
            Assert.Throws<IsolatedStorageException>(() => PersistenceHelper.LoadAsXml<Item>(Guid.NewGuid() + ".missing"));
        }

        [Fact]
        public void AesWithAnotherPasswordFails()
        {
            var cipher = AES.Encrypt("plain text", "password", "salt value");
            // ThrowsAny also allows exception types derived from CryptographicException.
            Assert.ThrowsAny<CryptographicException>(() => AES.Decrypt(cipher, "other password", "salt value"));
        }

        [Fact]
        public void SecureDataSerializesOnlyCipherData()
        {
            var secure = new SecureData<Item> { Password = "password", Salt = "salt value" };
            secure.Data = new Item { Name = "lime" };
            var xml = secure.SerializeXml();

            // The XML must hold the cipher text but neither the password, the salt nor the plain
            // Name, and a round trip must keep CipherData unchanged.
            Assert.Contains(secure.CipherData, xml);
            Assert.DoesNotContain("password", xml);
            Assert.DoesNotContain("salt value", xml);
            Assert.DoesNotContain("lime", xml);
            Assert.Equal(secure.CipherData, xml.DeserializeXml<SecureData<Item>>().CipherData);
        }
        #endregion
    }
}

using System;
using System.Reactive.Linq;
using System.Runtime.Serialization;
using System.Threading;
using EvleTo.Http;
using EvleTo.Persistence;
using EvleTo.Rx.TypeSafe;
using EvleTo.Security;
using EvleTo.TypeSafe.BasicAuthentication;

namespace Example
{
    [DataContract]
    public class Item
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Count { get; set; }

        public override string ToString()
        {
            return string.Format("{0} x {1}", Name, Count);
        }
    }

    public static class Program
    {
        const string UserName = "user";
        const string Password = "secret";

        public static void Main(string[] args)
        {
            var port = args.Length > 0 ? args[0] : "8765";
            var baseUri = string.Format("http://127.0.0.1:{0}/", port);
            var uri = new Uri(baseUri + "items/1");
            var item = new Item { Name = "apple", Count = 3 };

            // The service lives only inside this using block and requires exactly these
            // credentials, so every HTTP step must stay within it.
            using (new Stubs.RestService(baseUri, UserName, Password))
            {
                Step("PUT as JSON", print => uri.PutJson(UserName, Password, item, () => print("stored " + item), ex => print(ex.Message)));
                Step("GET as JSON", print => uri.GetJson<Item>(UserName, Password, result => print(result.ToString()), ex => print(ex.Message)));

                // Rx Wait blocks for the sequence's last value and rethrows its error, so a failed
                // GET would end the program here.
                var observed = uri.GetJson<Item>(request => request.SetBasicAuthentication(UserName, Password)).Wait();
                Console.WriteLine("GET as observable: " + observed);

                // The service answers 401 to the wrong password, so the error handler prints the
                // exception's message.
                Step("GET with a wrong password", print => uri.GetJson<Item>(UserName, "wrong", result => print(result.ToString()), ex => print(ex.Message)));
                Step("DELETE", print => uri.Delete(UserName, Password, () => print("deleted"), ex => print(ex.Message)));
                // The resource is gone after the DELETE, so the service answers 404 and the error
                // handler reports it.
                Step("GET after DELETE", print => uri.GetJson<Item>(UserName, Password, result => print(result.ToString()), ex => print(ex.Message)));
            }

            var secure = new SecureData<Item> { Password = "pass phrase", Salt = "salt value" };
            secure.Data = item;
            secure.SaveAsXml("item.xml");
            var loaded = PersistenceHelper.LoadAsXml<SecureData<Item>>("item.xml");
            Console.WriteLine("Saved encrypted: " + loaded.CipherData);
            // GetData is given the same pass phrase and salt used for encryption; the tests expect
            // the serialized XML to carry only CipherData.
            Console.WriteLine("Loaded and decrypted: " + loaded.GetData("pass phrase", "salt value"));
        }

        /// <summary>
        /// Starts a call that reports through callbacks, and waits until one of them prints.
        /// </summary>
        static void Step(string name, Action<Action<string>> call)
        {
            using (var done = new ManualResetEventSlim())
            {
                call(text =>
                {
                    Console.WriteLine(name + ": " + text);
                    done.Set();
                });
                // This blocks until a handler has printed; if neither handler runs, it waits
                // forever.
                done.Wait();
            }
        }
    }
}

using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization;
using System.Threading.Tasks;

namespace EvleTo.Tests
{
    [DataContract]
    public class Item
    {
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public int Count { get; set; }
    }

    public static class Helpers
    {
        /// <summary>
        /// Starts the stand-in back end on 127.0.0.1 at a free port.
        /// </summary>
        public static Stubs.RestService StartService(out Uri baseUri, string userName = null, string password = null)
        {
            baseUri = new Uri(string.Format("http://127.0.0.1:{0}/", FreePort()));
            return new Stubs.RestService(baseUri.ToString(), userName, password);
        }

        public static int FreePort()
        {
            // Port 0 lets the OS choose a port. The listener is stopped before returning, so the
            // port is free but not reserved, and another process could take it first.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Turns a call that reports through a result handler and an error handler into a task.
        /// </summary>
        public static Task<T> Callback<T>(Action<Action<T>, Action<Exception>> call)
        {
            // Continuations run asynchronously, so awaiting test code does not run inline on the
            // thread that invokes a handler.
            var source = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            // TrySet means a second handler call, or a call after the timeout, is ignored instead
            // of throwing.
            call(result => source.TrySetResult(result), error => source.TrySetException(error));
            // If neither handler runs within 20 seconds, the task fails with a TimeoutException.
            return source.Task.WaitAsync(TimeSpan.FromSeconds(20));
        }

        public static Task Callback(Action<Action, Action<Exception>> call)
        {
            // The done handler carries no value, so true stands in as the bool result.
            return Callback<bool>((done, error) => call(() => done(true), error));
        }
    }
}

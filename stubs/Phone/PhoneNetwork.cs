// Stand-in for the phone's network going away: while the Connectivity stand-in reports no Internet,
// every HTTP request of the process goes through this default proxy, at a local port where nothing
// listens, and fails as a request on a phone without network does.
using System;
using System.Net;
using System.Net.Http;
using Xamarin.Essentials;

namespace Stubs.Phone
{
    public class PhoneNetwork : IWebProxy
    {
        private static readonly Uri Nowhere = new Uri("http://127.0.0.1:9");

        public ICredentials Credentials { get; set; }

        public Uri GetProxy(Uri destination) => Nowhere;

        public bool IsBypassed(Uri host) => Connectivity.NetworkAccess == NetworkAccess.Internet;

        /// <summary>Makes the proxy every HTTP client's default, before any request is sent.</summary>
        public static void Install() => HttpClient.DefaultProxy = new PhoneNetwork();
    }
}

/*
 * An IWebProxy that sends every request through one fixed proxy address.
 */
using System;
using System.Net;

namespace DravaRo.Client.Helpers
{
    public class Proxy : IWebProxy
    {
        private readonly Uri proxyUri;

        public Proxy(Uri proxyUri)
        {
            this.proxyUri = proxyUri;
        }

        public ICredentials Credentials { get; set; }

        /// <summary>
        /// Ignores destination and always returns the proxy given to the constructor.
        /// </summary>
        public Uri GetProxy(Uri destination)
        {
            return proxyUri;
        }

        /// <summary>
        /// Never bypasses, so no host is reached directly.
        /// </summary>
        public bool IsBypassed(Uri host)
        {
            return false;
        }
    }
}

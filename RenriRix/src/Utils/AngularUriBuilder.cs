using System;

namespace RenriRix.Utils
{
    /// <summary>
    /// Builds the address of a hash-routed page, such as "https://host/#/connect/": the part
    /// before '#' is made a full URI, the route from '#' on is kept as written, where UriBuilder
    /// would escape it.
    /// </summary>
    public class AngularUriBuilder
    {
        private readonly UriBuilder baseUri;
        private readonly string route;

        public AngularUriBuilder(string url)
        {
            int hash = url.IndexOf('#');
            route = hash < 0 ? string.Empty : url.Substring(hash);
            baseUri = new UriBuilder(hash < 0 ? url : url.Substring(0, hash));
        }

        public override string ToString()
        {
            return baseUri.Uri.AbsoluteUri + route;
        }
    }
}

using System;
using System.Collections.Generic;

namespace GarroVik
{
    public static class DomainExtension
    {
        /// <summary>
        /// The address with its host replaced by the one the domain service gave for it
        /// (AirSetting.Domains, host to host); an address whose host is not listed, or that is
        /// no absolute address, comes back unchanged.
        /// </summary>
        public static string CheckDomain(this string url)
        {
            Uri uri;
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return url;
            }
            foreach (KeyValuePair<string, string> domain in AirSetting.Domains)
            {
                if (string.Equals(uri.Host, domain.Key, StringComparison.OrdinalIgnoreCase) && Uri.CheckHostName(domain.Value) != UriHostNameType.Unknown)
                {
                    UriBuilder builder = new UriBuilder(uri) { Host = domain.Value };
                    return builder.Uri.AbsoluteUri;
                }
            }
            return url;
        }
    }
}

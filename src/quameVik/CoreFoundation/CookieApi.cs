using Foundation;
using System;
using System.Collections.Generic;

namespace quameVik.CoreFoundation
{
    /// <summary>
    /// Static helpers over the process-wide NSHttpCookieStorage. Cookies are matched to a URL by
    /// substring: a cookie belongs to the URL when the URL text contains the cookie's domain.
    /// </summary>
    public class CookieApi
    {
        public static string WelmeroRootUrl = "https://www.app-portal.example";
        /// <summary>
        /// Gets the welmero root URL.
        /// </summary>
        /// <returns>The welmero root URL.</returns>
        public static string GetWelmeroRootUrl()
        {
            // Rewrites the shared static field on every call, so WelmeroRootUrl always reflects
            // the language current at the last call, not at startup.
            if (Folder.LangType == LanguageType.en_US)
            {
                WelmeroRootUrl = "https://en.app-portal.example";
            }
            else
            {
                WelmeroRootUrl = "https://www.app-portal.example";
            }
            return WelmeroRootUrl;
        }

        /// <summary>
        /// Gets the cookie.
        /// </summary>
        /// <returns>The cookie.</returns>
        /// <param name="lbszCookieName">LBSZ cookie name.</param>
        public static string GetCookie(string lbszCookieName)
        {
            return GetCookie(GetWelmeroRootUrl(), lbszCookieName);
        }

        /// <summary>
        /// Gets the cookie.
        /// </summary>
        /// <returns>The cookie.</returns>
        /// <param name="lpszUrlName">Lpsz URL name.</param>
        /// <param name="lbszCookieName">Lb sz cookie name.</param>
        public static string GetCookie(string lpszUrlName, string lbszCookieName)
        {
            string value = string.Empty;

            foreach (var item in NSHttpCookieStorage.SharedStorage.Cookies)
            {
                // When several cookies share the name and match the URL, the last one enumerated
                // wins; an unmatched name yields an empty string, never null.
                if (item.Name == lbszCookieName && lpszUrlName.Contains(item.Domain))
                {
                    value = item.Value;
                }
            }
            return value;
        }

        public static Dictionary<string, string> GetCookieByUrl(string lpszUrlName)
        {
            var cookieDic = new Dictionary<string, string>();

            foreach (var item in NSHttpCookieStorage.SharedStorage.Cookies)
            {
                if (lpszUrlName.Contains(item.Domain))
                {
                    // Duplicate names across matching domains overwrite each other, keeping the
                    // last enumerated value.
                    cookieDic[item.Name] = item.Value;
                }
            }

            return cookieDic;
        }

        /// <summary>
        /// Clears the cookie.
        /// </summary>
        /// <returns><c>true</c>, if cookie was cleared, <c>false</c> otherwise.</returns>
        /// <param name="strName">String name.</param>
        public static bool ClearCookie(string strName)
        {
            return ClearCookie(GetWelmeroRootUrl(), strName);
        }

        /// <summary>
        /// Sets the cookie.
        /// </summary>
        /// <returns><c>true</c>, if cookie was set, <c>false</c> otherwise.</returns>
        /// <param name="strName">String name.</param>
        /// <param name="strValue">String value.</param>
        /// <param name="dtExpires">Dt expires.</param>
        public static bool SetCookie(string strName, string strValue, DateTime dtExpires)
        {
            return SetCookie(GetWelmeroRootUrl(), strName, strValue, dtExpires);
        }
        /// <summary>
        /// Clears the cookie.
        /// </summary>
        /// <returns><c>true</c>, if cookie was cleared, <c>false</c> otherwise.</returns>
        /// <param name="strUrl">String URL.</param>
        /// <param name="strName">String name.</param>
        public static bool ClearCookie(string strUrl, string strName)
        {
            foreach (var item in NSHttpCookieStorage.SharedStorage.Cookies)
            {
                // Deletes every cookie with this name whose domain occurs in the URL, including
                // those set for parent domains.
                if (item.Name == strName && strUrl.Contains(item.Domain))
                {
                    NSHttpCookieStorage.SharedStorage.DeleteCookie(item);
                }
            }
            // Returns true whether or not any cookie matched.
            return true;
        }

        /// <summary>
        /// Sets the cookie.
        /// </summary>
        /// <returns><c>true</c>, if cookie was set, <c>false</c> otherwise.</returns>
        /// <param name="strUrl">String URL.</param>
        /// <param name="strName">String name.</param>
        /// <param name="strValue">String value.</param>
        /// <param name="dtExpires">Dt expires.</param>
        public static bool SetCookie(string strUrl, string strName, string strValue, DateTime dtExpires)
        {
            bool resule = false;

            if (!strUrl.StartsWith("http"))
            {
                strUrl = "http://" + strUrl;
            }
            if (!strUrl.EndsWith("/"))
            {
                strUrl += "/";
            };

            // Only the host of the URL is used as the cookie domain, with path "/"; any path in
            // strUrl is dropped. The expiry is set as the cookie's own property, in universal time.
            NSHttpCookieStorage.SharedStorage.SetCookie(new NSHttpCookie(new System.Net.Cookie(strName, strValue, "/", new Uri(strUrl).Host) { Expires = dtExpires.ToUniversalTime() }));
            return true;
        }
    }
}

/*
 * Holds a URL pattern as host, path, base URL and origin text and decides whether a resource
 * string names it.
 */
namespace FormulaEngine
{
    using System;

    internal sealed class UrlPattern
    {
        // Fields
        public string Path;
        public string Host;
        public string BaseUrl;
        public string Origin;

        // Methods
        public UrlPattern()
        {
            this.Path = "";
            this.Host = "";
            this.BaseUrl = "";
            this.Origin = "";
        }

        public UrlPattern(string pattern)
        {
            this.Path = pattern;
            this.Host = "";
            this.BaseUrl = "";
            this.Origin = pattern;
        }

        public UrlPattern(string host, string path, string baseUrl, string origin)
        {
            this.Path = path;
            this.Host = host;
            this.BaseUrl = baseUrl;
            this.Origin = origin;
        }

        /// <summary>
        /// Joins BaseUrl and Path, adding a slash only when BaseUrl is non-empty and lacks a
        /// trailing one: "/app" with "x" gives "/app/x", "/app/" gives the same, and an empty base
        /// returns Path unchanged.
        /// </summary>
        public string BuildFullPath()
        {
            string path = this.Path;
            if (this.BaseUrl.Length > 0 && !this.BaseUrl.EndsWith("/"))
            {
                path = "/" + path;
            }
            path = this.BaseUrl + path;
            return path;
        }

        /// <summary>
        /// True when resource equals Origin, Path or the joined full path, ignoring case; Host
        /// takes no part. The one-argument constructor puts the pattern in both Path and Origin.
        /// </summary>
        public bool Matches(string resource)
        {
            bool flag = (TextHelper.EqualsIgnoreCase(this.Origin, resource) || TextHelper.EqualsIgnoreCase(this.Path, resource)) || TextHelper.EqualsIgnoreCase(resource, this.BuildFullPath());
            return flag;
        }
    }
}

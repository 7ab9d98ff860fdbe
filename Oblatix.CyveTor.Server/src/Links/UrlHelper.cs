using System;
using Oblatix.CyveTor.Server.Web;

namespace Oblatix.CyveTor.Server.Links
{
    public class UrlHelper
    {
        private readonly IWebRequest _request;

        public UrlHelper(IWebRequest request)
        {
            _request = request;
        }

        /// <summary>
        /// The address resolved against the request's address; an absolute one stays as it is.
        /// </summary>
        public string GetAbsoluteUrl(string url) => new Uri(_request.Url, url).ToString();
    }
}

/*
 * Version plus download URLs for one request. The single-URL constructor wraps its URL in a
 * one-element array.
 */
namespace ObvoFen
{
    public struct RequestDetails
    {
        public string version;
        public string[] downloadUrls;

        public RequestDetails(string _version, string _url)
        {
            version = _version;
            downloadUrls = new string[] { _url };
        }

        public RequestDetails(string _version, string[] _urls)
        {
            version = _version;
            downloadUrls = _urls;
        }
    }

}

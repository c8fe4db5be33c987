// Stand-in for BestHTTP's HTTPResponse (Asset Store HTTP client, absent here): the status and body of a response that came.
using System.Text;

namespace BestHTTP
{
    public sealed class HTTPResponse
    {
        string text;

        internal HTTPResponse(int statusCode, byte[] data)
        {
            StatusCode = statusCode;
            Data = data ?? new byte[0];
        }

        public int StatusCode { get; private set; }
        public byte[] Data { get; private set; }
        public bool IsSuccess { get { return StatusCode >= 200 && StatusCode < 300; } }

        // The body decoded as UTF-8.
        public string DataAsText
        {
            get
            {
                if (text == null) text = Encoding.UTF8.GetString(Data);
                return text;
            }
        }
    }
}

// Stand-in for the BestHTTP client library's response: status, body text and, when streaming, the body's fragments.
using System.Collections.Generic;
using System.Text;

namespace BestHTTP
{
    public class HTTPResponse
    {
        internal readonly object sync = new object();
        List<byte[]> fragments = new List<byte[]>();
        internal bool deliverQueued;
        internal bool streamDone;
        internal bool finalDelivered;

        public int StatusCode { get; internal set; }
        public bool IsSuccess { get { return StatusCode >= 200 && StatusCode < 300; } }
        public bool IsStreamingFinished { get; internal set; }
        public byte[] Data { get; internal set; }

        /// <summary>The body as UTF-8 text (null for a streamed body).</summary>
        public string DataAsText
        {
            get
            {
                if (Data == null)
                    return null;
                string text = Encoding.UTF8.GetString(Data);
                return text.Length > 0 && text[0] == '\uFEFF' ? text.Substring(1) : text;
            }
        }

        /// <summary>The fragments received since the last call, or null when there are none.</summary>
        public List<byte[]> GetStreamedFragments()
        {
            lock (sync)
            {
                if (fragments.Count == 0)
                    return null;
                List<byte[]> taken = fragments;
                fragments = new List<byte[]>();
                return taken;
            }
        }

        internal void AddFragment(byte[] data)
        {
            lock (sync)
                fragments.Add(data);
        }
    }
}

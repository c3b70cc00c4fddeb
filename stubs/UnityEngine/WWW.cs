// Stand-in for Unity's UnityEngine.WWW: file:// URLs and local paths are read for real (at once);
// any other URL ends with an error, as there is no network here.
using System;
using System.IO;
using System.Text;

namespace UnityEngine
{
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly string m_Url;
        readonly byte[] m_Bytes = new byte[0];
        readonly string m_Error;

        public WWW(string url)
        {
            m_Url = url;
            string path;
            if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                path = new Uri(url).LocalPath;
            else if (url.Contains("://"))
            {
                m_Error = "Cannot resolve destination host";
                return;
            }
            else
                path = url;
            if (File.Exists(path)) m_Bytes = File.ReadAllBytes(path);
            else m_Error = "Couldn't open file " + path;
        }

        public string url { get { return m_Url; } }

        public bool isDone { get { return true; } }

        public override bool keepWaiting { get { return !isDone; } }

        /// <summary>Null when the load succeeded.</summary>
        public string error { get { return m_Error; } }

        public byte[] bytes { get { return m_Bytes; } }

        public string text
        {
            get
            {
                string s = Encoding.UTF8.GetString(m_Bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        /// <summary>
        /// A texture of the PNG's size (its pixels are not decoded); Unity's 8x8 error texture
        /// when the bytes are no PNG.
        /// </summary>
        public Texture2D textureNonReadable
        {
            get
            {
                byte[] b = m_Bytes;
                bool png = b.Length >= 24 && b[0] == 137 && b[1] == 80 && b[2] == 78 && b[3] == 71;
                if (!png) return new Texture2D(8, 8);
                return new Texture2D(BigEndian(b, 16), BigEndian(b, 20));
            }
        }

        static int BigEndian(byte[] b, int offset)
        {
            return (b[offset] << 24) | (b[offset + 1] << 16) | (b[offset + 2] << 8) | b[offset + 3];
        }

        public void Dispose() { }
    }
}

// Stand-in for UnityEngine's WWWForm, the obsolete WWW and JsonUtility (not Unity): forms become a
// urlencoded or multipart/form-data body, WWW runs on UnityWebRequest, JSON goes to Newtonsoft.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class WWWForm
    {
        private readonly List<(string name, string value, byte[] bytes, string file, string mime)> m_fields = new List<(string, string, byte[], string, string)>();

        public void AddField(string fieldName, string value) => m_fields.Add((fieldName, value, null, null, null));

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null) =>
            m_fields.Add((fieldName, null, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));

        internal byte[] Data(out string contentType)
        {
            if (m_fields.All(f => f.bytes == null))
            {
                contentType = "application/x-www-form-urlencoded";
                return Encoding.UTF8.GetBytes(string.Join("&", m_fields.Select(f => WebUtility.UrlEncode(f.name) + "=" + WebUtility.UrlEncode(f.value))));
            }
            string boundary = Guid.NewGuid().ToString("N");
            contentType = "multipart/form-data; boundary=" + boundary;
            var body = new MemoryStream();
            void Write(string s) => body.Write(Encoding.UTF8.GetBytes(s));
            foreach (var f in m_fields)
            {
                Write($"--{boundary}\r\nContent-Disposition: form-data; name=\"{f.name}\"");
                if (f.bytes == null)
                {
                    Write($"\r\nContent-Type: text/plain; charset=utf-8\r\n\r\n{f.value}\r\n");
                    continue;
                }
                Write($"; filename=\"{f.file}\"\r\nContent-Type: {f.mime}\r\n\r\n");
                body.Write(f.bytes);
                Write("\r\n");
            }
            Write($"--{boundary}--\r\n");
            return body.ToArray();
        }
    }

    public class WWW : CustomYieldInstruction
    {
        private readonly UnityWebRequest m_request;

        public WWW(string url)
        {
            m_request = UnityWebRequest.Get(url);
            m_request.SendWebRequest();
        }

        public override bool keepWaiting => !isDone;
        public bool isDone => m_request.isDone;
        public string error => m_request.error;
        public byte[] bytes => m_request.downloadHandler.data;
        public string text => m_request.downloadHandler.text;

        public Texture2D texture
        {
            get
            {
                var t = new Texture2D(2, 2);
                t.LoadImage(bytes);
                return t;
            }
        }
    }

    public static class JsonUtility
    {
        /// <summary>
        /// Newtonsoft also fills public properties and dictionaries, which Unity's JsonUtility
        /// skips because it reads only the fields its serializer handles.
        /// </summary>
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json);
    }
}

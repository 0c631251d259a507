// Stand-in for the Unity engine: UnityEngine.Networking (UnityWebRequest, its async operation, DownloadHandler) and
// UnityEngine.WWW / WWWForm. Real HTTP through one shared HttpClient (which honours HTTP_PROXY), file:// from disk.
// A request runs on a task; isDone turns true on the main thread once that task has finished.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        internal volatile byte[] m_Data;
        public byte[] data => m_Data;
        public string text => m_Data != null && m_Data.Length > 0 ? Encoding.UTF8.GetString(m_Data) : "";
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
        public override bool isDone => webRequest.isDone;
        public override float progress => webRequest.downloadProgress;
    }

    public class UnityWebRequest : IDisposable
    {
        public const string kHttpVerbGET = "GET", kHttpVerbPOST = "POST";

        static readonly HttpClient s_Client = new HttpClient(new HttpClientHandler { UseProxy = true }) { Timeout = Timeout.InfiniteTimeSpan };
        // Sent requests not yet seen done keep the player stepping frames.
        static readonly List<UnityWebRequest> s_Sent = new List<UnityWebRequest>();
        static UnityWebRequest() => Frame.PendingSources.Add(() => { s_Sent.RemoveAll(r => r.isDone); return s_Sent.Count > 0; });

        byte[] m_Body;
        string m_ContentType;
        readonly CancellationTokenSource m_Cancel = new CancellationTokenSource();
        Task m_Task;
        volatile int m_Sent, m_Received, m_Length = -1;
        long m_Code;
        string m_Reason, m_Error;
        bool m_NetworkError;

        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }

        public string url { get; set; }
        public string method { get; set; } = kHttpVerbGET;
        public DownloadHandler downloadHandler { get; set; }

        public static UnityWebRequest Get(string uri) => new UnityWebRequest(uri, kHttpVerbGET) { downloadHandler = new DownloadHandlerBuffer() };

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST) { downloadHandler = new DownloadHandlerBuffer() };
            r.m_Body = formData.data;
            r.m_ContentType = formData.headers["Content-Type"];
            return r;
        }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            foreach (var kv in formFields) form.AddField(kv.Key, kv.Value);
            return Post(uri, form);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_Task != null) throw new InvalidOperationException("UnityWebRequest has already been sent; its state cannot be changed");
            var op = new UnityWebRequestAsyncOperation { webRequest = this };
            m_Task = Task.Run(Run);
            s_Sent.Add(this);
            return op;
        }

        public bool isDone => m_Task != null && m_Task.IsCompleted;
        public bool isNetworkError => isDone && m_NetworkError;
        public bool isHttpError => isDone && !m_NetworkError && m_Code >= 400;
        public string error => !isDone ? null : m_NetworkError ? m_Error : m_Code >= 400 ? "HTTP/1.1 " + m_Code + " " + m_Reason : null;
        public long responseCode => isDone ? m_Code : -1;
        internal string reasonPhrase => m_Reason;
        public float uploadProgress => isDone ? 1f : m_Task == null ? 0f : m_Body == null || m_Body.Length == 0 ? 1f : (float)m_Sent / m_Body.Length;
        public float downloadProgress => isDone ? 1f : m_Length > 0 ? (float)m_Received / m_Length : 0f;

        public void Dispose() { if (m_Task != null && !m_Task.IsCompleted) m_Cancel.Cancel(); }

        // Local files load at once in Unity; WWW waits for them.
        internal void WaitForFile() { if (m_Task != null && url.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) m_Task.Wait(); }

        async Task Run()
        {
            try
            {
                if (url.StartsWith("file://", StringComparison.OrdinalIgnoreCase))
                {
                    byte[] bytes = File.ReadAllBytes(Uri.UnescapeDataString(url.Substring(7)));
                    m_Length = m_Received = bytes.Length;
                    if (downloadHandler != null) downloadHandler.m_Data = bytes;
                    return;
                }
                var msg = new HttpRequestMessage(new HttpMethod(method), url);
                if (m_Body != null)
                {
                    msg.Content = new BodyContent(this, m_Body);
                    if (m_ContentType != null) msg.Content.Headers.TryAddWithoutValidation("Content-Type", m_ContentType);
                }
                using var resp = await s_Client.SendAsync(msg, HttpCompletionOption.ResponseHeadersRead, m_Cancel.Token);
                m_Code = (long)resp.StatusCode;
                m_Reason = resp.ReasonPhrase;
                m_Length = (int)(resp.Content.Headers.ContentLength ?? -1);
                var body = new MemoryStream();
                using (var s = await resp.Content.ReadAsStreamAsync(m_Cancel.Token))
                {
                    var buf = new byte[65536];
                    int n;
                    while ((n = await s.ReadAsync(buf, 0, buf.Length, m_Cancel.Token)) > 0) { body.Write(buf, 0, n); m_Received += n; }
                }
                if (downloadHandler != null) downloadHandler.m_Data = body.ToArray();
            }
            catch (Exception e)
            {
                m_NetworkError = true;
                m_Code = 0;
                m_Error = e is OperationCanceledException ? "Request aborted"
                    : e is HttpRequestException he && he.HttpRequestError == HttpRequestError.NameResolutionError ? "Cannot resolve destination host"
                    : "Cannot connect to destination host";
                if (downloadHandler != null && downloadHandler.m_Data == null) downloadHandler.m_Data = new byte[0];
            }
        }

        sealed class BodyContent : HttpContent
        {
            readonly UnityWebRequest m_Request;
            readonly byte[] m_Bytes;
            public BodyContent(UnityWebRequest request, byte[] bytes) { m_Request = request; m_Bytes = bytes; }

            protected override async Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                for (int off = 0; off < m_Bytes.Length; off += 65536)
                {
                    int n = Math.Min(65536, m_Bytes.Length - off);
                    await stream.WriteAsync(m_Bytes, off, n);
                    m_Request.m_Sent = off + n;
                }
            }

            protected override bool TryComputeLength(out long length) { length = m_Bytes.Length; return true; }
        }
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    // Form fields: url-encoded, or multipart/form-data once binary data is added (Unity's layout).
    public class WWWForm
    {
        readonly List<string> m_Names = new List<string>(), m_Files = new List<string>(), m_Types = new List<string>();
        readonly List<byte[]> m_Data = new List<byte[]>();
        readonly string m_Boundary = Guid.NewGuid().ToString("N") + "00000000";
        bool m_Multipart;

        public void AddField(string fieldName, string value) => Add(fieldName, Encoding.UTF8.GetBytes(value ?? ""), null, "text/plain; charset=\"utf-8\"");
        public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

        public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
        {
            m_Multipart = true;
            Add(fieldName, contents, fileName ?? fieldName + ".dat", mimeType ?? "application/octet-stream");
        }

        void Add(string name, byte[] data, string file, string type)
        {
            m_Names.Add(name); m_Data.Add(data); m_Files.Add(file); m_Types.Add(type);
        }

        public Dictionary<string, string> headers => new Dictionary<string, string> {
            ["Content-Type"] = m_Multipart ? "multipart/form-data; boundary=\"" + m_Boundary + "\"" : "application/x-www-form-urlencoded" };

        public byte[] data
        {
            get
            {
                var ms = new MemoryStream();
                void Put(string s) { var b = Encoding.UTF8.GetBytes(s); ms.Write(b, 0, b.Length); }
                for (int i = 0; i < m_Names.Count; i++)
                {
                    if (m_Multipart)
                    {
                        Put("--" + m_Boundary + "\r\nContent-Type: " + m_Types[i] + "\r\nContent-disposition: form-data; name=\"" + m_Names[i] + "\"");
                        if (m_Files[i] != null) Put("; filename=\"" + m_Files[i] + "\"");
                        Put("\r\n\r\n");
                        ms.Write(m_Data[i], 0, m_Data[i].Length);
                        Put("\r\n");
                    }
                    else
                    {
                        if (i > 0) Put("&");
                        Put(WebUtility.UrlEncode(m_Names[i]) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(m_Data[i])));
                    }
                }
                if (m_Multipart) Put("--" + m_Boundary + "--\r\n");
                return ms.ToArray();
            }
        }
    }

    // Unity 2018's WWW: a thin wrapper over a UnityWebRequest that is sent at once.
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest m_Request;

        public WWW(string url) { m_Request = UnityWebRequest.Get(url); m_Request.SendWebRequest(); }

        public bool isDone => m_Request.isDone;
        public override bool keepWaiting => !m_Request.isDone;

        public string error
        {
            get
            {
                if (!isDone) return null;
                if (m_Request.isNetworkError) return m_Request.error;
                return m_Request.responseCode >= 400 ? m_Request.responseCode + " " + m_Request.reasonPhrase : null;
            }
        }

        public byte[] bytes { get { m_Request.WaitForFile(); return isDone ? m_Request.downloadHandler.data ?? new byte[0] : new byte[0]; } }
        public string text { get { m_Request.WaitForFile(); return isDone ? m_Request.downloadHandler.text : ""; } }

        // A new texture on each call, decoded from the body (null after a network error).
        public Texture2D texture
        {
            get
            {
                m_Request.WaitForFile();
                if (isDone && m_Request.isNetworkError) return null;
                var t = new Texture2D(2, 2);
                if (isDone) t.LoadImage(bytes);
                return t;
            }
        }

        public void Dispose() => m_Request.Dispose();
    }
}

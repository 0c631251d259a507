// Replaces the app's PHP back end: an HTTP server, reached as the app's HTTP proxy, answering
// app.example and api.example: the content folder under /web/, config.php, auth.php, the per-owner
// lists, the scene and picture uploads and the share page kr.php.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

public class Form {
    public Dictionary<string, string> Fields = new Dictionary<string, string>();
    public Dictionary<string, byte[]> Files = new Dictionary<string, byte[]>();
    public Dictionary<string, string> FileNames = new Dictionary<string, string>();
}

public static class Program {
    static Store store;
    static string content;
    static readonly string[] lists = { "cus", "sign", "share_his", "device_info" };

    public static int Main(string[] args) {
        int port = 8080;
        content = "content";
        string data = "data";
        for (int i = 0; i + 1 < args.Length; i += 2) {
            switch (args[i]) {
                case "--port": port = int.Parse(args[i + 1]); break;
                case "--content": content = args[i + 1]; break;
                case "--data": data = args[i + 1]; break;
                default: Console.Error.WriteLine("usage: Server [--port N] [--content DIR] [--data DIR]"); return 2;
            }
        }
        content = Path.GetFullPath(content);
        store = new Store(data);
        HttpListener listener = null;
        foreach (string host in new[] { "+", "127.0.0.1", "localhost" }) {
            try {
                listener = new HttpListener();
                listener.Prefixes.Add("http://" + host + ":" + port + "/");
                listener.Start();
                break;
            } catch (Exception) {
                listener = null;
            }
        }
        if (listener == null) {
            Console.Error.WriteLine("Cannot listen on port " + port);
            return 1;
        }
        Console.WriteLine("Listening on port " + port + ", content " + content + ", data " + store.Dir);
        while (true) {
            HttpListenerContext ctx = listener.GetContext();
            Task.Run(() => Serve(ctx));
        }
    }

    static void Serve(HttpListenerContext ctx) {
        int status = 200;
        string type = "application/json; charset=utf-8";
        byte[] body;
        try {
            string path = Uri.UnescapeDataString(ctx.Request.Url.AbsolutePath);
            body = Route(ctx.Request, path, ref status, ref type);
        } catch (Exception e) {
            status = 500;
            type = "text/plain; charset=utf-8";
            body = Encoding.UTF8.GetBytes(e.Message);
        }
        Console.WriteLine(ctx.Request.HttpMethod + " " + ctx.Request.Url.Host + ctx.Request.Url.PathAndQuery + " " + status);
        try {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.Close();
        } catch (Exception) {
        }
    }

    static byte[] Json(JToken token) {
        return Encoding.UTF8.GetBytes(token.ToString(Newtonsoft.Json.Formatting.None));
    }

    static byte[] Route(HttpListenerRequest req, string path, ref int status, ref string type) {
        if (path.StartsWith("/server/api/")) {
            string name = path.Substring("/server/api/".Length);
            Form form = ReadForm(req);
            if (name == "auth.php") {
                lock (store) return Json(store.Auth(form.Fields));
            }
            if (name.EndsWith(".php") && lists.Contains(name.Substring(0, name.Length - 4))) {
                lock (store) return Json(store.List(name.Substring(0, name.Length - 4), form.Fields));
            }
            if (name == "upload_myimg.php") {
                return Json(UploadImage(form));
            }
        } else if (path.StartsWith("/web/")) {
            string rel = path.Substring("/web/".Length);
            if (rel == "config/config.php") {
                string mask = Path.Combine(content, "config", "mask_texture.json");
                string ver = File.Exists(mask) ? Convert.ToHexString(SHA1.HashData(File.ReadAllBytes(mask))).Substring(0, 8).ToLowerInvariant() : "";
                return Json(new JObject { ["serverTimestamp"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), ["MaskTextureJsonVer"] = ver });
            }
            if (rel == "upload_scene.php") {
                type = "text/plain; charset=utf-8";
                return Encoding.UTF8.GetBytes(UploadScene(ReadForm(req), ref status));
            }
            if (rel == "kr.php") {
                type = "text/html; charset=utf-8";
                return Encoding.UTF8.GetBytes(SharePage(req.QueryString["id"], ref status));
            }
            bool stored = rel.StartsWith("share/") || rel.StartsWith("upload/");
            string file = Inside(stored ? store.Dir : content, rel);
            if (file != null && File.Exists(file)) {
                type = ContentType(file);
                return File.ReadAllBytes(file);
            }
        }
        status = 404;
        type = "text/plain; charset=utf-8";
        return Encoding.UTF8.GetBytes("not found: " + path);
    }

    static string Inside(string root, string rel) {
        string full = Path.GetFullPath(Path.Combine(root, rel));
        return full.StartsWith(root + Path.DirectorySeparatorChar) ? full : null;
    }

    static string ContentType(string file) {
        switch (Path.GetExtension(file).ToLowerInvariant()) {
            case ".json": return "application/json; charset=utf-8";
            case ".png": return "image/png";
            case ".jpg": case ".jpeg": return "image/jpeg";
            case ".html": return "text/html; charset=utf-8";
            case ".txt": return "text/plain; charset=utf-8";
        }
        return "application/octet-stream";
    }

    // upload_scene.php: fields template_id, name, desc, tel, company_name; file texture
    static string UploadScene(Form form, ref int status) {
        if (!form.Files.ContainsKey("texture")) {
            status = 400;
            return "error=no texture";
        }
        JObject info = new JObject();
        foreach (string key in new[] { "template_id", "name", "desc", "tel", "company_name" }) {
            info[key] = form.Fields.TryGetValue(key, out string v) ? v : "";
        }
        int id;
        lock (store) {
            Table t = store.Open("share_scene");
            id = t.next++;
            info["id"] = id;
            info["texture"] = "share/" + id + "/texture.jpg";
            t.rows.Add(info);
            Directory.CreateDirectory(Path.Combine(store.Dir, "share", id.ToString()));
            File.WriteAllBytes(Path.Combine(store.Dir, "share", id.ToString(), "texture.jpg"), form.Files["texture"]);
            store.Save("share_scene", t);
        }
        return "id=" + id;
    }

    // upload_myimg.php: fields owner_id, type; file texture
    static JObject UploadImage(Form form) {
        form.Fields.TryGetValue("owner_id", out string owner);
        if (owner == null || owner.Length == 0 || !owner.All(char.IsDigit)) {
            return new JObject { ["code"] = 1, ["message"] = "owner_id 无效" };
        }
        if (!form.Files.ContainsKey("texture")) {
            return new JObject { ["code"] = 2, ["message"] = "no texture" };
        }
        string ext = Path.GetExtension(form.FileNames["texture"] ?? "").ToLowerInvariant();
        if (!Regex.IsMatch(ext, "^\\.[a-z0-9]{1,5}$")) {
            ext = ".jpg";
        }
        lock (store) {
            Table t = store.Open("myimg");
            string img = "upload/" + owner + "/" + t.next++ + ext;
            Directory.CreateDirectory(Path.Combine(store.Dir, "upload", owner));
            File.WriteAllBytes(Path.Combine(store.Dir, img), form.Files["texture"]);
            t.rows.Add(new JObject { ["owner_id"] = owner, ["type"] = form.Fields.TryGetValue("type", out string tp) ? tp : "", ["img"] = img });
            store.Save("myimg", t);
            return new JObject { ["code"] = 0, ["img"] = img };
        }
    }

    static string SharePage(string id, ref int status) {
        JObject info;
        lock (store) info = store.Open("share_scene").rows.FirstOrDefault(r => r["id"].ToString() == id);
        if (info == null) {
            status = 404;
            return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>分享不存在</title></head><body><p>分享不存在</p></body></html>";
        }
        Func<string, string> h = key => WebUtility.HtmlEncode((string)info[key]);
        return "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + h("name") + "</title></head><body>\n"
            + "<h1>" + h("name") + "</h1>\n<p>" + h("company_name") + "</p>\n<p>" + h("tel") + "</p>\n<p>" + h("desc") + "</p>\n"
            + "<img src=\"" + h("texture") + "\" alt=\"" + h("name") + "\">\n</body></html>\n";
    }

    static Form ReadForm(HttpListenerRequest req) {
        Form form = new Form();
        foreach (string key in req.QueryString.AllKeys) {
            if (key != null) form.Fields[key] = req.QueryString[key];
        }
        if (!req.HasEntityBody) {
            return form;
        }
        MemoryStream ms = new MemoryStream();
        req.InputStream.CopyTo(ms);
        byte[] body = ms.ToArray();
        string ct = req.ContentType ?? "";
        Match b = Regex.Match(ct, "boundary=\"?([^\";]+)\"?");
        if (ct.StartsWith("multipart/form-data") && b.Success) {
            ParseMultipart(body, b.Groups[1].Value, form);
        } else {
            var q = System.Web.HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body), Encoding.UTF8);
            foreach (string key in q.AllKeys) {
                if (key != null) form.Fields[key] = q[key];
            }
        }
        return form;
    }

    static void ParseMultipart(byte[] body, string boundary, Form form) {
        ReadOnlySpan<byte> data = body;
        byte[] delim = Encoding.ASCII.GetBytes("--" + boundary);
        byte[] next = Encoding.ASCII.GetBytes("\r\n--" + boundary);
        int pos = data.IndexOf(delim);
        if (pos < 0) return;
        pos += delim.Length;
        while (pos + 2 <= data.Length && !(data[pos] == '-' && data[pos + 1] == '-')) {
            int headEnd = data.Slice(pos).IndexOf("\r\n\r\n"u8);
            if (headEnd < 0) return;
            string head = Encoding.UTF8.GetString(data.Slice(pos, headEnd));
            int start = pos + headEnd + 4;
            int len = data.Slice(start).IndexOf(next);
            if (len < 0) return;
            string name = Param(head, "name");
            string fileName = Param(head, "filename");
            if (name != null) {
                byte[] part = data.Slice(start, len).ToArray();
                if (fileName != null) {
                    form.Files[name] = part;
                    form.FileNames[name] = fileName;
                } else {
                    form.Fields[name] = Encoding.UTF8.GetString(part);
                }
            }
            pos = start + len + next.Length;
        }
    }

    static string Param(string head, string key) {
        Match m = Regex.Match(head, "(?:^|[;\\s])" + key + "\\s*=\\s*(?:\"([^\"]*)\"|([^;\\r\\n]*))", RegexOptions.IgnoreCase);
        return m.Success ? (m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value.Trim()) : null;
    }
}

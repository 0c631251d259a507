// Replaces the app's PHP back end: its store (a folder of JSON files, one per table) and the work of
// auth.php and the per-owner lists (cus.php, sign.php, share_his.php, device_info.php).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class Table {
    public int next = 1;
    public List<JObject> rows = new List<JObject>();
}

public class Store {
    static readonly JsonSerializerSettings settings = new JsonSerializerSettings { DateParseHandling = DateParseHandling.None };
    public readonly string Dir;

    public Store(string dir) {
        Dir = Path.GetFullPath(dir);
        Directory.CreateDirectory(Dir);
    }

    public Table Open(string name) {
        string path = Path.Combine(Dir, name + ".json");
        return File.Exists(path) ? JsonConvert.DeserializeObject<Table>(File.ReadAllText(path), settings) : new Table();
    }

    public void Save(string name, Table table) {
        string path = Path.Combine(Dir, name + ".json");
        File.WriteAllText(path + ".tmp", JsonConvert.SerializeObject(table, Formatting.Indented));
        File.Move(path + ".tmp", path, true);
    }

    static long Now() {
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
    }

    static JObject Answer(int code, string message) {
        return new JObject { ["code"] = code, ["message"] = message };
    }

    static bool IsPhone(string s) {
        return s != null && s.Length == 11 && s.All(char.IsDigit);
    }

    static string Hash(string pwd, string salt) {
        return Convert.ToBase64String(Rfc2898DeriveBytes.Pbkdf2(pwd, Convert.FromBase64String(salt), 10000, HashAlgorithmName.SHA256, 32));
    }

    JObject FindUser(Table users, string name) {
        return users.rows.FirstOrDefault(u => (string)u["username"] == name);
    }

    // auth.php
    public JObject Auth(Dictionary<string, string> f) {
        f.TryGetValue("op", out string op);
        f.TryGetValue("username", out string username);
        f.TryGetValue("pwd", out string pwd);
        Table users = Open("users");
        switch (op) {
            case "sendSMSCode": {
                f.TryGetValue("phone", out string phone);
                f.TryGetValue("tmp", out string tmp);
                if (!IsPhone(phone)) {
                    return new JObject { ["Code"] = "INVALID_PHONE", ["Message"] = "手机号格式不正确" };
                }
                if (tmp != "1" && tmp != "2") {
                    return new JObject { ["Code"] = "INVALID_TMP", ["Message"] = "短信模板无效" };
                }
                bool known = FindUser(users, phone) != null;
                if (tmp == "1" && known) {
                    return new JObject { ["Code"] = "USER_EXISTS", ["Message"] = "该手机号已注册" };
                }
                if (tmp == "2" && !known) {
                    return new JObject { ["Code"] = "USER_NOT_FOUND", ["Message"] = "该手机号未注册" };
                }
                string code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
                Table sms = Open("sms");
                sms.rows.RemoveAll(r => (string)r["phone"] == phone && (string)r["tmp"] == tmp);
                sms.rows.Add(new JObject { ["phone"] = phone, ["tmp"] = tmp, ["code"] = code, ["expires"] = Now() + 600 });
                Save("sms", sms);
                // No text message goes out from this stub; the six-digit code is only printed to
                // the console, and the code from that line must then be posted as sms_code to
                // register_nocode or resetPWD within 600 seconds.
                Console.WriteLine("SMS code for " + phone + " (tmp " + tmp + "): " + code);
                return new JObject { ["Code"] = "OK", ["Message"] = "OK" };
            }
            case "register_nocode":
            case "resetPWD": {
                bool register = op == "register_nocode";
                if (!IsPhone(username)) {
                    return Answer(1, "手机号格式不正确");
                }
                if (pwd == null || pwd.Length < 5) {
                    return Answer(2, "密码至少5位");
                }
                JObject user = FindUser(users, username);
                if (register && user != null) {
                    return Answer(4, "该手机号已注册");
                }
                if (!register && user == null) {
                    return Answer(5, "用户不存在");
                }
                f.TryGetValue("sms_code", out string smsCode);
                string tmp = register ? "1" : "2";
                Table sms = Open("sms");
                JObject sent = sms.rows.FirstOrDefault(r => (string)r["phone"] == username && (string)r["tmp"] == tmp);
                if (sent == null || (string)sent["code"] != smsCode || (long)sent["expires"] < Now()) {
                    return Answer(3, "验证码错误或已过期");
                }
                sms.rows.Remove(sent);
                Save("sms", sms);
                if (register) {
                    user = new JObject { ["uid"] = users.next++, ["username"] = username };
                    users.rows.Add(user);
                }
                string salt = Convert.ToBase64String(RandomNumberGenerator.GetBytes(16));
                user["salt"] = salt;
                user["hash"] = Hash(pwd, salt);
                Save("users", users);
                return Answer(0, "ok");
            }
            case "login": {
                JObject user = FindUser(users, username);
                if (user == null || pwd == null || Hash(pwd, (string)user["salt"]) != (string)user["hash"]) {
                    return Answer(6, "用户名或密码错误");
                }
                string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
                user["token"] = token;
                Save("users", users);
                JObject answer = Answer(0, "ok");
                answer["uid"] = user["uid"];
                answer["username"] = username;
                answer["time"] = Now();
                answer["token"] = token;
                return answer;
            }
        }
        return Answer(-1, "未知操作");
    }

    // cus.php, sign.php, share_his.php, device_info.php: rows are {"id", "owner_id", "data"}
    public JToken List(string table, Dictionary<string, string> f) {
        f.TryGetValue("op", out string op);
        f.TryGetValue("owner_id", out string owner);
        owner = owner ?? "";
        Table t = Open(table);
        if (op == "list") {
            return new JArray(t.rows.Where(r => (string)r["owner_id"] == owner).Select(r => r["data"]));
        }
        if (op == "del") {
            f.TryGetValue("id", out string id);
            int n = t.rows.RemoveAll(r => r["id"].ToString() == id && (string)r["owner_id"] == owner);
            if (n == 0) {
                return Answer(1, "not found");
            }
            Save(table, t);
            return new JObject { ["code"] = 0 };
        }
        if (op != "add" && op != "edit") {
            return Answer(-1, "未知操作");
        }
        JObject data;
        try {
            data = JsonConvert.DeserializeObject<JObject>(f["data"], settings);
        } catch (Exception) {
            data = null;
        }
        if (data == null) {
            return Answer(2, "data 无效");
        }
        JObject row;
        if (op == "add") {
            row = new JObject { ["id"] = t.next++, ["owner_id"] = owner };
            t.rows.Add(row);
        } else {
            row = t.rows.FirstOrDefault(r => r["id"].ToString() == data["id"]?.ToString());
            if (row == null) {
                return Answer(1, "not found");
            }
        }
        data["id"] = row["id"];
        if (table == "device_info" && string.IsNullOrEmpty((string)data["update_time"])) {
            data["update_time"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
        row["data"] = data;
        Save(table, t);
        return new JObject { ["code"] = 0, ["data"] = data };
    }
}

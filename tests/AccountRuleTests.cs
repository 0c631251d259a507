/*
 * Checks the account rules in-process: field and toggle error tips, the stored sign-in, and a
 * customer list proxy that reads canned replies from a temp file. The tests share static state
 * (the sign-in cookie, the guest flag, one FrameWork and the persistent folder), so each one signs
 * in or clears as it needs. Dispose then resets the sign-in and removes the reply file and the
 * user/9100 cache. Server results are checked only after Settle has stepped the frames.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// Tests in one xUnit collection never run in parallel, which these need because they share static
/// sign-in state and one FrameWork.
/// </summary>
[Collection("engine")]
public class AccountRuleTests : IDisposable
{
    // Canned server replies, read through a file:// address.
    class Cus : RemoteProxy<CustomerData>
    {
        /// <summary>
        /// One reply file for the whole process, named with a fresh GUID; each test writes the
        /// reply it wants here before the request goes out.
        /// </summary>
        internal static readonly string Reply = Path.Combine(Path.GetTempPath(), "app-rule-reply-" + Guid.NewGuid().ToString("N"));
        public Cus() : base("RuleCus") { }
        protected override string API => "file://" + Reply;
    }

    public AccountRuleTests()
    {
        // Set only when missing, so every test in the process uses the same persistent folder,
        // named by process id.
        if (Environment.GetEnvironmentVariable("PERSISTENT_DATA_PATH") == null)
            Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", Path.Combine(Path.GetTempPath(), "app-rules-" + Environment.ProcessId));
        if (FrameWork.Instace == null) new GameObject("FrameWork").AddComponent<FrameWork>();
    }

    public void Dispose()
    {
        Authority.ClearAuthCookie();
        Authority.IsGuest = false;
        File.Delete(Cus.Reply);
        // The list tests sign in as uid 9100, so their cached customer.json lives under this
        // folder.
        string user = FileUtil.GetPersistantFilePath("user/9100");
        if (Directory.Exists(user)) Directory.Delete(user, true);
    }

    static void Settle()
    {
        var clock = Stopwatch.StartNew();
        // Steps until nothing is pending or ten seconds pass, so a stuck request ends the wait
        // instead of hanging the test.
        do Frame.Step(); while (Frame.Pending && clock.Elapsed.TotalSeconds < 10);
        // These two steps run even when nothing was pending at the first check.
        Frame.Step();
        Frame.Step();
    }

    static void SignIn(int uid, string token = "ab")
    {
        Authority.ClearAuthCookie();
        // A success reply with a nonzero uid and a non-blank token, which LocalAuth accepts;
        // GetAuthInfo returns its fixed username in the auth test.
        Authority.SaveAuthCookie("{\"code\":0,\"message\":\"ok\",\"uid\":" + uid + ",\"username\":\"13900000001\",\"time\":1797238125,\"token\":\"" + token + "\"}");
    }

    // Phone and empty checks: one error tip a field, gone with the first press, which restores the field.
    [Fact]
    public void FieldChecksShowOneTipUntilPressed()
    {
        Assert.False(TextInputUtil.IsMobilePhoneNum(null));
        Assert.False(TextInputUtil.IsMobilePhoneNum(""));
        // Ten digits fail and eleven pass, so the check looks at the length and not only at the
        // digits.
        Assert.False(TextInputUtil.IsMobilePhoneNum("1390000000"));
        Assert.True(TextInputUtil.IsMobilePhoneNum("13900000000"));
        TextInputUtil.ErrorTipPrefab = Resources.Load<GameObject>("Components/InputFieldErrorTip");
        var login = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Entrance/Login")).GetComponent<LoginPanel>();
        InputField field = login.PwdField;
        field.text = "   ";
        Assert.False(TextInputUtil.CheckNotEmpty(field));
        // Without a message the check fails but adds no tip; three spaces count as empty.
        Assert.Null(field.transform.Find("InputFieldErrorTip"));
        field.text = "";
        Assert.False(TextInputUtil.CheckNotEmpty(field, "空"));
        Assert.False(TextInputUtil.CheckIsMobilePhoneNum(field, "号"));
        // The phone check failed too, yet the tip still reads the first message: a field shows one
        // tip at a time.
        Assert.Equal("空", field.transform.Find("InputFieldErrorTip").GetComponent<Text>().text);
        // While the tip shows, it hides the field's own text and placeholder.
        Assert.False(field.placeholder.enabled || field.textComponent.enabled);
        field.GetComponent<UIPointerDelegater>().OnPointerDown(null);
        Frame.Step();
        Assert.Null(field.transform.Find("InputFieldErrorTip"));
        Assert.True(field.placeholder.enabled && field.textComponent.enabled);
        // The delegater component that carried the press handler is gone after the press.
        Assert.Null(field.GetComponent<UIPointerDelegater>());
        field.text = "secret";
        Assert.True(TextInputUtil.CheckNotEmpty(field, "空"));
        Assert.Null(field.transform.Find("InputFieldErrorTip"));
        login._removedByInternal = true;
        UnityEngine.Object.DestroyImmediate(login.gameObject);
    }

    // The unticked agreement tints its label until the toggle is clicked.
    [Fact]
    public void ToggleErrorTintsTheLabelUntilClicked()
    {
        var reg = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Entrance/Register")).GetComponent<RegisterPanel>();
        Text label = reg.TogAgreement.GetComponentInChildren<Text>();
        Color ori = TextInputUtil.GetToggleLabelColor(reg.TogAgreement);
        Assert.Equal(label.color, ori);
        TextInputUtil.ShowToggleError(reg.TogAgreement, ori);
        Assert.Equal(new Color(0.82f, 0.2f, 0.2f), label.color);
        // A click through the toggle's delegater puts back the color that was passed to
        // ShowToggleError.
        reg.TogAgreement.GetComponent<UIPointerDelegater>().OnPointerClick(null);
        Assert.Equal(ori, label.color);
        reg._removedByInternal = true;
        UnityEngine.Object.DestroyImmediate(reg.gameObject);
    }

    // The stored sign-in counts only with a uid and a token; a broken or cleared one sends the user to login.
    [Fact]
    public void LocalAuthNeedsAStoredUidAndToken()
    {
        Authority.ClearAuthCookie();
        Assert.False(Authority.LocalAuth());
        // Each of these is rejected: a zero uid, a blank token, no token, and text that is not
        // JSON.
        foreach (string bad in new[] { "{\"uid\":0,\"token\":\"ab\"}", "{\"uid\":7,\"token\":\"  \"}", "{\"uid\":7}", "<html>" })
        {
            Authority.ClearAuthCookie();
            Authority.SaveAuthCookie(bad);
            Assert.False(Authority.LocalAuth(), bad);
        }
        SignIn(7);
        Assert.True(Authority.LocalAuth());
        Assert.Equal("13900000001", Authority.GetAuthInfo().username);
        Authority.ClearAuthCookie();
        Assert.False(File.Exists(FileUtil.GetPersistantFilePath("cookie")));
        Assert.False(Authority.LocalAuth());
        Authority.IsGuest = true;
        // processable is the inverse of the guest flag, and CheckToTipGuest answers false for a
        // signed-in member.
        Assert.False(Authority.processable);
        Authority.IsGuest = false;
        Assert.True(Authority.processable);
        Assert.False(Authority.CheckToTipGuest());
    }

    // Lists: guests get none; users start from the kept file, then the server's list, which is kept; a bad reply changes nothing.
    [Fact]
    public void ListsComeFromTheCacheThenTheServer()
    {
        SignIn(9100);
        string cache = FileUtil.GetPersistantFilePath("user/9100/customer.json");
        FileUtil.SaveTextFile(cache, "[{\"id\":1,\"name\":\"旧\"}]");
        File.WriteAllText(Cus.Reply, "[{\"id\":2,\"name\":\"新\"}]");
        Authority.IsGuest = true;
        var guest = new Cus();
        Settle();
        // A guest gets an empty list even though both the cache file and a server reply are ready.
        Assert.Empty(guest.DataList);
        Authority.IsGuest = false;
        var p = new Cus();
        // The cached list is already there when the proxy is built, before any frame runs.
        Assert.Equal("旧", p.DataList.Single().name);
        Settle();
        // Once the request completes, the server's list replaces the cached one and is written
        // back to the cache file.
        Assert.Equal("新", p.DataList.Single().name);
        Assert.Contains("新", File.ReadAllText(cache));
        File.WriteAllText(Cus.Reply, "<html>");
        p.Init();
        Settle();
        // A reply that is not a list leaves both the rows and the cache as they were, even after
        // Init runs again.
        Assert.Equal("新", p.DataList.Single().name);
        Assert.Contains("新", File.ReadAllText(cache));
    }

    // Adds and edits follow the server's answer and copy; a delete drops the row at once, whatever the server says.
    [Fact]
    public void ChangesFollowTheServersAnswer()
    {
        SignIn(9100);
        File.WriteAllText(Cus.Reply, "[{\"id\":1,\"name\":\"甲\"},{\"id\":2,\"name\":\"乙\"}]");
        var p = new Cus();
        Settle();
        bool ok = true;
        CustomerData got = null;
        foreach (string refused in new[] { "{\"code\":1,\"message\":\"no\"}", "{\"code\":0}", "<html>" })
        {
            File.WriteAllText(Cus.Reply, refused);
            p.Add(new CustomerData { name = "丙" }, (s, d) => { ok = s; got = d; });
            Settle();
            Assert.Null(got);
            // Only the bare code 0 reply reports success; the refusal and the non-JSON reply
            // report false, and none of them passes a row or adds one.
            Assert.Equal(refused == "{\"code\":0}", ok);
            Assert.Equal(2, p.DataList.Count);
        }
        File.WriteAllText(Cus.Reply, "{\"code\":0,\"data\":{\"id\":3,\"name\":\"丙\"}}");
        p.Add(new CustomerData { name = "丙" }, (s, d) => { ok = s; got = d; });
        Settle();
        Assert.True(ok);
        // The callback receives the server's row with id 3, and the list ends with it after ids 1
        // and 2.
        Assert.Equal(3, got.id);
        Assert.Equal(new[] { 1, 2, 3 }, p.DataList.Select(d => d.id));
        File.WriteAllText(Cus.Reply, "{\"code\":0,\"data\":{\"id\":2,\"name\":\"乙二\"}}");
        p.Edit(new CustomerData { id = 2, name = "乙" });
        Settle();
        // An edit replaces the row with the same id by the server's version, here renaming id 2.
        Assert.Equal("乙二", p.DataList[1].name);
        File.WriteAllText(Cus.Reply, "{\"code\":0,\"data\":{\"id\":9,\"name\":\"无\"}}");
        p.Edit(new CustomerData { id = 9, name = "无" });
        Settle();
        // An edit whose id has no row adds nothing, so the count stays at 3.
        Assert.Equal(3, p.DataList.Count);
        File.WriteAllText(Cus.Reply, "{\"code\":1,\"message\":\"not found\"}");
        p.Delete(1, s => ok = s);
        // Delete drops id 1 before any frame runs, and the server's later refusal does not bring
        // it back; only the callback sees false.
        Assert.Equal(new[] { 2, 3 }, p.DataList.Select(d => d.id));
        Settle();
        Assert.False(ok);
    }
}

/*
 * Drives the whole program end to end through AppRun, typing commands and checking the printed
 * screen, the server's console log, and files in the persistent and server data folders. Sign-up
 * and password reset read the six-digit SMS code from the server console, so Code waits for the
 * right line before the form is filled. SignUp and LogIn chain these steps. SignUpAndLogIn starts
 * the run and leaves it on the main screen, where BtnSetting shows.
 */
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

public class AccountTests
{
    internal const string Phone = "13900000001";

    internal static string Code(AppRun run, string phone, int tmp, int nth = 1)
    {
        // Matches a console line such as SMS code for 13900000001 (tmp 1): 123456 and captures the
        // six digits; sign-up passes tmp 1 and the resets pass tmp 2.
        string p = "SMS code for " + phone + @" \(tmp " + tmp + @"\): (\d{6})";
        // Waits until the log holds at least nth such lines; with nth 2 the pattern needs two
        // matches in order.
        run.WaitServer("(?:" + p + @"[\s\S]*){" + nth + "}");
        // Then takes the nth match from the start of the whole log, such as the second reset code
        // when an earlier one is already printed.
        return Regex.Matches(run.ServerLog, p)[nth - 1].Groups[1].Value;
    }

    internal static void SignUp(AppRun run, string phone, string pwd)
    {
        // BtnClose dismisses the message shown after the code request, before the form is filled.
        run.Do("click BtnToRegister", "type CellPhone " + phone, "click BtnSMSCode", "click BtnClose");
        // The agreement toggle must be ticked, or BtnReg is refused, as the sign-up test shows;
        // the last BtnClose dismisses the success message.
        run.Do("type SMSCode " + Code(run, phone, 1), "type Pwd " + pwd, "type PwdConfirm " + pwd, "click TogAgreement", "click BtnReg", "click BtnClose");
    }

    internal static string LogIn(AppRun run, string phone, string pwd)
    {
        return run.Do("type NameField " + phone, "type PwdField " + pwd, "click BtnLogin");
    }

    internal static void SignUpAndLogIn(AppRun run)
    {
        run.Start();
        SignUp(run, Phone, "secret1");
        // BtnSetting on the screen marks that the login reached the main screen.
        Assert.Contains("[Button] BtnSetting", LogIn(run, Phone, "secret1"));
    }

    // Sign-up: the SMS code from the server's console, the form's checks, then the login screen with the phone.
    [Fact]
    public void SignsUpWithTheSmsCode()
    {
        using (var run = new AppRun())
        {
            run.Start();
            run.Do("click BtnToRegister", "type CellPhone 1390000", "click BtnSMSCode");
            Assert.Contains("不是有效的手机号码", run.Screen);
            run.Do("type CellPhone " + Phone, "click BtnSMSCode");
            Assert.Contains("验证码稍后会发送到手机" + Phone, run.Screen);
            // After a request the code button is listed as [Button-]; after the wait below it is
            // listed as plain [Button] with its label again.
            Assert.Contains("[Button-] BtnSMSCode", run.Screen);
            run.Do("click BtnClose", "type SMSCode " + Code(run, Phone, 1), "type Pwd secret1", "type PwdConfirm secret2", "click BtnReg");
            Assert.Contains("两次输入的密码必须相同", run.Screen);
            run.Do("type PwdConfirm secret1", "click BtnReg");
            Assert.Contains("[Toggle off] TogAgreement", run.Screen);
            // There is exactly one auth.php line so far, so the two refused sign-ups added none.
            Assert.Single(Regex.Matches(run.ServerLog, "auth.php"));
            run.Do("wait 61");
            // Sixty-one seconds later the button's text line holds only its label.
            Assert.Matches(@"\[Button\] BtnSMSCode\s+Text: 获取验证码\r?\n", run.Screen);
            run.Do("click TogAgreement", "click BtnReg");
            Assert.Contains("注册成功", run.Screen);
            Assert.Contains("[Input] NameField: " + Phone, run.Screen);
        }
    }

    // Login: short phone, empty password and wrong password are refused; the right one opens the app and keeps the sign-in.
    [Fact]
    public void LogsInAndRefusesBadInput()
    {
        using (var run = new AppRun())
        {
            run.Start();
            SignUp(run, Phone, "secret1");
            run.Do("type NameField 1390000", "click BtnLogin");
            Assert.Contains("请输入有效的手机号码", run.Screen);
            run.Do("type NameField " + Phone, "click BtnLogin");
            Assert.Contains("密码最少为5位", run.Screen);
            run.Do("type PwdField wrong1", "click BtnLogin");
            Assert.Contains("用户名或密码错误", run.Screen);
            Assert.DoesNotContain("[Button] BtnSetting", run.Screen);
            run.Do("click BtnClose", "type PwdField secret1", "click BtnLogin");
            Assert.Contains("[Button] BtnSetting", run.Screen);
            Assert.DoesNotContain("[Button] BtnLogin", run.Screen);
            // The cookie file written by the login names the phone as its username.
            Assert.Equal(Phone, (string)JObject.Parse(File.ReadAllText(Path.Combine(run.PersistentPath, "cookie")))["username"]);
        }
    }

    // Password reset from the login screen, then from the Setting tab (which logs out).
    [Fact]
    public void ResetsThePassword()
    {
        using (var run = new AppRun())
        {
            run.Start();
            SignUp(run, Phone, "secret1");
            run.Do("click BtnFindPwd", "type CellPhone " + Phone, "click BtnSMSCode", "click BtnClose");
            // Reset codes print with tmp 2, and this is the first one.
            run.Do("type SMSCode " + Code(run, Phone, 2), "type Pwd secret2", "type PwdConfirm secret2", "click BtnConfirm");
            // The message shows over the login panel that the reset opens.
            Assert.Matches(@"\[Button\] BtnLogin[\s\S]*Text: 密码重设成功", run.Screen);
            Assert.Contains("用户名或密码错误", LogIn(run, Phone, "secret1"));
            run.Do("click BtnClose");
            Assert.Contains("[Button] BtnSetting", LogIn(run, Phone, "secret2"));
            run.Do("click BtnSetting", "click BtnResetPWD");
            Assert.Contains("[Input] CellPhone: " + Phone, run.Screen);
            run.Do("click BtnSMSCode", "click BtnClose");
            // Passes nth 2 to get the second tmp 2 line, since the first reset's code is still in
            // the log.
            run.Do("type SMSCode " + Code(run, Phone, 2, 2), "type Pwd secret3", "type PwdConfirm secret3", "click BtnConfirm");
            Assert.Contains("密码重设成功", run.Screen);
            Assert.Contains("[Button] BtnLogin", run.Screen);
            // This reset logs out: the cookie file is deleted and the login screen shows.
            Assert.False(File.Exists(Path.Combine(run.PersistentPath, "cookie")));
            Assert.Contains("[Button] BtnSetting", LogIn(run, Phone, "secret3"));
        }
    }

    // Trying as a guest: closed packs, customers, signatures, password reset and processing are refused.
    [Fact]
    public void GuestsMayNotUseMemberFunctions()
    {
        using (var run = new AppRun())
        {
            run.Start();
            run.Do("click BtnExpressTry", "click BtnProducts", "click SliceToggle(Clone)#2");
            // The locked pack's title carries the members-only note, and its download button is
            // listed as [Button-].
            Assert.Contains("花片精选\\n(正式用户可下载)", run.Screen);
            Assert.Contains("[Button-] BtnDownload", run.Screen);
            run.Do("click BtnDownload#2");
            // Clicking it anyway requests nothing for product 2 from the server.
            Assert.DoesNotContain("product/2/classes.json", run.ServerLog);
            run.Do("click BtnCustomers", "click BtnAdd");
            Assert.Contains("正式用户才能使用此功能", run.Screen);
            Assert.DoesNotContain("[Input] NameField", run.Screen);
            run.Do("click BtnClose", "click BtnSetting", "click BtnDisplaySalerSigns");
            Assert.Contains("正式用户才能使用此功能", run.Screen);
            Assert.DoesNotContain("[Input] NameField", run.Screen);
            run.Do("click BtnClose", "click BtnResetPWD");
            Assert.Contains("注册用户才能重置密码", run.Screen);
            Assert.DoesNotContain("[Input] CellPhone", run.Screen);
            run.Do("click BtnClose", "click BtnScenes", "click SliceToggle(Clone)#3", "click BtnDownload#1");
            run.Do("click SliceToggle(Clone)#1", "click BtnLoad", "click BtnProcess");
            Assert.Contains("正式用户才能进行加工", run.Screen);
            // Processing is refused before any cus.php request reaches the server.
            Assert.DoesNotContain("cus.php", run.ServerLog);
        }
    }

    // Logout, and the stored sign-in opening the app by itself on the next start.
    [Fact]
    public void LogsOutAndLogsInByItselfOnTheNextStart()
    {
        using (var run = new AppRun())
        {
            SignUpAndLogIn(run);
            run.Quit();
            run.Start();
            // After Quit and Start, the stored sign-in opens the main screen without any login
            // being typed.
            Assert.Contains("[Button] BtnSetting", run.Screen);
            Assert.DoesNotContain("[Button] BtnLogin", run.Screen);
            run.Do("click BtnSetting", "click BtnLogout");
            Assert.Contains("[Button] BtnLogin", run.Screen);
            Assert.DoesNotContain("[Button] BtnSetting", run.Screen);
            run.Quit();
            run.Start();
            // After logout, a restart shows the login screen again.
            Assert.Contains("[Button] BtnLogin", run.Screen);
        }
    }

    // The device is reported on the first start after login and not again on the next start.
    [Fact]
    public void ReportsTheDeviceOnce()
    {
        using (var run = new AppRun())
        {
            SignUpAndLogIn(run);
            // Waits for two successful device_info.php lines in the log before quitting.
            run.WaitServer(@"device_info\.php 200[\s\S]*device_info\.php 200");
            run.Quit();
            run.Start();
            Assert.Contains("[Button] BtnSetting", run.Screen);
            var rows = (JArray)JObject.Parse(File.ReadAllText(Path.Combine(run.Root, "server", "device_info.json")))["rows"];
            // The server still holds one row after the restart, so the device was not reported
            // again.
            Assert.Single(rows);
            Assert.Equal("android", (string)rows[0]["data"]["device_type"]);
            // The program's own record under user/1 also holds one entry.
            Assert.Single(JArray.Parse(File.ReadAllText(Path.Combine(run.PersistentPath, "user", "1", "device.json"))));
        }
    }
}

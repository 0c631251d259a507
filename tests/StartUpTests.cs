/*
 * Tests what the app shows when it starts. A fresh start shows the login screen and requests its
 * config. After a sign-in, a start with no network shows the kept customer list, and so does a
 * start with the server stopped.
 */
using System.Text.RegularExpressions;
using Xunit;

public class StartUpTests
{
    [Fact]
    public void StartsWithTheLoginScreen()
    {
        using (var run = new AppRun())
        {
            string screen = run.Start();
            Assert.Contains("[Input] NameField: (请输入手机号)", screen);
            Assert.Contains("[Button] BtnLogin", screen);
            Assert.Contains("GET app.example/web/config/config.php", run.ServerLog);
        }
    }

    // Offline start: with no network the kept sign-in and lists are shown; with the server down and no sign-in, the login screen.
    [Fact]
    public void StartsOfflineFromWhatItKept()
    {
        using (var run = new AppRun())
        {
            AccountTests.SignUpAndLogIn(run);
            run.Do("click BtnCustomers", "click BtnAdd", "type NameField 张三", "click BtnSave");
            run.Quit();
            run.Start();
            run.Quit();
            // The customer-list requests are counted after a plain restart. The start with no
            // network must add none of them and still show the customer.
            int lists = Regex.Matches(run.ServerLog, "cus.php").Count;
            run.Start("NETWORK_REACHABILITY=NotReachable");
            run.Do("click BtnCustomers");
            Assert.Contains("[Button] 张三", run.Screen);
            Assert.Equal(lists, Regex.Matches(run.ServerLog, "cus.php").Count);
            run.Quit();
            // With the server stopped, the kept sign-in and customer list must still be shown.
            run.StopServer();
            run.Start();
            run.Do("click BtnCustomers");
            Assert.Contains("[Button] 张三", run.Screen);
            run.Do("click BtnSetting", "click BtnLogout");
            run.Quit();
            run.Start();
            Assert.Contains("[Button] BtnLogin", run.Screen);
        }
    }
}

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
}

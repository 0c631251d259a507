/*
 * Drives the running app as a user would, sending scripted click and type commands to an AppRun
 * and checking the screen text after each step. Both tests log in, check that saving an empty form
 * is refused, add an entry, edit it, then quit and start again to show that the edit and later the
 * deletion were stored.
 */
using System.Text.RegularExpressions;
using Xunit;

public class CustomerTests
{
    // Customers tab: a customer added, edited (kept by the server across starts) and deleted.
    [Fact]
    public void CustomersAreAddedEditedAndDeleted()
    {
        // The using block calls Dispose on the run even when an assertion throws partway through.
        using (var run = new AppRun())
        {
            // Every step below needs a logged-in session, which the helper shared with
            // AccountTests provides.
            AccountTests.SignUpAndLogIn(run);
            run.Do("click BtnCustomers");
            Assert.Contains("还没有客户", run.Screen);
            // Saving a blank form must be refused with the name prompt instead of creating an
            // entry.
            run.Do("click BtnAdd", "click BtnSave");
            Assert.Contains("请输入客户名称", run.Screen);
            // Do performs its commands in the order given, so every field is filled before the
            // final click on BtnSave.
            run.Do("type NameField 张三", "type TelField 13911112222", "type SalerField 王五", "type CommunityField 绿园", "type CommentsField 三楼", "click BtnSave");
            // A saved customer shows in the list as a button carrying its name and a text line of
            // name and phone joined by two spaces, and the edit form is closed.
            Assert.Contains("[Button] 张三", run.Screen);
            Assert.Contains("Text: 张三  13911112222", run.Screen);
            Assert.DoesNotContain("还没有客户", run.Screen);
            Assert.DoesNotContain("[Input] NameField", run.Screen);
            // Clicking the list button reopens the form filled with the stored values.
            run.Do("click 张三");
            Assert.Contains("[Input] CommunityField: 绿园", run.Screen);
            run.Do("type TelField 13933334444", "click BtnSave");
            Assert.Contains("Text: 张三  13933334444", run.Screen);
            // Quit followed by Start restarts the app, so the list below must come from stored
            // data.
            run.Quit();
            run.Start();
            run.Do("click BtnCustomers");
            // Single rather than Contains shows that the edit replaced the entry instead of adding
            // a second one.
            Assert.Single(Regex.Matches(run.Screen, @"\[Button\] 张三"));
            Assert.Contains("Text: 张三  13933334444", run.Screen);
            run.Do("click 张三", "click BtnDelete");
            Assert.DoesNotContain("[Button] 张三", run.Screen);
            Assert.Contains("还没有客户", run.Screen);
            // A second restart shows that the deletion was stored as well.
            run.Quit();
            run.Start();
            run.Do("click BtnCustomers");
            Assert.Contains("还没有客户", run.Screen);
        }
    }

    // Setting tab, signatures: one added, edited in place (kept across starts) and deleted.
    [Fact]
    public void SignaturesAreManaged()
    {
        using (var run = new AppRun())
        {
            AccountTests.SignUpAndLogIn(run);
            run.Do("click BtnSetting", "click BtnDisplaySalerSigns");
            Assert.Contains("还没有签名", run.Screen);
            // Saving with no company name is refused with its prompt.
            run.Do("click BtnSave");
            Assert.Contains("请输入公司名称", run.Screen);
            run.Do("type NameField 甲公司", "type ContactField 0571-1234", "type CommentField 三楼展厅", "click BtnSave");
            Assert.Contains("Text: 甲公司  0571-1234", run.Screen);
            // BtnNew clears the form back to its placeholder and hides BtnDelete, since no saved
            // signature is selected.
            run.Do("click BtnNew");
            Assert.Contains("[Input] CommentField: (说明)", run.Screen);
            Assert.DoesNotContain("[Button] BtnDelete", run.Screen);
            // Selecting the saved signature loads its values back into the form.
            run.Do("click 甲公司");
            Assert.Contains("[Input] CommentField: 三楼展厅", run.Screen);
            run.Do("type ContactField 0571-5678", "click BtnSave");
            // Still exactly one button after the save, so the signature was edited in place.
            Assert.Single(Regex.Matches(run.Screen, @"\[Button\] 甲公司"));
            Assert.Contains("Text: 甲公司  0571-5678", run.Screen);
            run.Quit();
            run.Start();
            run.Do("click BtnSetting", "click BtnDisplaySalerSigns");
            Assert.Contains("Text: 甲公司  0571-5678", run.Screen);
            run.Do("click 甲公司", "click BtnDelete");
            Assert.Contains("还没有签名", run.Screen);
            Assert.DoesNotContain("[Button] 甲公司", run.Screen);
            run.Quit();
            run.Start();
            run.Do("click BtnSetting", "click BtnDisplaySalerSigns");
            Assert.Contains("还没有签名", run.Screen);
        }
    }
}

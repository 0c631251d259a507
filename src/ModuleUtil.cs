/// <summary>
/// Opens one of three popup panels through PopUpMgr by resource path, with the second argument
/// true, and returns it cast to its panel type; the as cast gives null for any other type.
/// </summary>
public static class ModuleUtil
{
    public static SalerSigns DisplaySalerSignsModule()
    {
        var signPanel = PopUpMgr.getInstance().PopUp("Resources/Share/SalerSign/SalerSigns", true) as SalerSigns;
        return signPanel;
    }

    public static CustomerSelector DisplayCustomerSelector()
    {
        var panel = PopUpMgr.getInstance().PopUp("Resources/Tabs/Customers/CustomerSelector", true) as CustomerSelector;
        return panel;
    }

    public static ShareHistory DisplayShareHistory()
    {
        var panel = PopUpMgr.getInstance().PopUp("Resources/Share/History/ShareHistory", true) as ShareHistory;
        return panel;
    }
}

/// <summary>
/// Resource paths of entrance popups passed to PopUpMgr.PopUp; Entrance opens the login, register
/// and reset panels from the first three.
/// </summary>
public class PathDefine {
    public const string LOGIN = "Resources/Entrance/Login";
    public const string REGISTER = "Resources/Entrance/Register";
    public const string RESET_PWD = "Resources/Entrance/ResetPWD";
    public const string REG_ACTIVE_CODE_HELP = "Resources/Entrance/RegisterActiveCodeHelp";
    public const string REGISTER_AGREEMENT = "Resources/Entrance/RegisterAgreement";
}

/*
 * Central table of Chinese user-facing texts kept as static string fields, which other classes
 * read by name. They cover input validation tips, alert messages and labels; for example,
 * LoginPanel uses InputValidPhone and Entrance uses REGISTER_SUCC_TO_LOGIN.
 */
using UnityEngine;

public class Languages {
    public static string ActiveCodeEmpty = "请输入激活码";
    public static string ActiveCodeUnvalid = "该激活码无效";
    public static string InputValidPhone = "请输入有效的手机号码";
    public static string PwdMustMoreThen = "密码最少为5位";
    public static string PwdNotTheSame = "两次输入的密码必须相同";
    public static string CellPhoneIncorrect = "不是有效的手机号码";
    public static string SMSCodeBtnLabel = "获取验证码";
    /// <summary>
    /// The {phone} token is left in the text for substitution with the phone number.
    /// </summary>
    public static string SMSCodeWillSendToPhone = "验证码稍后会发送到手机{phone}，请注意查收";
    public static string SMSCodeEmpty = "请输入验证码";
    public static string SMSCodeNotMatch = "验证码不符合";
    
    public static string REGISTER_SUCC_TO_LOGIN = "注册成功";

    public static string SELECTOR_LABEL_ALL = "全部";

    public static string PWD_RESET_SUCC = "密码重设成功";

    public static string ONLINE_TP_LABEL_DOWNLOADED = "(已下载)";
    public static string ONLINE_TP_LABEL_DOWNLOADING = "(下载中)";
    public static string ONLINE_TP_LABEL_UPDATEABLE = "(可更新)";
    /// <summary>
    /// Begins with a line break so the note falls on its own line after a label.
    /// </summary>
    public static string ONLINE_TP_LABEL_GUEST_UNUSEABLE = "\n(正式用户可下载)";

    public static string USE_TEXTURE_NONE_PRODUCT_PACK = "本地没有任何产品库，请先到在线产品库下载";
    
    public static string SCENE_SAVE_COMPLETE = "场景已经保存到“我的场景”";

    public static string MASK_TEXTURE_EDIT_SELECT_MARK_FIRST = "请先在左侧选择要使用的模版";
    public static string MASK_TEXTURE_EDIT_SAVE_UNSTANDBY = "还未初始化完毕，请稍后再保存";
    public static string MASK_TEXTURE_EDIT_SAVE_SUCC = "已经保存到“我的贴图”面板，可回到场景使用";

    /// <summary>
    /// The slice and mirror results report the same text as MASK_TEXTURE_EDIT_SAVE_SUCC.
    /// </summary>
    public static string PRODUCT_SLICE_SUCC = "已经保存到“我的贴图”面板，可回到场景使用";
    public static string PRODUCT_MIRROR_SUCC = "已经保存到“我的贴图”面板，可回到场景使用";

    public static string GUEST_AUTH_UNPROCESSABLE = "正式用户才能进行加工";
    /// <summary>
    /// This is the alert that Authority.CheckToTipGuest shows.
    /// </summary>
    public static string GUEST_AUTH_FUNC_INVALID = "正式用户才能使用此功能";
    
    public static string DOWNLOAD_SCENE_WRITE_FAILED = "场景下载失败，可能是可用空间不足";
    public static string DOWNLOAD_PD_WRITE_FAILED = "产品下载失败，可能是可用空间不足";
}

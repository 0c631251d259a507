/*
 * Notification names shared between mediators and panels.
 */
using UnityEngine;


// main中使用，entrance要用到
public class MainNotes {
	/// <summary>
	/// Entrance answers LOGIN, REGISTER and RESET_PWD, each of which opens one panel. A LOGIN body
	/// may carry a user name to prefill.
	/// </summary>
	public const string LOGIN = "login";
	public const string REGISTER = "register";
	public const string RESET_PWD = "resetPwd";
	public const string LOGOUT = "logout";

	public const string INSPECT_PRODUCT = "inspectProduct";
	public const string LOAD_SCENE_TEMPLATE = "loadSceneTemplate";
	public const string VIEW_SCENE = "viewScene";

	public const string EDIT_CUSTOMER = "editCustomer";
	public const string ADD_CUSTOMER = "addCustomer";
	public const string CHANGE_CUSTOMER = "changeCustomer";
	public const string DELETE_CUSTOMER = "deleteCustomer";
    
    public const string OPEN_TEXTURE_SELECTOR = "openTextureSelector";
    public const string SELECT_TEXTURE_DATA = "selectTextureData";
}

using UnityEngine;

public class DeviceRemoteProxy : RemoteProxy<DeviceInfoData>
{

		public new const string NAME = "DeviceRemoteProxy";

		protected override string API {
				get {
						return "http://app.example/server/api/device_info.php";
				}
		}

		protected override string GetListJsonURI () {
				return "user/" + Authority.GetAuthInfo ().uid + "/device.json";
		}

		public DeviceRemoteProxy () : base (NAME) {

		}
		private void OnAddCallback (bool succ, IRemoteData data) {
				if (succ) {
						PlayerPrefs.SetInt ("isAddDevice", 1);
				}
		}
		public void AddDeviceInfo () {
				int isAddDevice = PlayerPrefs.GetInt ("isAddDevice", 0);

				Debug.Log ("isAddDevice:" + isAddDevice);
				Debug.Log ("device_model:" + SystemInfo.deviceModel);

				if (isAddDevice == 0) {

						DeviceInfoData data = new DeviceInfoData ();
						data.device_model = SystemInfo.deviceModel;
						data.device_id = SystemInfo.deviceUniqueIdentifier;
						data.device_name = SystemInfo.deviceName;
						data.operating_system = SystemInfo.operatingSystem;

						#if UNITY_IPHONE || UNITY_EDITOR_OSX
								data.device_type = "ios";
						#elif UNITY_ANDROID || UNITY_EDITOR_WIN
						data.device_type = "android";
						#endif

						Add (data, OnAddCallback);
				}

		}
}

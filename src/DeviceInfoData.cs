/*
 * One device record. DeviceRemoteProxy fills most fields from SystemInfo before adding it.
 */
using UnityEngine;

public class DeviceInfoData : IRemoteData
{
		public int id { get; set; }
		public string device_name { get; set; }
		public string device_id { get; set; }
		public string operating_system { get; set; }
		public string device_model { get; set; }
		public string update_time { get; set; }
		public string device_type { get; set; }
}

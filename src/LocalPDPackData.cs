/*
 * Online pack record extended with a separate local_id property.
 */
using UnityEngine;

public class LocalPDPackData : OnlinePDPackData
{
		public int local_id { get; set; }
}

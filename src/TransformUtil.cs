/*
 * Builds a dotted path from the root down: C under B under A gives A.B.C.
 */
using UnityEngine;

public static class TransformUtil
{
		public static string GetObjFullName(Transform objTransform) {
				string curName = objTransform.name;
				while (objTransform.parent != null) {
						objTransform = objTransform.parent;
						curName = objTransform.name + "." + curName;
				}
				return curName;
		}
}

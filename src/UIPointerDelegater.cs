/*
 * Forwards Unity pointer click and down events to assignable actions, so code can attach handlers
 * to a UI object at runtime.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class UIPointerDelegater : MonoBehaviour,IPointerClickHandler,IPointerDownHandler
{

		public System.Action PointerClickAction = null;
		public System.Action PointerDownAction = null;

		public void OnPointerClick(PointerEventData eventData) {
				if (PointerClickAction != null) {
						PointerClickAction();
				}
		}

		public void OnPointerDown (PointerEventData eventData) {
				if (PointerDownAction != null) {
						PointerDownAction();
				}
		}
}

using UnityEngine;

/// <summary>
/// Turns the model camera where it stands by dragging the pointer, while Rotateable is set.
/// Presses that start over UI do not turn it.
/// </summary>
public class CameraCtrl : MonoBehaviour
{
    public static bool Rotateable;
    // 每移动一个像素转动的角度
    private float degreePerPixel = 0.2f;
    private Vector3 lastPos;
    private bool dragging;

    void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            dragging = !InputUtil.IsPointerOverUGUI();
            lastPos = Input.mousePosition;
        }
        else if (Input.GetMouseButton(0) && dragging)
        {
            Vector3 delta = Input.mousePosition - lastPos;
            lastPos = Input.mousePosition;
            if (Rotateable)
            {
                // Dragging right turns the view left and dragging up tilts it down, so the scene
                // follows the pointer; the tilt stops short of straight up or down.
                Vector3 euler = transform.eulerAngles;
                float pitch = Mathf.Clamp(Mathf.DeltaAngle(0, euler.x) + delta.y * degreePerPixel, -85, 85);
                transform.rotation = Quaternion.Euler(pitch, euler.y - delta.x * degreePerPixel, 0);
            }
        }
        else
        {
            dragging = false;
        }
    }
}

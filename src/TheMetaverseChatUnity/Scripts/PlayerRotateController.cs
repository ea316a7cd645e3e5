/*
 * Spins this object about its vertical axis while dragged and keeps DataManager.isRotating in step
 * with the press.
 */
using UnityEngine;

public class PlayerRotateController : MonoBehaviour {

    void OnDrag(Vector2 delta)
    {
        Debug.Log("Drag");
        DataManager.isRotating = true;
        // Dragging right turns left; delta.x 10 at deltaTime 0.02 gives -8 degrees.
        transform.Rotate(new Vector3(0, -delta.x * Time.deltaTime * 40));
    }
    void OnPress(bool isPress)
    {
        Debug.Log("Press");
        DataManager.isRotating = isPress;
    }
}

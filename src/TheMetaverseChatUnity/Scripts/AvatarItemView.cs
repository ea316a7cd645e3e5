/*
 * Turns an item card about its local Y axis between a front side (0°) and a back side (180°).
 * Rotate and BackRotate pick the side, and each FixedUpdate eases the card toward it. On try-mode
 * cards, Menu is shown only while the back side is the target.
 */
using UnityEngine;

public class AvatarItemView : MonoBehaviour
{
    public float RotateSpeed = 45;
    public bool b_Rotate = false;
    public ItemInfo item;

    public bool isClothing;
    public bool isTry;
    
    public UILabel NameLabel;
    public UILabel PriceLabel;
    public UISprite Icon;
    public GameObject Selected;
    public GameObject HaveLabel;
    public GameObject Menu;
    public GameObject CancelButton;
    public GameObject AddToCartButton;

    private Quaternion TargetQuaternion;
    private bool needRotate = false;
    private bool isFirst = true;

    void OnEnable()
    {
        if (isFirst)
        {
            isFirst = false;
            return;
        }

        // After the first enable, the card snaps straight to the requested side instead of easing,
        // so a card shown again in the middle of a turn appears finished.
        TargetQuaternion = Quaternion.Euler(0, b_Rotate ? 180 : 0, 0);
        if (TargetQuaternion != transform.localRotation)
        {
            transform.localRotation = TargetQuaternion;
            if ( Menu.activeSelf != b_Rotate && isTry)
            {
                Menu.SetActive(b_Rotate);
            }
        }
    }

    void FixedUpdate()
    {
        CheckRotate();
    }

    /// <summary>
    /// 检查旋转
    /// </summary>
    private void CheckRotate()
    {
        if (!isTry)
        {
            return;
        }

        if (!needRotate)
        {
            return;
        }

        TargetQuaternion = Quaternion.Euler(0, b_Rotate ? 180 : 0, 0);
        // With a 0.02 s step and RotateSpeed 45, the lerp factor is 0.9, so about 90% of the
        // remaining turn is covered per step.
        transform.localRotation = Quaternion.Lerp(transform.localRotation, TargetQuaternion, RotateSpeed * Time.deltaTime);

        // A Y-axis quaternion's y is sin(angle/2), so it is 0 at the front and 1 at the back. Menu
        // switches once the gap shrinks to 0.5, midway in that component.
        if (Mathf.Abs(Mathf.Abs(transform.localRotation.y) - TargetQuaternion.y) <= (90f / 180f))
        {
            if (isTry && Menu.activeSelf != b_Rotate)
            {
                Menu.SetActive(b_Rotate);
            }
        }

        // Easing stops when the gap is within 0.5/180, about 0.0028 of the target.
        if (Mathf.Abs(Mathf.Abs(transform.localRotation.y) - TargetQuaternion.y) <= (0.5f / 180f))
        {
            needRotate = false;
        }
    }

    public void Rotate()
    {
        b_Rotate = true;
        needRotate = true;
    }

    public void BackRotate()
    {
        b_Rotate = false;
        needRotate = true;
    }
}

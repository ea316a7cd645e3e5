/*
 * Marks the label currently inside a wheel's trigger. Entering records the label in Choose and
 * shows it larger in a red tint, and leaving restores grey at size 26.
 */
using UnityEngine;

public class ColliderBirth : MonoBehaviour
{

    /// <summary>
    /// Not cleared on exit, so it keeps the last label that entered.
    /// </summary>
    public GameObject Choose;

    void OnTriggerEnter(Collider other)
    {
        if (other.GetComponent<UILabel>() != null)
        {
            UILabel Label = other.GetComponent<UILabel>();
            Choose = other.gameObject;
            Label.color = new Color(255.0f / 255.0f, 103.0f / 255.0f, 103.0f / 255.0f);
            Label.fontSize = 32;
        }
    }

    void OnTriggerExit(Collider other)
    {
        if (other.GetComponent<UILabel>())
        {
            UILabel Label = other.GetComponent<UILabel>();
            Label.color = new Color(136f / 255.0f, 136.0f / 255.0f, 136.0f / 255.0f);
            Label.fontSize = 26;
        }

    }
}

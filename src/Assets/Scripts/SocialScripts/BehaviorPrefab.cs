/*
 * Holds the label and sprite references of one behavior button.
 */
using UnityEngine;

public class BehaviorPrefab : MonoBehaviour 
{
    public UILabel Name;
    public UISprite Icon;
    public UISprite Circle;
    public UISprite CDCircle;
}

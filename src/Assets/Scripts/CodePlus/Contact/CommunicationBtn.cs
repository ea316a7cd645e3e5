/*
 * Shows a tab button as selected or not: SetSelect tints the title and icon, hides the unselected
 * sprite and toggles the Selected object.
 */
using UnityEngine;

public class CommunicationBtn : MonoBehaviour
{
	public UILabel TitleLabel;
	public UISprite IconSprite;
	public UISprite UnselectSprite;
	public GameObject Selected;
	
	private Color SelectedColor;
	private Color UnselectColor;
	
	// Use this for initialization
	void Start ()
	{
		// Channels are written as 0–255 and divided by 255 because Color takes values from 0 to 1.
		SelectedColor = new Color(255f / 255, 103f / 255, 102f / 255);
		UnselectColor = new Color(136f / 255, 136f / 255, 136f / 255);
	}
	
	public void SetSelect(bool bSelect)
	{
		TitleLabel.color = IconSprite.color = bSelect ? SelectedColor : UnselectColor;
		UnselectSprite.enabled = !bSelect;
		Selected.SetActive(bSelect);
	}
}

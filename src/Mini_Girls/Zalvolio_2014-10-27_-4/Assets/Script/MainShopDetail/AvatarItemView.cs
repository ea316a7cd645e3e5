using UnityEngine;

public class AvatarItemView : MonoBehaviour
{
	public ItemInfo item;
	
	public UISprite Icon;
	
	public UILabel NameLabel;
	
	public UILabel PriceLabel;
	
	public GameObject HaveLabel;
	
	public GameObject Menu;
	
	public GameObject AddToCartButton;
	
	public GameObject CancelButton;
	
	public GameObject Selected;
	
	public GameObject FXAddCart;
	
	public bool isClothing;
	
	public bool isTry;
	
	public bool b_Rotate;
	
	public float RotateSpeed = 10;
	
	private void Update()
	{
		if (b_Rotate)
		{
			transform.Rotate(Vector3.forward, RotateSpeed * Time.deltaTime);
		}
	}
	
	public void Rotate()
	{
		Menu.SetActive(!Menu.activeSelf);
		b_Rotate = Menu.activeSelf;
	}
	
	public void BackRotate()
	{
		Menu.SetActive(false);
		b_Rotate = false;
		transform.localRotation = Quaternion.identity;
	}
}

/*
 * Slides a cart entry toward TargetPos each frame, covering 15 × deltaTime of the gap, then snaps
 * and stops within one unit. Setting TargetPos restarts the motion, and clearing canMove pauses
 * it.
 */
using UnityEngine;

public class CartItemView : MonoBehaviour
{
	public CartItem Item;
	
	public UISprite Icon;
	
	public UILabel NameLabel;
	
	public UILabel PriceLabel;
	
	public GameObject DeleteButton;
	
	public float Speed = 15;
	
	public bool canMove = true;
	
	private Vector3 _targetPos;
	
	public Vector3 TargetPos
	{
		get
		{
			return _targetPos;
		}
		set
		{
			_targetPos = value;
			isOver = false;
		}
	}
	
	private bool isOver;
	
	private void Update()
	{
		if (isOver)
		{
			return;
		}
		if (!canMove)
			return;
		
		transform.localPosition = Vector3.Lerp(transform.localPosition, TargetPos, Speed * Time.deltaTime);
		if (Vector3.Distance (transform.localPosition, TargetPos) <= 1)
		{
			transform.localPosition = TargetPos;
			isOver = true;
		}
	}
}

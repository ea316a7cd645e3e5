/*
 * Backs one message row. ShowNewNum shows the unread count from info, and a horizontal drag slides
 * the row 120 units left to reveal DeleteBtn, or back right to hide it.
 */
using UnityEngine;
public class MessageView : MonoBehaviour
{
	public UITexture HeadTexture;
	public UILabel UnreadLabel;
	public GameObject ServiceObject;
	
	public UILabel NameLabel;
	public UISprite SexSprite;
	public UILabel ContentLabel;
	public UILabel TimeLabel;
	
	public GameObject DeleteBtn;
	
	public int ChatPlayerID;
	public MessageInfo info;

	private bool isMoving;
	private float MoveDis;
	private bool isDelete;
	
	public GameObject isService;
	
	public int Type;
	
	public bool SetHead;

	public void ShowNewNum()
	{
		if(info==null)
		{
			return;
		}
		UnreadLabel.gameObject.SetActive((info.NewNum > 0));
		// A count of 100 or more reads 99+, and a count of zero or less hides the label.
		UnreadLabel.text = info.NewNum<100 ? info.NewNum.ToString() : "99+";
	}
	void OnPress (bool isPress)
	{
		isMoving = isPress;
		if(!isPress)
		{
			MoveDis = 0;
		}
	}
	void OnDrag (Vector2 delta)
	{
		if(!isMoving)
		{
			return;
		}
		MoveDis += delta.x;
		// A slide needs 150 units of drag in the direction that changes the state, so further left
		// swipes do nothing while the row is open.
		if(MoveDis >= 150f && isDelete)
		{
			isMoving = false;
			isDelete = false;
			// The offset is scaled by the root's x scale so the slide follows the UI's scaling.
			// Clearing isMoving allows only one slide per press.
			iTween.MoveAdd(gameObject,new Vector3(120f * transform.root.localScale.x,0f),0.2f);
		}
		else if(MoveDis <= -150f && !isDelete)
		{
			isMoving = false;
			isDelete = true;
			iTween.MoveAdd(gameObject,new Vector3(-120f * transform.root.localScale.x,0f),0.2f);
		}
	}
}

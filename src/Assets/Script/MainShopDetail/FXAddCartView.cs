/*
 * Lerps this object toward Target each fixed step, then snaps onto it and destroys itself once
 * within 0.01 units.
 */
using UnityEngine;

public class FXAddCartView : MonoBehaviour
{
	public Transform Target;

	public UISprite Sprite;

	public float Speed = 25;

	private void FixedUpdate()
	{
		transform.position = Vector3.Lerp(transform.position, Target.position, Speed * Time.deltaTime);
		if (Vector3.Distance(transform.position, Target.position) < 0.01f)
		{
			transform.position = Target.position;
			Destroy(gameObject);
		}
	}
}

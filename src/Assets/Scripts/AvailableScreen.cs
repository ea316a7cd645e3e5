using UnityEngine;

/// <summary>
/// Attach to a 3:2 UITexture to use the maximum available
/// screen space. If you have a background, it's a good idea to make it 3:2.
/// </summary>
public class AvailableScreen : MonoBehaviour
{
	public bool IsSetAnchors = false;

	void Awake ()
	{
		float scrRatio = 1.0f * Screen.height / Screen.width;
		
		if(!IsSetAnchors && scrRatio<1.45f)
		{
			float scale = ((1.0f * Screen.height / Screen.width)) / 1.5f;
			Debug.Log(scale);
			gameObject.transform.localScale = new Vector3(
				gameObject.transform.localScale.x * scale,
				gameObject.transform.localScale.y * scale,
				gameObject.transform.localScale.z * scale);
		}
	}
}

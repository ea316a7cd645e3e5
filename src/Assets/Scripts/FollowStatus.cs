using UnityEngine;

/// <summary>
/// The default value 0 is beFollowed, not UnFollow.
/// </summary>
public enum FollowStatus
{
	/// <summary>
	/// 被关注过 
	/// </summary>
	beFollowed,
	/// <summary>
	/// 关注过
	/// </summary>
	Followed,
	/// <summary>
	/// 互相关注
	/// </summary>
	MutualFollow,
	/// <summary>
	/// 未关注
	/// </summary>
	UnFollow,
	/// <summary>
	/// 已拉黑
	/// </summary>
	Black,
}

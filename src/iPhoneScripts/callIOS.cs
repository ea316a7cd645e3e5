/*
 * Exposes native functions linked into the app binary as static C# methods; each call takes no
 * argument or a single string and returns nothing.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public static class callIOS{

	/// <summary>
	/// Unity resolves "__Internal" to functions statically linked into the player, as iOS requires,
	/// so each method name must match an exported native symbol.
	/// </summary>
	[DllImport("__Internal")]
	public static extern void callSystemPhoto();

    [DllImport("__Internal")]
	public static extern void getGameObjectName(string Name);

    [DllImport("__Internal")]
    public static extern void transferPicToCamera(string Path);

    [DllImport("__Internal")]
	public static extern void setVibrator();
	
	[DllImport("__Internal")]
	public static extern void uploadIcon(string Path);

	[DllImport("__Internal")]
	public static extern void login(string PlatformType);

    [DllImport("__Internal")]
    public static extern void getCircleImage(string Path);
}

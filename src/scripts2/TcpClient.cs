using UnityEngine;
using System.Net.Sockets;


public delegate void TcpCallback(int ComdID);


public struct Birth
{
	public int Year;
	public int Month;
	public int Day;
}

public enum ShopType
{
	Avatar =0,
	Record = 1,
	Sticker =2,
	Card =3,
}

public delegate void ChatCallback(string ComdID, int Errcode);

public delegate void RoomCallback(int CmdID);

/*
 * Declares two callback delegates that take an int, and a birth-date struct with year, month and
 * day.
 */
using UnityEngine;
using System.Net.Sockets;


public delegate void TcpCallback(int ComdID);


public struct Birth
{
	public int Year;
	public int Month;
	public int Day;
}

public delegate void RoomCallback(int CmdID);

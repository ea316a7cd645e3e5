using UnityEngine;
using System;

/// <summary>
/// Face is 0, so an unset ItemType field reads as Face.
/// </summary>
public enum ItemType
{
	Face,		//脸
    Hair,       //发型
	Mustache,	//胡子
	Hat,		//帽子
	Glasses,	//眼镜
	Clothes,    //上衣
	Pants,		//裤子
	Dress,		//裙子
	Suit,		//全身服装
	Action,		//动作
}

/*
 * Holds the game's client-side player model and the plain data records passed between the chat,
 * card, shop, message and action screens. Player keeps profile fields, stats, an item bag, a
 * mapping from avatar part to ID and a shopping cart, all behind get/set methods. SetBirthday is
 * the only path that fills in Age and Constellation, since both private setters run from it. The
 * Hp, FCoin, Favour, UnFavour and FansNum "Set" methods add a delta and clamp at zero instead of
 * assigning. BehaviorInfo's movement helpers read positions from its ActionInfo, so that record
 * must be filled before they are called.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

//类势力关系
public enum FamilyType
{
    Star,
    LeftBrain,
    RightBrain,
    EAST,
    NORTH,
    WEST,
    /// <summary>
    /// MAX comes after the six named members, so by default enum numbering its integer value is 6.
    /// </summary>
    MAX
}

//职业倾向性
public enum ItemvProfession
{
    /// <summary>
    /// Members are numbered 0 to 2, the same values as the first three FamilyType members, but the
    /// two enums are separate types and need an explicit cast to convert.
    /// </summary>
    Star,
    LeftBrain,
    RightBrain
}

/// <summary>
/// Mutable record for one player; the get methods return live references to its dictionaries and
/// cart list, not copies.
/// </summary>
public class Player
{
    #region Public Data

    #endregion Public Data

    #region Private Data
    private int PlayerID;
    private string Nickname;            //昵称
    private int Age;
    private int Gender;                 //0-女，1-男
    /// <summary>
    /// Replaced by a new Birth object on every SetBirthday call and null until the first call.
    /// </summary>
    private Birth Birthday;              //生日 年 月 日
    private string Location;            //位置
    private Constellations Constellation;    //星座
 
    private string HeadID;              //头像
    /// <summary>
    /// Public and separate from Bag; none of Player's methods read or write it, so AddBag, ClearBag
    /// and HaveItem never see its contents.
    /// </summary>
    public Dictionary<int, int> BagItemDictionary = new Dictionary<int, int>();
    /// <summary>
    /// Maps item ID to quantity and is changed only through AddBag and ClearBag.
    /// </summary>
    private Dictionary<int, int> Bag = new Dictionary<int, int>();

    private int Hp;                          //体力值
    private int MaxHp;                       //体力上线
    private int HpRecoverTime;               //距离下次体力增加时间，单位秒
    private int FCoin;                       //F币个数
    private int Favour;                      //积极度
    private int UnFavour;                    //消极度
    private int FansNum;                     //粉丝数
    private int StageActionID;               //舞猎场动作表情造型ID
    /// <summary>
    /// Keyed by part name; GetAvatarID adds missing parts, so the key set can grow just from reads.
    /// </summary>
    private Dictionary<string, int> Avatars = new Dictionary<string, int>();     //person part, animation ID
    private List<CartItem> CartList = new List<CartItem>();     //购物车列表
    #endregion Private Data

    #region Interface
    //CTOR
    public Player()
    {
        Bag.Clear();
        Avatars.Clear();
    }
    //PlayerID
    public void SetPlayerID(int id)
    {
        PlayerID = id;
    }
    public int GetPlayerID()
    {
        return PlayerID;
    }
    //Nickname
    public void SetNickname(string name)
    {
        Nickname = name;
    }
    public string GetNickname()
    {
        return Nickname;
    }
    //Age
    void SetAge(int year, int month, int day)
    {
        // Subtracts the birth year, then takes one off if this year's birthday hasn't come yet;
        // for example, born month 6 day 15 and checked on month 6 day 10, 24 years later, gives 24
        // then 23.
        Age = DateTime.Now.Year - year;
        if (DateTime.Now.Month < month || (DateTime.Now.Month == month && DateTime.Now.Day < day))
            Age--;
    }
    public int GetAge()
    {
        return Age;
    }
    //Gender
    public void SetGender(int gender)
    {
        Gender = gender;
    }
    public int GetGender()
    {
        return Gender;
    }
    public bool IsMale()
    {
        return Gender == 1;
    }
    //Birthday
    public void SetBirthday(int year, int month, int day)
    {
        // Sets the date first, then derives Age and Constellation from the same values, so all
        // three stay consistent after each call.
        Birthday = new Birth();
        Birthday.Year = year;
        Birthday.Month = month;
        Birthday.Day = day;
        SetAge(year, month, day);
        SetConstellation(Birthday);
    }
    public Birth GetBirthday()
    {
        return Birthday;
    }
    //Location
    public void SetLocation(string location)
    {
        Location = location;
    }
    public string GetLocation()
    {
        return Location;
    }
    //Constellation
    void SetConstellation(Birth Birthday)
    {
        // A month outside 1 to 12 matches no case and leaves the previous Constellation in place.
        int day = Birthday.Day;
        switch (Birthday.Month)
        {
            case 3:
                //3月21日出生的人是白羊座，
                //3月20日出生的人是双鱼座
                Constellation = day >= 21 ? Constellations.Aries : Constellations.Pisces;
                break;
            case 4:
                //4月20日出生的人是金牛座，
                //4月19日出生的人是白羊座。
                Constellation = day >= 20 ? Constellations.Taurus : Constellations.Aries;
                break;
            case 5:
                //5月21日出生的人是双子座，
                //5月20日出生的人是金牛座。
                Constellation = day >= 21 ? Constellations.Gemini : Constellations.Taurus;
                break;
            case 6:
                //6月22日出生的人是巨蟹座，
                //6月21日出生的人是双子座。
                Constellation = day >= 22 ? Constellations.Cancer : Constellations.Gemini;
                break;
            case 7:
                //7月23日出生的人是狮子座，
                //7月22日出生的人是巨蟹座。
                Constellation = day >= 23 ? Constellations.Leo : Constellations.Cancer;
                break;
            case 8:
                //8月23日出生的人是处女座，
                //8月22日出生的人是狮子座。
                Constellation = day >= 23 ? Constellations.Virgo : Constellations.Leo;
                break;
            case 9:
                //9月23日出生的人是天秤座，
                //9月22日出生的人是处女座。
                Constellation = day >= 23 ? Constellations.Libra : Constellations.Virgo;
                break;
            case 10:
                //10月24日出生的人是天蝎座，
                //10月23日出生的人是天秤座
                Constellation = day >= 24 ? Constellations.Scorpio : Constellations.Libra;
                break;
            case 11:
                //11月23日出生的人是人马座，
                //11月22日出生的人是天蝎座。
                Constellation = day >= 23 ? Constellations.Sagittarius : Constellations.Scorpio;
                break;
            case 12:
                //12月22日出生的人是摩羯座，
                //12月21日出生的人是人马座。
                Constellation = day >= 22 ? Constellations.Capricorn : Constellations.Sagittarius;
                break;
            case 1:
                //1月20日出生的人是宝瓶座，
                //1月19日出生的人是摩羯座
                Constellation = day >= 20 ? Constellations.Aquarius : Constellations.Capricorn;
                break;
            case 2:
                //2月19日出生的人是双鱼座，
                //2月18日出生的人是水瓶座
                Constellation = day >= 19 ? Constellations.Pisces : Constellations.Aquarius;
                break;
        }
    }
    public string GetConstellation()
    {
        // Returns the enum member name, such as "Libra", not a number.
        return Constellation.ToString();
    }
    //HeadID
    public void SetHeadID(string id)
    {
        HeadID = id;
    }
    public string GetHeadID()
    {
        return HeadID;
    }
    //Bag
    public void ClearBag()
    {
        Bag.Clear();
    }
    public void AddBag(int id, int quantity = 1)
    {
        // An existing entry takes the quantity as a delta and is removed once it reaches zero or
        // below; for example, {5: 2} followed by AddBag(5, -2) removes ID 5.
        if (Bag.ContainsKey(id))
        {
            Bag[id] += quantity;
            if (Bag[id] <= 0)
            {
                Bag.Remove(id);
            }
        }
        else
        {
            // A new ID is stored with the quantity exactly as passed, with no check on its sign.
            Bag.Add(id, quantity);
        }
    }
    public bool HaveItem(int id)
    {
        // Checks only that the key exists, not the quantity it holds.
        return Bag.ContainsKey(id);
    }

    //体力
    public void SetHp(int hp)
    {
        // Despite the name, adds a delta: Hp 5 followed by SetHp(-8) clamps to 0; the result is
        // not capped at MaxHp.
        Hp += hp;
        if (Hp <= 0)
        {
            Hp = 0;
        }
    }
    public int GetHp()
    {
        return Hp;
    }
    //体力上限
    public void SetMaxHp(int max)
    {
        MaxHp = max;
    }
    public int GetMaxHp()
    {
        return MaxHp;
    }
    //体力增加倒计时
    public void SetHpRecoverTime(int time)
    {
        HpRecoverTime = time;
    }
    public int GetHpRecoverTime()
    {
        return HpRecoverTime;
    }
    //F币
    public void SetFCoin(int coin)
    {
        // Adds a delta and clamps below at zero; for example, FCoin 10 followed by SetFCoin(-15)
        // gives 0. SetNewFCoin is the variant that assigns an absolute amount.
        FCoin += coin;
        if (FCoin < 0)
        {
            FCoin = 0;
        }
    }
    public void SetNewFCoin(int coin)
    {
        // Assigns instead of adding, with the same floor of zero.
        FCoin = coin;
        if (FCoin < 0)
        {
            FCoin = 0;
        }
    }
    public int GetFCoin()
    {
        return FCoin;
    }
    //积极度
    public void SetFavour(int favour)
    {
        // Same add-and-clamp pattern as SetHp; Favour 3 followed by SetFavour(-3) gives 0.
        Favour += favour;
        if (Favour <= 0)
        {
            Favour = 0;
        }
    }
    public int GetFavour()
    {
        return Favour;
    }
    //消极度
    public void SetUnFavour(int Unfavour)
    {
        // Adds a delta and clamps at zero, as SetFavour does.
        UnFavour += Unfavour;
        if (UnFavour <= 0)
        {
            UnFavour = 0;
        }
    }
    public int GetUnFavour()
    {
        return UnFavour;
    }
    //粉丝数
    public void SetFansNum(int num)
    {
        // Adds a delta and clamps at zero, so the count can't go negative.
        FansNum += num;
        if (FansNum <= 0)
        {
            FansNum = 0;
        }
    }
    public int GetFansNum()
    {
        return FansNum;
    }

    //人物动作表现
    public Dictionary<string, int> GetAvatarDic()
    {
        // Callers get the live dictionary, so their edits change this player's avatar directly.
        return Avatars;
    }
    public void ClearAvatars()
    {
        Avatars.Clear();
    }
    public void SetAvatar(string part, int id)
    {
        // Inserts or overwrites, so each part keeps exactly one ID.
        if (Avatars.ContainsKey(part))
        {
            Avatars[part] = id;
        }
        else
        {
            Avatars.Add(part, id);
        }
    }
    public int GetAvatarID(string part)
    {
        // A read for an unknown part stores ID 0 and logs a warning before returning, so the
        // following lookup can't throw.
        if (!Avatars.ContainsKey(part))
        {
            SetAvatar(part, 0);
            Debug.Log("【WARNING】Undefined part = " + part + ", return 0 and add this part");
        }
        return Avatars[part];
    }

    //舞猎场动作表情造型ID
    public void SetStageActionID(int id)
    {
        StageActionID = id;
    }
    public int GetStageActionID()
    {
        return StageActionID;
    }

    //购物车
    public void ClearCart()
    {
        CartList.Clear();
    }
    public void SetCart(int ItemID, int Quantity, ShopType Type)
    {
        //判断是否已存在这个物品
        bool bHave = false;
        // Matches on both ID and ShopType, so the same item ID under two shop types gives two cart
        // lines.
        for (int i = 0; i < CartList.Count; i++)
        {
            CartItem ci = CartList[i];
            if (ci.ID == ItemID && ci.Type == Type)
            {
                // Replaces the quantity rather than adding to it; CartItem is a class, so changing
                // ci updates the entry held in the list.
                ci.Quantity = Quantity;
                if (ci.Quantity <= 0)
                {
                    // The break right after RemoveAt stops the loop before the shifted indices are
                    // read.
                    CartList.RemoveAt(i);
                }
                bHave = true;
                break;
            }
        }
        //若没有这个物品，则添加
        if (!bHave)
        {
            // A new line is added with the given quantity as passed, even zero or below; Price
            // stays at its default of 0 because SetCart never sets it.
            CartItem NewItem = new CartItem();
            NewItem.ID = ItemID;
            NewItem.Quantity = Quantity;
            NewItem.Type = Type;
            CartList.Add(NewItem);
        }
    }
    public List<CartItem> GetCartList()
    {
        // Returns the live list, so callers can change the cart without going through SetCart.
        return CartList;
    }
    #endregion Interface
}

//聊天室信息
public class ChatRoom
{
    public int ID;                  //房间ID
    public string Name;             //房间名字
    public string Intro;            //简介
    /// <summary>
    /// Count of users currently in the room, held next to MaxLimit, the room's capacity.
    /// </summary>
    public int Online;              //在线人数
    public int Creator;             //创建者ID
    public int MaxLimit;            //最多人数 
    public bool Follow;             //已关注标记
    //UI资源
    public string RoomBG;           //舞猎场背景           
    public string RoomCardBG;       //舞猎场介绍背景
    public string RoomHeadID;       //舞猎场头像
}
//聊天签到信息结构
public class ChatMessage 
{
    /// <summary>
    /// Type and Flag are 16-bit fields, unlike the 32-bit IDs in the other records.
    /// </summary>
    public Int16 Type;
    public Int16 Flag;
    public int FromID;
    public String Name;
    /// <summary>
    /// Held as a 32-bit integer, not as the text timestamps used by ChatMessagePVP and MessageInfo.
    /// </summary>
    public Int32 TimeStamp;
    public String content;
}
//卡片信息
public class UserCardData
{
    public int Count;                   //后续卡片张数
    public int CardStyleType;           //卡片样式
    public List<string> TagNames;       //自定义标签
    /// <summary>
    /// Full Player object for the card's owner, so profile fields come through Player's get
    /// methods.
    /// </summary>
    public Player player;               //卡片对应玩家数据
    public FollowStatus _FollowStatus;  //关注状态
    /// <summary>
    /// Starts true, so the button shows unless a caller turns it off.
    /// </summary>
    public bool bUn_Like = true;        //是否显示不喜欢按钮
}

//购物车条目信息结构
public class CartItem 
{
    public ShopType Type;   //商品类型
    public int ID;          //商品ID
    public int Quantity;    //商品数量
    /// <summary>
    /// SetCart never assigns this, so it stays 0 unless code outside SetCart sets it.
    /// </summary>
    public int Price;       //商品单价
}
//行为属性
public class BehaviorInfo
{
    public int ID;                      //行为
    public string AnimationID;          //行为动画
    public string Name;                 //行为名称
    public int Type;                    //行为类型 eg.坏，好
    public int NeedHP;                  //需求体力值
    public int NeedFcoin;               //需求F币
    public int ItemID;                  //需求物品ID
    public int ItemQuantity;            //需求物品数量
    /// <summary>
    /// Stored as a float, not an int like the other requirement fields.
    /// </summary>
    public float SuccPercent;           //成功概率
    public int NeedSP;                  //需求积极度  
    public int GetCoinBase;             //获得F币数量的保底值
    public float GetCoinPercent;        //获得F币数量的比率
    public int SPBase;                  //获得积极度的保底值
    public int MaxSP;                   //获得积极度的最大值
    public int LoseCoinBase;            //失败偏移F币数量的保底值
    public float MinLoseCoinPercent;    //失败偏移F币数量的下限比率
    public float MaxLoseCoinPercent;    //失败偏移F币数量的上限比率
    /// <summary>
    /// MyToPosition and EneToPosition read positions from this, so it must be assigned before
    /// either is called.
    /// </summary>
    public ActionEffectInfo ActionInfo; //表现信息

    /// <summary>
    /// Starts as an empty list, so it can be read or appended to without a null check.
    /// </summary>
    public List<int> ClothesLimit = new List<int>();         //衣服矫正

    public void MyToPosition(GameObject go, float time)
    {
        // Copies the stored position one component at a time into a new Vector3, which
        // iTween.MoveTo then animates the object toward over the given seconds.
        float x = ActionInfo.MyPos.x;
        float y = ActionInfo.MyPos.y;
        float z = ActionInfo.MyPos.z;
        iTween.MoveTo(go, new Vector3(x, y, z), time);
    }
    public void EneToPosition(GameObject go, float time)
    {
        // Same as MyToPosition but uses EnePos, the position for the second party.
        float x = ActionInfo.EnePos.x;
        float y = ActionInfo.EnePos.y;
        float z = ActionInfo.EnePos.z;
        iTween.MoveTo(go, new Vector3(x, y, z), time);
    }
    public void MoveBack(GameObject go, Vector3 pos)
    {
        // Uses a fixed 0.2-second tween back to a position the caller supplies, instead of a
        // stored one.
        iTween.MoveTo(go, pos, 0.2f);
    }
}
//动作表现信息
public class ActionEffectInfo
{
    public int ID;
    public float Time;           //时间
    public float MoveTime;
    public float BackTime;
    /// <summary>
    /// Target position read by BehaviorInfo.MyToPosition; EnePos below is the matching target for
    /// EneToPosition.
    /// </summary>
    public Vector3 MyPos;        //头像位置
    public Vector3 EnePos;
    //效果
    public string MyEffectName;  //效果名称
    public string MyEffectParent;//父节点
    public Vector3 MyEffectPos;  //位置
    public string EneEffectName;
    public string EneEffectParent;
    public Vector3 EneEffectPos;
    //道具
    public string MyItemName;       //道具名称
    /// <summary>
    /// Separate parent names by gender; Player.IsMale treats Gender 1 as male.
    /// </summary>
    public string MyItemParentMan;  //父节点_男
    public string MyItemParentWoman;//父节点_女
    public string EneItemName;
    public string EneItemParentMan;
    public string EneItemParentWoman;
    //表情
    public int MyFaceID;        //表情ID
    /// <summary>
    /// Start time and duration for the face ID above, given alongside the action's Time.
    /// </summary>
    public float MyFaceStartTime; //表情开始时间
    public float MyFaceLastTime; //表情持续时间
    public int EneFaceID;
    public float EneFaceStartTime; //表情开始时间
    public float EneFaceLastTime; //表情持续时间
}

//互动聊天信息
public class ChatMessagePVP 
{
    public int FromID;
    public int ToID;
    public string Content;
    public int ActionID;
    public string SendTime;
    public int GiftID;
    public int SP;
    public int FCoin;
    public string Name;
}
//消息提醒 型
public class MessageInfo
{
    public string Name;             //昵称
    public string Time;             //消息发送时间
    public string Content;          //消息
    public string HeadID;           //头像
    public int ChatPlayerID;        //用于进入聊天的聊天人ID
    public bool Notice;             //是否观看过该消息
    public int NewNum;              //消息更新未读数量
    /// <summary>
    /// An int code instead of an enum, so only the meanings listed in this comment are defined.
    /// </summary>
    public int Type;                //消息类型 0-私聊（未开启聊天的消息条目）1-私聊（开启聊天的消息条目）2-系统提示消息 3-游戏内推荐消息
}

//关注玩家列表 型
public class FollowInfo
{
    public string HeadID;           //头像
    public string Name;             //昵称  
    public int Gender;              //性别 0女 1男
    public int PlayerID;            //玩家ID
    /// <summary>
    /// Uses the same FollowStatus type as UserCardData and PlayerCardInfo.
    /// </summary>
    public FollowStatus Status;     //关注状态 
}
//头像view数据
public class HeadPlayerInfo
{
    public int PlayerID;        //id
    public string Name;         //姓名
    public int Gender;          //性别 0女 1男
    public string HeadID;       //头像
    /// <summary>
    /// Float, the same as the Distance field in PlayerCardInfo.
    /// </summary>
    public float Distance;      //距离
    public int RankNum;         //排名
    public int BirthYear;       //生日年
    public int BirthMonth;      //生日月
    public int BirthDay;        //生日日
    public int FCoin;           //F币
    public int SP;              //积极度
}
/// <summary>
/// 头像view卡信息
/// </summary>
public class PlayerCardInfo
{
    public int PlayerID;                        //玩家ID
    public string Name;                         //玩家姓名
    public int SP;                              //玩家积极度
    public int FCoin;                           //玩家F币
    public string HeadID;                       //头像
    public string Location;                     //所在位置
    public int Gender;                          //性别 0女 1男
    public int BirthYear;                       //生日年
    public int BirthMonth;                      //生日月
    public int BirthDay;                        //生日日 
    public int FansNum;                         //粉丝数量
    public bool isOnline;                       //是否在线
    public float Distance;                      //距离
    /// <summary>
    /// PositionX, PositionY and Content are parallel arrays of length 3; index i of each describes
    /// the same bubble.
    /// </summary>
    public float[] PositionX = new float[3];    //气泡X坐标
    public float[] PositionY = new float[3];    //气泡Y坐标
    public string[] Content = new string[3];    //气泡内容
    public Color CardColor;                     //卡片颜色
    /// <summary>
    /// Keyed by ItemID, unlike Player.Avatars, which is keyed by part name.
    /// </summary>
    public Dictionary<int,int> AvatarDictionary=new Dictionary<int,int>();//key为ItemID

    public FollowStatus FollowSta;
}

using Boomlagoon.JSON;
using System.Xml;
using System;

using UnityEngine;
using System.Collections.Generic;

//卡片样式类型
public enum UserCardStyleType
{
    Style_One,          //头像一定义，色块，个性签名
    Style_Two,          //头像二定义，色块，标签
    Style_Three,        //头像三定义，无色块，个性签名
    Style_Four,        //头像四定义，无色块，标签
}

//商品类型
public enum ShopType
{
    Avatar,         //形象
    Record,         //记录
    Sticker,        //贴纸
    Card            //卡片
}

//配置管理
public class ConfigManager : MonoBehaviour
{
	private static ConfigManager _instance;

    #region 静态变量 与 方法
    //用于查询并置换使用的ID
    private static Dictionary<string, int> StageImageDictionary;
    private static Dictionary<string, int> ShopImageDictionary;

	/// <summary>
	/// Null until some ConfigManager's Awake has run, so read it from Start or later, not from
	/// another script's Awake.
	/// </summary>
	public static ConfigManager Instance
	{
		get
		{
			return _instance;
		}
        set
        {
            _instance = value;
        }
	}
    #endregion 静态变量 与 方法

    #region 变量
    //图集
    public UIAtlas FaceAtlas;
    public UIAtlas ActionAtlas;
    public UIAtlas HairAtlas;
    public UIAtlas MustacheAtlas;
    public UIAtlas DressAtlas;
    public UIAtlas HatAtlas;
    public UIAtlas GlassesAtlas;
    public UIAtlas ClothesAtlas;
    public UIAtlas PantsAtlas;
    public UIAtlas SuitAtlas;

    public Dictionary<int, ItemInfo> ItemInfoDictionary = new Dictionary<int, ItemInfo>();
    public Dictionary<short, string> ErrorDictionary = new Dictionary<short, string>();    //服务器错误信息
    #endregion 变量

    //awake
	void Awake()
	{
		// A newly awakened instance destroys the GameObject of the existing one and takes over, so
		// the most recently loaded ConfigManager always wins. DontDestroyOnLoad then keeps it
		// across scene loads.
		if(_instance != null && _instance != this)
		{
			Destroy(_instance.gameObject);
		}
		_instance = this;
		DontDestroyOnLoad(this.gameObject);
	}
    //start
    void Start()
    {
        // The tables are filled in Start, so ItemInfoDictionary and ErrorDictionary are still
        // empty during every Awake.
        ParseItem();
        InitErrorCode();
    }

    //解析商品
    void ParseItem()
    {
        // The old dictionary is cleared and then replaced, so a caller holding the previous
        // reference sees it emptied, not refilled.
        ItemInfoDictionary.Clear();
        // Needs a TextAsset named ItemXML under a Resources folder. If it is missing, ItemTA is
        // null and the LoadXml call throws.
        TextAsset ItemTA = Resources.Load("ItemXML") as TextAsset;
        ItemInfoDictionary = new Dictionary<int, ItemInfo>();

        XmlDocument xmlDefinition = new XmlDocument();
        xmlDefinition.LoadXml(ItemTA.text);
        XmlNodeList xnList = xmlDefinition.SelectSingleNode("Root").ChildNodes;

        // Every child of Root is cast to XmlElement, so a comment or text node there throws
        // InvalidCastException.
        foreach (XmlElement item in xnList)
        {
            ItemInfo NII = new ItemInfo();
            // A missing or non-numeric value in a numeric attribute makes int.Parse throw, and the
            // rest of the file is not loaded.
            NII.ID = int.Parse(item.GetAttribute("ID"));
            NII.ItemID = item.GetAttribute("ItemID");
            NII.Name = item.GetAttribute("Name");
            NII.Price = int.Parse(item.GetAttribute("Price"));
            NII.Gender = int.Parse(item.GetAttribute("Gender"));
            NII.Parts = new List<ItemType>();
            // Position is a JSON array of numbers. Each number is turned back into a string and
            // matched against the numeric cases of SwitchItemType, so [2,6] gives Hair, then
            // Clothes.
            JSONArray jsonArray = JSONArray.Parse(item.GetAttribute("Position"));
            for (int i = 0; i < jsonArray.Length; i++)
            {
                NII.Parts.Add(SwitchItemType(jsonArray[i].Number.ToString()));
            }
            NII.Type = SwitchItemType(item.GetAttribute("Type"));
            NII.isNew = int.Parse(item.GetAttribute("isNew"));
            NII.Show = int.Parse(item.GetAttribute("Show"));
            // A duplicate ID throws ArgumentException, and the items after it are not loaded.
            ItemInfoDictionary.Add(NII.ID, NII);
        }
    }

    void InitErrorCode()
    {
        ErrorDictionary.Clear();
        TextAsset ErrorTA = Resources.Load("ErrorXML") as TextAsset;
        XmlDocument xmlDefinition = new XmlDocument();
        xmlDefinition.LoadXml(ErrorTA.text);
        XmlNodeList xnList = xmlDefinition.SelectSingleNode("Root").ChildNodes;

        foreach (XmlElement item in xnList)
        {
            // Codes must fit in a short (-32768 to 32767). Larger values throw OverflowException,
            // and a repeated code throws on Add.
            Int16 Num = Int16.Parse(item.GetAttribute("ErrorCode"));
            string Name = item.GetAttribute("ErrorMSG");
            ErrorDictionary.Add(Num, Name);
        }
    }



    #region 转换商品类型
    //转换商品类型
    public ShopType SwitchShopType(string type)
    {
        // Matching is exact and case-sensitive. Any other string logs an error and falls back to
        // Avatar.
        ShopType st= ShopType.Avatar;
        switch (type)
        {
            case "Avatar":
                st = ShopType.Avatar;
                break;
            case "Record":
                st = ShopType.Record;
                break;
            case "Sticker":
                st = ShopType.Sticker;
                break;
            case "Card":
                st = ShopType.Card;
                break;
            default:
                Debug.LogError("Undefined type: "+ type);
                break;
        }
        return st;
    }

    //转换商品物品类型
    public ItemType SwitchItemType(string type)
    {
        // Accepts both the numeric form that comes from Position and the names. "3_M" maps to
        // Mustache and "3_F" maps to Dress. Any other string silently falls back to Clothes.
        ItemType st = ItemType.Clothes;
        switch (type)
        {
            case "0":
            case "Face":
                st = ItemType.Face;
                break;
            case "1":
            case "Action":
                st = ItemType.Action;
                break;
            case "2":
            case "Hair":
                st = ItemType.Hair;
                break;
            case "3":
            case "3_M":
            case "Mustache":
                st = ItemType.Mustache;
                break;
            case "4":
            case "Hat":
                st = ItemType.Hat;
                break;
            case "5":
            case "Glasses":
                st = ItemType.Glasses;
                break;
            case "6":
            case "Clothes":
                st = ItemType.Clothes;
                break;
            case "7":
            case "Pants":
                st = ItemType.Pants;
                break;
            case "8":
            case "Suit":
                st = ItemType.Suit;
                break;
            case "9":
            case "3_F":
            case "Dress":
                st = ItemType.Dress;
                break;
          
        }
        return st;
    }
    #endregion 转换商品类型

    #region 时间戳
    //获取时间戳
    public int GetTimeStamp()
    {
        int timestamp = 0;
        // TimeZone.ToLocalTime treats the unspecified-kind epoch as UTC, so subtracting it from
        // local Now gives Unix seconds. The int cast overflows once the count passes int.MaxValue
        // (2147483647).
        System.DateTime starttime = System.TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
        timestamp = (int)(System.DateTime.Now - starttime).TotalSeconds;
        return timestamp;
    }
    public string TimeStamp2Str()
    {
        int timeStamp = GetTimeStamp();
        string str = TimeStamp2Str(timeStamp);
        return str;
    }
    public string TimeStamp2Str(int stamp)
    {
        string str = string.Empty;
        DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
        // Appending seven zeros multiplies by 10^7 and turns seconds into 100 ns ticks: 90 becomes
        // 900000000 ticks, which is 1 min 30 s. Only the hour and minute of the local result are
        // kept, so 3600 gives 01:00 in a UTC zone.
        long lTime = long.Parse(stamp + "0000000");
        TimeSpan toNow = new TimeSpan(lTime); //得到时间差值  
        DateTime dt_1 = dtStart.Add(toNow);
        //dt_1就是时间戳转换后的时间
        str = dt_1.Hour.ToString().PadLeft(2, '0') + ":" + dt_1.Minute.ToString().PadLeft(2, '0');
        return str;
    }
    #endregion 时间戳

    #region Atlas
    //确定图集
    public UIAtlas SwitchAtlas(ItemType type)
    {
        // Returns null for any ItemType without a case here, or when the matching atlas field was
        // not assigned.
        UIAtlas ua = null;
        switch (type)
        {
            case ItemType.Action:
                ua = ActionAtlas;
                break;
            case ItemType.Clothes:
                ua = ClothesAtlas;
                break;
            case ItemType.Dress:
                ua = DressAtlas;
                break;
            case ItemType.Face:
                ua = FaceAtlas;
                break;
            case ItemType.Glasses:
                ua = GlassesAtlas;
                break;
            case ItemType.Hair:
                ua = HairAtlas;
                break;
            case ItemType.Hat:
                ua = HatAtlas;
                break;
            case ItemType.Mustache:
                ua = MustacheAtlas;
                break;
            case ItemType.Pants:
                ua = PantsAtlas;
                break;
            case ItemType.Suit:
                ua = SuitAtlas;
                break;
        }
        return ua;
    }
    #endregion Atlas

}

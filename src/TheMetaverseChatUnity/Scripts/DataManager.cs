/*
 * Holds one scene-persistent instance that turns server JSON into the static player, the
 * AppController bind list and the room list, and builds name-keyed animation and effect lookups at
 * Start. LoadAvatar dresses a model in two steps. First, GetAvatarParts maps the model's named
 * child objects into Part. Then ChangeClothes swaps each slot's skinned mesh, texture or animation
 * from Resources. Part and beCoveredParts are shared instance state, so only one model can be
 * dressed at a time, and suit or dress items must be applied first so that the parts they cover
 * are recorded before the other slots load.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;

public class DataManager : MonoBehaviour {

    private static DataManager _instance;
    public static DataManager Instance
    {
        get { return _instance; }
        set { _instance = value; }
    }

    /// <summary>
    /// 图片地址
    /// </summary>
    public static string ImageHost = string.Empty;
    /// <summary>
    /// 男士动作列表
    /// </summary>
    public Dictionary<string, AnimationClip> MaleAnimDic;
    public List<AnimationClip> FAnimation = new List<AnimationClip>();
    public List<AnimationClip> FBAnimation = new List<AnimationClip>();
    public List<AnimationClip> MAnimation = new List<AnimationClip>();
    public List<AnimationClip> MBAnimation = new List<AnimationClip>();
    public List<GameObject> PVPEffect = new List<GameObject>();
    public List<GameObject> PVPItem = new List<GameObject>();
    /// <summary>
    /// 女士动作列表
    /// </summary>
    public Dictionary<string, AnimationClip> FemaleAnimDic;
    /// <summary>
    /// 表情特效
    /// </summary>
    public Dictionary<string, GameObject> ChatEffectDictionary;
    /// <summary>
    /// 道具特效
    /// </summary>
    public Dictionary<string, GameObject> ChatItemDictionary;
    /// <summary>
    /// 玩家数据
    /// </summary>
    public static Player player;
    /// <summary>
    /// 男性基础模型
    /// </summary>
    public GameObject MaleBase;
    /// <summary>
    /// 女性基础模型
    /// </summary>
    public GameObject FemaleBase;

    /// <summary>
    /// 聊天室聊天模型
    /// </summary>
    public GameObject PVPMale;
    public GameObject PVPFemale;
    /// <summary>
    /// 舞台聊天模型
    /// </summary>
    public GameObject StageMale;
    public GameObject StageFemale;
    /// <summary>
    /// 首界面默认模型
    /// </summary>
    public GameObject MainMale;
    public GameObject MainFemale;
    /// <summary>
    /// 无人聊天特效
    /// </summary>
    public GameObject NoPersonPre;
    /// <summary>
    /// 聊天室列表
    /// </summary>
    public List<ChatRoom> ChatRoomList = new List<ChatRoom>();
    /// <summary>
    /// 被衣物遮盖的身体部位
    /// </summary>
    private List<ItemType> beCoveredParts = new List<ItemType>();
    /// <summary>
    /// 身体部位
    /// </summary>
    private Dictionary<ItemType, GameObject> Part = new Dictionary<ItemType, GameObject>();

    // 不佩戴物品的ID
    private int FaceNude = 4001;
    /// <summary>
    /// These are the IDs GetNudeID hands back per slot and gender. During loading, a suit or dress
    /// slot holding this ID is treated as empty.
    /// </summary>
    private int m_ActionNude = 111000;
    private int m_HairNude = 12009;
    private int m_HatNude = 14000;
    private int m_GlassesNude = 15000;
    private int m_ClothesNude = 16000;
    private int m_PantsNude = 17000;
    private int m_MustacheNude = 13000;


    private int f_ActionNude = 211000;
    private int f_HairNude = 22001;
    private int f_HatNude = 24000;
    private int f_GlassesNude = 25000;
    private int f_ClothesNude = 26000;
    private int f_PantsNude = 27000;
    /// <summary>
    /// 是否在旋转模型
    /// </summary>
    public static bool isRotating;
    private static Dictionary<string, int> eb;

    

    /// <summary>
    /// A newer instance wins. An existing different instance has its whole GameObject destroyed,
    /// and this one is then kept across scene loads.
    /// </summary>
    void Awake()
    {
        if (_instance != null && _instance != this)
        {
            Destroy(_instance.gameObject);
        }
        _instance = this;
        DontDestroyOnLoad(gameObject);
    }

    // Use this for initialization
    void Start()
    {
        // The animation and effect dictionaries stay null until this runs, so reads made before
        // Start see null.
        LoadAnimDic();
        LoadEffect();
    }

    /// <summary>
    /// 初始化账户数据
    /// </summary>
    /// <param name="data"></param>
    public void InitializeAccountInfo(JSONObject data)
    {
        // Bind is rebuilt from scratch on each call, so any flag that is absent or not 1 leaves
        // that service unbound. For example, BindMoblie=1 with BindQQ=0 yields only Phone.
        AppController.Instance.Bind.Clear();

        int hasMoblieAuth = (int)data.GetNumber("BindMoblie");
        if (hasMoblieAuth == 1)
        {
            AppController.Instance.Bind.Add((int)ThirdParty.Phone);
            AppController.Instance.PhoneNum = data.GetString("Moblie");
        }

        int hasQQAuth = (int)data.GetNumber("BindQQ");
        if (hasQQAuth == 1)
        {
            AppController.Instance.Bind.Add((int)ThirdParty.QQ);
        }

        int hasWeChatAuth = (int)data.GetNumber("BindWechat");
        if (hasWeChatAuth == 1)
        {
            AppController.Instance.Bind.Add((int)ThirdParty.WeChat);
        }
    }

    public void InitializePlayerData(JSONObject data)
    {
        // The static player is replaced on every call, so a Player reference kept from an earlier
        // call no longer receives updates.
        player = new Player();

        int playerID = (int)data.GetNumber("PlayerID");
        player.SetPlayerID(playerID);

        int gender = (int)data.GetNumber("Gender");
        player.SetGender(gender);

        string nickname = data.GetString("Nickname");
        player.SetNickname(nickname);

        string headID = data.GetString("HeadID");
        player.SetHeadID(headID);

        int year = (int)data.GetNumber("BirthYear");
        int month = (int)data.GetNumber("BirthMonth");
        int day = (int)data.GetNumber("BirthDay");
        player.SetBirthday(year, month, day);

        string location = data.GetString("Location");
        player.SetLocation(location);

        int maxHp = (int)data.GetNumber("MaxHP");
        player.SetMaxHp(maxHp);

        int hp = (int)data.GetNumber("HP");
        player.SetHp(hp);

        int fcoin = (int)data.GetNumber("FCoin");
        player.SetFCoin(fcoin);

        int fansNum = (int)data.GetNumber("Fans");
        player.SetFansNum(fansNum);

        int hpTime = (int)data.GetNumber("HPTime");
        player.SetHpRecoverTime(hpTime);

        // Avatar slots are keyed by the ItemType name, the same key LoadAvatar passes to
        // GetAvatarID when dressing the model.
        player.ClearAvatars();
        int faceID = (int)data.GetNumber("AVATAR_FACE");
        player.SetAvatar(ItemType.Face.ToString(), faceID);

        int hairID = (int)data.GetNumber("AVATAR_HAIR");
        player.SetAvatar(ItemType.Hair.ToString(), hairID);

        int mustacheID = (int)data.GetNumber("AVATAR_MUSTACHE");
        player.SetAvatar(ItemType.Mustache.ToString(), mustacheID);

        int hatID = (int)data.GetNumber("AVATAR_HAT");
        player.SetAvatar(ItemType.Hat.ToString(), hatID);

        int glassesID = (int)data.GetNumber("AVATAR_GLASSES");
        player.SetAvatar(ItemType.Glasses.ToString(), glassesID);

        int clothesID = (int)data.GetNumber("AVATAR_CLOTHES");
        player.SetAvatar(ItemType.Clothes.ToString(), clothesID);

        int pantsID = (int)data.GetNumber("AVATAR_PANTS");
        player.SetAvatar(ItemType.Pants.ToString(), pantsID);

        int dressID = (int)data.GetNumber("AVATAR_DRESS");
        player.SetAvatar(ItemType.Dress.ToString(), dressID);

        int suitID = (int)data.GetNumber("AVATAR_SUIT");
        player.SetAvatar(ItemType.Suit.ToString(), suitID);

        int idleID = (int)data.GetNumber("AVATAR_IDLE");
        player.SetAvatar(ItemType.Action.ToString(), idleID);

        player.ClearBag();
        JSONArray bag = data.GetArray("Bag");
        // Bag entries supply numeric Id and Num fields, which are cast to int.
        for (int i = 0; i < bag.Length; i++)
        {
            JSONObject itemObj = bag[i].Obj;
            int itemID = (int)itemObj.GetNumber("Id");
            int itemNum = (int)itemObj.GetNumber("Num");
            player.AddBag(itemID, itemNum);
        }

        player.ClearCart();
        JSONArray shopCart = data.GetArray("ShopCart");
        for (int i = 0; i < shopCart.Length; i++)
        {
            JSONObject itemObj = shopCart[i].Obj;
            // Unlike Bag, cart fields arrive as strings and go through int.Parse, which throws on
            // non-numeric text and skips everything after it, including ImageHost.
            int itemID = int.Parse(itemObj.GetString("ItemID"));
            int itemNum = int.Parse(itemObj.GetString("ItemNum"));
            ShopType type = ConfigManager.Instance.SwitchShopType(itemObj.GetString("ShopType"));
            player.SetCart(itemID, itemNum, type);
        }

        ImageHost = data.GetString("ImageHost");

        bool bCanGetMoney = data.GetBoolean("bDailyBonus");
        AppController.Instance.CanGetMoney = bCanGetMoney;
    }

    /// <summary>
    /// 初始化房间列表
    /// </summary>
    /// <param name="data"></param>
    public void InitializeChatRoomList(JSONObject data)
    {
        // The list is emptied before parsing, so it mirrors only the latest server response.
        ChatRoomList.Clear();
        JSONArray rooms = data.GetArray("ChatRoom");

        for (int i = 0; i < rooms.Length; i++)
        {
            JSONObject roomData = rooms[i].Obj;
            ChatRoom room = new ChatRoom();
            room.ID = (int)roomData.GetNumber("RoomID");
            room.Creator = (int)roomData.GetNumber("RoomCreator");
            room.Name = roomData.GetString("RoomName");
            room.Intro = roomData.GetString("RoomDescription");
            room.MaxLimit = (int)roomData.GetNumber("RoomMax");
            room.Online = (int)roomData.GetNumber("RoomOnline");
            // Follow is true only when RoomFollow is exactly 1.
            room.Follow = roomData.GetNumber("RoomFollow") == 1 ? true : false;
            room.RoomBG = roomData.GetString("RoomBg");
            room.RoomCardBG = roomData.GetString("RoomCoverBig");
            room.RoomHeadID = roomData.GetString("RoomCoverSmall");

            ChatRoomList.Add(room);
        }
    }

    /// <summary>
    /// 检查玩家是否拥有指定数量的物品
    /// </summary>
    /// <param name="ItemID"></param>
    /// <param name="Quantity"></param>
    /// <returns></returns>
    public bool HaveItem(int ItemID, int Quantity = 1)
    {
        // For a bag holding {5: 2}, HaveItem(5) and HaveItem(5, 2) return true, while HaveItem(5,
        // 3) or an absent ID return false.
        if (player.BagItemDictionary.ContainsKey(ItemID) && player.BagItemDictionary[ItemID] >= Quantity)
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// 获取角色身体部位
    /// </summary>
    /// <param name="PlayerAvatar"></param>
    public void GetAvatarParts(Transform PlayerAvatar)
    {
        // Only direct children whose names match exactly are mapped. Two children with the same
        // slot name would make Dictionary.Add throw.
        Part.Clear();
        foreach (Transform t in PlayerAvatar)
        {
            switch (t.name)
            {
                case "Face":
                    Part.Add(ItemType.Face, t.gameObject);
                    break;
                case "Hat":
                    Part.Add(ItemType.Hat, t.gameObject);
                    break;
                case "Mustache":
                    Part.Add(ItemType.Mustache, t.gameObject);
                    break;
                case "Clothes":
                    Part.Add(ItemType.Clothes, t.gameObject);
                    break;
                case "Pants":
                    Part.Add(ItemType.Pants, t.gameObject);
                    break;
                case "Glasses":
                    Part.Add(ItemType.Glasses, t.gameObject);
                    break;
                case "Hair":
                    Part.Add(ItemType.Hair, t.gameObject);
                    break;
                case "Dress":
                    Part.Add(ItemType.Dress, t.gameObject);
                    break;
                default:
                    break;
            }
        }
        // Action has no mesh object. The null entry lets loops over Part.Keys reach Action so its
        // animation is applied, while loops over the values skip it.
        Part.Add(ItemType.Action, null);
    }

    private GameObject GetPart(ItemType type)
    {
        // Suit and dress meshes are drawn on the Clothes object, so both resolve to that slot.
        if (type == ItemType.Suit || type == ItemType.Dress)
        {
            type = ItemType.Clothes;
        }
        if (!Part.ContainsKey(type))
        {
            Debug.Log("Undefined part : ItemType = " + type);
            return null;
        }
        return Part[type];
    }

    private Transform FindChild(Transform t, string searchName)
    {
        // The search is depth-first, and the first name match in pre-order is returned.
        foreach (Transform tr in t)
        {
            string sName = tr.name;
            if (sName == searchName)
            {
                return tr;
            }

            Transform tf = FindChild(tr, searchName);
            if (tf != null)
            {
                return tf;
            }
        }
        return null;
    }
    /// <summary>
    /// 加载特效资源到Dictionary
    /// </summary>
    public void LoadEffect()
    {
        // Both dictionaries are rebuilt on each call. Prefabs are keyed by their name, so
        // duplicate names in one list make Add throw.
        ChatEffectDictionary = new Dictionary<string, GameObject>();
        foreach (GameObject item in PVPEffect)
        {
            ChatEffectDictionary.Add(item.name, item);
        }
        ChatItemDictionary = new Dictionary<string, GameObject>();
        foreach (GameObject item in PVPItem)
        {
            ChatItemDictionary.Add(item.name, item);
        }
    }

    /// <summary>
    /// 加载动作资源到Dictionary
    /// </summary>
    public void LoadAnimDic()
    {
        MaleAnimDic = new Dictionary<string, AnimationClip>();
        FemaleAnimDic = new Dictionary<string, AnimationClip>();

        // One event that calls CheckAnimMove at time 0 is shared across every clip added below.
        AnimationEvent animEvent = new AnimationEvent();
        animEvent.functionName = "CheckAnimMove";
        animEvent.time = 0f;

        foreach (AnimationClip item in MAnimation)
        {
            AnimationClip temp = item;
            // Keys combine the gender letter, clip name and set number. For example, a clip named
            // Idle becomes "MIdle_1" from MAnimation and "MIdle_2" from MBAnimation.
            MaleAnimDic.Add("M" + item.name + "_1", temp);
            temp.AddEvent(animEvent);
        }

        foreach (AnimationClip item in MBAnimation)
        {
            AnimationClip temp = item;
            MaleAnimDic.Add("M" + item.name + "_2", temp);
            temp.AddEvent(animEvent);
        }

        foreach (AnimationClip item in FAnimation)
        {
            AnimationClip temp = item;
            FemaleAnimDic.Add("F" + item.name + "_1", temp);
            temp.AddEvent(animEvent);
        }

        foreach (AnimationClip item in FBAnimation)
        {
            AnimationClip temp = item;
            FemaleAnimDic.Add("F" + item.name + "_2", temp);
            temp.AddEvent(animEvent);
        }
    }

    /// <summary>
    /// 加载装扮
    /// </summary>
    /// <param name="model"></param>
    /// <param name="AvatarDic"></param>
    public void LoadAvatar(GameObject model, Dictionary<string, int> AvatarDic)
    {
        GetAvatarParts(model.transform);
        // Gender is read from the model name, so any name without "Female" is treated as male.
        bool isMale = !model.name.Contains("Female");
        beCoveredParts.Clear();

        // 加载套装或连衣裙
        int SuitAvatarID = AvatarDic.ContainsKey(ItemType.Suit.ToString()) ? AvatarDic[ItemType.Suit.ToString()] : 0;
        if (SuitAvatarID != 0 && SuitAvatarID != GetNudeID(ItemType.Suit, isMale))
        {
            ChangeClothes(model, SuitAvatarID, false, false);
        }
        else if (!isMale)
        {
            // Dresses are considered only for female models and only when no suit was loaded.
            int DressAvatarID = AvatarDic.ContainsKey(ItemType.Dress.ToString()) ? AvatarDic[ItemType.Dress.ToString()] : 0;
            if (DressAvatarID != 0 && DressAvatarID != GetNudeID(ItemType.Dress, false))
            {
                ChangeClothes(model, DressAvatarID, false, false);
            }
        }

        foreach (ItemType type in Part.Keys)
        {
            if (!AvatarDic.ContainsKey(type.ToString()))
            {
                continue;
            }

            // 跳过套装和连衣裙
            if (type == ItemType.Suit || type == ItemType.Dress)
            {
                continue;
            }
            // Covered parts stay hidden and are not loaded. Clothes is left alone because the suit
            // or dress mesh now occupies that object.
            if (beCoveredParts.Contains(type))
            {
                // 被遮盖的部位(上衣除外)隐藏
                if (type != ItemType.Clothes && Part[type] != null)
                {
                    Part[type].SetActive(false);
                }
                continue;
            }

            // When loadAll is true, parts outside this item's list are not shown again, so parts
            // already hidden by the suit or dress stay hidden.
            ChangeClothes(model, AvatarDic[type.ToString()], false, true);
        }
    }

    /// <summary>
    /// 加载角色装备
    /// </summary>
    /// <param name="model"></param>
    public void LoadAvatar(GameObject model)
    {
        // This version reads every Part slot from the static player rather than from a given
        // dictionary, so each slot is loaded whether or not the player set it.
        GetAvatarParts(model.transform);
        beCoveredParts.Clear();

        // 加载套装或连衣裙
        int SuitAvatarID = player.GetAvatarID(ItemType.Suit.ToString());
        if (SuitAvatarID != 0 && SuitAvatarID != GetNudeID(ItemType.Suit, player.IsMale()))
        {
            ChangeClothes(model, SuitAvatarID, false, false);
        }
        else if (!player.IsMale())
        {
            int DressAvatarID = player.GetAvatarID(ItemType.Dress.ToString());
            if (DressAvatarID != 0 && DressAvatarID != GetNudeID(ItemType.Dress, false))
            {
                ChangeClothes(model, DressAvatarID, false, false);
                // 将被连衣裙遮盖住的部分加入列表
                foreach (ItemType type in ConfigManager.Instance.ItemInfoDictionary[DressAvatarID].Parts)
                {
                    if (!beCoveredParts.Contains(type))
                    {
                        beCoveredParts.Add(type);
                    }
                }
            }
        }

        //对身体除套装和连衣裙以外的部位进行加载
        foreach (ItemType type in Part.Keys)
        {
            // 跳过套装和连衣裙
            if (type == ItemType.Suit || type == ItemType.Dress)
            {
                continue;
            }
            if (beCoveredParts.Contains(type))
            {
                // 被遮盖的部位(上衣除外)隐藏
                if (type != ItemType.Clothes)
                {
                    Part[type].SetActive(false);
                }
                continue;
            }

            ChangeClothes(model, player.GetAvatarID(type.ToString()), false, true);
        }
    }

    /// <summary>
    /// 获得部位的裸体ID
    /// </summary>
    /// <param name="type"></param>
    /// <returns></returns>
    public int GetNudeID(ItemType type, bool isMale)
    {
        // Types the switch does not cover return 0. The caller checks for 0 and the nude ID alike,
        // so both count as an empty slot.
        int nudeID = 0;
        switch (type)
        {
            case ItemType.Action:
                nudeID = isMale ? m_ActionNude : f_ActionNude;
                break;
            case ItemType.Face:
                nudeID = FaceNude;
                break;
            case ItemType.Hair:
                nudeID = isMale ? m_HairNude : f_HairNude;
                break;
            case ItemType.Hat:
                nudeID = isMale ? m_HatNude : f_HatNude;
                break;
            case ItemType.Glasses:
                nudeID = isMale ? m_GlassesNude : f_GlassesNude;
                break;
            case ItemType.Dress:
            case ItemType.Clothes:
            case ItemType.Suit:
                nudeID = isMale ? m_ClothesNude : f_ClothesNude;
                break;
            case ItemType.Pants:
                nudeID = isMale ? m_PantsNude : f_PantsNude;
                break;
            case ItemType.Mustache:
                nudeID = m_MustacheNude;
                break;
        }
        return nudeID;
    }

    /// <summary>
    /// 激活所有装备部位
    /// </summary>
    private void ActiveAllParts()
    {
        // The null Action entry is skipped, and every other part is shown again.
        foreach (GameObject g in Part.Values)
        {
            if (g == null)
            {
                continue;
            }

            if (!g.activeSelf)
            {
                g.SetActive(true);
            }
        }
    }

    /// <summary>
    /// 更改装扮
    /// </summary>
    /// <param name="model"></param>
    /// <param name="NewID"></param>
    /// <param name="isClear"></param>
    /// <param name="loadAll"></param>
    public void ChangeClothes(GameObject model, int NewID, bool isClear = true, bool loadAll = false)
    {
        // Gender 2 means the name contains "Female", otherwise 1. It picks the "Woman Bip01" or
        // "Man Bip01" child used as the bone root below.
        int gender = model.name.Contains("Female") ? 2 : 1;

        if (!ConfigManager.Instance.ItemInfoDictionary.ContainsKey(NewID))
        {
            Debug.LogError("Item not found, ID = " + NewID);
            return;
        }

        ItemInfo item = ConfigManager.Instance.ItemInfoDictionary[NewID];


        GameObject body = model.transform.FindChild((gender == 1 ? "Man" : "Woman") + " Bip01").gameObject;

        // Stage models skip action items. On other models, the "WA000" override slot is given the
        // clip at Action/<ItemID>.
        if (item.Type == ItemType.Action)
        {
            if (model.name.Contains("Stage"))
            {
                return;
            }
            else
            {
                PlayerAnimCtrl animCtrl = model.GetComponent<PlayerAnimCtrl>();
                animCtrl.OvrAnimCtrl["WA000"] = Resources.Load<AnimationClip>("Action/" + item.ItemID);
            }
        }
        else
        {
            GameObject p = GetPart(item.Type);
            if (p == null)
            {
                Debug.LogError("Body part: " + item.Type + " is null");
                return;
            }

            // Suppose a suit covers Clothes and Pants, and a pants item with an empty Parts list
            // is chosen with isClear set. The Clothes slot is reset to its nude ID, all parts are
            // shown again, and the covered list is emptied, so the pants then load normally.
            if (isClear && item.Parts.Count == 0)
            {
                if (beCoveredParts.Contains(item.Type))
                {
                    int nudeClothesID = GetNudeID(ItemType.Clothes, gender == 1 ? true : false);
                    ChangeClothes(model, nudeClothesID, false, false);
                    ActiveAllParts();
                    beCoveredParts.Clear();
                }
            }
            else
            {
                // Every part named in the item's Parts list is hidden and recorded as covered.
                // With loadAll false, parts outside that list are shown again.
                foreach (var kvp in Part)
                {
                    ItemType type = kvp.Key;
                    GameObject g = kvp.Value;
                    if (g == null)
                    {
                        continue;
                    }
                    if (!item.Parts.Contains(type))
                    {
                        if (!loadAll && !g.activeSelf)
                        {
                            g.SetActive(true);
                        }
                        continue;
                    }
                    if (!beCoveredParts.Contains(type))
                    {
                        beCoveredParts.Add(type);
                    }
                    if (g.activeSelf)
                    {
                        g.SetActive(false);
                    }

                }
            }



            // A covered slot other than Clothes stays hidden and is not loaded, while Clothes
            // passes because suit and dress meshes live there.
            if (beCoveredParts.Contains(item.Type) && item.Type != ItemType.Clothes)
            {
                return;
            }

            if (!p.activeSelf)
            {
                p.SetActive(true);
            }

            if (item.Type == ItemType.Face)
            {
                // Faces only swap the material texture, loaded from Face/<ItemID>.
                p.GetComponent<SkinnedMeshRenderer>().material.mainTexture = Resources.Load<Texture2D>(item.Type + "/" + item.ItemID);
            }
            else
            {
                GameObject avatar = Resources.Load<GameObject>(item.Type + "/" + item.ItemID);
                if (avatar == null)
                {
                    Debug.Log("Avatar not found @" + item.Type + "/" + item.ItemID);
                    return;
                }
                // The prefab is instantiated only to read its renderer, and the clone is destroyed
                // once its mesh and materials have been copied.
                GameObject clone = Instantiate(avatar) as GameObject;

                SkinnedMeshRenderer thisMeshRenderer = p.GetComponent<SkinnedMeshRenderer>();
                SkinnedMeshRenderer baseMeshRenderer = clone.GetComponentInChildren<SkinnedMeshRenderer>();

                thisMeshRenderer.sharedMesh = baseMeshRenderer.sharedMesh;
                thisMeshRenderer.materials = baseMeshRenderer.materials;

                // Bones are matched by name on this model's skeleton under body, because the
                // clone's own bones vanish with the clone. A name that is not found leaves a null
                // entry.
                Transform[] newBones = new Transform[baseMeshRenderer.bones.Length];
                for (int i = 0; i < baseMeshRenderer.bones.Length; ++i)
                {
                    newBones[i] = FindChild(body.transform, baseMeshRenderer.bones[i].name);
                }
                thisMeshRenderer.bones = newBones;

                Destroy(clone);
            }
        }
    }
}

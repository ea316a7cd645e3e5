/*
 * Drives the avatar dressing screen. Each category button opens a panel whose item cards are built
 * on first use, and clicking a card puts its item on the shared model or takes it off. ClothingDic
 * holds the outfit being edited, ActiveViewDic the selected card per panel, and TryOnDictionary
 * the unowned items tried on; TryOnBack either saves the outfit or sends those items to
 * FastCashier. Go must receive the model first. With init set, it waits for the cart, then runs
 * Init, AddEvent, the cart restore and the face panel, in that order. A coroutine also captures a
 * screenshot for sharing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AvatarShopController : MonoBehaviour
{
	/// <summary>
	/// Records, per category button, whether its panel's cards have been generated. CreateItem
	/// indexes it with the clicked button, so Init must fill it before any button is handled.
	/// </summary>
	private Dictionary<GameObject, bool> PrepareDic = new Dictionary<GameObject, bool>();
	
	/// <summary>
	/// The outfit being edited, as item type to item ID. Init seeds it from the saved avatar and
	/// TryOnBack writes it back. AddClothing also drops entries that clash with a newly worn item.
	/// </summary>
	private Dictionary<ItemType, int> ClothingDic = new Dictionary<ItemType, int>();
	
	/// <summary>
	/// Holds the cards generated for each panel; AllReset searches it for the card carrying the
	/// saved item ID.
	/// </summary>
	private Dictionary<GameObject, List<AvatarItemView>> ViewDic = new Dictionary<GameObject, List<AvatarItemView>>();
	
	/// <summary>
	/// Holds the selected card per panel; a null value means the panel currently shows no
	/// selection.
	/// </summary>
	private Dictionary<GameObject, AvatarItemView> ActiveViewDic = new Dictionary<GameObject, AvatarItemView>();
	
	/// <summary>
	/// Maps each item type to the unowned card being tried on. Go clears it for a new model, and
	/// FastCashier receives it when unpaid items remain.
	/// </summary>
	public Dictionary<ItemType, AvatarItemView> TryOnDictionary = new Dictionary<ItemType, AvatarItemView>();
	
	public GameObject FaceButton;
	public GameObject ActionButton;
	public GameObject HairButton;
	public GameObject MustacheButton;
	public GameObject DressButton;
	public GameObject HatButton;
	public GameObject GlassesButton;
	public GameObject ClothesButton;
	public GameObject PantsButton;
	public GameObject SuitButton;
	
	public GameObject FaceActive;
	public GameObject ActionActive;
	public GameObject HairActive;
	public GameObject MustacheActive;
	public GameObject DressActive;
	public GameObject HatActive;
	public GameObject GlassesActive;
	public GameObject ClothesActive;
	public GameObject PantsActive;
	public GameObject SuitActive;
	
	public GameObject FaceReset;
	public GameObject ActionReset;
	public GameObject HairReset;
	public GameObject MustacheReset;
	public GameObject DressReset;
	public GameObject HatReset;
	public GameObject GlassesReset;
	public GameObject ClothesReset;
	public GameObject PantsReset;
	public GameObject SuitReset;
	
	public GameObject ItemPrefab;
	
	public GameObject FacePanel;
	public GameObject ActionPanel;
	public GameObject HairPanel;
	
	public GameObject MustachePanel;
	
	public GameObject DressPanel;
	public GameObject HatPanel;
	public GameObject GlassesPanel;
	
	public GameObject ClothesPanel;
	public GameObject PantsPanel;
	public GameObject SuitPanel;
	
	private GameObject ActiveButton;
	private GameObject ActiveSprite;
	
	private GameObject ActivePanel;
	
	public GameObject MovingActive;
	private Vector3 MovingTarget;
	public float MovingSpriteSpeed = 20;
	
	public GameObject LoadingSprite;
	
	private System.Action m_TryOnCallBack;
	
	public GameObject AllResetButton;
	
	private GameObject m_Model;
	
	public MainShopController MainShop;
	
	/// <summary>
	/// Nude face and hair cards, captured in GenerateItem. TakeOff selects them when a face or hair
	/// item is removed, so they stay null until those panels have been built.
	/// </summary>
	private AvatarItemView NudeFaceView;
	private AvatarItemView NudeHairView;
	
	public FastCashierController FastCashier;
	
	//screenshot
	public GameObject DownloadBtn;
	public UITexture ScreenshotTex;
	public UISprite FlashSprite;
	public GameObject TopPanel;
	
	public ConfirmTip ConfirmTips;
	
	/// <summary>
	/// Path of the last capture, filled by AppController.ScreenShot and read by SharePhoto.
	/// </summary>
	private string FilePath = string.Empty;
	
	/// <summary>
	/// Eases the highlight toward the selected button. Each step covers MovingSpriteSpeed ×
	/// deltaTime of the remaining gap, for example 20 × 0.02 = 0.4 with a 0.02 s fixed step, so the
	/// movement slows as it nears MovingTarget.
	/// </summary>
	private void FixedUpdate()
	{
		MovingActive.transform.localPosition = Vector3.Lerp(MovingActive.transform.localPosition, MovingTarget, MovingSpriteSpeed * Time.deltaTime);
	}

	public void Go(GameObject model, bool init)
	{
		//初始化捏人
		if (model != null) 
		{
			// A non-null model becomes the target of every later ChangeClothes call, and the
			// try-on set is discarded. A null model keeps the current one and its try-ons.
			TryOnDictionary.Clear();
			m_Model = model;
		}

		if(init)
			StartCoroutine(WaitForShoppingCartReady());
	}


	/// <summary>
	/// Polls each fixed step until the cart reports ready, then wires the screen. Init must run
	/// before CreateItem because CreateItem indexes PrepareDic, and opening FaceButton builds the
	/// face panel first.
	/// </summary>
	IEnumerator WaitForShoppingCartReady()
	{
		while (!ShoppingCartController.Instance.isReady)
		{
			yield return new WaitForFixedUpdate();
		}
		Init();
		AddEvent();
		CheckShoppingCart();
		CreateItem(FaceButton);
	}


	void CheckShoppingCart()
	{
		// Feeds saved cart entries of the Avatar shop type back into ShoppingCartController
		// without an icon or transforms; entries of other types are skipped.
		List<CartItem> list = DataManager.player.GetCartList();
		foreach (CartItem item in list)
		{
			if (item.Type != ShopType.Avatar)
			{
				continue;
			}
			ShoppingCartController.Instance.AddCart(item, null, null, null);
		}

	}

	/// <summary>
	/// Switches each listed card whose item the player now owns from try mode to owned mode. It
	/// stops rotating, shows the owned label instead of the price, and clicks now toggle wearing
	/// through ChangeClothes. Cards that are not yet owned are left untouched.
	/// </summary>
	public void RefreshViews(List<AvatarItemView> CartViewList)
	{
		foreach (AvatarItemView item in CartViewList)
		{
			if (DataManager.player.HaveItem(item.item.ID))
			{
				item.isTry = false;
				item.b_Rotate = false;
				item.Menu.SetActive(false);
				item.HaveLabel.SetActive(true);
				item.PriceLabel.gameObject.SetActive(false);
				item.transform.localRotation = Quaternion.identity;
				UIEventListener.Get(item.gameObject).onClick = ChangeClothes;
				// The try-on entry is removed only if it still holds this same item ID; a
				// different item tried in that type stays listed.
				if (TryOnDictionary.ContainsKey(item.item.Type) && TryOnDictionary[item.item.Type].item.ID == item.item.ID)
				{
					TryOnDictionary.Remove(item.item.Type);
				}
			}
		}
	}
	
	private void Init()
	{
		// Males lose the dress category and females lose the mustache category. The hidden button
		// still gets a PrepareDic entry.
		if (DataManager.player.IsMale())
		{
			DressButton.SetActive(false);
		}
		else
		{
			MustacheButton.SetActive(false);
		}
		ClothingDic.Clear();
		Dictionary<string,int> dic = DataManager.player.GetAvatarDic();
		foreach (KeyValuePair<string, int> pair in dic)
		{
			// Saved avatar keys are strings converted to ItemType; Add throws if two keys convert
			// to the same type.
			ClothingDic.Add(ConfigManager.Instance.SwitchItemType(pair.Key) ,pair.Value);
		}
		ViewDic.Clear();
		PrepareDic.Clear();
		// Every category starts ungenerated, so each panel is built the first time it is opened.
		PrepareDic.Add(FaceButton, false);
		PrepareDic.Add(ActionButton, false);
		PrepareDic.Add(HairButton, false);
		PrepareDic.Add(MustacheButton, false);
		PrepareDic.Add(DressButton, false);
		PrepareDic.Add(HatButton, false);
		PrepareDic.Add(GlassesButton, false);
		PrepareDic.Add(ClothesButton, false);
		PrepareDic.Add(PantsButton, false);
		PrepareDic.Add(SuitButton, false);
	}

	/// <summary>
	/// All category buttons share CreateItem, which tells them apart by GameObject name. All reset
	/// buttons share TakeOff, which finds the panel through the button's parent.
	/// </summary>
	private void AddEvent()
	{
		UIEventListener.Get(AllResetButton).onClick = AllReset;
		
		UIEventListener.Get(FaceButton).onClick = CreateItem;
		UIEventListener.Get(ActionButton).onClick = CreateItem;
		UIEventListener.Get(HairButton).onClick = CreateItem;
		UIEventListener.Get(MustacheButton).onClick = CreateItem;
		UIEventListener.Get(DressButton).onClick = CreateItem;
		UIEventListener.Get(HatButton).onClick = CreateItem;
		UIEventListener.Get(GlassesButton).onClick = CreateItem;
		UIEventListener.Get(ClothesButton).onClick = CreateItem;
		UIEventListener.Get(PantsButton).onClick = CreateItem;
		UIEventListener.Get(SuitButton).onClick = CreateItem;

		UIEventListener.Get(FaceReset).onClick = TakeOff;
		UIEventListener.Get(ActionReset).onClick = TakeOff;
		UIEventListener.Get(HairReset).onClick = TakeOff;
		UIEventListener.Get(MustacheReset).onClick = TakeOff;
		UIEventListener.Get(DressReset).onClick = TakeOff;
		UIEventListener.Get(HatReset).onClick = TakeOff;
		UIEventListener.Get(GlassesReset).onClick = TakeOff;
		UIEventListener.Get(ClothesReset).onClick = TakeOff;
		UIEventListener.Get(PantsReset).onClick = TakeOff;
		UIEventListener.Get(SuitReset).onClick = TakeOff;
		
		UIEventListener.Get(DownloadBtn).onClick = ClickDownloadBtn;

		UIEventListener.Get(ConfirmTips.EnterButton).onClick = SharePhoto;
		UIEventListener.Get(ConfirmTips.CancelBtn).onClick = CancelSharePhoto;

	}
	
	/// <summary>
	/// Returns every panel to the saved avatar. A selected card that differs from the saved ID for
	/// its type is replaced by the saved item's card. When the saved ID is 0 or the nude ID, the
	/// type is instead taken off through its reset button.
	/// </summary>
	private void AllReset(GameObject go)
	{
		// Changes are collected and applied after the loop because ChangeClothes and TakeOff write
		// to ActiveViewDic, which would break the enumeration of its Values.
		List<GameObject> changeList = new List<GameObject>();
		List<GameObject> takeOffList = new List<GameObject>();
		foreach (AvatarItemView item in ActiveViewDic.Values)
		{
			if (item == null)
			{
				continue;
			}
			int ID = DataManager.player.GetAvatarID(item.item.Type.ToString());
			if (item.item.ID != ID)
			{
				GameObject panel = null;
				switch (item.item.Type)
				{
					case ItemType.Face:
						panel = FacePanel;
						break;
					case ItemType.Action:
						panel = ActionPanel;
						break;
					case ItemType.Hair:
						panel = HairPanel;
						break;
					case ItemType.Mustache:
						panel = MustachePanel;
						break;
					case ItemType.Dress:
						panel = DressPanel;
						break;
					case ItemType.Hat:
						panel = HatPanel;
						break;
					case ItemType.Glasses:
						panel = GlassesPanel;
						break;
					case ItemType.Clothes:
						panel = ClothesPanel;
						break;
					case ItemType.Pants:
						panel = PantsPanel;
						break;
					case ItemType.Suit:
						panel = SuitPanel;
						break;
					default:
						break;
				}
				// An Action card that differs from the saved action queues ActionReset here,
				// whatever the saved ID is.
				if (item.item.Type == ItemType.Action)
				{
					takeOffList.Add(ActionReset);
				}
				if (ID == 0 || ID == DataManager.Instance.GetNudeID(item.item.Type,DataManager.player.IsMale()))
				{
					switch (item.item.Type)
					{
						case ItemType.Action:
							takeOffList.Add(ActionReset);
							break;
						case ItemType.Clothes:
							takeOffList.Add(ClothesReset);
							break;
						case ItemType.Dress:
							takeOffList.Add(DressReset);
							break;
						case ItemType.Face:
							takeOffList.Add(FaceReset);
							break;
						case ItemType.Glasses:
							takeOffList.Add(GlassesReset);
							break;
						case ItemType.Hair:
							takeOffList.Add(HairReset);
							break;
						case ItemType.Hat:
							takeOffList.Add(HatReset);
							break;
						case ItemType.Mustache:
							takeOffList.Add(MustacheReset);
							break;
						case ItemType.Pants:
							takeOffList.Add(PantsReset);
							break;
						case ItemType.Suit:
							takeOffList.Add(SuitReset);
							break;
						default:
							break;
					}
					continue;
				}

				// Looks up the saved item's card in this panel; if no card matches, nothing is
				// queued for this type.
				foreach (var view in ViewDic[panel])
				{
					if (view == null)
					{
						continue;
					}
					if (view.item.ID == ID)
					{
						changeList.Add(view.gameObject);
						break;
					}
				}
				
			}
		}
		for (int i = 0; i < changeList.Count; i++)
		{
			ChangeClothes(changeList[i]);
		}
		for (int i = 0; i < takeOffList.Count; i++)
		{
			TakeOff(takeOffList[i]);
		}
		// Once every change has run, the try-on set is emptied and MainShop resets the model.
		TryOnDictionary.Clear();
		MainShop.ResetModel();

	}
	
	/// <summary>
	/// Switches category. The previous button reappears and its highlight and panel hide, then the
	/// clicked button's name selects the new button, highlight and panel. Clicking the button that
	/// is already active does nothing.
	/// </summary>
	private void CreateItem(GameObject go)
	{
		if (ActiveButton != null)
		{
			if (ActiveButton == go)
			{
				return;
			}
			ActiveButton.SetActive(true);
			ActiveSprite.SetActive(false);
			ActivePanel.SetActive(false);
		}
		GameObject panel = null;
		switch (go.name)
		{
			case "0":
				ActiveButton = FaceButton;
				ActiveSprite = FaceActive;
				panel = FacePanel;
				break;
			case "1":
				ActiveButton = ActionButton;
				ActiveSprite = ActionActive;
				panel = ActionPanel;
				break;
			case "2":
				ActiveButton = HairButton;
				ActiveSprite = HairActive;
				panel = HairPanel;
				break;
			case "3_M":
				ActiveButton = MustacheButton;
				ActiveSprite = MustacheActive;
				panel = MustachePanel;
				break;
			case "3_F":
				ActiveButton = DressButton;
				ActiveSprite = DressActive;
				panel = DressPanel;
				break;
			case "4":
				ActiveButton = HatButton;
				ActiveSprite = HatActive;
				panel = HatPanel;
				break;
			case "5":
				ActiveButton = GlassesButton;
				ActiveSprite = GlassesActive;
				panel = GlassesPanel;
				break;
			case "6":
				ActiveButton = ClothesButton;
				ActiveSprite = ClothesActive;
				panel = ClothesPanel;
				break;
			case "7":
				ActiveButton = PantsButton;
				ActiveSprite = PantsActive;
				panel = PantsPanel;
				break;
			case "8":
				ActiveButton = SuitButton;
				ActiveSprite = SuitActive;
				panel = SuitPanel;
				break;
			default:
				break;
		}


		// The highlight heads to the button's x at a fixed y of -100; FixedUpdate does the easing.
		MovingTarget = new Vector3(ActiveButton.transform.localPosition.x, -100);
		ActiveButton.SetActive(false);
		ActiveSprite.SetActive(true);
		ActivePanel = panel;
		ActivePanel.SetActive(true);
		// Cards are generated only once per button; later visits just show the panel.
		if (PrepareDic[go])
		{
			return;
		}
		PrepareDic[go] = true;
		StartCoroutine(GenerateItem(panel));
	}
	
	/// <summary>
	/// Builds one card per configured item of the active category that matches the player's gender
	/// or has Gender 0, skipping Show values -1 and 1. Owned or free items get the owned look and
	/// toggle through ChangeClothes, and the saved item is preselected. Other items show their
	/// price and start a try-on through TryChangeClothes. Each card is registered in ViewDic under
	/// its panel.
	/// </summary>
	private IEnumerator GenerateItem(GameObject parent)
	{
		parent.SetActive(true);
		LoadingSprite.SetActive(true);
		int column = 1;
		int posX = 0;
		int posY = 70;
		ItemType type = ItemType.Face;
		
		if (ActiveButton != null)
		{
			// The category comes from the active button's name, so the button clicked last decides
			// which items fill this panel.
			type = ConfigManager.Instance.SwitchItemType(ActiveButton.name);
		}

		foreach (ItemInfo current in ConfigManager.Instance.ItemInfoDictionary.Values)
		{
			if (current.Type != type)
			{
				continue;
			}
			if (current.Gender != DataManager.player.GetGender() && current.Gender != 0)
			{
				continue;
			}
			if(current.Show == -1)
				continue;
			if(current.Show == 1)
				continue;
			GameObject go = NGUITools.AddChild(parent, this.ItemPrefab);
			go.transform.localPosition = new Vector3(posX, posY);
			AvatarItemView item = go.GetComponent<AvatarItemView>();
			go.name = current.ID.ToString();
			item.item = current;
			item.NameLabel.text = current.Name;
			
			item.Icon.atlas = ConfigManager.Instance.SwitchAtlas(current.Type);

			item.Icon.spriteName = current.ItemID;
			
			// Remembers the nude face and hair cards for TakeOff's fallback.
			if (current.ID == DataManager.Instance.GetNudeID(ItemType.Face,DataManager.player.IsMale()))
			{
				NudeFaceView = item;
			}
			else if (current.ID == DataManager.Instance.GetNudeID(ItemType.Hair,DataManager.player.IsMale()))
			{
				NudeHairView = item;
			}
			
			if (DataManager.player.HaveItem(current.ID) || current.Price == 0)
			{
				item.isTry = false;
				item.PriceLabel.gameObject.SetActive(false);
				UIEventListener.Get(go).onClick = ChangeClothes;
				if (DataManager.player.GetAvatarID(current.Type.ToString()) == current.ID)
				{
					item.isClothing = true;
					item.Selected.SetActive(true);
					CheckActiveView(parent, item);
				}
			}
			else
			{
				item.isTry = true;
				item.HaveLabel.SetActive(false);
				item.PriceLabel.text = current.Price.ToString();
				UIEventListener.Get(go).onClick = TryChangeClothes;
			}
			
			UIEventListener.Get(item.CancelButton).onClick = CancelTryChange;
			UIEventListener.Get(item.AddToCartButton).onClick = AddToCart;
			if (ViewDic.ContainsKey(parent))
			{
				ViewDic[parent].Add(item);
			}
			else
			{
				List<AvatarItemView> list = new List<AvatarItemView>();
				list.Add(item);
				ViewDic.Add(parent, list);
			}
			// Lays the cards out in three columns at x -210, 0 and 210, with rows 150 apart.
			// Starting from column 1, cards land at (0,70), (210,70), then (-210,-80), (0,-80),
			// (210,-80), then (-210,-230). After each full row the coroutine waits 0.01 s,
			// spreading the creation over frames.
			column++;
			if (column < 3)
			{
				posX += 210;
			}
			else
			{
				posX = -210;
				posY -= 150;
				column = 0;
				yield return new WaitForSeconds(0.01f);
			}
		}
		LoadingSprite.SetActive(false);
	}
	
	/// <summary>
	/// Makes view the single selected card of parent. The previous card is deselected, turned back
	/// if it was a try item and marked as not worn, even when it is the same card as view.
	/// </summary>
	private void CheckActiveView(GameObject parent, AvatarItemView view)
	{
		if (ActiveViewDic.ContainsKey(parent))
		{
			 AvatarItemView oldView = ActiveViewDic[parent];
			if (oldView != null)
			{
				oldView.Selected.SetActive(false);
				if (oldView.isTry)
				{
					oldView.BackRotate();
				}
				oldView.isClothing = false;
			}
			ActiveViewDic[parent] = view;
		}
		else
		{
			ActiveViewDic.Add(parent, view);
		}
		ActiveViewDic[parent].Selected.SetActive(true);
	}
	
	/// <summary>
	/// Adding overwrites any earlier try-on of the same type, so at most one card per type is
	/// listed; removing a type that is absent only logs.
	/// </summary>
	void CheckTryOn(AvatarItemView Item, bool isAdd)
	{
		ItemType type = Item.item.Type;
		if(isAdd)
		{
			if(TryOnDictionary.ContainsKey(type))
			{
				TryOnDictionary[type] = Item;
			}
			else
			{
				TryOnDictionary.Add(type, Item);
			}
		}
		else
		{
			if(TryOnDictionary.ContainsKey(type))
			{
				TryOnDictionary.Remove(type);
			}
			else
			{
				Debug.Log("Cant remove nonexistent tryon type: " + type);
			}
		}
	}
	
	/// <summary>
	/// When every listed try-on card is owned and out of try mode, or the list is empty, the outfit
	/// is saved and CallBack runs at once. Otherwise FastCashier opens with the callback and the
	/// try-on set.
	/// </summary>
	public void TryOnBack(System.Action CallBack)
	{
		m_TryOnCallBack = CallBack;
		bool allBought = true;
		foreach (AvatarItemView view in TryOnDictionary.Values)
		{
			if (view == null)
			{
				continue;
			}
			if (view.isTry || !(DataManager.player.HaveItem(view.item.ID)))
			{
				allBought = false;
				break;
			}
		}
		if (allBought)
		{
			Dictionary<string,int> dic = DataManager.player.GetAvatarDic();
			List<ItemType> nudeTypes = new List<ItemType>();
			// Types in the saved avatar that the edited outfit no longer holds, such as ones
			// AddClothing removed for a clash, are saved with their nude ID.
			foreach (string S in dic.Keys)
            {
				nudeTypes.Add(ConfigManager.Instance.SwitchItemType(S));
            }


			foreach (KeyValuePair<ItemType, int> I in ClothingDic)
            {
				DataManager.player.SetAvatar(I.Key.ToString(), I.Value);
				if(nudeTypes.Contains(I.Key))
					nudeTypes.Remove(I.Key);
            } 
			foreach (ItemType T in nudeTypes)
            {
                DataManager.player.SetAvatar(T.ToString(),DataManager.Instance.GetNudeID(T,DataManager.player.IsMale()));
            }
			// The save is sent before the callback runs.
			NetworkManager.Instance.SendSaveAvatar();
			if (m_TryOnCallBack != null)
			{
				m_TryOnCallBack();
			}
		}
		else
		{
			FastCashier.gameObject.SetActive(true);
			FastCashier.Go(m_TryOnCallBack, TryOnDictionary);
		}
	}
	
	/// <summary>
	/// Reached from the card's add-to-cart button, so the card is found among its parents. One unit
	/// at the item's price is added, with the card icon and two UI transforms passed along.
	/// </summary>
	private void AddToCart(GameObject go)
	{
		CartItem item = new CartItem();
		AvatarItemView view = go.GetComponentInParent<AvatarItemView>();
		item.ID = view.item.ID;
		item.Price = view.item.Price;
		item.Quantity = 1;
		item.Type = MainShopController.Type;
		ShoppingCartController.Instance.AddCart(item, view.Icon, LoadingSprite.transform.parent,MainShop.CartButton.transform);
	}
	

	/// <summary>
	/// Toggles an owned card. An unworn card becomes the panel's selection, enters ClothingDic and
	/// is applied to the model; a worn card is taken off.
	/// </summary>
	void ChangeClothes(GameObject go)
	{
		AvatarItemView Item = go.GetComponent<AvatarItemView>();
		if(!Item.isClothing)
		{
			Item.isClothing = true;
			CheckActiveView(go.transform.parent.gameObject, Item);
			AddClothing(Item.item.ID, Item.item.Type);
			DataManager.Instance.ChangeClothes(m_Model, Item.item.ID, true, false);
		}
		else
		{
			TakeOff(go);
		}
	}
	
	/// <summary>
	/// Handles a click on an unowned card. The card rotates, becomes the panel's selection and is
	/// put on or taken off, then is always recorded as the type's try-on. CheckActiveView clears
	/// isClothing on the previous selection, so a card that is already selected is found unworn and
	/// put on again.
	/// </summary>
	void TryChangeClothes(GameObject go)
	{
		AvatarItemView Item = go.GetComponent<AvatarItemView>();
		Item.Rotate();
		CheckActiveView(Item.transform.parent.gameObject, Item);
		if (Item.isClothing)
		{
			TakeOff(go);
		}
		else
		{
			AddClothing(Item.item.ID, Item.item.Type);
			DataManager.Instance.ChangeClothes(m_Model, Item.item.ID, true, false);
		}
		Item.isClothing = !Item.isClothing;
		CheckTryOn(Item, true);
	}
	
	/// <summary>
	/// The cancel button sits inside the card, so the card is found among its parents before it
	/// turns back. TakeOff then resolves the panel from the button's name.
	/// </summary>
	void CancelTryChange(GameObject go)
	{
		AvatarItemView Item = go.GetComponentInParent<AvatarItemView>();
		Item.BackRotate();
		TakeOff(go);
	}
	
	/// <summary>
	/// Removes whatever the panel shows and dresses the model in the nude item of that type. The
	/// sender can be a card, a reset button or a card's cancel button; each resolves to the panel,
	/// whose name gives the item type. A panel with no ActiveViewDic entry has never had a
	/// selection and is ignored.
	/// </summary>
	public void TakeOff(GameObject go)
	{
		GameObject ParentGo = go.name.Contains("CancelSprite") ? go.GetComponentInParent<AvatarItemView>().transform.parent.gameObject : go.transform.parent.gameObject; 
		if (!ActiveViewDic.ContainsKey(ParentGo))
		{
			return;
		}
		ItemType Type = ConfigManager.Instance.SwitchItemType(ParentGo.name);
		int ID = DataManager.Instance.GetNudeID(Type,DataManager.player.IsMale());
		AvatarItemView Item = ActiveViewDic[ParentGo];
		if (Item != null)
		{
			// The ClothingDic entry is dropped only if it still holds this card's item;
			// AddClothing below then writes the nude ID for the type.
			if (ClothingDic.ContainsKey(Item.item.Type) && ClothingDic[Item.item.Type] == Item.item.ID)
			{
				ClothingDic.Remove(Item.item.Type);
			}
			if (Item.isClothing && Item.isTry)
			{
				Item.BackRotate();
			}
			Item.Selected.SetActive(false);
			Item.isClothing = false;
			
			CheckTryOn(Item, false);
		}

	
		// Face and hair fall back to their nude card, shown as selected and worn; other panels are
		// left with no selection.
		if(ParentGo == FacePanel)
		{
			ActiveViewDic[ParentGo] = NudeFaceView;
			ActiveViewDic[ParentGo].isClothing = true;
			ActiveViewDic[ParentGo].Selected.SetActive(true);
		}
		else if(ParentGo == HairPanel)
		{
			ActiveViewDic[ParentGo] = NudeHairView;
			ActiveViewDic[ParentGo].isClothing = true;
			ActiveViewDic[ParentGo].Selected.SetActive(true);
		}
		else
		{
			ActiveViewDic[ParentGo] = null;
		}
		

		AddClothing(ID, Type);

		DataManager.Instance.ChangeClothes(m_Model, ID, true, false);
	}
	

	/// <summary>
	/// Records ID as worn for Type, then removes every worn entry that clashes with it. An entry
	/// clashes when its type is in the new item's Parts, the new type is in its Parts, or the two
	/// are Suit and Dress. For example, if a suit's Parts listed Clothes and Pants, wearing it
	/// would drop both entries. Entries holding 0 are skipped in this check.
	/// </summary>
	void AddClothing(int ID,ItemType Type)
	{
		if (!ClothingDic.ContainsKey(Type))
		{
			ClothingDic.Add(Type, ID);
		}
		else
		{
			ClothingDic[Type] = ID;
		}
		ItemInfo Item = ConfigManager.Instance.ItemInfoDictionary[ID];
		List<ItemType> RemoveKeyList = new List<ItemType>();
		foreach (KeyValuePair<ItemType,int> pair in ClothingDic)
		{
			if (pair.Value==0)
			{
				continue;
			}
			ItemInfo Info = ConfigManager.Instance.ItemInfoDictionary[pair.Value];
			if (Item.Parts.Contains(Info.Type) || Info.Parts.Contains(Item.Type) || (Item.Type == ItemType.Suit && Info.Type == ItemType.Dress) || (Item.Type == ItemType.Dress && Info.Type == ItemType.Suit))
			{
				RemoveKeyList.Add(pair.Key);
			}
			
		}
		// Removal happens after the loop because a Dictionary cannot be changed while it is being
		// enumerated.
		for (int i = 0; i < RemoveKeyList.Count; i++)
		{
			ClothingDic.Remove(RemoveKeyList[i]);
		}
	}
	
	//截图
	private void ClickDownloadBtn(GameObject go)
	{
		StartCoroutine(ScreenShot());
	}
	
	private IEnumerator ScreenShot()
	{
		TopPanel.SetActive(false);
		List<GameObject> ActiveObjects = new List<GameObject>();
		// Hides every direct child and remembers which ones were active, so only those are shown
		// again afterwards.
		foreach(Transform t in gameObject.transform)
		{
			if(t != this.gameObject.transform)
			{
				if(t.gameObject.activeSelf)
				{
					ActiveObjects.Add(t.gameObject);
				}
				t.gameObject.SetActive(false);
			}
		}


		DownloadBtn.SetActive(false);
		AllResetButton.SetActive(false);

		//找到idle的
		int Idle = ClothingDic.ContainsKey(ItemType.Action) ? ClothingDic[ItemType.Action] : DataManager.player.GetAvatarID(ItemType.Action.ToString());
		string StrIdle = Idle.ToString().Substring(4);
		Idle = int.Parse(StrIdle);
		if(Idle == 0)
			Idle = 15;
		StrIdle = Idle.ToString();
		
		
		// Gender 1 loads from ShareMale; any other value loads from ShareFemale.
		ScreenshotTex.mainTexture = (Texture2D)Resources.Load((DataManager.player.GetGender()==1? "ShareMale/" : "ShareFemale/") + StrIdle);
		ScreenshotTex.gameObject.SetActive(true);

		FlashSprite.alpha = 1f;
		// Each WaitForEndOfFrame lets the flash, the squared texture and the enlarged model render
		// before the next step.
		yield return new WaitForEndOfFrame();

		ScreenshotTex.height = ScreenshotTex.width;
		m_Model.transform.parent.localScale = new Vector3(650,650,650);
		FlashSprite.alpha = 0f;	

		yield return new WaitForEndOfFrame();

		// The capture height is a share of the screen set by texture height over flash height, and
		// the rect always ends at Screen.height. With heights 600 and 1000 on a 1920-pixel screen,
		// iMultiple is 0.6, the rect starts at 0.4 × 1920 + 18 = 786 and is 1152 − 18 = 1134 high.
		float iMultiple = (float)ScreenshotTex.height/(float)FlashSprite.height;
		Texture2D tex = AppController.Instance.ScreenShot(new Rect(0, (1 - iMultiple) * Screen.height + 18, Screen.width, iMultiple * Screen.height - 18), out FilePath); 
		FlashSprite.alpha = 1f;
		yield return new WaitForSeconds(0.2f);
		
		// The flash fades by 0.1 every 0.02 s, in roughly ten steps, and is then forced to exactly
		// 0.
		while (FlashSprite.alpha > 0f)
		{
			yield return new WaitForSeconds(0.02f);
			FlashSprite.alpha -= 0.1f;
		}
		FlashSprite.alpha = 0f;


		// The model scale and the hidden UI are restored before the capture is shown in
		// ConfirmTips for sharing.
		m_Model.transform.parent.localScale = new Vector3(500,500,500);

        ScreenshotTex.gameObject.SetActive(false);
		
		TopPanel.SetActive(true);
		foreach (GameObject go in ActiveObjects)
			go.SetActive(true);
		
		DownloadBtn.SetActive(true);
		AllResetButton.SetActive(true);

		ConfirmTips.ConfirmTex.mainTexture = tex;
		ConfirmTips.gameObject.SetActive(true);
	}
	
	/// <summary>
	/// Passes the captured file path to the native layer on Android or iOS; other platforms do
	/// nothing. Any exception shows a failure tip instead.
	/// </summary>
	private void SharePhoto(GameObject go)
	{
		ConfirmTips.gameObject.SetActive(false);
		try
        {
			OriginController.Instance.ShareType = 2;
			OriginController.Instance.setGameObjectName(name, true);
			if(Application.platform == RuntimePlatform.Android)
			{
				OriginController.Instance.jo.Call("transferPicToCamera", FilePath);
			}
			else if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
				callIOS.transferPicToCamera (FilePath);
			}
		}
		catch(System.Exception)
        {
        	AppController.Instance.ShowTips ("截图失败");
		}
	}
	
	private void CancelSharePhoto(GameObject go)
	{
		ConfirmTips.gameObject.SetActive(false);
	}
}

/*
 * Builds the shop screen's character preview. Start spawns a male or female base model under
 * ModelParent, loads the player's avatar onto it, hands it to the avatar shop and wires the back
 * and cart buttons. Pressing back first asks the avatar shop to settle tried-on items, passing the
 * scene-loading method along; on Android it also reports a "ChangeClothes" event.
 */
using UnityEngine;

public class MainShopController : MonoBehaviour {

    public GameObject BackButton;

    public AvatarShopController AvatarShop;

    /// <summary>
    /// Static, so the chosen shop type is shared by every instance; only Avatar has behaviour here.
    /// </summary>
    public static ShopType Type = ShopType.Avatar;

    private GameObject m_Model;

    public GameObject ModelParent;

    public GameObject CartButton;

    void Start()
    {
        CreatePersonModel();
        CheckShopType();
        AddEvent();
    }

    private void AddEvent()
    {
        UIEventListener.Get(CartButton).onClick = ShoppingCartController.Instance.OpenCart;
    }

    public void ResetModel()
    {
        CreatePersonModel();
        CheckShopType(false);
    }

    private void CreatePersonModel()
    {
        // Destroying the previous model keeps ResetModel from stacking duplicate models under
        // ModelParent.
        if (m_Model != null)
        {
            Destroy(m_Model);
        }

        m_Model = NGUITools.AddChild(ModelParent,  DataManager.player.IsMale() ? DataManager.Instance.MaleBase : DataManager.Instance.FemaleBase);
        m_Model.AddComponent<PlayerRotateController>();

        DataManager.Instance.LoadAvatar(m_Model);

    }

    private void CheckShopType(bool init = true)
    {
        switch (Type)
        {
            case ShopType.Avatar:
                AvatarShop.gameObject.SetActive(true);
                AvatarShop.MainShop = this;
                // Start passes init as true; ResetModel passes false.
                AvatarShop.Go(m_Model,init);
                // The click handler takes a GameObject, so this binds the one-argument BackMyCard
                // overload.
                UIEventListener.Get(BackButton).onClick = BackMyCard;
                break;
            default:
                break;
        }
    }

    private void BackMyCard(GameObject go)
    {
        CheckTryOn();
        if (Application.platform == RuntimePlatform.Android)
        {
            try
            {
                OriginController.Instance.setGameObjectName(this.name, false);
                OriginController.Instance.jo.Call("MisCountAll", AppController.CurrentChannel.ToString(), "ChangeClothes");
                TalkingDataPlugin.TrackEventWithLabel("ChangeClothes", AppController.CurrentChannel.ToString());
            }
            catch (System.Exception)
            {
                throw;
            }
        }
    }

    private void BackMyCard()
    {
        // Returns to MainScene if that was the previous level; every other origin goes to
        // MyCardScene.
        if (AppController.LastLevelName == "MainScene")
        {
            AppController.LoadLevel(AppController.LastLevelName);
            return;
        }
        AppController.LoadLevel("MyCardScene");
    }

    private void CheckTryOn()
    {
        switch (Type)
        {
            case ShopType.Avatar:
                AvatarShop.TryOnBack(BackMyCard);
                break;
            default:
                break;
        }
    }
}

/*
 * Publishes the last started instance as a static singleton and, just after start-up, hides the
 * search, list and report panels while leaving the card view as it was.
 */
using UnityEngine;

public class TalvoToController : MonoBehaviour {

    static private TalvoToController _Instance;

    public CardListController CardModel;
    public ListController ListModel;

    public GameObject CardObject;
    public GameObject ListObject;

    public GameObject ChangeModelBtn;
    public UISprite ChangeModelSprite;

    public SearchController SearchModel;
    public GameObject SearchObject;

    public SelectReport ReportPanel;
    public ReportSucess ReportSucessPanel;

    /// <summary>
    /// Null until some instance's Start has run; a later instance replaces it.
    /// </summary>
    public static TalvoToController Instance
    {
        get
        {
            return _Instance;
        }
    }
    void Start()
    {
        _Instance = this;
        // These object fields are overwritten from the component references, so inspector values
        // for them are ignored.
        CardObject = CardModel.gameObject;
        ListObject = ListModel.gameObject;
        SearchObject = SearchModel.gameObject;
        ChangeModelBtn = ChangeModelSprite.gameObject;
        // Close runs through a delayed Invoke rather than directly inside Start.
        Invoke("Close", 0.001f);
    }

    void Close()
    {
        SearchObject.SetActive(false);
        ListObject.SetActive(false);
        ReportPanel.gameObject.SetActive(false);
        ReportSucessPanel.gameObject.SetActive(false);
    }

}

/*
 * Builds a three-level province, city and district picker from the XML text resources "Provinces",
 * "Cities" and "Districts", and stores the chosen path on the player. Awake fills the first panel
 * once. A province click records its name and clears and refills the second panel with cities
 * whose PID matches the province's ID. A city click does the same for districts by CID.
 * ActivePanel and the static label string carry the state between clicks, and the back button uses
 * both to step back one level.
 */
using UnityEngine;
using System.Collections;
using System.Xml;

public class LocationController : MonoBehaviour
{
    /// <summary>
    /// The three panels hold the province, city and district rows in turn; every row is an instance
    /// of ChooseLocationPre, which must carry a UILabel.
    /// </summary>
    public GameObject ChooseLocationFirstPanel;
    public GameObject ChooseLocationSecondPanel;
    public GameObject ChooseLocationThirdPanel;
    public GameObject ChooseLocationPre;
    public UILabel Location;

    public GameObject BackButton;

    /// <summary>
    /// Accumulates the path as clicks arrive: "province", then "province=city", then the district
    /// is added. Being static, its value is shared by every instance of this class.
    /// </summary>
    static string temLocationLabel;
    /// <summary>
    /// 1, 2 or 3 for the province, city or district panel; OnClickBackButton decides what to undo
    /// from it.
    /// </summary>
    private int ActivePanel = 1;

    void Awake()
    {
        Init();
    }

    void Start()
    {
        AddEvents();
    }
    void AddEvents()
    { 
        UIEventListener.Get(BackButton).onClick = OnClickBackButton;
    }
    
    void OnEnable()
    {
        // Each time the picker is shown it starts again at the province list, scrolled back to the
        // top.
        ChooseLocationFirstPanel.SetActive(true);
        ChooseLocationFirstPanel.transform.localPosition = Vector3.zero;
        ChooseLocationFirstPanel.GetComponent<UIPanel>().clipOffset = Vector2.zero;
        ChooseLocationSecondPanel.SetActive(false);
        ChooseLocationThirdPanel.SetActive(false);
        ActivePanel = 1;

    }
    //读取
    void Init()
    {
        //笛卡尔创建坐标系变量 计数变量
        int PosY = 380;
        //XML字符串创建 资源读取 
        string data = Resources.Load("Provinces").ToString();
        //XML文档对象创建 载入读取的数据
        XmlDocument xml = new XmlDocument();
        // Provinces are read once, in Awake, so the first panel's rows are built only once for the
        // lifetime of this object.
        xml.LoadXml(data);
        //XML文档添加到列表中的子节点 逐级查找
        XmlNodeList list = xml.SelectSingleNode("Provinces").ChildNodes;
        //遍历列表 匹配数据
        foreach (XmlElement item in list)
        {
            //泛型方法调用 连接预知 设置名称 设置标签
            GameObject Province = NGUITools.AddChild(ChooseLocationFirstPanel, ChooseLocationPre);
            // The element's ID becomes the row's object name; WaitForAddCity compares each city's
            // PID against this name.
            Province.name = item.GetAttribute("ID");
            Province.GetComponent<UILabel>().text = item.InnerText;

            //创建完成的预知 设置坐标 绑定方法
            Province.transform.localPosition = new Vector3(-300, PosY, 0);
            // Rows start at y 380 and step down 118, so the third province sits at 380 - 2 * 118 =
            // 144.
            UIEventListener.Get(Province).onClick = OnClickProvince;

            //偏移量
            PosY -= 118;
        }
        //遮罩复位 设置为0
        ChooseLocationFirstPanel.GetComponent<UIPanel>().clipOffset = Vector2.zero;
    }

    void OnClickBackButton(GameObject go)
    {
        // Each case drops the last level from the label and returns to the previous panel; from
        // the province panel the whole picker is moved off instead.
        switch (ActivePanel)
        {
            case 1: temLocationLabel = string.Empty;
                AppController.Instance.WaitMoveOutPanel(gameObject, new Vector3(0, 0, 0), new Vector3(650 * transform.root.localScale.x, 0, 0), 0.2f);
                StartCoroutine(WaitForPanelZero(ChooseLocationFirstPanel));
                    ActivePanel = 1;
                    break;
            case 2: temLocationLabel = string.Empty;
                AppController.Instance.WaitMoveOutPanel(ChooseLocationSecondPanel, Vector3.zero, new Vector3(650 * transform.root.localScale.x, 0, 0), 0.2f);
                AppController.Instance.WaitMoveInPanel(ChooseLocationFirstPanel, new Vector3(-650, 0, 0), Vector3.zero, 0.2f);
                StartCoroutine(WaitForPanelZero(ChooseLocationFirstPanel));
                ActivePanel = 1;
                    break;
            // Keeps only the province: "A=B".Split('=')[0] gives "A", which is ready for another
            // city to be appended.
            case 3: temLocationLabel = temLocationLabel.Split('=')[0];
                AppController.Instance.WaitMoveOutPanel(ChooseLocationThirdPanel, Vector3.zero, new Vector3(650 * transform.root.localScale.x, 0, 0), 0.2f);
                AppController.Instance.WaitMoveInPanel(ChooseLocationSecondPanel, new Vector3(-650, 0, 0), Vector3.zero, 0.2f);
                StartCoroutine(WaitForPanelZero(ChooseLocationSecondPanel));
                ActivePanel = 2;
                    break;
            default:Debug.Log("木有介个界面 啪啪啪"); break;
        }
    }
    /// <summary>
    /// Waits 0.3 s, longer than the 0.2 s move calls, then resets the panel's position and clip
    /// offset to zero.
    /// </summary>
    IEnumerator WaitForPanelZero(GameObject ZeroPanel)
    {
        yield return new WaitForSeconds(0.3f);
        ZeroPanel.GetComponent<UIPanel>().clipOffset = Vector2.zero;
        ZeroPanel.transform.localPosition = Vector3.zero ;
    }
    #region 点击事件
    void OnClickProvince(GameObject go)
    {
        //记录省的名称
        temLocationLabel = go.GetComponent<UILabel>().text;
        // Destroy only takes effect at the end of the frame, and the new cities are added after a
        // 0.3 s wait, so the old rows are gone before they arrive.
        ActivePanel = 2;
        //销毁之前所有的市级
        foreach (Transform item in ChooseLocationSecondPanel.transform)
        {
            Destroy(item.gameObject);
        }

        //显示跳转到第二界面的动画
        AppController.Instance.WaitMoveInPanel(ChooseLocationSecondPanel, new Vector3(650, 0, 0), Vector3.zero, 0.2f);
        StartCoroutine(WaitForPanelZero(ChooseLocationSecondPanel));
        //关闭跳出上一界面的动画
        AppController.Instance.WaitMoveOutPanel(ChooseLocationFirstPanel, new Vector3(0, 0, 0), new Vector3(-650 * transform.root.localScale.x, ChooseLocationFirstPanel.transform.position.y, 0), 0.2f);

        // The coroutine is started by name so that this name-based stop can end a city load still
        // running from an earlier province click.
        StopCoroutine("WaitForAddCity");
        StartCoroutine("WaitForAddCity", go);
    }
    /// <summary>
    /// 等待添加市级预知
    /// </summary>
    IEnumerator WaitForAddCity(GameObject go)
    {
        //防止快速点击造成的bug.禁用按钮的碰撞检测,动画完成后重新开启
        BackButton.collider.enabled = false;
        // Disabling the back button's collider for the 0.3 s wait and the build keeps ActivePanel
        // from changing while rows are still being added.
        yield return new WaitForSeconds(0.3f);

        //笛卡尔创建坐标系变量 计数变量
        int PosY = 380;
        //XML字符串创建 资源读取 
        string data = Resources.Load("Cities").ToString();
        //XML文档对象创建 载入读取的数据
        XmlDocument xml = new XmlDocument();
        xml.LoadXml(data);
        //XML文档添加到列表中的子节点 逐级查找
        XmlNodeList list = xml.SelectSingleNode("Cities").ChildNodes;
        //遍历列表 匹配数据
        foreach (XmlElement item in list)
        {
            //通过不同的父级节点来创建不同的城市
            if (item.GetAttribute("PID") == go.name)
            {
                // Creates one matching city per fixed-update step instead of all at once.
                yield return new WaitForFixedUpdate();
                //泛型方法调用 连接预知 设置名称 设置标签
                GameObject City = NGUITools.AddChild(ChooseLocationSecondPanel, ChooseLocationPre);
                City.name = item.GetAttribute("ID");
                City.GetComponent<UILabel>().text = item.InnerText;

                //创建完成的预知 设置坐标 绑定方法
                City.transform.localPosition = new Vector3(-300, PosY, 0);
                UIEventListener.Get(City).onClick = OnClickCity;

                //偏移量
                PosY -= 118;
            }
        }
        // Runs only once every city has been added, so the back button stays disabled for the
        // whole build.
        BackButton.collider.enabled = true;
    }
    /// <summary>
    /// 市级被点击的方法
    /// </summary>
    void OnClickCity(GameObject go)
    {
        // Appends "=city"; the "=" marks where a back press from the district panel will cut the
        // label.
        temLocationLabel = temLocationLabel + "=" + go.GetComponent<UILabel>().text;
        ActivePanel = 3;
        foreach (Transform item in ChooseLocationThirdPanel.transform)
        {
            Destroy(item.gameObject);
        }
        AppController.Instance.WaitMoveInPanel(ChooseLocationThirdPanel, new Vector3(650, 0, 0), Vector3.zero, 0.2f);
        StartCoroutine(WaitForPanelZero(ChooseLocationThirdPanel));

        AppController.Instance.WaitMoveOutPanel(ChooseLocationSecondPanel, new Vector3(0, 0, 0), new Vector3(-650 * transform.root.localScale.x, ChooseLocationSecondPanel.transform.position.y, 0), 0.2f);

        // This coroutine is started by reference, not by name, so a second city click starts
        // another load alongside any load still running.
        StartCoroutine(WaitAddDistricts(go));
    }
    IEnumerator WaitAddDistricts(GameObject go)
    {
        BackButton.collider.enabled = false;
        yield return new WaitForSeconds(0.3f);

        //笛卡尔创建坐标系变量 计数变量
        int PosY = 380;
        //XML字符串创建 资源读取 
        string data = Resources.Load("Districts").ToString();
        //XML文档对象创建 载入读取的数据
        XmlDocument xml = new XmlDocument();
        xml.LoadXml(data);
        //XML文档添加到列表中的子节点 逐级查找
        XmlNodeList list = xml.SelectSingleNode("Districts").ChildNodes;
        //遍历列表 匹配数据
        foreach (XmlElement item in list)
        {
            //通过不同的父级节点来创建不同的城市
            if (item.GetAttribute("CID") == go.name)
            {
                // Only districts whose CID equals the clicked city's ID (its object name) are
                // built, one per fixed-update step, stepping down 118 from y 380.
                yield return new WaitForFixedUpdate();
                //泛型方法调用 连接预知 设置名称 设置标签
                GameObject Dist = NGUITools.AddChild(ChooseLocationThirdPanel, ChooseLocationPre);
                Dist.name = item.GetAttribute("ID");
                Dist.GetComponent<UILabel>().text = item.InnerText;

                //创建完成的预知 设置坐标 绑定方法
                Dist.transform.localPosition = new Vector3(-300, PosY, 0);
                UIEventListener.Get(Dist).onClick = OnClickDistricts;

                //偏移量
                PosY -= 118;
            }
        }
        BackButton.collider.enabled = true;
    }
    /// <summary>
    /// 区县界面设置
    /// </summary>
    void OnClickDistricts(GameObject go)
    {
        // Example: "A=B" becomes "A=B-C" and then "A-B-C" after the replace, giving a
        // dash-separated path.
        temLocationLabel = temLocationLabel + "-" + go.GetComponent<UILabel>().text;
        temLocationLabel = temLocationLabel.Replace('=', '-');
        Location.text = temLocationLabel;
        // The final path is both shown on the Location label and stored on the player before the
        // whole picker is moved off to the left.
        DataManager.player.SetLocation(temLocationLabel);
        AppController.Instance.WaitMoveOutPanel(gameObject, new Vector3(0, 0, 0), new Vector3(-650 * transform.root.localScale.x, 0, 0), 0.2f);
    }
    #endregion
}

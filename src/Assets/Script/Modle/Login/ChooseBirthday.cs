/*
 * Builds three scrolling wheels of year, month and day labels. When the user confirms, it reads
 * the label that each wheel's ColliderBirth currently holds and shows a tip popup if the date is
 * impossible. Otherwise it passes the date to the callback stored by ReturnVoid and slides the
 * panel out. Start wires the three buttons, then runs the Init coroutines, which each clear their
 * parent, lay out padded labels, wait one fixed update and reset their scroll bar, panel position
 * and clip offset. The cancel button slides the panel out without calling the callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChooseBirthday : MonoBehaviour
{

    public GameObject LabelPre;
    public GameObject YearParent;
    public GameObject MonthParent;
    public GameObject DayParent;
    public ColliderBirth ColliderYear;
    public ColliderBirth ColliderMonth;
    public ColliderBirth ColliderDay;
    public UIScrollBar YearBar;
    public UIScrollBar MonthBar;
    public UIScrollBar DayBar;
    public GameObject EnterButton;
    public GameObject EseButton;

    public GameObject Tips;
    public UILabel TipText;
    public GameObject TipsEnterButton;

    void Start()
    {
        ADDEvent();
        StartCoroutine(InitMonth());
        StartCoroutine(InitYear());
        StartCoroutine(InitDay());
    }

    void ADDEvent()
    {
        UIEventListener.Get(EnterButton).onClick = OnClickEnterButton;
        UIEventListener.Get(EseButton).onClick = OnClickEseButton;
        UIEventListener.Get(TipsEnterButton).onClick = OnClickTipsEnterButton;
    }


    /// <summary>
    /// Callback stored by ReturnVoid. It is invoked with year, month and day only after a date
    /// passes the checks in OnClickEnterButton.
    /// </summary>
    Action<int, int, int> RSet;
    public void ReturnVoid(Action<int, int, int> Set)
    {
        RSet = Set;
    }

    void OnClickEnterButton(GameObject go)
    {
        // Each value comes from the label its ColliderBirth last saw enter its trigger, so the
        // result depends on which label the scroll left inside each collider.
        int year = int.Parse(ColliderYear.Choose.GetComponent<UILabel>().text);
        int month = int.Parse(ColliderMonth.Choose.GetComponent<UILabel>().text);
        int day = int.Parse(ColliderDay.Choose.GetComponent<UILabel>().text);

        // The tip text is filled in before validation, but the tip is shown only if one of the
        // checks below fails.
        TipText.text = "你卜腰骗我，窝虽然书读的少，但是我知道" + year + " 年 " + month + " 月 木有 " + day + " 介一天 ";

        // Only days 29 to 31 can be invalid, since every month has at least 28 days. Any early
        // return leaves the panel open with the tip visible.
        if (day == 29)
        {
            if (month == 2)
            {
                // A century year is a leap year only if it divides by 400, so 2000 passes. Other
                // years must divide by 4: 2023 % 4 = 3 shows the tip, while 2024 passes.
                if (year % 100 == 0)
                {
                    if (year%400 != 0)
                    {
                        Tips.SetActive(true);
                        return;
                    }
                }
                else if (year%4 != 0)
                {
                    Tips.SetActive(true);
                    return;
                }
            }
        }
        else if (day == 30)
        {
            if (month == 2)
            {
                Tips.SetActive(true);
                return;
            }
        }
        else if (day == 31)
        {
            // These are the 30-day months plus February, none of which has a 31st.
            if (month == 2 || month == 4 || month == 6 || month == 9 || month == 11)
            {
                Tips.SetActive(true);
                return;
            }
        }

       
        RSet(year,month,day);
        // The slide distance of 650 is scaled by the root's x scale, so it follows the UI root's
        // scaling.
        AppController.Instance.WaitMoveOutPanel(this.gameObject, Vector3.zero, new Vector3(650 * this.transform.root.localScale.x, 0, 0), 0.2f);
    }

    void OnClickEseButton(GameObject go)
    {
        AppController.Instance.WaitMoveOutPanel(this.gameObject, Vector3.zero, new Vector3(650 * this.transform.root.localScale.x, 0, 0), 0.2f);
    }

    void OnClickTipsEnterButton(GameObject go)
    {
        Tips.SetActive(false);
    }

    IEnumerator InitYear()
    {
        // Destroy is deferred to the end of the frame, so the old labels still exist while the new
        // ones are added.
        foreach (Transform trans in YearParent.transform)
        {
            Destroy(trans.gameObject);
        }
        YearParent.gameObject.SetActive(false);
        float LastY = 0.0f;
        // The empty label at y 0 and the first entry at y -300 leave two empty rows above the
        // list. Bottom adds the same 300 gap below the last entry.
        GameObject TOP = NGUITools.AddChild(YearParent, LabelPre);
        TOP.GetComponent<UILabel>().text = string.Empty;
        TOP.transform.localPosition = Vector3.zero;

        // Lists years from the current one downwards. With Now.Year 2024 the loop runs 64 times,
        // giving 2024 down to 1961 at y -300 through -6600.
        for (int i = 0; i < DateTime.Now.Year - 1960; i++)
        {
            GameObject YG = NGUITools.AddChild(YearParent, LabelPre);
            UILabel YL = YG.GetComponent<UILabel>();
            YL.fontSize = 26;
            YL.transform.localPosition = new Vector3(0.0f, (i + 3) * -100, 0.0f);
            YL.text = (DateTime.Now.Year -  i).ToString();
            LastY = YL.transform.localPosition.y;
        }
        GameObject Bottom = NGUITools.AddChild(YearParent, LabelPre);
        Bottom.GetComponent<UILabel>().text = string.Empty;
        Bottom.transform.localPosition = new Vector3(0.0f, LastY - 300.0f, 0.0f);
        YearParent.gameObject.SetActive(true);
        yield return new WaitForFixedUpdate();

        // The scroll reset and panel placement run after the wait, so they apply to the rebuilt
        // children. The clip offset of -316 mirrors the panel's y of 316.
        YearBar.value = 0.0f;
        YearParent.transform.localPosition = new Vector3(-220f, 316f, 0);
        YearParent.GetComponent<UIPanel>().clipOffset = new Vector2(0, -316f);
    }

    IEnumerator InitMonth()
    {
        foreach (Transform trans in MonthParent.transform)
        {
            Destroy(trans.gameObject);
        }
        MonthParent.gameObject.SetActive(false);
        float LastY = 0.0f;
        GameObject TOP = NGUITools.AddChild(MonthParent, LabelPre);
        TOP.GetComponent<UILabel>().text = string.Empty;
        TOP.transform.localPosition = Vector3.zero;
        for (int i = 0; i < 12; i++)
        {
            GameObject MG = NGUITools.AddChild(MonthParent, LabelPre);
            UILabel ML = MG.GetComponent<UILabel>();
            ML.fontSize = 26;
            ML.transform.localPosition = new Vector3(0.0f, (i + 3) * -100, 0.0f);
            // PadLeft gives two-digit text such as 01, which int.Parse in OnClickEnterButton still
            // reads as 1.
            ML.text = (i+1).ToString().PadLeft(2,'0');
            LastY = ML.transform.localPosition.y;
        }
        GameObject Bottom = NGUITools.AddChild(MonthParent, LabelPre);
        Bottom.GetComponent<UILabel>().text = string.Empty;
        // With 12 months the last label sits at (11+3)*-100 = -1400, so Bottom lands at -1700.
        Bottom.transform.localPosition = new Vector3(0.0f, LastY - 300.0f, 0.0f);

        MonthParent.gameObject.SetActive(true);

        MonthBar.value = 0.1f;
        yield return new WaitForFixedUpdate();

        MonthBar.value = 0.0f;
        MonthParent.transform.localPosition = new Vector3(0f, 316f, 0f);
        MonthParent.GetComponent<UIPanel>().clipOffset = new Vector2(0, -316f);
    }

    IEnumerator InitDay()
    {
        foreach (Transform trans in DayParent.transform)
        {
            Destroy(trans.gameObject);
        }
        float LastY = 0.0f;
        GameObject TOP = NGUITools.AddChild(DayParent, LabelPre);
        TOP.GetComponent<UILabel>().text = string.Empty;
        TOP.transform.localPosition = Vector3.zero;
        // All 31 days are always listed. Month lengths are enforced only on confirm.
        for (int i = 0; i < 31; i++)
        {
            GameObject DG = NGUITools.AddChild(DayParent, LabelPre);
            UILabel DL = DG.GetComponent<UILabel>();
            DL.fontSize = 26;
            DL.transform.localPosition = new Vector3(0.0f, (i + 3) * -100, 0.0f);
            DL.text = (i + 1).ToString().PadLeft(2,'0');
            LastY = DL.transform.localPosition.y;
        }
        GameObject Bottom = NGUITools.AddChild(DayParent, LabelPre);
        Bottom.GetComponent<UILabel>().text = string.Empty;
        Bottom.transform.localPosition = new Vector3(0.0f, LastY - 300.0f, 0.0f);
        DayParent.gameObject.SetActive(true);
        yield return new WaitForFixedUpdate();

        DayBar.value = 0.0f;
        DayParent.transform.localPosition = new Vector3(220f, 316f, 0f);
        DayParent.GetComponent<UIPanel>().clipOffset = new Vector2(0, -316f);
    }
}

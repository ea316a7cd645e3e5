/*
 * Blinks a no-entry road mark and then removes it. On start it stops the previously recorded mark,
 * records itself in AppController.Instance.MainRoadMark, flips its sprite alpha seven times at 0.1
 * s intervals (0.7 s in all), and destroys itself.
 */
using UnityEngine;
using System.Collections;

//不可通行路标
public class CantMouseDown : MonoBehaviour
{
    void Start()
    {
        StartCoroutine("WaitBengda");
    }

    public void StopWait()
    {
        // StopCoroutine with a string stops only coroutines started by string, as Start does.
        StopCoroutine("WaitBengda");
        Destroy(gameObject);
    }

    IEnumerator WaitBengda()
    {
        //停掉上一个路标
        GameObject Mtem = AppController.Instance.MainRoadMark;
        if (Mtem != null && Mtem != gameObject)
        {
            MouseDown mtemd = Mtem.GetComponent<MouseDown>();
            if (mtemd != null)
            {
                mtemd.StopWait();
            }
            else
            {
                Mtem.GetComponent<CantMouseDown>().StopWait();
            }
        }
        AppController.Instance.MainRoadMark = gameObject;

        UISprite TemSprite = gameObject.GetComponent<UISprite>();
        for (int i = 0; i <= 6; i++)
        {
            TemSprite.alpha = TemSprite.alpha > 0.5f ? 0.3f : 1f;
            yield return new WaitForSeconds(0.1f);
        }
        Destroy(gameObject);
    }
}

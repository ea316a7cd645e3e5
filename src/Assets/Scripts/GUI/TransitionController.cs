using UnityEngine;
using System.Collections;
/// <summary>
/// Plays the come or leave state on the transition Animator. Stop puts the speed back to normal
/// after Go(true) doubled it.
/// </summary>
public class TransitionAnimEvents : MonoBehaviour
{
    
    public Animator AnimCtrl;

    public void Go(bool isIn)
    {
        if (isIn)
        {
            AnimCtrl.speed = 2f;
        }
        AnimCtrl.SetBool(isIn ? "Come" : "Leave", true);
    }

    public void Stop()
    {
        AnimCtrl.speed = 1f;
    }
}

/// <summary>
/// Plays the come animation, loads AppController.NextLevelName in the background and can wait for
/// AppController.Instance.TexLoaded. It then plays the leave animation and destroys its root, which
/// was kept across the scene change.
/// </summary>
public class TransitionController : MonoBehaviour
{
    AsyncOperation async;

    public TransitionAnimEvents Child;

    public static bool waitForTex=false;

    void Awake()
    {
        StartCoroutine(LoadLevel());
        DontDestroyOnLoad(transform.root.gameObject);
    }
    IEnumerator LoadLevel()
    {
        //防止 update的坐标竞争
        yield return new WaitForFixedUpdate();
        //隐藏当前画布
        GameObject canvas = GameObject.Find("Canvas");
        if (canvas != null)
        {
            canvas.SetActive(false);
        }
        //开场动画
        Child.Go(true);
        yield return new WaitForSeconds(1.5f);

        //加载关卡
        async = Application.LoadLevelAsync(AppController.NextLevelName);
        yield return async;

        //隐藏画布
        canvas = GameObject.Find("Canvas");
        if (canvas != null)
        {
            canvas.SetActive(false);
        }

        //资源是否加载
        if (waitForTex)
        {
            // Polls once per fixed update, and only when waitForTex is set.
            while (!AppController.Instance.TexLoaded)
            {
                yield return new WaitForFixedUpdate();
            }
        }

        Child.Go(false);
        yield return new WaitForSeconds(0.8f);

        //显示
        if (canvas != null)
        {
            canvas.SetActive(true);
        }
        //销毁自身
        Destroy(transform.root.gameObject);
        
    }
}

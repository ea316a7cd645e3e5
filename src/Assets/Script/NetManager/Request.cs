using UnityEngine;
using System.Collections;
using System;
using Boomlagoon.JSON;

namespace HTTP
{
    /// <summary>
    /// Each instance drives one request on its own GameObject. m_eState decides the next step of
    /// the loop in request(): send, wait, or destroy.
    /// </summary>
    public class Request : MonoBehaviour
    {
        private string Url;
        private JSONObject Data;

        private enum STATE
        {
            START,
            STOP,
            CLOSE
        }

        private STATE m_eState;

        public Request(string url, JSONObject data)
        {
            Url = url;
            Data = data;
        }

        internal void ReSend()
        {
            m_eState = STATE.START;
        }

        internal void Close()
        {
            m_eState = STATE.CLOSE;
        }

        public static void SendRequest(string url, WWWForm form, Action<string, Action, Action<short>> callback,
            Action<string, Action, Action> errorCallback, Action serviceCallBack, Action<short> serviceErrorCallBack)
        {
            // Every call creates a new host object. It is destroyed only once the state reaches
            // CLOSE.
            GameObject HttpRequest = new GameObject("HttpRequest");
            Request HttpRequestInstance = HttpRequest.AddComponent<Request>();
            HttpRequestInstance.m_eState = STATE.START;
            HttpRequestInstance.StartCoroutine(HttpRequestInstance.request(url, form,
                callback, errorCallback, serviceCallBack, serviceErrorCallBack));
        }


        internal IEnumerator request(string url, WWWForm form, Action<string, Action, Action<short>> callback, Action<string, Action
            , Action> errorCallback, Action serviceCallBack, Action<short> serviceErrorCallBack)
        {
            // 无网络等待
            while (!AppController.NetworkReady)
            {
                yield return null;
            }

            WWW www = null;
            bool ok = true;
            // The URL is escaped once, before the loop, so a ReSend reuses it without escaping it
            // a second time.
            url = Uri.EscapeUriString(url);
            while (ok)
            {
                switch (m_eState)
                {
                    case STATE.START:
                        www = form != null ? new WWW(url, form) : new WWW(url);

                        yield return www;
                        Debug.Log("receive:" + www.text+","+url);
                        try
                        {
                            if (www.error != null)
                            {
                                // STOP is set before errorCallback runs so that the callback's
                                // ReSend or Close can replace it. Setting it afterwards would
                                // overwrite their choice.
                                m_eState = STATE.STOP;
                                if (errorCallback != null)
                                {
                                    errorCallback(www.error, ReSend, Close);
                                }
                            }
                            else
                            {
                                // CLOSE is set before the callback. If the callback throws, the
                                // catch below turns it back to STOP.
                                m_eState = STATE.CLOSE;
                                if (callback != null)
                                {
                                    callback(www.text, serviceCallBack, serviceErrorCallBack);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                        	// 异常捕获
                            OriginController.Instance.setGameObjectName(name);
                            OriginController.Instance.jo.Call("MisCountFault", AppController.CurrentChannel.ToString(), "Error",
                                www.text+",||,"+e);
                            
                            Debug.LogError(e);
                            m_eState = STATE.STOP;
                            if (errorCallback != null)
                            {
                                errorCallback(e.StackTrace, ReSend, Close);
                            }
                        }
                        // A new WWW is built for each attempt, so the old one is released here.
                        www.Dispose();
                        www = null;
                        break;
                    // The request stays parked here until ReSend or Close changes the state.
                    case STATE.STOP:
                        yield return new WaitForFixedUpdate();
                        break;
                    case STATE.CLOSE:
                        Destroy(this.gameObject);
                        ok = false;
                        break;
                    default:
                        break;
                }
            }
        }
    }
}

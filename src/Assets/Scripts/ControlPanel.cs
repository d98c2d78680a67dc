/*
 * Handles remote-control buttons. Each button first applies its action locally through the
 * MediaManagerLight singleton. After SetSent has been called, it also posts a CtrlOrder as JSON to
 * ServerUrl plus ControlUrl. The isSendClicked flag gates the remote sends and is cleared whenever
 * this object is disabled, so SetSent is needed again after each enable. Server refusals and
 * connection failures appear as popups made from PopPre, while aborted requests are only logged.
 */
using UnityEngine;
using BestHTTP;
using UnityEngine.UI;
using Newtonsoft.Json;

public class ControlPanel : MonoBehaviour
{
    public string ControlUrl;
    public GameObject PopPre;
    public Vector3 PopLoc;
    private GameObject p;

    /// <summary>
    /// When false, the buttons act only locally. DescClicked then does nothing at all, because it
    /// has no local action.
    /// </summary>
    bool isSendClicked;
    /// <summary>
    /// Newtonsoft serializes this enum as a number by default, so dir is sent as 0 for NoMove
    /// through 4 for Right.
    /// </summary>
    public enum Direction
    {
        NoMove,
        Up,
        Down,
        Left,
        Right
    }

    /// <summary>
    /// Each button sets a single field of this object. Every other field keeps its default (NoMove,
    /// false, 0). The methods shown here never set syncFrame or frame, so these are always sent as
    /// false and 0.
    /// </summary>
    public class CtrlOrder
    {
        public Direction dir;
        public bool playOrPause;
        public bool changeSide;
        public bool showInfo;
        public bool syncFrame;
        public int frame;
    }

    /// <summary>
    /// Turns on remote sending and resets the local camera and frame to 0.
    /// </summary>
    public void SetSent()
    {
        isSendClicked = true;
        MediaManagerLight.Instance.CameraReset();
        MediaManagerLight.Instance.SetFrame(0);
    }
        
    void OnDisable()
    {
        isSendClicked = false;
    }

    public void SendCtrlRequest(CtrlOrder ctrl)
    {
        string serializedString = "";
        //serialize data
        serializedString = JsonConvert.SerializeObject(ctrl);
        // The post uses a 5 second timeout and no cache. The reply is checked through Confirm, and
        // a popup appears only when IsSuccess is false.
        var request = new HTTPRequest(new System.Uri(Config.instance.ServerUrl + ControlUrl), HTTPMethods.Post, (req, resp) => {
            switch (req.State)
            {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    Confirm confirmRes = new Confirm();
                    confirmRes.ConvertRes(resp.DataAsText);
                    if (!confirmRes.IsSuccess)
                    {
                        p = Instantiate(PopPre, PopLoc, Quaternion.identity, this.gameObject.transform);
                        p.GetComponent<Text>().text = "伺服器問題 : " + confirmRes.Message;
                        p.SetActive(true);
                    }
                    break;
                // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                case HTTPRequestStates.Error:
                    Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
                    if(req.Exception != null)
                    {
                        p = Instantiate(PopPre, PopLoc, Quaternion.identity, this.gameObject.transform);
                        p.GetComponent<Text>().text = "連線問題 : " + req.Exception.Message;
                        p.SetActive(true);
                    }
                    else
                    {
                        p = Instantiate(PopPre, PopLoc, Quaternion.identity, this.gameObject.transform);
                        p.GetComponent<Text>().text = "連線問題";
                        p.SetActive(true);
                    }
                    break;
                // The request aborted, initiated by the user.
                case HTTPRequestStates.Aborted:
                    Debug.LogWarning("Request Aborted!");
                    break;
                // Connecting to the server is timed out.
                case HTTPRequestStates.ConnectionTimedOut:
                    Debug.LogError("Connection Timed Out!");
                    p = Instantiate(PopPre, PopLoc, Quaternion.identity, this.gameObject.transform);
                    p.GetComponent<Text>().text = "連線逾時";
                    p.SetActive(true);
                    break;
                // The request didn't finished in the given time.
                case HTTPRequestStates.TimedOut:
                    Debug.LogError("Processing the request Timed Out!");
                    p = Instantiate(PopPre, PopLoc, Quaternion.identity, this.gameObject.transform);
                    p.GetComponent<Text>().text = "處理逾時";
                    p.SetActive(true);
                    break;
            }
        });
        request.SetHeader("Content-Type", "application/json; charset=UTF-8");
        request.RawData = System.Text.Encoding.UTF8.GetBytes(serializedString);
        request.Timeout = System.TimeSpan.FromSeconds(5);
        request.DisableCache = true;
        request.Send();
    }

    public void UClicked()
    {
        // The local move happens whether or not the post is sent or succeeds, so local and remote
        // views can diverge if a request fails.
        MediaManagerLight.Instance.CtrlInput(MediaManagerLight.Direction.Up);
        if (isSendClicked)
        {
            CtrlOrder order = new CtrlOrder();
            order.dir = Direction.Up;
            SendCtrlRequest(order);
        }  
    }
    public void RClicked()
    {
        MediaManagerLight.Instance.CtrlInput(MediaManagerLight.Direction.Right);
        if (isSendClicked)
        {
            CtrlOrder order = new CtrlOrder();
            order.dir = Direction.Right;
            SendCtrlRequest(order);
        }
    }
    public void DClicked()
    {
        MediaManagerLight.Instance.CtrlInput(MediaManagerLight.Direction.Down);
        if (isSendClicked)
        {
            CtrlOrder order = new CtrlOrder();
            order.dir = Direction.Down;
            SendCtrlRequest(order);
        }
    }
    public void LClicked()
    {
        MediaManagerLight.Instance.CtrlInput(MediaManagerLight.Direction.Left);
        if (isSendClicked)
        {
            CtrlOrder order = new CtrlOrder();
            order.dir = Direction.Left;
            SendCtrlRequest(order);
        }
    }

    /// <summary>
    /// Sends showInfo only, with no local counterpart.
    /// </summary>
    public void DescClicked()
    {
        if (isSendClicked)
        {
            CtrlOrder order = new CtrlOrder();
            order.showInfo = true;
            SendCtrlRequest(order);
        }
    }
    public void PlayPauseClicked()
    {
        MediaManagerLight.Instance.PauseVideo();
        if (isSendClicked)
        {
            CtrlOrder order = new CtrlOrder();
            order.playOrPause = true;
            SendCtrlRequest(order);
        }
    }

    public void ChangeSideClicked()
    {
        MediaManagerLight.Instance.ChangeSide();
        if (isSendClicked)
        {
            CtrlOrder order = new CtrlOrder();
            order.changeSide = true;
            SendCtrlRequest(order);
        }
    }
}

/*
 * Loads a list of URLs from the server and then lets the user either post its public part back to
 * the server or move to the monitor menu. While enabled, SendListRequest runs once a second until
 * one request finishes. Its reply goes through UrlData into DLUrls, and the button group Btns is
 * then revealed. Failures of the list request appear as popups made from PopPre under this object.
 * The public post reports its result through the Nav component's mode-info text. Disabling hides
 * Btns and stops the polling, so the list is fetched again on the next enable.
 */
using UnityEngine;
using BestHTTP;
using UnityEngine.UI;
using Newtonsoft.Json;

public class BrowseMenu : MonoBehaviour
{
    /// <summary>
    /// Set by ConvertListsData from the UrlData singleton and null until a list arrives.
    /// SendPublicRequest serializes its openUrls field, and Btns is only shown once this is
    /// non-null.
    /// </summary>
    public UrlData.UrlsData DLUrls;
    public GameObject Nav;
    public GameObject MonitorMenu;
    public string UrlsListUrl;
    public string PublicUrl;
    public GameObject Btns;
    public GameObject PopPre;
    public Vector3 PopLoc;
    /// <summary>
    /// Holds only the most recent popup. Each failure makes a new popup and overwrites this
    /// reference.
    /// </summary>
    private GameObject p;

    private void SendListRequest()
    {
        // The address is Config.instance.ServerUrl followed by UrlsListUrl, so the Config
        // singleton must have run Awake before the first poll.
        var request = new HTTPRequest(new System.Uri(Config.instance.ServerUrl + UrlsListUrl), (req, resp) => {
            switch (req.State)
            {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    // Polling stops as soon as any reply arrives, before it is parsed. A parse
                    // failure below is not retried until the object is disabled and enabled again.
                    // Error and timeout states do not cancel, so they repeat every second and each
                    // one adds a popup.
                    CancelInvoke("SendListRequest");
                    try
                    {
                        ConvertListsData(resp.DataAsText);
                    }
                    catch (System.Exception e)
                    {
                        // Catches anything thrown while parsing the reply in ConvertListsData, for
                        // example a null privateUrls array, and shows the exception message in a
                        // popup.
                        p = Instantiate(PopPre, PopLoc, Quaternion.identity, this.gameObject.transform);
                        p.GetComponent<Text>().text = "資料錯誤 : " + e.Message;
                        p.SetActive(true);
                    }
                    break;
                // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                case HTTPRequestStates.Error:
                    p = Instantiate(PopPre, PopLoc, Quaternion.identity, this.gameObject.transform);
                    if (req.Exception != null)
                    {
                        // This concatenates the whole exception object (its ToString text), while
                        // the post handler and the log line use only Message.
                        p.GetComponent<Text>().text = "連線問題：" + req.Exception;
                    }
                    else
                    {
                        p.GetComponent<Text>().text = "連線問題";
                    }
                    p.SetActive(true);
                    Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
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
        }) {
            // The 5 second timeout is longer than the 1 second repeat from OnEnable, so several
            // list requests can be in flight at once.
            Timeout = System.TimeSpan.FromSeconds(5),
            DisableCache = true
        };
        request.Send();
    }


    /// <summary>
    /// Parsing is done by the UrlData singleton, and this method copies its result. A null result
    /// leaves Btns hidden and shows no popup. A privateUrls count other than 4 shows a popup, but
    /// the buttons are still revealed.
    /// </summary>
    void ConvertListsData(string data)
    {
        UrlData.instance.Convert(data);
        DLUrls = UrlData.instance.DLUrls;
        if (DLUrls != null)
        {
            if (DLUrls.privateUrls.Length != 4)
            {
                p = Instantiate(PopPre, PopLoc, Quaternion.identity, this.gameObject.transform);
                p.GetComponent<Text>().text = "資料錯誤 : 網址數量有異 ";
                p.SetActive(true);
            }
            Btns.SetActive(true);
        }
    }

    public void PublicClicked()
    {
        SendPublicRequest();
    }

    public void MonitorClicked()
    {
        // Nav.ViewChanged receives this menu and the monitor menu as the two views to switch
        // between.
        Nav.GetComponent<Nav>().ViewChanged(this.gameObject, MonitorMenu);
    }

    /// <summary>
    /// Sends DLUrls.openUrls as a JSON body to ServerUrl plus PublicUrl. DLUrls must already be set
    /// by a completed list request.
    /// </summary>
    public void SendPublicRequest()
    {
        string url = Config.instance.ServerUrl + PublicUrl;
        string serializedString = "";

        //serialize data
        serializedString = JsonConvert.SerializeObject(DLUrls.openUrls);

        var request = new HTTPRequest(new System.Uri(url), HTTPMethods.Post, (req, resp) => {
            switch (req.State)
            {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    // Confirm reads the reply's IsSuccess and Message fields. On success Nav shows
                    // a fixed breadcrumb with the flag false. On failure it shows the server's
                    // message with the flag true, the same flag that every error path here passes.
                    Confirm confirmRes = new Confirm();
                    confirmRes.ConvertRes(resp.DataAsText);
                    if (confirmRes.IsSuccess)
                    {
                        Nav.GetComponent<Nav>().ModeInfoChanged("資訊局系統導覽 ＞ 公開資訊網站", false);
                    }
                    else
                    {
                        Nav.GetComponent<Nav>().ModeInfoChanged(confirmRes.Message, true);
                    }
                    break;
                // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                case HTTPRequestStates.Error:
                    Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
                    if (req.Exception != null)
                    {
                        Nav.GetComponent<Nav>().ModeInfoChanged("連線問題 : " + req.Exception.Message, true);
                    }
                    else
                    {
                        Nav.GetComponent<Nav>().ModeInfoChanged("連線問題", true);
                    }
                    break;
                // The request aborted, initiated by the user.
                case HTTPRequestStates.Aborted:
                    Debug.LogWarning("Request Aborted!");
                    break;
                // Connecting to the server is timed out.
                case HTTPRequestStates.ConnectionTimedOut:
                    Debug.LogError("Connection Timed Out!");
                    Nav.GetComponent<Nav>().ModeInfoChanged("連線逾時", true);
                    break;
                // The request didn't finished in the given time.
                case HTTPRequestStates.TimedOut:
                    Debug.LogError("Processing the request Timed Out!");
                    Nav.GetComponent<Nav>().ModeInfoChanged("處理逾時", true);
                    break;
            }
        });

        request.SetHeader("Content-Type", "application/json; charset=UTF-8");
        request.RawData = System.Text.Encoding.UTF8.GetBytes(serializedString); //set the body
        request.Timeout = System.TimeSpan.FromSeconds(5);
        request.DisableCache = true;
        request.Send();
    }

    void OnEnable()
    {
        // Starts with no delay and repeats every 1 second. SendListRequest cancels this repeat
        // itself once a reply arrives.
        InvokeRepeating("SendListRequest", 0.0f, 1.0f);
    }

    private void OnDisable()
    {
        // Hiding Btns here means they reappear only after the next successful list load.
        Btns.SetActive(false);
        CancelInvoke("SendListRequest");
    }
}

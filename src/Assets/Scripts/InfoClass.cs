/*
 * Shows a paged table of info entries from the server and starts the chosen one. While enabled, it
 * polls InfosUrl once a second until a reply arrives and deserializes that reply into DLIfs.
 * UpdateTable then builds one row per entry on the current page. Starting a row posts that Info to
 * setUrl and a mode to ctrlUrl: mode 0 if SingleToggle is on, otherwise 1. Changes to the toggle
 * resend only the mode, and only after some row has been started. The two posts are independent.
 * The set reply stores modeDisplay, and the ctrl reply shows whatever modeDisplay holds when it
 * arrives, followed by SplitInfo of the mode.
 */
using System.Collections.Generic;
using UnityEngine;
using BestHTTP;
using UnityEngine.UI;
using System;
using Newtonsoft.Json;
using UnityEngine.Events;
using JW;

public class InfoClass : MonoBehaviour
{
    public string InfosUrl;
    public string ModeTheme;
    /// <summary>
    /// Set to ModeTheme plus the title when a set request succeeds, then used as the prefix of the
    /// Nav text after a ctrl success.
    /// </summary>
    public string modeDisplay;
    public string setUrl;
    public string ctrlUrl;
    /// <summary>
    /// Indexed by the mode sent to the server, which is always 0 or 1 here, so it needs two
    /// entries.
    /// </summary>
    public string[] SplitInfo = new string[2];
    public GameObject SingleToggle;
    /// <summary>
    /// True only after a row was started since the last enable or list load. SingleToggleChanged
    /// does nothing while it is false.
    /// </summary>
    bool isInfoSet;
    int lastInd;

    public GameObject Nav;
    public InfoData DLIfs;

    //Table
    private Pager pg = new Pager(0, 1, 10, 10);
    /// <summary>
    /// Rows currently shown. They are destroyed and the list is rebuilt on each page change.
    /// </summary>
    private List<GameObject> li = new List<GameObject>();
    public Vector3 tablePos;
    public float tableYOffset;
    public GameObject TableItemPre;
    public GameObject TableParent;
    public GameObject CurPage;
    public GameObject NextPageBtn;
    public GameObject PrePageBtn;
    public GameObject PopPre;
    public Vector3 PopLoc;
    private GameObject p;

    #region data class

    public class InfoData
    {
        public Info[] Infos { get; set; }
    }
    public class Info
    {
        public string Title { get; set; }
        public Data[] Datas { get; set; }
    }

    public class Data
    {
        public string Main { get; set; }
        public Media[] medias { get; set; }
    }

    public class Media
    {
        public string title { get; set; }
        public string thumbnail { get; set; }
        public string url { get; set; }
        public string desc { get; set; }
    }

    #endregion
    
    private void SendListRequest()
    {
        // Polling works as in the other list screens. The first reply of any kind cancels the
        // repeat. If parsing or building the table throws, the popup shows the exception message
        // and nothing is retried until the next enable.
        var request = new HTTPRequest(new System.Uri(Config.instance.ServerUrl + InfosUrl), (req, resp) => {
            switch (req.State)
            {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    CancelInvoke("SendListRequest");
                    try
                    {
                        ConvertListsData(resp.DataAsText);
                    }
                    catch (System.Exception e)
                    {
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
        }){
            Timeout = System.TimeSpan.FromSeconds(5),
            DisableCache = true
        };
        request.Send();
    }

    public void ConvertListsData(string data)
    {
        DLIfs = JsonConvert.DeserializeObject<InfoData>(data);
        // Loading a new list clears the started state, so toggle changes send nothing until a row
        // is started again.
        isInfoSet = false;
        UpdateTable(1);
    }

    #region Table

    private void UpdateTable(int page)
    {
        // Rebuilt from scratch on each call with the total entry count and the requested page. A
        // null Infos array throws here and is caught by the polling handler.
        pg = new Pager(DLIfs.Infos.Length, page, 6, 10);
        CurPage.GetComponent<Text>().text = pg.CurrentPage.ToString();
        for (int j = 0; j < li.Count; ++j)
        {
            Destroy(li[j]);
        }
        li.Clear();
        // The end index is inclusive. Each row is placed num times tableYOffset below tablePos.
        // For example, the third row on a page (num 2) with an offset of 50 sits at tablePos.y
        // minus 100.
        for (int i = pg.StartIndex; i < pg.EndIndex + 1; ++i)
        {
            int num = i - pg.StartIndex;
            Vector3 pos = new Vector3(tablePos.x, tablePos.y - num * tableYOffset, tablePos.z);
            GameObject obj = Instantiate(TableItemPre, pos, Quaternion.identity, TableParent.transform);
            obj.transform.Find("Name").GetComponent<Text>().text = DLIfs.Infos[i].Title;
            // Each listener needs its own copy, because a C# for loop has a single i variable.
            // Capturing i directly would make every button use its final value.
            int tempInt = i;
            obj.transform.Find("StartBtn").GetComponent<Button>().onClick.AddListener(() => StartClicked(tempInt));
            li.Add(obj);
        }

        // Both buttons are shown first and then hidden at the first or last page. With a single
        // page, both stay hidden.
        PrePageBtn.SetActive(true);
        NextPageBtn.SetActive(true);
        if (pg.CurrentPage == pg.StartPage)
        {
            PrePageBtn.SetActive(false);
        }
        if (pg.CurrentPage == pg.EndPage)
        {
            NextPageBtn.SetActive(false);
        }
    }

    public void NextPageClicked()
    {
        // This guard, and the matching one in PrePageClicked, keeps the requested page within
        // StartPage and EndPage.
        if (pg.CurrentPage < pg.EndPage)
        {
            int nextPage = pg.CurrentPage + 1;
            UpdateTable(nextPage);
        }
    }
    public void PrePageClicked()
    {
        if (pg.CurrentPage > pg.StartPage)
        {
            int prePage = pg.CurrentPage - 1;
            UpdateTable(prePage);
        }
    }
    #endregion

    /// <summary>
    /// Sends the set request and the mode request immediately, one after the other. The mode
    /// follows the toggle's current state.
    /// </summary>
    private void StartClicked(int ind)
    {
        isInfoSet = true;
        lastInd = ind;
        SendSetRequest(ind);
        if (SingleToggle.GetComponent<Toggle>().isOn)
        {
            SendCtrlRequest(0);
        }
        else
        {
            SendCtrlRequest(1);
        }
    }

    public void SingleToggleChanged()
    {
        if(isInfoSet)
        {
            if (SingleToggle.GetComponent<Toggle>().isOn)
            {
                SendCtrlRequest(0);
            }
            else
            {
                SendCtrlRequest(1);
            }
        }
    }

    public void SendSetRequest(int ind)
    {
        string url = Config.instance.ServerUrl + setUrl;
        string serializedString = "";

        //serialize data
        serializedString = JsonConvert.SerializeObject(DLIfs.Infos[ind]);
        var request = new HTTPRequest(new System.Uri(url), HTTPMethods.Post, (req, resp) => {
            switch (req.State)
            {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    Confirm confirmRes = new Confirm();
                    confirmRes.ConvertRes(resp.DataAsText);
                    if (confirmRes.IsSuccess)
                    {
                        // On success this only stores modeDisplay. Nav is updated when the ctrl
                        // reply arrives.
                        modeDisplay = ModeTheme + DLIfs.Infos[ind].Title;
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

    public class Ctrl
    {
        public int mode;
    }

    public void SendCtrlRequest(int m)
    {
        string url = Config.instance.ServerUrl + ctrlUrl;
        string serializedString = "";

        //serialize data
        serializedString = JsonConvert.SerializeObject(new Ctrl { mode = m });
        var request = new HTTPRequest(new System.Uri(url), HTTPMethods.Post, (req, resp) => {
            switch (req.State)
            {
                // The request finished without any problem.
                case HTTPRequestStates.Finished:
                    Confirm confirmRes = new Confirm();
                    confirmRes.ConvertRes(resp.DataAsText);
                    if (confirmRes.IsSuccess)
                    {
                        // The shown text is built from modeDisplay and SplitInfo at the time the
                        // reply arrives. If this reply comes back before the set reply, it uses
                        // the previous modeDisplay.
                        Nav.GetComponent<Nav>().ModeInfoChanged(modeDisplay + SplitInfo[m], false);
                    }
                    else
                    {
                        Nav.GetComponent<Nav>().ModeInfoChanged(confirmRes.Message, true);
                    }
                    break;
                // The request finished with an unexpected error. The request's Exception property may contain more info about the error.
                case HTTPRequestStates.Error:
                    Debug.LogError("Request Finished with Error! " + (req.Exception != null ? (req.Exception.Message + "\n" + req.Exception.StackTrace) : "No Exception"));
                    if(req.Exception != null)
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

    private void OnEnable()
    {
        // Starts polling with no delay and a 1 second repeat, and clears the started state on each
        // enable.
        InvokeRepeating("SendListRequest", 0.0f, 1.0f);
        isInfoSet = false;
    }

    private void OnDisable()
    {
        CancelInvoke("SendListRequest");
    }
}

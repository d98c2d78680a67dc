using System;
using BestHTTP;
using Newtonsoft.Json;
using System.Text;
using UnityEngine;

public class ProjectMode : MonoBehaviour
{
	/// <summary>
	/// Values index exeUrl and exeMessage, so array order must stay Waterfall, VR, Live and both
	/// arrays need at least three entries.
	/// </summary>
	private enum mode
	{
		Waterfall=0, 
		VR=1,
		Live=2
	}

	public GameObject Nav;
	public GameObject WaterfallMenu;
	public GameObject VRTheme;
	public GameObject LvPTheme;

	public String[] exeUrl=new String[3];
	public String[] exeMessage=new String[3];
	public String SildeShowUrl;
	public String SlideShowMessage;

	private void OnEnable()
	{
		// Showing this view also shows the navigation bar.
		Nav.SetActive(true);
	}

	public void SlideshowBtnClicked()
	{
		GetSSRequest();
	}

	public void WaterfallBtnClicked()
	{
		ExeRequest(mode.Waterfall);
	}


	public void VRBtnClicked()
	{
		ExeRequest(mode.VR);
	}

	public void LiveBtnClicked()
	{
		ExeRequest(mode.Live);
	}

	/// <summary>
	/// Posts with no body to the URL for the chosen mode. The view switches only when the server
	/// confirms success, and the mode message is set after the switch.
	/// </summary>
	private void ExeRequest(mode m)
	{
		HTTPRequest request = new HTTPRequest(new Uri(Config.instance.ServerUrl + exeUrl[(int)m]), HTTPMethods.Post, (req, resp) =>
		{
			switch (req.State)
			{
					// The request finished without any problem.
				case HTTPRequestStates.Finished:
					Confirm confirm = new Confirm();
					confirm.ConvertRes(resp.DataAsText);

					// A finished request can still be refused, and then the server's message is
					// shown as an error.
					if (confirm.IsSuccess)
					{
						switch (m)
						{
							case mode.Waterfall:
								Nav.GetComponent<Nav>().ViewChanged(gameObject, WaterfallMenu);
								break;
							case mode.VR:                                
								VRTheme.GetComponent<VRTheme>().refreshOnOpen();     // 20200106 加了一個VRTheme啟動時刷新
                                Nav.GetComponent<Nav>().ViewChanged(gameObject, VRTheme);
								break;
							case mode.Live:
								Nav.GetComponent<Nav>().ViewChanged(gameObject, LvPTheme);
								break;
						}
						Nav.GetComponent<Nav>().ModeInfoChanged(exeMessage[(int)m], false);
					}
					else
					{
						Nav.GetComponent<Nav>().ModeInfoChanged(confirm.Message, true);
					}
					break;
					// The request finished with an unexpected error. The request's Exception property may contain more info about the error.
				case HTTPRequestStates.Error:
					Debug.LogError("Request Finished with Error! " + (req.Exception != null ? req.Exception.Message + "\n" + req.Exception.StackTrace : "No Exception"));
					if (req.Exception != null)
						Nav.GetComponent<Nav>().ModeInfoChanged("連線問題 : " + req.Exception.Message, true);
					else
						Nav.GetComponent<Nav>().ModeInfoChanged("連線問題", true);
					break;
					// The request aborted, initiated by the user.
				case HTTPRequestStates.Aborted:
					// Aborts are only logged, and the mode text is left as it was.
					Debug.LogWarning("Request Aborted!");
					break;
					// Connecting to the server timed out.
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
		// A five-second timeout with caching off, so every click reaches the server.
		request.Timeout = TimeSpan.FromSeconds(5);
		request.DisableCache = true;
		request.Send();
	}

	/// <summary>
	/// Slideshow takes two requests: this one fetches the current data from SildeShowUrl, then
	/// SetSSRequest posts that same text back to the same URL.
	/// </summary>
	private void GetSSRequest()
	{
		HTTPRequest request = new HTTPRequest(new Uri(Config.instance.ServerUrl + SildeShowUrl), (req, resp) =>
		{
			switch (req.State)
			{
					// The request finished without any problem.
				case HTTPRequestStates.Finished:
					// The raw response body is passed on unchanged and is not parsed here.
					SetSSRequest(resp.DataAsText);
					break;
					// The request finished with an unexpected error. The request's Exception property may contain more info about the error.
				case HTTPRequestStates.Error:
					Debug.LogError("Request Finished with Error! " + (req.Exception != null ? req.Exception.Message + "\n" + req.Exception.StackTrace : "No Exception"));
					if (req.Exception != null)
						Nav.GetComponent<Nav>().ModeInfoChanged("連線問題 : " + req.Exception.Message, true);
					else
						Nav.GetComponent<Nav>().ModeInfoChanged("連線問題", true);
					break;
					// The request aborted, initiated by the user.
				case HTTPRequestStates.Aborted:
					Debug.LogWarning("Request Aborted!");
					break;
					// Connecting to the server timed out.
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
		request.Timeout = TimeSpan.FromSeconds(5);
		request.DisableCache = true;
		request.Send();
	}

	/// <summary>
	/// Sends data as the UTF-8 body. On success SlideShowMessage is shown, otherwise the server's
	/// message appears in the error color.
	/// </summary>
	private void SetSSRequest(string data)
	{
		HTTPRequest request = new HTTPRequest(new Uri(Config.instance.ServerUrl + SildeShowUrl), HTTPMethods.Post, (req, resp) =>
		{
			switch (req.State)
			{
					// The request finished without any problem.
				case HTTPRequestStates.Finished:
					Confirm confirm = new Confirm();
					confirm.ConvertRes(resp.DataAsText);

					if (confirm.IsSuccess)
					{
						Nav.GetComponent<Nav>().ModeInfoChanged(SlideShowMessage, false);
					}
					else
					{
						Nav.GetComponent<Nav>().ModeInfoChanged(confirm.Message, true);
					}
					
					break;
					// The request finished with an unexpected error. The request's Exception property may contain more info about the error.
				case HTTPRequestStates.Error:
					Debug.LogError("Request Finished with Error! " + (req.Exception != null ? req.Exception.Message + "\n" + req.Exception.StackTrace : "No Exception"));
					if (req.Exception != null)
						Nav.GetComponent<Nav>().ModeInfoChanged("連線問題 : " + req.Exception.Message, true);
					else
						Nav.GetComponent<Nav>().ModeInfoChanged("連線問題", true);
					break;
					// The request aborted, initiated by the user.
				case HTTPRequestStates.Aborted:
					Debug.LogWarning("Request Aborted!");
					break;
					// Connecting to the server timed out.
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
		// The body is set as raw bytes, so the JSON content type is declared here.
		request.SetHeader("Content-Type", "application/json; charset=UTF-8");
		request.RawData = Encoding.UTF8.GetBytes(data);
		request.Timeout = TimeSpan.FromSeconds(5);
		request.DisableCache = true;
		request.Send();
	}
}

/*
 * Fetches a file list from Config.instance.ServerUrl plus FilesUrl and turns it into clickable
 * text items. On success, the callback in refreshOnOpen parses the body as VRData and UpdateList
 * replaces the previous items. Failures write an error message to Nav. Clicking an item gives its
 * file to MediaManagerLight and switches the view to ControlPanel.
 */
using System;
using System.Collections.Generic;
using BestHTTP;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;

public class VRTheme : MonoBehaviour
{
	public GameObject Nav;
	public GameObject ControlPanel;
	public String FilesUrl;

	public Vector3 itemPos;
	public float itemYOffset;
	public GameObject ItemPre;
	public GameObject ItemParent;
	private List<GameObject> li = new List<GameObject>();

	public void refreshOnOpen()
	{
		HTTPRequest request = new HTTPRequest(new Uri(Config.instance.ServerUrl + FilesUrl), (req, resp) =>
		{
			switch (req.State)
			{
					// The request finished without any problem.
				case HTTPRequestStates.Finished:
					// A body that fails to parse, or a list whose Files is null, throws inside
					// this try, so the error shows on the nav line as a data error. In the null
					// case the old items are already gone.
					try
					{
						UpdateList(JsonConvert.DeserializeObject<VRData>(resp.DataAsText));
					}
					catch (Exception e)
					{
						Nav.GetComponent<Nav>().ModeInfoChanged("資料錯誤 : " + e.Message, true);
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
		// After five seconds without an answer the callback gets TimedOut. With caching off, each
		// call fetches the list again.
		request.Timeout = TimeSpan.FromSeconds(5);
		request.DisableCache = true;
		request.Send();
	}

	private void UpdateList(VRData data)
	{
		// Old items are destroyed and forgotten before the new list is built, so repeated
		// refreshes don't stack rows.
		for (int j = 0; j < li.Count; ++j)
		{
			Destroy(li[j]);
		}
		li.Clear();
		for (int i = 0; i < data.Files.Length; ++i)
		{
			// Items stack downward from itemPos: item i sits i × itemYOffset lower, so with an
			// offset of 40 the third item (i = 2) is 80 below.
			Vector3 pos = new Vector3(itemPos.x, itemPos.y - i * itemYOffset, itemPos.z);
			GameObject obj = Instantiate(ItemPre, pos, Quaternion.identity, ItemParent.transform);
			obj.GetComponent<Text>().text = System.IO.Path.GetFileName(data.Files[i].path);
			// A fresh local on each pass means each listener keeps its own file. Capturing the
			// loop index instead would read it only after the loop had ended.
			VRData.File file = data.Files[i];
			obj.GetComponent<Button>().onClick.AddListener(() => FileClicked(file));
			li.Add(obj);
		}
	}

	private void FileClicked(VRData.File file)
	{
		MediaManagerLight.Instance.LoadFile(file);
		Nav.GetComponent<Nav>().ViewChanged(gameObject, ControlPanel);
	}
}

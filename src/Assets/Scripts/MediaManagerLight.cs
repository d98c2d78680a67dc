/*
 * Plays one media file at a time in a Unity scene. Pictures go to a panorama sphere through
 * PanoLoader, and videos go to an AVPro MediaPlayer. Point-cloud and 3D videos are treated as two
 * halves, chosen by side, that are stepped frame by frame. LoadFile picks LoadPicture or
 * LoadVideo; LoadVideo derives videoLength and msPerFrame, which SetFrame, NextFrame, PreFrame and
 * both watcher coroutines rely on. CheckVideoState keeps playback inside the current half, while
 * ChangeSide runs CheckVideoSide to fast-forward into the other half and then restarts
 * CheckVideoState.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RenderHeads.Media.AVProVideo;
using System;
using SFB;

public class MediaManagerLight : MonoBehaviour
{
	/// <summary>
	/// The instance is looked up lazily with FindObjectOfType on first access. If none exists in
	/// the scene, it logs a message and returns null, and the lookup is tried again on the next
	/// access.
	/// </summary>
	public static MediaManagerLight Instance
	{
		get
		{
			if (instance == null)
			{
				instance = FindObjectOfType<MediaManagerLight>();
				if (instance == null)
				{
					print("請設定VideoManager程式碼");
				}
			}
			return instance;
		}
	}
	private static MediaManagerLight instance;
	public MediaPlayer player;
	public GameObject video;
	public GameObject panoBall;
	public Side side = Side.X;
	public float videoLength;
	public float msPerFrame;
	public const int FrameCount = 720;
	public FileType fileType = FileType.PointCloud;
	float deltaValue = 0;
	Vector3 camRot = Vector3.zero;
	public Camera cam;
	// Start is called before the first frame update
	void Start()
	{
		player.Events.AddListener(OnMediaPlayerEvent);
	}

	public void LoadFile(VRData.File Fo)
	{
		if (Fo.type == (int)FileType.Picture)
		{
			StartCoroutine(LoadPicture(Fo));
		}
		else
		{
			StartCoroutine(LoadVideo(Fo));
		}
	}

	IEnumerator CheckVideoState()
	{
		while (true)
		{
			switch (side)
			{
				case Side.X:
					// On side X the first half loops: once playback passes Side.Y × msPerFrame
					// (frame 361), it jumps back to the start.
					if (player.Control.GetCurrentTimeMs() > (float)Side.Y * msPerFrame)
					{
						player.Rewind(false);
					}
					break;
				case Side.Y:
					// On side Y, reaching the end seeks back to frame 361, so only the second half
					// repeats.
					if (player.Control.GetCurrentTimeMs() >= videoLength)
					{
						SetFrame((int)Side.Y);
					}
					break;
				default:
					break;
			}
			yield return 0;
		}
	}
	/// <summary>
	/// 載入影片
	/// </summary>
	/// <param name="fo"></param>
	/// <returns></returns>
	public IEnumerator LoadVideo(VRData.File fo)
	{
		CameraReset();
		this.fileType = (FileType)fo.type;
		player.Stop();
		video.SetActive(true);
		panoBall.SetActive(false);
		string extension = System.IO.Path.GetExtension(fo.path);
		extension = extension.ToUpper();

		if (extension == ".MOV" || extension == ".AVI" || extension == ".MP4")
		{
			player.OpenVideoFromFile(MediaPlayer.FileLocation.AbsolutePathOrURL, fo.path);
			player.Play();
			player.Pause();
		}
		else print("格式不正確");
		// The duration is read only after this one-second wait. StopAllCoroutines then ends any
		// watcher left from an earlier file before a new one is started below.
		yield return new WaitForSeconds(1f);
		StopAllCoroutines();
		videoLength = player.Info.GetDurationMs();
		// Example: a 36000 ms clip gives 36000 / 720 = 50 ms per frame, so the halves meet at 361
		// × 50 = 18050 ms.
		msPerFrame = videoLength / FrameCount;
		// Point-cloud and 3D clips wrap through CheckVideoState, so the player's own looping is
		// off; other videos loop natively.
		if (this.fileType == FileType.Video_3D || this.fileType == FileType.PointCloud)
		{
			StartCoroutine(CheckVideoState());
			player.Control.SetLooping(false);
		}
		else
		{
			player.Control.SetLooping(true);
		}
		yield return 0;
	}
	public IEnumerator LoadPicture(VRData.File fo)
	{
		CameraReset();
		this.fileType = (FileType)fo.type;
		StopAllCoroutines();
		player.Stop();
		video.SetActive(false);
		string extension = System.IO.Path.GetExtension(fo.path);
		extension = extension.ToUpper();

		if (extension == ".JPG" || extension == ".PNG" || extension == ".BMP")
		{
			Debug.Log("Loaded : " + fo.path);
			panoBall.GetComponent<PanoLoader>().PanoUrl = fo.path;
			panoBall.GetComponent<PanoLoader>().RequestImage();
		}
		else print("格式不正確");
		panoBall.SetActive(true);
		yield return new WaitForSeconds(1f);
		yield return 0;
	}

	public void SetFrame(int frame)
	{
		player.Control.Seek(frame * msPerFrame);
	}

	public void ChangeSide()
	{
		if (side == Side.X)
		{
			side = Side.Y;
		}
		else
		{
			side = Side.X;
		}

		StopAllCoroutines();
		StartCoroutine(CheckVideoSide());
		player.Play();
		// Plays at ten times speed until CheckVideoSide sees the playhead inside the newly chosen
		// half.
		player.Control.SetPlaybackRate(10);
	}

	IEnumerator CheckVideoSide()
	{
		bool pass = false;

		while (!pass)
		{
			switch (side)
			{
				case Side.X:
					if (player.Control.GetCurrentTimeMs() < ((int)Side.Y - 1) * msPerFrame)
					{
						pass = true;
					}
					// While heading for side X, the fast-forward runs off the end of the clip.
					// Reaching the end rewinds to 0, where the pass test succeeds on the next
					// frame.
					if (player.Control.GetCurrentTimeMs() >= videoLength)
					{
						player.Rewind(false);
					}
					break;
				case Side.Y:
					if (player.Control.GetCurrentTimeMs() > (int)Side.Y * msPerFrame)
					{
						pass = true;
					}
					break;
				default:
					break;
			}
			yield return 0;
		}
		// Once inside the target half, half-looping and normal speed resume, and the player keeps
		// playing.
		StartCoroutine(CheckVideoState());
		player.Control.SetPlaybackRate(1);
	}

	public void CameraReset()
	{
		cam.transform.rotation = Quaternion.identity;
		camRot = Vector3.zero;
	}
	public void CameraRot(Vector3 rot)
	{
		camRot += rot;
		cam.transform.rotation = Quaternion.Euler(camRot);
		cam.transform.Rotate(rot);
	}
	public void CtrlInput(Direction dir)
	{
		if (fileType == FileType.PointCloud || fileType == FileType.Video_3D)
			switch (dir)
			{
				case Direction.NoMove:
					break;
				case Direction.Up:
					PreFrame();
					break;
				case Direction.Down:
					NextFrame();
					break;
				case Direction.Left:
					PreFrame();
					break;
				case Direction.Right:
					NextFrame();
					break;
				default:
					break;
			}

		if (fileType == FileType.Video_360 || fileType == FileType.Video_VR || fileType == FileType.Picture)
			switch (dir)
			{
				case Direction.NoMove:
					break;
				case Direction.Up:
					CameraRot(Vector3.left * 5);
					break;
				case Direction.Down:
					CameraRot(Vector3.right * 5);
					break;
				case Direction.Left:
					CameraRot(Vector3.down * 5);
					break;
				case Direction.Right:
					CameraRot(Vector3.up * 5);
					break;
				default:
					break;
			}

	}



	public enum Direction
	{
		NoMove = 0,
		Up = 1,
		Down = 2,
		Left = 3,
		Right = 4
	}

	public enum FileType
	{
		PointCloud = 0,
		Video_3D = 1,
		Video_360 = 2,
		Video_VR = 3,
		Picture = 4
	}

	public enum Side
	{
		X = 0,
		Y = FrameCount / 2 + 1
	}
	public void PauseVideo()
	{
		if (player.Control.IsPlaying())
		{
			player.Pause();
		}
		else
		{
			player.Play();
		}
	}
	public void NextFrame()
	{
		float theTime;
		theTime = player.Control.GetCurrentTimeMs();
		theTime += msPerFrame;

		switch (side)
		{
			case Side.X:
				// Stepping past frame 361 on side X wraps to 0. For example, with 50 ms frames,
				// 18020 + 50 = 18070 > 18050, which gives 0.
				if (theTime > (int)Side.Y * msPerFrame)
				{
					theTime = 0;
				}
				break;
			case Side.Y:
				if (theTime > videoLength)
				{
					theTime = (int)Side.Y * msPerFrame;
				}
				break;
		}
		player.Control.Seek(theTime);
	}
	public void PreFrame()
	{
		float theTime;
		theTime = player.Control.GetCurrentTimeMs();
		theTime -= msPerFrame;

		// Stepping back below 0 on side X wraps to frame 360, the last frame of the first half. On
		// side Y, dropping below frame 361 jumps to 40 ms before the end.
		switch (side)
		{
			case Side.X:
				if (theTime < 0)
				{
					theTime = ((int)Side.Y - 1) * msPerFrame;
				}
				break;
			case Side.Y:
				if (theTime < (int)Side.Y * msPerFrame)
				{
					theTime = videoLength - 40f;
				}
				break;
		}
		player.Control.Seek(theTime);
	}
	public void OnMediaPlayerEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
	{
		switch (et)
		{
			case MediaPlayerEvent.EventType.ReadyToPlay:
				print("ReadyToPlay");
				break;
			default:
				break;
		}
	}
}

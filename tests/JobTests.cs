/*
 * Checks each job of the console end to end. Every test starts from the scene ConsoleTest builds
 * with an empty VRServer.Passed and drives it by Do commands, direct calls and frames. It then
 * checks view objects, the nav line and what the server passed on to the displays. Waits on HTTP
 * use RunUntil, which spins frames until a condition holds, and Run then adds game time for fades,
 * retries and late replies.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// One test for each job of the console.
public class JobTests : ConsoleTest
{
    [Fact]
    public void Start_ReadsTheServerUrlAndOpensHomeWithTheNavBar()
    {
        // ConsoleTest wrote the server's address into config.txt before any scene was built, so
        // Config must have read it unchanged.
        Assert.Equal(ServerUrl, Config.instance.ServerUrl);
        Assert.Same(Obj("ProjectMode"), Get<Nav>("Nav").CurrentView);
        Assert.True(Obj("ProjectMode").activeInHierarchy);
        Assert.True(Obj("Nav").activeInHierarchy);
    }

    [Fact]
    public void Navigate_BackFollowsTheHistoryHomeClearsItAndErrorsFade()
    {
        var nav = Get<Nav>("Nav");
        nav.ViewChanged(Obj("ProjectMode"), Obj("WaterfallMenu"));
        nav.ViewChanged(Obj("WaterfallMenu"), Obj("InfoMenu"));
        Do("click BackBtn");
        Assert.True(Obj("WaterfallMenu").activeSelf);
        Assert.False(Obj("InfoMenu").activeSelf);
        Do("click BackBtn");
        Assert.Same(Obj("ProjectMode"), nav.CurrentView);
        nav.ViewChanged(Obj("ProjectMode"), Obj("WaterfallMenu"));
        nav.ViewChanged(Obj("WaterfallMenu"), Obj("BrowseMenu"));
        // Home clears the history, so the Back right after it stays on ProjectMode instead of
        // returning to BrowseMenu.
        Do("click HomeBtn");
        Do("click BackBtn");
        Assert.Same(Obj("ProjectMode"), nav.CurrentView);
        Assert.True(Obj("ProjectMode").activeSelf);
        Assert.False(Obj("BrowseMenu").activeSelf);

        var mode = Get<Text>("Nav/Mode");
        nav.ModeInfoChanged("錯誤", true);
        // One second into an error the text is mid-fade, with alpha strictly between 0.1 and 0.9.
        // A normal message then resets the colour to black and alpha to 1.
        Run(1);
        Assert.Equal("錯誤", mode.text);
        Assert.Equal(nav.ErrorColor, mode.color);
        Assert.InRange(mode.alpha, 0.1f, 0.9f);
        nav.ModeInfoChanged("正常", false);
        Assert.Equal(Color.black, mode.color);
        Assert.Equal(1, mode.alpha);
    }

    [Fact]
    public void ProjectModes_StartTheModeOpenItsViewAndWriteItsMessage()
    {
        Do("click Live");
        RunUntil(() => Obj("LvPTheme").activeSelf);
        Assert.Equal("投影模式 ＞ 直播", ModeLine);
        Assert.Contains("start the live mode", VRServer.Passed);
    }

    [Fact]
    public void Slideshow_PostsTheServersSettingsBack()
    {
        // Read before the click: the console posts back the settings it fetched, and VRServer
        // records the parsed body, so the single entry matches only if the settings round-trip
        // unchanged.
        string settings = VRServer.Data["slideshow"].ToJsonString();
        Do("click Slideshow");
        RunUntil(() => ModeLine == "投影模式 ＞ 輪播");
        Assert.Equal(new[] { "start the slideshow " + settings }, VRServer.Passed);
    }

    [Fact]
    public void VRFiles_ChosenVideoAndPictureGoToThePreview()
    {
        var media = Load("exhibit3d.mp4");
        Assert.True(Obj("ControlPanel").activeSelf);
        // VRServer rewrites each relative path to an absolute URL on its own host, so the chosen
        // file plays from ServerUrl/media.
        Assert.Equal(ServerUrl + "/media/exhibit3d.mp4", media.player.VideoPath);
        Assert.Equal(100, media.msPerFrame);
        Assert.True(media.video.activeSelf);

        // The same manager is reused: a picture hides the video object and shows panoBall with the
        // picture's URL.
        Load("pano.png");
        Assert.False(media.video.activeSelf);
        Assert.True(media.panoBall.activeSelf);
        Assert.Equal(ServerUrl + "/media/pano.png", media.panoBall.GetComponent<PanoLoader>().PanoUrl);
    }

    [Fact]
    public void VRControl_ActsOnThePreviewAndAfterSendOnTheHeadsets()
    {
        var media = Load("exhibit3d.mp4");
        Do("click Right");
        Run(0.5f);
        // The preview stepped to 100 ms and stayed there for half a second, so it is paused, and
        // nothing went to the headsets before Send.
        Assert.Equal(100, media.player.GetCurrentTimeMs());
        Assert.DoesNotContain(VRServer.Passed, p => p.StartsWith("headsets"));

        Do("click Send");
        Do("click PlayPause");
        // After Send, PlayPause both plays the preview and posts to /vr/control, whose body
        // carries playOrPause true.
        RunUntil(() => VRServer.Passed.Any(p => p.StartsWith("headsets")));
        Assert.True(media.player.IsPlaying());
        Assert.Contains("\"playOrPause\":true", VRServer.Passed.Single(p => p.StartsWith("headsets")));
    }

    [Fact]
    public void Panorama_LoadsRetriesAfterAFailureAndFreesItsTexture()
    {
        var media = Load("pano.png");
        var material = media.panoBall.GetComponent<MeshRenderer>().material;
        RunUntil(() => material.mainTexture != null);
        // The texture holds the file's raw bytes, since LoadImage here keeps them undecoded.
        // Hiding the ball then frees it.
        Assert.Equal(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "media", "pano.png")), material.mainTexture.bytes);
        Run(0.5f);
        media.panoBall.SetActive(false);
        Assert.True(material.mainTexture == null);

        // With the server down, a failed request is sent again after a second, and not while hidden.
        var loader = media.panoBall.GetComponent<PanoLoader>();
        string url = loader.PanoUrl;
        loader.PanoUrl = ClosedUrl();
        var errors = new StringWriter();
        var stderr = Console.Error;
        // Errors are counted on the redirected stderr, where Debug.LogError writes.
        Console.SetError(errors);
        media.panoBall.SetActive(true);
        RunUntil(() => errors.ToString().Contains("Request Finished with Error!"));
        Run(0.5f);
        Assert.True(material.mainTexture == null);
        media.panoBall.SetActive(false);
        Run(2);
        Console.SetError(stderr);
        // Exactly one error is expected. The ball was hidden half a second after the first
        // failure, before the retry one second later was due, and none ran during the two hidden
        // seconds.
        Assert.Single(Regex.Matches(errors.ToString(), "Request Finished with Error!"));

        media.panoBall.SetActive(true);
        loader.PanoUrl = url;
        // With the server address restored, showing the ball again loads the texture once more.
        RunUntil(() => material.mainTexture != null);
    }

    [Fact]
    public void BureauSites_ListsThenOpensThePublicSitesAndTheMonitorMenu()
    {
        Do("click Waterfall");
        RunUntil(() => Obj("WaterfallMenu").activeSelf);
        Do("click Browse");
        RunUntil(() => Obj("BrowseMenu/Btns").activeSelf);
        Assert.Equal(4, UrlData.instance.DLUrls.privateUrls.Length);
        // No pop-up message was made; an instantiated Pop prefab would be named Pop(Clone).
        Assert.Null(Obj("BrowseMenu").transform.Find("Pop(Clone)"));

        Do("click Public");
        RunUntil(() => ModeLine == "資訊局系統導覽 ＞ 公開資訊網站");
        // The public-sites POST sends the openUrls list as JSON, which the server records
        // verbatim.
        Assert.Contains("open the public sites " + VRServer.Data["urls"]["openUrls"].ToJsonString(), VRServer.Passed);
        Do("click Monitor");
        Assert.True(Obj("MonitorMenu").activeSelf);
    }

    [Fact]
    public void PrivateSite_OpensTheLoginUnderItsName()
    {
        OpenLogin("Site2");
        Assert.Equal("資訊局系統導覽 ＞ 內部網站 C", Get<MonitorLogin>("MonitorLogin").ModeInfo);
        Assert.Contains("open the private site https://intranet.example.org/c", VRServer.Passed);
    }

    [Fact]
    public void LoginAndLogout_SwapTheFormAndTheNavButtons()
    {
        Login("Site1", "1234");
        RunUntil(() => Obj("MonitorLogin/Success").activeSelf);
        Assert.False(Obj("MonitorLogin/Form").activeSelf);
        Assert.False(Obj("MonitorLogin/User").activeSelf);
        Assert.False(Obj("Nav/HomeBtn").activeSelf);
        Assert.False(Obj("Nav/BackBtn").activeSelf);
        Assert.Equal("資訊局系統導覽 ＞ 內部網站 B", ModeLine);

        Do("click Logout");
        RunUntil(() => Obj("MonitorLogin/Form").activeSelf);
        Assert.False(Obj("MonitorLogin/Success").activeSelf);
        Assert.True(Obj("MonitorLogin/User").activeSelf);
        Assert.True(Obj("Nav/HomeBtn").activeSelf);
        Assert.True(Obj("Nav/BackBtn").activeSelf);
        // Skip(1) drops the open-site entry from OpenLogin. Site1 logs in and out as key 1, the
        // same key the logout must find among the server's logged-in keys.
        Assert.Equal(new[] { "log guide in to private site 1 with code 5678", "log out of private site 1" }, VRServer.Passed.Skip(1));
    }

    [Fact]
    public void InfoGuide_StartsAnInfoAndSendsTheScreenMode()
    {
        OpenInfos("Special", 2);
        Do("click StartBtn");
        RunUntil(() => ModeLine == "資訊導覽 ＞ 特展內容 ＞ 虛擬實境特展 ＞ 單一畫面");
        Do("toggle SingleToggle");
        RunUntil(() => ModeLine == "資訊導覽 ＞ 特展內容 ＞ 虛擬實境特展 ＞ 分割畫面");
        // The exact list shows that StartBtn posts the info and then screen mode 0, and that the
        // toggle posts mode 1.
        Assert.Equal(new[] { "show the info 虛擬實境特展", "info screen mode 0", "info screen mode 1" }, VRServer.Passed);
    }

    [Fact]
    public void PopUp_ARefusedLoginsMessageFadesAfter2sAndGoesAfter5s()
    {
        Login("Site0", "wrong");
        RunUntil(() => Children("MonitorLogin/PopParent").Count == 1);
        var pop = Children("MonitorLogin/PopParent")[0].GetComponent<Text>();
        Assert.Equal("帳號或密碼錯誤", pop.text);
        Assert.True(Obj("MonitorLogin/Form").activeSelf);
        Assert.True(Obj("Nav/HomeBtn").activeSelf);
        // At 1.5 s the message is still opaque, at 3 s it is fading, and by 5.5 s both it and its
        // object are gone.
        Run(1.5f);
        Assert.Equal(1, pop.alpha);
        Run(1.5f);
        Assert.InRange(pop.alpha, 0.1f, 0.9f);
        Run(2.5f);
        // pop == null holds once it is destroyed, because Object's == treats a destroyed object as
        // null.
        Assert.True(pop == null);
        Assert.Empty(Children("MonitorLogin/PopParent"));
    }

    [Fact]
    public void Close_AsksThenGoesBackOrQuits()
    {
        bool quit = false;
        Action onQuit = () => quit = true;
        Application.quitting += onQuit;
        try
        {
            Do("click CloseBtn");
            Assert.True(Obj("Close/CloseWindow").activeSelf);
            Assert.False(Obj("Close/CloseBtn").activeSelf);
            Do("click Cancel");
            Assert.False(Obj("Close/CloseWindow").activeSelf);
            Assert.True(Obj("Close/CloseBtn").activeSelf);
            Assert.False(quit);
            Do("click CloseBtn");
            Do("click Confirm");
            Assert.True(quit);
        }
        finally
        {
            // Unsubscribed in finally, so later quits can't touch this test's local, even when an
            // assertion fails.
            Application.quitting -= onQuit;
        }
    }

    [Fact]
    public void TouchKeyboard_ShowsWhenAFieldIsSelectedAndHidesWhenItsEditEnds()
    {
        var field = Get<InputField>("MonitorLogin/Form/Ac");
        field.Select();
        Assert.True(VirtualKeyboard.Instance.IsShown);
        field.onEndEdit.Invoke("guide");
        Assert.False(VirtualKeyboard.Instance.IsShown);
    }
}

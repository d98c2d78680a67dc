/*
 * Tests that load media, drive input and menus through the ConsoleTest helpers, then check player
 * time, camera rotation and UI state. The last test changes shared server data and puts it back
 * afterwards.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The rules and error paths that the jobs rest on.
public class RuleTests : ConsoleTest
{
    [Fact]
    public void Frames_WrapWithinSideXAndSideY_AndChangeSideRunsOverToSideY()
    {
        var media = Load("exhibit3d.mp4");
        var control = media.player.Control;
        media.PreFrame();
        // On side X at 0 ms, stepping back wraps to 36000, and two forward steps return to 0.
        Assert.Equal(36000, control.GetCurrentTimeMs());
        media.NextFrame();
        media.NextFrame();
        Assert.Equal(0, control.GetCurrentTimeMs());

        media.side = MediaManagerLight.Side.Y;
        control.Seek(36100);
        media.PreFrame();
        // Side Y starts at 36100, so stepping back from its start wraps to 71960, and one step
        // forward lands on 36100 again.
        Assert.Equal(71960, control.GetCurrentTimeMs());
        media.NextFrame();
        Assert.Equal(36100, control.GetCurrentTimeMs());

        media.side = MediaManagerLight.Side.X;
        control.Seek(0);
        media.ChangeSide();
        // After ChangeSide, 4.5 s of running ends on side Y, with the time between 36100 and
        // 40000.
        Run(4.5f);
        Assert.Equal(MediaManagerLight.Side.Y, media.side);
        Assert.InRange(control.GetCurrentTimeMs(), 36100, 40000);
    }

    [Fact]
    public void CtrlInput_StepsFramesOf3DVideosAndTurnsTheCameraFor360Videos()
    {
        var media = Load("exhibit3d.mp4");
        Do("click Down");
        // For the 3D file, Down moves the time to 100 ms and leaves the camera unturned.
        Assert.Equal(100, media.player.GetCurrentTimeMs());
        Assert.Equal(Quaternion.identity, media.cam.transform.rotation);

        Load("exhibit360.mp4");
        // The later asserts keep using the first object that Load returned.
        Do("click Down");
        Assert.Equal(0, media.player.GetCurrentTimeMs());
        Assert.NotEqual(Quaternion.identity, media.cam.transform.rotation);
    }

    [Fact]
    public void InfoPaging_ShowsSixAPageAndHidesPrevAndNextAtTheEnds()
    {
        OpenInfos("Database", 6);
        Assert.Equal("1", Get<Text>("InfoClass/CurPage").text);
        Assert.False(Obj("InfoClass/Prev").activeSelf);
        Assert.True(Obj("InfoClass/Next").activeSelf);

        Do("click Next");
        // Page two holds only the two entries left over after page one.
        Assert.Equal(new[] { "原民樂舞", "客家印象" }, Children("InfoClass/Table").Select(t => t.Find("Name").GetComponent<Text>().text));
        Assert.Equal("2", Get<Text>("InfoClass/CurPage").text);
        Assert.True(Obj("InfoClass/Prev").activeSelf);
        Assert.False(Obj("InfoClass/Next").activeSelf);

        Do("click Prev");
        Assert.Equal(6, Children("InfoClass/Table").Count);
    }

    [Fact]
    public void MonitorMenu_ShowsARefusalAndALostServerAsErrors()
    {
        var menu = Get<MonitorMenu>("MonitorMenu");
        menu.BrowseClick(4);
        RunUntil(() => ModeLine == "沒有這個網站");
        Assert.Equal(Get<Nav>("Nav").ErrorColor, Get<Text>("Nav/Mode").color);

        // A closed server URL makes the connection fail, so the login panel must stay hidden.
        Config.instance.ServerUrl = ClosedUrl();
        menu.BrowseClick(0);
        RunUntil(() => ModeLine.StartsWith("連線問題"));
        Assert.False(Obj("MonitorLogin").activeSelf);
    }

    [Fact]
    public void BrowseMenu_WarnsWhenThereAreNotFourPrivateSites()
    {
        var urls = VRServer.Data["urls"];
        // A deep clone is kept so the finally block can restore the shared data for other tests.
        var privateUrls = urls["privateUrls"].DeepClone();
        urls["privateUrls"] = new JsonArray("https://intranet.example.org/a");
        try
        {
            Open("BrowseMenu");
            RunUntil(() => Obj("BrowseMenu/Btns").activeSelf);
            Assert.Equal("資料錯誤 : 網址數量有異 ", Get<Text>("BrowseMenu/Pop(Clone)").text);
        }
        finally
        {
            urls["privateUrls"] = privateUrls;
        }
    }
}

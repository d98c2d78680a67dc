// The console's Unity scene, which is not here: builds its GameObjects from the project's classes with their
// inspector values, and wires every button, toggle and input field to its handler, as the scene would.
using RenderHeads.Media.AVProVideo;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public static class Scene
{
    public static GameObject Build()
    {
        var root = new GameObject("Console");
        // The root stays inactive until every reference below is assigned, so nothing under it is
        // active in the hierarchy while only half wired; in Unity, Awake and OnEnable run when an
        // object becomes active.
        root.SetActive(false);
        Make<Config>("Config", root);

        // The templates sit under an inactive parent, so Walk never lists them; the other
        // components get them through fields such as PopPre, TableItemPre and ItemPre.
        var prefabs = Make("Prefabs", root, false);
        var pop = Make("Pop", prefabs, false);
        pop.AddComponent<Text>();
        pop.AddComponent<FadeAndDestroy>();
        var tableItem = Make("TableItem", prefabs);
        Label("Name", tableItem, "");
        // A null handler leaves onClick empty, and copies of a Button get a fresh, empty onClick
        // anyway.
        Btn("StartBtn", tableItem, null);
        var fileItem = Make("FileItem", prefabs);
        fileItem.AddComponent<Text>();
        fileItem.AddComponent<Button>();

        // Nav starts inactive, so its Home and Back buttons are not listed until Nav itself is
        // made active.
        var nav = Make<Nav>("Nav", root, false);
        var navObj = nav.gameObject;
        Btn("HomeBtn", navObj, nav.HomeBtnClicked);
        nav.PreviousViewBtn = Btn("BackBtn", navObj, nav.PreViewClicked);
        nav.Mode = Label("Mode", navObj, "");
        // Print marks any label whose colour is not black as an error, and this red is not black.
        nav.ErrorColor = new Color(1, 0, 0);

        var pm = Make<ProjectMode>("ProjectMode", root);
        // ProjectMode is the only view created active, so it is both the home view and the
        // starting view.
        nav.Home = nav.CurrentView = pm.gameObject;
        pm.Nav = navObj;
        // exeUrl and exeMessage are parallel arrays read by index, in the order waterfall, VR,
        // live.
        pm.exeUrl = new[] { "/exe/waterfall", "/exe/vr", "/exe/live" };
        pm.exeMessage = new[] { "投影模式 ＞ 瀑布", "投影模式 ＞ VR", "投影模式 ＞ 直播" };
        pm.SildeShowUrl = "/slideshow";
        pm.SlideShowMessage = "投影模式 ＞ 輪播";
        Btn("Slideshow", pm.gameObject, pm.SlideshowBtnClicked);
        Btn("Waterfall", pm.gameObject, pm.WaterfallBtnClicked);
        Btn("VR", pm.gameObject, pm.VRBtnClicked);
        Btn("Live", pm.gameObject, pm.LiveBtnClicked);

        pm.WaterfallMenu = Make("WaterfallMenu", root, false);
        var bm = Make<BrowseMenu>("BrowseMenu", root, false);
        var im = Make<InfoMenu>("InfoMenu", root, false);
        // These two buttons have no handler method of their own; they call ViewChanged with the
        // waterfall menu as the first argument and the target view as the second.
        Btn("Browse", pm.WaterfallMenu, () => nav.ViewChanged(pm.WaterfallMenu, bm.gameObject));
        Btn("Info", pm.WaterfallMenu, () => nav.ViewChanged(pm.WaterfallMenu, im.gameObject));

        var vr = Make<VRTheme>("VRTheme", root, false);
        pm.VRTheme = vr.gameObject;
        vr.Nav = navObj;
        vr.FilesUrl = "/vr/files";
        vr.ItemPre = fileItem;
        vr.ItemParent = Make("Files", vr.gameObject);
        vr.itemYOffset = 60;

        pm.LvPTheme = Make("LvPTheme", root, false);
        Label("Live", pm.LvPTheme, "直播中");

        var cp = Make<ControlPanel>("ControlPanel", root, false);
        vr.ControlPanel = cp.gameObject;
        cp.ControlUrl = "/vr/control";
        cp.PopPre = pop;
        Btn("Up", cp.gameObject, cp.UClicked);
        Btn("Down", cp.gameObject, cp.DClicked);
        Btn("Left", cp.gameObject, cp.LClicked);
        Btn("Right", cp.gameObject, cp.RClicked);
        Btn("PlayPause", cp.gameObject, cp.PlayPauseClicked);
        Btn("ChangeSide", cp.gameObject, cp.ChangeSideClicked);
        Btn("Desc", cp.gameObject, cp.DescClicked);
        Btn("Send", cp.gameObject, cp.SetSent);

        bm.Nav = navObj;
        bm.UrlsListUrl = "/urls";
        bm.PublicUrl = "/urls/public";
        bm.PopPre = pop;
        bm.Btns = Make("Btns", bm.gameObject, false);
        Btn("Public", bm.Btns, bm.PublicClicked);
        Btn("Monitor", bm.Btns, bm.MonitorClicked);

        var mm = Make<MonitorMenu>("MonitorMenu", root, false);
        bm.MonitorMenu = mm.gameObject;
        mm.Nav = navObj;
        mm.MonitorUrl = "/monitor";
        // Four entries, one for each of the Site0 to Site3 buttons made below, by index.
        mm.BrowseName = new[] { "資訊局系統導覽 ＞ 內部網站 A", "資訊局系統導覽 ＞ 內部網站 B", "資訊局系統導覽 ＞ 內部網站 C", "資訊局系統導覽 ＞ 內部網站 D" };
        for (int i = 0; i < 4; i++)
        {
            // Each lambda needs its own copy of the index. If the lambdas captured i itself, all
            // four would see its final value of 4 once the loop ended.
            int key = i;
            Btn("Site" + i, mm.gameObject, () => mm.BrowseClick(key));
        }

        var ml = Make<MonitorLogin>("MonitorLogin", root, false);
        mm.MonitorLogin = ml.gameObject;
        ml.Nav = navObj;
        ml.LoginUrl = "/login";
        ml.LogOutUrl = "/logout";
        ml.PopPre = pop;
        ml.User = Label("User", ml.gameObject, "使用者登入");
        ml.Form = Make("Form", ml.gameObject);
        // Each of these fields gets a CallKeyboard and an onEndEdit listener from Field.
        ml.Ac = Field("Ac", ml.Form);
        ml.Pw = Field("Pw", ml.Form);
        ml.Ca = Field("Ca", ml.Form);
        Btn("Login", ml.Form, ml.LoginRequest);
        ml.Success = Make("Success", ml.gameObject, false);
        Label("Done", ml.Success, "登入成功");
        Btn("Logout", ml.Success, ml.LogOutRequest);
        ml.PopParent = Make("PopParent", ml.gameObject);

        var ic = Make<InfoClass>("InfoClass", root, false);
        im.Nav = navObj;
        im.InfoClass = ic.gameObject;
        im.ThemesUrl = new[] { "/infos/database", "/infos/special" };
        Btn("Database", im.gameObject, im.DatabaseClicked);
        Btn("Special", im.gameObject, im.SpecialClicked);
        ic.Nav = navObj;
        ic.setUrl = "/infos/set";
        ic.ctrlUrl = "/infos/ctrl";
        ic.SplitInfo = new[] { " ＞ 單一畫面", " ＞ 分割畫面" };
        ic.PopPre = pop;
        ic.TableItemPre = tableItem;
        ic.tableYOffset = 60;
        var single = Make<Toggle>("SingleToggle", ic.gameObject);
        // isOn is set before the listener is added, so SingleToggleChanged does not run during the
        // build.
        single.isOn = true;
        single.onValueChanged.AddListener(_ => ic.SingleToggleChanged());
        ic.SingleToggle = single.gameObject;
        ic.TableParent = Make("Table", ic.gameObject);
        ic.CurPage = Label("CurPage", ic.gameObject, "");
        ic.PrePageBtn = Btn("Prev", ic.gameObject, ic.PrePageClicked);
        ic.NextPageBtn = Btn("Next", ic.gameObject, ic.NextPageClicked);

        var media = Make<MediaManagerLight>("MediaManagerLight", root);
        media.player = media.gameObject.AddComponent<MediaPlayer>();
        media.player.ClipLengthMs = 72000;
        // Video and PanoBall start hidden; Print shows a preview line only after one of them is
        // made active.
        media.video = Make("Video", media.gameObject, false);
        media.panoBall = Make("PanoBall", media.gameObject, false);
        media.panoBall.AddComponent<MeshRenderer>();
        media.panoBall.AddComponent<PanoLoader>();
        media.cam = Make<Camera>("Camera", media.gameObject);

        var close = Make<Close>("Close", root);
        close.CloseBtn = Btn("CloseBtn", close.gameObject, close.CloseClicked);
        // The confirmation window starts hidden, so only CloseBtn is listed until it is shown.
        close.CloseWindow = Make("CloseWindow", close.gameObject, false);
        Label("Ask", close.CloseWindow, "確定要關閉嗎？");
        Btn("Confirm", close.CloseWindow, close.RealCloseClicked);
        Btn("Cancel", close.CloseWindow, close.CancelClicked);

        // From here on, every object created with active left true is active in the hierarchy.
        root.SetActive(true);
        return root;
    }

    /// <summary>
    /// The object's own active flag is set before it is parented. Children default to active, so
    /// only the objects passed false are hidden.
    /// </summary>
    static GameObject Make(string name, GameObject parent, bool active = true)
    {
        var obj = new GameObject(name);
        obj.SetActive(active);
        obj.transform.SetParent(parent.transform);
        return obj;
    }

    static T Make<T>(string name, GameObject parent, bool active = true) where T : Component, new() =>
        Make(name, parent, active).AddComponent<T>();

    static GameObject Label(string name, GameObject parent, string text)
    {
        var label = Make<Text>(name, parent);
        label.text = text;
        return label.gameObject;
    }

    /// <summary>
    /// With a null click the button gets no listener, and clicking it does nothing.
    /// </summary>
    static GameObject Btn(string name, GameObject parent, UnityAction click)
    {
        var button = Make<Button>(name, parent);
        if (click != null) button.onClick.AddListener(click);
        return button.gameObject;
    }

    static GameObject Field(string name, GameObject parent)
    {
        var field = Make<InputField>(name, parent);
        var keyboard = field.gameObject.AddComponent<CallKeyboard>();
        // The listener ignores the entered text and only calls EndEdit on the keyboard component
        // added above.
        field.onEndEdit.AddListener(_ => keyboard.EndEdit());
        return field.gameObject;
    }
}

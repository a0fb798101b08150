using System;
using System.Linq;
using UnityEngine;
using static UiParts;

// The "Menu" scene, the program's start: the main menu with its buttons and every window prefab it
// opens, the input, the network worker, the file helper and the sounds.
public static class MenuScene
{
    public static void Build()
    {
        Add<PlayerInput>(new GameObject("PlayerInput"));
        Add<NetworkWorker>(new GameObject("NetworkWorker"));
        Add<FileHelper>(new GameObject("FileHelper"));
        Add<Audio>(new GameObject("Audio"));
        Resources.Register("MmediaAdAgent", EngineLoop.CreatePrefab("MmediaAdAgent"));

        var root = Add<UIRoot>(new GameObject("UI Root"));
        Add<UIPanel>(root.gameObject);
        Add<UICamera>(Child<Camera>(root.transform, "Camera").gameObject);
        GameObject go = Child(root.transform, "MainMenu");
        var menu = go.AddComponent<MainMenu>();
        menu.FadeSprite = Child<TweenColor>(go.transform, "FadeSprite");
        Add<UISprite>(menu.FadeSprite.gameObject);
        Add<BoxCollider>(menu.FadeSprite.gameObject);
        menu.FadeSprite.from = new Color(0f, 0f, 0f, 0f);
        menu.FadeSprite.to = Color.black;
        menu.FadeSprite.duration = 0.3f;
        menu.LogoSprite = Child<UISprite>(go.transform, "Logo", 0f, 250f);
        menu.MainButtonsAnchor = Child<UIAnchor>(go.transform, "MainButtons");
        Transform buttons = menu.MainButtonsAnchor.transform;
        menu.SinglePlayerButton = Button(buttons, "SinglePlayerButton", 0f, 120f);
        menu.MultiPlayerButton = Button(buttons, "MultiPlayerButton", 0f, 40f);
        menu.OptionsButton = Button(buttons, "OptionsButton", 0f, -40f);
        menu.MoreButton = Button(buttons, "MoreButton", 0f, -120f);
        Set(menu, "_helpButton", Button(buttons, "HelpButton", -300f, -250f));
        Set(menu, "_rateUsButton", Button(buttons, "RateUsButton", 300f, -250f));
        var languages = Child<UIPopupList>(buttons, "LanguageList", 500f, 300f);
        languages.items = Enum.GetNames(typeof(LanguageCode)).ToList();
        Set(menu, "_languageList", languages);
        menu.VersionLabel = Label(go.transform, "Version", "", 500f, -330f);
        menu.InputWndPrefab = Done(Window<InputWnd>("InputWnd"));
        menu.ProgressBarPrefab = Prefab<ProgressBar>("ProgressBar");
        menu.LoaderPrefab = Spinner(Bare<Loader>("Loader", false));
        menu.CreateRoomWndPrefab = CreateRoomWnd();
        menu.MultiPlayerWndPrefab = MultiPlayerWnd();
        menu.NewGameWndPrefab = NewGameWnd();
        menu.SinglePlayerWndPrefab = SinglePlayerWnd();
        menu.MessageWndPrefab = Done(Window<MessageWnd>("MessageWnd"));
        menu.DialogWndPrefab = Done(Window<DialogWnd>("DialogWnd"));
        menu.SearchWndPrefab = SearchWnd();
        menu.OptionsWndPrefab = OptionsWnd();
        menu.PromoButtonsPrefab = Prefab<PromoButtons>("PromoButtons");
        menu.QuitButtonPrefab = Prefab<UIButton>("QuitButton");
        menu.OnlineHelpWndPrefab = OnlineHelpWnd();
        menu.HelpWndPrefab = Prefab<HelpWnd>("HelpWnd", false);
    }

    private static NewGameWnd NewGameWnd()
    {
        var wnd = Window<NewGameWnd>("NewGameWnd");
        wnd.CreativeChkBx = Toggle(wnd.transform, "Creative", 1, false, -100f, 50f);
        wnd.SurvivalChkBx = Toggle(wnd.transform, "Survival", 1, true, 100f, 50f);
        wnd.PopupList = Child<UIPopupList>(wnd.transform, "MapList", 0f, -50f);
        wnd.PopupList.gameObject.SetActive(false);
        return Done(wnd);
    }

    private static SearchWnd SearchWnd()
    {
        var wnd = Window<SearchWnd>("SearchWnd");
        wnd.HideOnClose = false;
        wnd.ListItem = RoomRow();
        UITablePositioned table;
        wnd.ResultPanel = ScrollView<UIScrollViewAdv>(wnd.transform, "ResultPanel", out table);
        wnd.ResultTable = table;
        wnd.BottomItemLoader = BottomLoader(wnd.transform);
        return Done(wnd);
    }

    private static CreateRoomWnd CreateRoomWnd()
    {
        var wnd = Window<CreateRoomWnd>("CreateRoomWnd");
        wnd.ListItem = Prefab<ListItem>("SavedGameItem");
        wnd.SelectRoomBtn = Button(wnd.transform, "SelectRoomBtn", 0f, 100f);
        wnd.PasswordInput = Child<UIInput>(wnd.transform, "PasswordInput", 0f, 0f);
        wnd.PasswordInput.inputType = UIInput.InputType.Password;
        wnd.ReadOnlyChkBx = Toggle(wnd.transform, "ReadOnly", 0, false, 0f, -50f);
        wnd.SavedGamesList = Child(wnd.transform, "SavedGamesList");
        Transform list = wnd.SavedGamesList.transform;
        Child<BoxCollider>(list, "Background");
        UITablePositioned table;
        ScrollView<UIScrollViewAdv>(list, "SavedGames", out table);
        wnd.SavedGamesTable = table;
        wnd.SavedGamesCancelButton = Button(list, "SavedGamesCancelButton", 0f, -300f);
        Add<UIAnchor>(wnd.SavedGamesCancelButton.gameObject);
        return Done(wnd);
    }

    private static MultiPlayerWnd MultiPlayerWnd()
    {
        var wnd = Bare<MultiPlayerWnd>("MultiPlayerWnd", false);
        wnd.ListItem = RoomRow();
        wnd.OnlineList = RoomList(wnd.transform, "OnlineList", RoomType.RoomsByPlayerNumber, -420f);
        wnd.EntranceList = RoomList(wnd.transform, "EntranceList", RoomType.RoomsReadOnly, 0f);
        wnd.RatingList = RoomList(wnd.transform, "RatingList", RoomType.RoomsByRating, 420f);
        wnd.CreateRoomButton = Button(wnd.transform, "CreateRoomButton", -300f, -320f);
        wnd.RefreshButton = Button(wnd.transform, "RefreshButton", -100f, -320f);
        wnd.SearchButton = Button(wnd.transform, "SearchButton", 100f, -320f);
        wnd.CancelButton = Button(wnd.transform, "CancelButton", 300f, -320f);
        return Done(wnd);
    }

    // A room list: its title "Label" (the first label in it), the rows, the paging spinner.
    private static List RoomList(Transform parent, string name, RoomType type, float x)
    {
        GameObject go = Child(parent, name, x, 0f);
        var list = go.AddComponent<List>();
        Add<UIAnchor>(go);
        Label(go.transform, "Label", "", 0f, 300f);
        UITablePositioned table;
        list.Panel = ScrollView<UIScrollViewAdv>(go.transform, "Panel", out table);
        list.Table = table;
        list.BottomItemLoader = BottomLoader(go.transform);
        list.RoomType = type;
        return list;
    }

    private static SinglePlayerWnd SinglePlayerWnd()
    {
        var wnd = Bare<SinglePlayerWnd>("SinglePlayerWnd", false);
        Set(wnd, "_title", Label(wnd.transform, "Title", "", 0f, 300f));
        var row = Bare<SavedGameListItem>("SavedGameListItem");
        row.gameObject.AddComponent<UIDragScrollView>();
        row.DeleteButton = Button(row.transform, "DeleteButton", 300f, 0f);
        row.UploadOnlineButton = Button(row.transform, "UploadOnlineButton", 450f, 0f);
        Set(wnd, "_listItem", Done(row));
        UITablePositioned table;
        Set(wnd, "_savedGamesScrollView", ScrollView<UIScrollViewAdv>(wnd.transform, "SavedGames", out table));
        Set(wnd, "_savedGamesUITable", table);
        Set(wnd, "_newGameButton", Button(wnd.transform, "NewGameButton", -200f, -320f));
        Set(wnd, "_backButton", Button(wnd.transform, "BackButton", 200f, -320f));
        return Done(wnd);
    }

    private static OnlineHelpWnd OnlineHelpWnd()
    {
        var wnd = Bare<OnlineHelpWnd>("OnlineHelpWnd", false);
        Set(wnd, "_label", Label(wnd.transform, "Title", "", 0f, 300f));
        Set(wnd, "_buttons", Enum.GetNames(typeof(OnlineHelpWnd.HelpType)).Select((n, i) => Button(wnd.transform, n, 0f, 220f - 60f * i)).ToList());
        Set(wnd, "_backBtn", Button(wnd.transform, "BackButton", 0f, -320f));
        return Done(wnd);
    }

    private static OptionsWnd OptionsWnd()
    {
        var wnd = Bare<OptionsWnd>("OptionsWnd", false);
        wnd.Title = Label(wnd.transform, "Title", "", 0f, 330f);
        wnd.Background = Child<UISprite>(wnd.transform, "Background");
        wnd.Background.gameObject.SetActive(false);
        wnd.Grid = Child<UIGrid>(wnd.transform, "Grid", -300f, 270f);
        wnd.Grid.maxPerLine = 1;
        wnd.Grid.cellHeight = 55f;
        wnd.LabelItemPrefab = OptionRow("LabelItem", t => Child<UILabel>(t, "Value", 400f, 0f));
        wnd.SliderItemPrefab = OptionRow("SliderItem", t => Child<UISlider>(t, "Value", 400f, 0f));
        wnd.SkinItemPrefab = OptionRow("SkinItem", t => Child<PlayerIcon>(t, "Value", 400f, 0f));
        wnd.InputWnd = Done(Window<InputWnd>("InputWnd"));
        wnd.InputWnd.transform.parent = wnd.transform;
        wnd.InputWnd.gameObject.SetActive(false);
        wnd.SkinListWnd = SkinListWnd(wnd.transform);
        wnd.BackButton = Button(wnd.transform, "BackButton", 0f, -330f);
        return Done(wnd);
    }

    // An options row: icon, caption and the value shown by the component valueOf adds.
    private static OptionWndItem OptionRow(string name, Func<Transform, Component> valueOf)
    {
        var row = Bare<OptionWndItem>(name);
        row.Icon = Child<UISprite>(row.transform, "Icon");
        row.Icon.width = row.Icon.height = 50;
        row.Label = Label(row.transform, "Label", "", 60f, 0f);
        row.Value = valueOf(row.transform).gameObject;
        return Done(row);
    }

    // The skin list: its title (the first label in it, anchored), the rows, a scroll bar.
    private static SkinListWnd SkinListWnd(Transform parent)
    {
        GameObject go = Child(parent, "SkinListWnd");
        var wnd = go.AddComponent<SkinListWnd>();
        Add<UIAnchor>(Label(go.transform, "Title", "", 0f, 300f).gameObject);
        wnd.Background = Child<UISprite>(go.transform, "Background");
        wnd.ListItem = Prefab<ListImageItem>("SkinItem");
        wnd.Table = Child<UITablePositioned>(go.transform, "Table");
        Add<UIPanel>(wnd.Table.gameObject);
        Child<UIScrollBar>(go.transform, "Scrollbar", 300f, 0f).value = 0f;
        wnd.CancelButton = Button(go.transform, "CancelButton", 0f, -320f);
        Add<UIAnchor>(wnd.CancelButton.gameObject);
        go.SetActive(false);
        return Done(wnd);
    }
}

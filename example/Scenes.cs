// The four scenes, built in code as Unity would load them from the scene files: each builder makes the objects
// inactive, sets every public field, wires every event, then activates them (so Awake sees its fields).
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Builds each scene's objects in code: Register hands the builders to Host by scene name, the
/// private helpers make single nodes, and each Build method combines them and ends with Activate on
/// its root.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// Reference page size in UI units; Node uses it as its default size, so a node made without
    /// sizes covers a whole 720 by 1280 page.
    /// </summary>
    public const float Width = 720, Height = 1280;

    /// <summary>
    /// Only records builders and one execution order with Host; no object is made here, since each
    /// builder runs only when Host invokes it.
    /// </summary>
    public static void Register()
    {
        // Script Execution Order: the game's controller starts after the windows it drives
        Host.ExecutionOrder[typeof(GameMainContoller)] = 100;
        Host.RegisterScene("Startup", BuildStartup);
        Host.RegisterScene("Manager", BuildManager);
        Host.RegisterScene("Title", BuildTitle);
        Host.RegisterScene("GameMain", BuildGameMain);
    }

    // Parts

    static GameObject Node(string name, Transform parent, float w = Width, float h = Height, float x = 0, float y = 0)
    {
        // Makes a UI object with a RectTransform, then sets its size and its offset on the anchors
        // it gets by default, which are left unchanged.
        var go = new GameObject(name, typeof(RectTransform));
        // A root, passed with no parent, is switched off before any component is added, so nothing
        // built under it gets Awake until Activate.
        if (parent == null) go.SetActive(false);
        else go.transform.SetParent(parent);
        var rt = (RectTransform)go.transform;
        rt.sizeDelta = new Vector2(w, h);
        rt.anchoredPosition = new Vector2(x, y);
        return go;
    }

    static T Node<T>(string name, Transform parent, float w = Width, float h = Height, float x = 0, float y = 0) where T : Component
    {
        return Node(name, parent, w, h, x, y).AddComponent<T>();
    }

    /// <summary>An object of the world (not of the UI), with a plain Transform.</summary>
    static T Obj<T>(string name, Transform parent) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent);
        return go.AddComponent<T>();
    }

    /// <summary>
    /// A fading container: it takes raycasts only when visible, so a group made at alpha 0 lets
    /// taps reach what lies behind it, while one made at 1 blocks them.
    /// </summary>
    static CanvasGroup Group(string name, Transform parent, float alpha)
    {
        var group = Node<CanvasGroup>(name, parent);
        group.alpha = alpha;
        group.blocksRaycasts = alpha > 0;
        return group;
    }

    /// <summary>
    /// Only the vertical offset can be set, so a label is always centred horizontally, and it is
    /// 640 by 60 unless sized.
    /// </summary>
    static Text Label(string name, Transform parent, string text = "", float w = 640, float h = 60, float y = 0)
    {
        var label = Node<Text>(name, parent, w, h, 0, y);
        label.text = text;
        return label;
    }

    /// <summary>
    /// Every button is 200 by 80 with no offset; a caption, when given, becomes a child label of
    /// the same size named after the button.
    /// </summary>
    static Button Press(string name, Transform parent, UnityAction onClick, string caption = null)
    {
        var button = Node<Button>(name, parent, 200, 80);
        button.onClick.AddListener(onClick);
        if (caption != null) Label(name + "Label", button.transform, caption, 200, 80);
        return button;
    }

    /// <summary>
    /// Switching the root on is the step that wakes every component built beneath it; main is only
    /// passed back unchanged.
    /// </summary>
    static T Activate<T>(GameObject root, T main)
    {
        root.SetActive(true);
        return main;
    }

    /// <summary>A list of save slots: a page with a ScrollRect whose content recycles its items.</summary>
    static SaveWindow SaveList(string name, Transform parent, bool isLoadWindow, UnityAction<int> onPress, UnityAction<int> onLongPress)
    {
        // Builds a page, a 1000-high ScrollRect with viewport and content, and one template slot;
        // the window and the ScrollRect share the same viewport and content RectTransforms.
        var window = Node<SaveWindow>(name, parent);
        window.isLoadWindow = isLoadWindow;
        var scroll = Node<ScrollRect>(name + "Scroll", window.transform, Width, 1000);
        scroll.viewport = window.viewportRect = Node(name + "Viewport", scroll.transform, Width, 1000).GetComponent<RectTransform>();
        scroll.content = window.contentRect = Node(name + "Content", scroll.viewport, Width, 1000).GetComponent<RectTransform>();
        window.scroll = scroll.content.gameObject.AddComponent<InfiniteScroll>();
        // itemScale 200 equals the slot height, and five copies of 200 exactly fill the 1000-high
        // viewport.
        window.scroll.itemScale = 200;
        window.scroll.instantiateItemCount = 5;
        var item = Node<SaveItem>(name + "Slot", scroll.content, Width, 200);
        item.targetGraphic = item.gameObject.AddComponent<Image>();
        item.normalColor = Color.white;
        item.pressedColor = Color.gray;
        item.fadeDuration = 0.1f;
        item.slotIdText = Label("SlotId", item.transform);
        item.dateText = Label("Date", item.transform);
        item.sceneNameText = Label("SceneName", item.transform);
        item.nameText = Label("Name", item.transform);
        item.messageText = Label("Message", item.transform);
        item.ssImage = Node<RawImage>("Thumbnail", item.transform, 105, 160);
        // Both events carry an int; SaveList does not interpret it and just passes the caller's
        // handlers through.
        item.onPress.AddListener(onPress);
        item.onLongPress.AddListener(onLongPress);
        window.scroll.itemBase = (RectTransform)item.transform;
        return window;
    }

    /// <summary>
    /// ConfigIds and ConfigNames are parallel arrays of ten entries: index i gives a setting's id,
    /// stored in ConfigItem.id, and the name used for its objects. Config loops over
    /// ConfigIds.Length and indexes ConfigNames with it, so ConfigNames must be at least as long.
    /// </summary>
    static readonly string[] ConfigIds = { "message_speed", "auto_message_speed", "auto_forwarding_speed", "already_color_r", "already_color_g", "already_color_b", "message_window_a", "master_volume", "bgm_volume", "se_volume" };
    static readonly string[] ConfigNames = { "MessageSpeed", "AutoMessageSpeed", "AutoForwardingSpeed", "ReadColorR", "ReadColorG", "ReadColorB", "WindowTransparency", "MasterVolume", "BGMVolume", "SEVolume" };

    /// <summary>The config window: a slider for each setting, a mute toggle for each volume, the read-colour preview.</summary>
    static ConfigWindow Config(string name, Transform parent)
    {
        var window = Node<ConfigWindow>(name, parent);
        window.scrollRect = Node<ScrollRect>(name + "Scroll", window.transform);
        window.scrollRect.viewport = Node(name + "Viewport", window.scrollRect.transform).GetComponent<RectTransform>();
        // The content is 2000 high, taller than the 1280 page, so it scrolls; the ten items of 150
        // take 1500 of it.
        window.scrollRect.content = Node(name + "Content", window.scrollRect.viewport, Width, 2000).GetComponent<RectTransform>();
        window.alreadyReadColor = Node<Image>("ReadColorPreview", window.scrollRect.content, 100, 100);
        for (int i = 0; i < ConfigIds.Length; i++)
        {
            var item = Node<ConfigItem>(ConfigNames[i] + "Item", window.scrollRect.content, Width, 150);
            item.id = ConfigIds[i];
            item.slider = Node<Slider>(ConfigNames[i], item.transform, 500, 40);
            item.slider.maxValue = 10;
            item.sliderHandle = Node<Image>(ConfigNames[i] + "Handle", item.slider.transform, 40, 40);
            item.slider.onValueChanged.AddListener(item.OnChangeSliderValue);
            // Only the three already_color ids match; their sliders also refresh the window's
            // preview, through a listener added after the item's own one that ignores the value
            // passed in.
            if (ConfigIds[i].StartsWith("already_color")) item.slider.onValueChanged.AddListener(v => window.OnChangeAlreadyReadColor());
            // EndsWith matches master_volume, bgm_volume and se_volume, so only these get a mute
            // toggle, named by swapping Volume for Mute, as BGMVolume gives BGMMute.
            if (ConfigIds[i].EndsWith("volume"))
            {
                item.toggle = Node<Toggle>(ConfigNames[i].Replace("Volume", "Mute"), item.transform, 80, 80);
                item.toggle.onValueChanged.AddListener(item.OnChangeToggleValue);
            }
        }
        Press(name + "Initialize", window.scrollRect.content, window.OnPressInitialize, "初期化");
        return window;
    }

    // Scenes

    static void BuildStartup()
    {
        var root = Node("Startup", null);
        var startup = root.AddComponent<StartupController>();
        // Two full-page logo groups at alpha 0, each with an Image, kept in the order the names
        // are listed.
        startup.fadeLogos = new[] { "StudioLogo", "EngineLogo" }.Select(n =>
        {
            var logo = Group(n, root.transform, 0);
            logo.gameObject.AddComponent<Image>();
            return logo;
        }).ToArray();
        Activate(root, startup);
    }

    static void BuildManager()
    {
        // The five managers share the root object, so all of them wake together when Activate
        // switches it on.
        var root = Node("Manager", null);
        root.AddComponent<ResourceManager>();
        root.AddComponent<StateManager>();
        root.AddComponent<ConfigManager>();
        root.AddComponent<FlagManager>();
        root.AddComponent<SaveDataManager>();

        var sound = Node<SoundManager>("SoundManager", root.transform, 0, 0);
        // Each channel is an AudioSource on its own zero-size child of the sound node, named after
        // the channel.
        AudioSource Channel(string n) { return Node<AudioSource>(n, sound.transform, 0, 0); }
        sound.bgmChannels = new[] { Channel("BGM0"), Channel("BGM1") };
        sound.bgmIntroChannels = new[] { Channel("BGMIntro0"), Channel("BGMIntro1") };
        sound.seChannels = Enumerable.Range(0, 4).Select(i => Channel("SE" + i)).ToArray();

        var sceneManager = Node<SceneManager>("SceneManager", root.transform);
        sceneManager.eventSystem = Node<EventSystem>("EventSystem", root.transform, 0, 0);
        sceneManager.fadeImage = Node<Image>("Fade", root.transform);
        sceneManager.fadeImage.color = Color.black;
        sceneManager.fadeImage.enabled = false;

        // The dialog's CanvasGroup is the group on its own object, so fading it fades the message
        // and both buttons; at alpha 0 it takes no taps.
        var dialogGroup = Group("Dialog", root.transform, 0);
        var dialog = dialogGroup.gameObject.AddComponent<Dialog>();
        dialog.canvasGroup = dialogGroup;
        dialog.messageText = Label("DialogMessage", dialog.transform, "", 600, 200);
        Press("DialogYes", dialog.transform, dialog.OnPressYes, "はい");
        Press("DialogNo", dialog.transform, dialog.OnPressNo, "いいえ");
        // Activation runs Dialog.Awake, which makes this dialog Dialog.Current.
        Activate(root, sceneManager);
    }

    static void BuildTitle()
    {
        var root = Node("Title", null);
        var title = root.AddComponent<TitleController>();
        title.titleImage = Node<Image>("TitleImage", root.transform);
        title.titleImage.sprite = ResourceManager.LoadSprite("title");
        Press("StartButton", root.transform, title.OnPressStart, "はじめから");
        Press("LoadButton", root.transform, title.OnPressLoad, "ロード");
        Press("ConfigButton", root.transform, title.OnPressConfig, "設定");
        Press("HowToPlayButton", root.transform, title.OnPressHowToPlay, "遊び方");
        Press("OfficialSiteButton", root.transform, title.OnPressOfficialSite, "公式サイト");
        title.noClearedHideObjects = new[]
        {
            Press("GalleryButton", root.transform, title.OnPressGallery, "ギャラリー").gameObject,
            Press("ReplayButton", root.transform, title.OnPressReplay, "リプレイ").gameObject,
        };

        // Each title window is a CanvasGroup at alpha 0 holding both its content and its close
        // button.
        title.loadWinddowCanvas = Group("LoadWindowCanvas", root.transform, 0);
        // isLoadWindow is true, and presses and long presses on slots go to the title's load
        // handlers.
        title.loadWindow = SaveList("LoadWindow", title.loadWinddowCanvas.transform, true, title.OnPressLoadItem, title.OnLongPressLoadItem);
        Press("LoadWindowClose", title.loadWinddowCanvas.transform, title.CloseLoadWindow, "閉じる");

        title.configWindowCanvas = Group("ConfigWindowCanvas", root.transform, 0);
        title.configWindow = Config("ConfigWindow", title.configWindowCanvas.transform);
        Press("ConfigWindowClose", title.configWindowCanvas.transform, title.CloseConfigWindow, "閉じる");

        var howToPlayGroup = Group("HowToPlayWindow", root.transform, 0);
        // HowToPlayWindow fades this same group, so Show and Close fade the text and its close
        // button together.
        title.howToPlayWindow = howToPlayGroup.gameObject.AddComponent<HowToPlayWindow>();
        title.howToPlayWindow.canvasGroup = howToPlayGroup;
        Label("HowToPlayText", howToPlayGroup.transform, "画面をタップすると次のメッセージへ進みます。長押しで画面を隠します。左右にスワイプするとログ・セーブ・ロード・設定を開きます。", 640, 600);
        Press("HowToPlayClose", howToPlayGroup.transform, title.howToPlayWindow.Close, "閉じる");
        Activate(root, title);
    }

    static void BuildGameMain()
    {
        var root = Node("GameMain", null);
        // This is the controller type given execution order 100 in Register.
        var game = Node<GameMainContoller>("Game", root.transform);
        game.waitController = Node<WaitController>("WaitController", root.transform, 0, 0);
        game.scriptController = Node<ScriptController>("Script", root.transform, 0, 0);
        game.scriptController.gameMainController = game;

        // Background
        game.background = Node<Background>("Background", root.transform);
        // Each shake object targets its own transform, and the background images are its children,
        // so a shake moves both images together.
        game.background.shakeObject = Node<ShakeObject>("BGShake", game.background.transform);
        game.background.shakeObject.targetTransform = game.background.shakeObject.transform;
        game.background.images = new[] { "BG0", "BG1" }.Select(n => Node<RawImage>(n, game.background.shakeObject.transform)).ToArray();
        game.background.imagePositions = game.background.images.Select(i => i.rectTransform).ToArray();

        // The camera draws the sprites into a RenderTexture, which the scene image shows
        game.spriteCanvas = Node<SpriteCanvas>("SpriteCanvas", root.transform, 0, 0);
        game.spriteCanvas.spriteCamera = Node<Camera>("SpriteCamera", game.spriteCanvas.transform, 0, 0);
        // Two render textures of 360 by 640, half the 720 by 1280 page in each direction, each
        // with a 24-bit depth buffer.
        game.spriteCanvas.spriteCanvasTextures = new[] { new RenderTexture(360, 640, 24) { name = "SceneTexture0" }, new RenderTexture(360, 640, 24) { name = "SceneTexture1" } };
        game.spriteCanvas.shakeObject = Node<ShakeObject>("SceneShake", root.transform);
        game.spriteCanvas.shakeObject.targetTransform = game.spriteCanvas.shakeObject.transform;
        // Image i shows texture i, and both images start disabled.
        game.spriteCanvas.spriteCanvasImages = game.spriteCanvas.spriteCanvasTextures.Select((t, i) =>
        {
            var image = Node<RawImage>("SceneImage" + i, game.spriteCanvas.shakeObject.transform);
            image.texture = t;
            image.enabled = false;
            return image;
        }).ToArray();
        // A plain Transform for world objects; it is parented to the inactive root before anything
        // is added under it, so the sprites also wait for Activate.
        var sprites = new GameObject("Sprites").transform;
        sprites.SetParent(root.transform);
        // Eight sprites, each a chain of object, shake object and SpriteRenderer, in which the
        // shake object targets its own transform so a shake moves the renderer under it.
        game.spriteObjects = Enumerable.Range(0, 8).Select(i =>
        {
            var sprite = Obj<SpriteObject>("Sprite" + i, sprites);
            sprite.shakeObject = Obj<ShakeObject>("Sprite" + i + "Shake", sprite.transform);
            sprite.shakeObject.targetTransform = sprite.shakeObject.transform;
            sprite.spriteRenderer = Obj<SpriteRenderer>("Sprite" + i + "Image", sprite.shakeObject.transform);
            // Each sprite gets two new materials of its own; none is shared between sprites.
            sprite.decalMaterial = new Material();
            sprite.crossDecalMaterial = new Material();
            return sprite;
        }).ToArray();
        game.animationObjects = Enumerable.Range(0, 4).Select(i =>
        {
            return Obj<AnimationObject>("Animation" + i, sprites);
        }).ToArray();
        game.film = Obj<Film>("Film", root.transform);
        game.film.sprite = Obj<SpriteRenderer>("FilmImage", game.film.transform);
        game.film.sprite.sprite = ResourceManager.LoadSprite("film");

        // The pages that the menu turns: main, log, save, load, config
        game.scrollMenu = Node<FixedLoopScrollRect>("Menu", root.transform);
        game.scrollMenu.viewport = Node("MenuViewport", game.scrollMenu.transform).GetComponent<RectTransform>();
        game.scrollMenu.content = Node("MenuContent", game.scrollMenu.viewport).GetComponent<RectTransform>();
        // MainWindow must be the first child of the menu content, because the menu buttons built
        // below pick their pages by child index.
        var main = Node("MainWindow", game.scrollMenu.content);
        game.mainWindowTransform = (RectTransform)main.transform;

        game.messageCanvasGroup = Group("MessageCanvas", main.transform, 0);
        // A 720 by 400 window offset 400 units down; the name label sits 150 up inside the message
        // area.
        var window = game.messageWindow = Node<MessageWindow>("MessageWindow", game.messageCanvasGroup.transform, Width, 400, 0, -400);
        // The shake component sits on the window but targets messageArea, so a shake moves the
        // background, both texts and the wait icon, which are all children of that area.
        window.shakeObject = window.gameObject.AddComponent<ShakeObject>();
        window.messageArea = Node("MessageArea", window.transform, Width, 400).GetComponent<RectTransform>();
        window.shakeObject.targetTransform = window.messageArea;
        window.bg = Node<Image>("MessageBG", window.messageArea);
        window.bg.color = new Color(0, 0, 0, 1);
        window.nameText = Label("Name", window.messageArea, "", 640, 60, 150);
        window.messageText = Label("Message", window.messageArea, "", 640, 300);
        window.messageEffect = window.messageText.gameObject.AddComponent<MessageWindowEffect>();
        window.onCompleteDisplayText.AddListener(game.OnCompleteDisplayText);
        game.messageWaitIcon = Node<Image>("WaitIcon", window.messageArea, 40, 40).gameObject;

        var selectGroup = Group("Select", main.transform, 0);
        game.selectWindow = selectGroup.gameObject.AddComponent<SelectWindow>();
        game.selectWindow.canvasGroup = selectGroup;
        game.selectWindow.selectItems = Enumerable.Range(0, 4).Select(i =>
        {
            // Choices are 150 apart from the top: y is 300, 150, 0 and -150 for i from 0 to 3.
            var item = Node<SelectItem>("Choice" + i, selectGroup.transform, 600, 100, 0, 300 - i * 150);
            item.messageText = Label("Choice" + i + "Text", item.transform, "", 600, 100);
            // The Button calls SelectItem.OnPress, which passes the item's stored id to the
            // callback given in SetSelectItem.
            item.gameObject.AddComponent<Button>().onClick.AddListener(item.OnPress);
            return item;
        }).ToArray();

        game.uiCanvasGroup = Group("GameUI", main.transform, 0);
        var ui = game.uiCanvasGroup.transform;
        game.autoToggle = Node<Toggle>("AutoToggle", ui, 100, 80);
        game.autoToggle.onValueChanged.AddListener(game.OnChangeAuto);
        game.autoAnime = Label("AutoAnime", ui, "AUTO").gameObject;
        game.skipToggle = Node<Toggle>("SkipToggle", ui, 100, 80);
        game.skipToggle.onValueChanged.AddListener(game.OnChangeSkip);
        game.skipAnime = Label("SkipAnime", ui, "SKIP").gameObject;
        game.quickSaveButton = Press("QuickSaveButton", ui, game.OnPressQuickSave, "Qセーブ");
        Press("QuickLoadButton", ui, game.OnPressQuickLoad, "Qロード");
        Press("MenuButton", ui, game.OnPressMenu, "メニュー");
        QuickSaveBalloon Balloon(string n, string text)
        {
            var group = Group(n, main.transform, 0);
            var balloon = group.gameObject.AddComponent<QuickSaveBalloon>();
            balloon.canvasGroup = group;
            Label(n + "Text", group.transform, text);
            return balloon;
        }
        game.quickSavePopupBalloon = Balloon("QuickSavePopup", "クイックセーブしました");
        game.quickSaveDescriptionBalloon = Balloon("QuickSaveDescription", "");
        // includeInactive must be true, because the whole tree is still inactive here; without it
        // the search skips inactive objects and finds nothing.
        game.quickSaveDescriptionText = game.quickSaveDescriptionBalloon.GetComponentInChildren<Text>(true);

        // The log page is made at alpha 1, unlike the other groups, and is the second child of the
        // menu content.
        var logGroup = Group("LogPage", game.scrollMenu.content, 1);
        game.logWindow = logGroup.gameObject.AddComponent<LogWindow>();
        var logScroll = Node<ScrollRect>("LogScroll", logGroup.transform, Width, 1000);
        logScroll.viewport = Node("LogViewport", logScroll.transform, Width, 1000).GetComponent<RectTransform>();
        logScroll.content = game.logWindow.contentRect = Node("LogContent", logScroll.viewport, Width, 1000).GetComponent<RectTransform>();
        game.logWindow.scroll = logScroll.content.gameObject.AddComponent<InfiniteScroll>();
        game.logWindow.scroll.itemScale = 200;
        var logItem = Node<LogItem>("Log", logScroll.content, Width, 200);
        logItem.nameText = Label("LogName", logItem.transform);
        logItem.messageText = Label("LogMessage", logItem.transform, "", 640, 140);
        game.logWindow.scroll.itemBase = (RectTransform)logItem.transform;

        game.saveWindow = SaveList("SavePage", game.scrollMenu.content, false, game.OnPressSaveItem, game.OnLongPressSaveItem);
        game.loadWindow = SaveList("LoadPage", game.scrollMenu.content, true, game.OnPressLoadItem, game.OnLongPressSaveItem);
        game.configWindow = Config("ConfigPage", game.scrollMenu.content);

        game.menuCanvas = Group("MenuCanvas", root.transform, 0);
        // pages must keep the order in which the pages were added to the menu content, because the
        // loop pairs pages[i] with child i; GetChild throws if the content has fewer children.
        var pages = new[] { "Main", "Log", "Save", "Load", "Config" };
        for (int i = 0; i < pages.Length; i++)
        {
            // page is declared inside the loop so each listener captures its own page; capturing i
            // instead would give every listener the value i has after the loop ends.
            var page = (RectTransform)game.scrollMenu.content.GetChild(i);
            Press("Menu" + pages[i], game.menuCanvas.transform, () => game.OnPressMenuItem(page), pages[i]);
        }
        Press("MenuClose", game.menuCanvas.transform, game.CloseMenu, "閉じる");
        Press("MenuTitle", game.menuCanvas.transform, game.OnPressTitle, "タイトルへ");
        Activate(root, game);
    }
}

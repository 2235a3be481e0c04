using UnityEngine;

/// <summary>
/// The main menu's building parts: screens, buttons, the energy gauge, scroll lists and the
/// prefabs the menu instantiates (car carousel buttons, scroll list rows).
/// </summary>
public static partial class MainMenuScene
{
    public const string PrefabPath = "Prefabs/Menu/";

    /// <summary>A screen or sub-menu: a node with a blank background sprite, so a fade of it has an element
    /// to fade and hides it when done.</summary>
    static GameObject MenuScreen(string name, Transform parent, bool active = false)
    {
        var screen = SceneKit.Node(name, parent, active);
        SceneKit.Sprite("Background", screen.transform);
        return screen;
    }

    /// <summary>A button: a click sends the method to the target's object.</summary>
    static tk2dUIItem Btn(string name, Transform parent, Component target, string method, bool active = true)
    {
        return SceneKit.Button(name, parent, target.gameObject, method, active);
    }

    /// <summary>A renderer with a material of its own, as the shader-driven bars need.</summary>
    static MeshRenderer Renderer(GameObject go, string shader)
    {
        go.AddComponent<MeshFilter>();
        var renderer = go.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material(Shader.Find(shader)) { name = go.name };
        return renderer;
    }

    /// <summary>The energy gauge: nine divider lines (the largest energy size) and the radial fill.</summary>
    static EnergyGUI EnergyGui(string name, Transform parent)
    {
        var gui = SceneKit.Node<EnergyGUI>(name, parent);
        gui.LinesRoot = SceneKit.Node("Lines", gui.transform).transform;
        for (var i = 0; i < GameDesignSettings.MaxEnergySize; i++) SceneKit.Sprite("Line" + i, gui.LinesRoot, "Energy_Line");
        var radial = SceneKit.Node("RadialProgressBar", gui.transform);
        Renderer(radial, "Custom/RadialProgress");
        gui.RadialProgressBar = radial.AddComponent<ShaderProgressBar>();
        return gui;
    }

    static Animation Animation(GameObject go, params string[] clips)
    {
        var animation = go.AddComponent<Animation>();
        animation.clips = new AnimationClip[clips.Length];
        for (var i = 0; i < clips.Length; i++) animation.clips[i] = new AnimationClip { name = clips[i], length = 1f };
        animation.clip = animation.clips[0];
        return animation;
    }

    /// <summary>A garage selection button: its click runs SelectionButton.OnClick, which calls its Click
    /// delegate and sends its method with its index to its target.</summary>
    static SelectionButton SelectButton(string name, Transform parent, int index, GameObject target, string method)
    {
        var item = SceneKit.Node<tk2dUIItem>(name, parent);
        var button = item.gameObject.AddComponent<SelectionButton>();
        item.sendMessageTarget = item.gameObject;
        item.SendMessageOnClickMethodName = "OnClick";
        button.Index = index;
        button.Target = target;
        button.MethodName = method ?? "";
        button.IconSprite = SceneKit.Sprite("Icon", item.transform);
        button.SelectionHighlightObject = SceneKit.Sprite("Highlight", item.transform, "Selection_Highlight").gameObject;
        button.RepairIcon = SceneKit.Sprite("RepairIcon", item.transform, "Repair_Icon").gameObject;
        button.LockIcon = SceneKit.Sprite("LockIcon", item.transform, "Lock_Icon").gameObject;
        return button;
    }

    /// <summary>A product button: its item's click buys the product (through its message target).</summary>
    static ProductPurchaseButton PurchaseButton(string name, Transform parent, InAppProduct product, PurchaseType type,
        GameObject messageTarget, string messageName)
    {
        var item = SceneKit.Node<tk2dUIItem>(name, parent);
        var button = item.gameObject.AddComponent<ProductPurchaseButton>();
        button.Button = item;
        button.Product = new ProductPurchaseType { Product = product, PurchaseType = type };
        button.EnableState = SceneKit.Sprite("EnableState", item.transform, "Button_Enable").gameObject;
        button.DisableState = SceneKit.Sprite("DisableState", item.transform, "Button_Disable").gameObject;
        button.DisableState.SetActive(false);
        button.MessageTarget = messageTarget;
        button.MessageName = messageName ?? "";
        SceneKit.Text("PriceText", item.transform);
        return button;
    }

    /// <summary>A scroll list: the boundary box the drags start in and the content root the rows go under.</summary>
    static ScrollArea Scroll(string name, Transform parent, ScrollItem rowPrefab, bool vertical)
    {
        var area = SceneKit.Node<ScrollArea>(name, parent);
        area.VerticalScroll = vertical;
        area.ViewCamera = _camera;
        area.Boundary = area.gameObject.AddComponent<BoxCollider>();
        area.Boundary.size = vertical ? new Vector3(6, 6, 1) : new Vector3(12, 3, 1);
        area.ButtonRoot = SceneKit.Node("Content", area.transform).transform;
        area.ScrollItemPrefab = rowPrefab;
        area.ButtonOffset = 0.2f;
        return area;
    }

    // ---------------------------------------------------------------- prefabs

    /// <summary>A prefab registered under "Prefabs/Menu/NAME" (once; built on first use).</summary>
    static T Prefab<T>(string name, System.Func<T> build) where T : Component
    {
        var path = PrefabPath + name;
        if (EngineLoop.Asset(path) == null) EngineLoop.RegisterAsset(path, () => build().gameObject);
        return ((GameObject)EngineLoop.Asset(path)).GetComponent<T>();
    }

    /// <summary>A row of a scroll list: the box that gives the row's size.</summary>
    static T Row<T>(string name) where T : ScrollItem
    {
        var row = SceneKit.Node<T>(name);
        row.gameObject.AddComponent<BoxCollider>().size = new Vector3(5, 1, 0.1f);
        SceneKit.Sprite("Background", row.transform);
        return row;
    }

    /// <summary>One car of the garage carousel: its icon, its highlight, and the box that gives its width.</summary>
    static CarSelectionButton CarButtonPrefab()
    {
        return Prefab("CarSelectionButton", () =>
        {
            var button = SceneKit.Node<CarSelectionButton>("CarSelectionButton");
            button.gameObject.AddComponent<BoxCollider>().size = new Vector3(2, 1, 0.1f);
            button.CarIconSprite = SceneKit.Sprite("CarIcon", button.transform);
            button.SelectionHighlightObject = SceneKit.Sprite("Highlight", button.transform, "Selection_Highlight").gameObject;
            return button;
        });
    }

    /// <summary>A song of the music store: icon, names, price, the buy button (shown until bought) and the
    /// block toggle (shown once bought).</summary>
    static MusicPurchaseScrollItem MusicRowPrefab()
    {
        return Prefab("MusicRow", () =>
        {
            var row = Row<MusicPurchaseScrollItem>("MusicRow");
            row.SongIcon = SceneKit.Sprite("SongIcon", row.transform);
            row.ArtistName = SceneKit.Text("ArtistName", row.transform);
            row.SongName = SceneKit.Text("SongName", row.transform);
            row.PurchaseButtonUI = SceneKit.Node("PurchaseGroup", row.transform);
            row.PurchaseButton = PurchaseButton("MusicBuyButton", row.PurchaseButtonUI.transform, InAppProduct.None, PurchaseType.Gold, null, null);
            row.PriceText = row.PurchaseButton.transform.Find("PriceText").GetComponent<tk2dTextMesh>();
            row.BoughtUI = SceneKit.Node("BoughtGroup", row.transform);
            row.BlockToggle = SceneKit.Toggle("MusicBlockToggle", row.BoughtUI.transform, row.gameObject, "OnToggleBlockPress", false);
            return row;
        });
    }

    static StatScrollItem StatRowPrefab()
    {
        return Prefab("StatRow", () =>
        {
            var row = Row<StatScrollItem>("StatRow");
            row.TitleText = SceneKit.Text("TitleText", row.transform);
            row.StateText = SceneKit.Text("StateText", row.transform);
            return row;
        });
    }

    static LeaderboarTileItem LeaderboardRowPrefab()
    {
        return Prefab("LeaderboardRow", () =>
        {
            var row = Row<LeaderboarTileItem>("LeaderboardRow");
            row.SpecialUserBackground = SceneKit.Sprite("SpecialUserBackground", row.transform, "Self_Background").gameObject;
            row.SpecialUserBackground.SetActive(false);
            row.RankText = SceneKit.Text("RankText", row.transform);
            row.NameText = SceneKit.Text("NameText", row.transform);
            row.ScoreText = SceneKit.Text("ScoreText", row.transform);
            row.CarNameText = SceneKit.Text("CarNameText", row.transform);
            return row;
        });
    }
}

using UnityEngine;

/// <summary>
/// The scene builders' tools: the game's scenes and prefabs are held as code in their plainest working form,
/// with blank placeholder art. Objects built here are woken by the engine once the whole scene or prefab
/// is built, as a loaded scene is.
/// </summary>
public static class SceneKit
{
    public static GameObject Node(string name, Transform parent = null, bool active = true)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.SetActive(active);
        return go;
    }

    public static T Node<T>(string name, Transform parent = null, bool active = true) where T : Component
    {
        var go = Node(name, parent, active);
        return go.GetComponent<T>() ?? go.AddComponent<T>();
    }

    public static tk2dTextMesh Text(string name, Transform parent, string text = "")
    {
        var mesh = Node<tk2dTextMesh>(name, parent);
        mesh.text = text;
        return mesh;
    }

    public static tk2dSprite Sprite(string name, Transform parent, string spriteName = "blank")
    {
        var sprite = Node<tk2dSprite>(name, parent);
        sprite.SetSprite(spriteName);
        return sprite;
    }

    /// <summary>An on/off toggle with its own item, starting in the given state; a click that flips it sends the
    /// method (with the toggle) to the target.</summary>
    public static tk2dUIToggleButton Toggle(string name, Transform parent, GameObject target, string method, bool isOn)
    {
        var item = Node<tk2dUIItem>(name, parent);
        var toggle = item.gameObject.AddComponent<tk2dUIToggleButton>();
        toggle.uiItem = item;
        toggle.IsOn = isOn;
        toggle.sendMessageTarget = target;
        toggle.SendMessageOnToggleMethodName = method ?? "";
        return toggle;
    }

    /// <summary>A bar scaled along x by its progress: the bar sprite is a child.</summary>
    public static ProgressBar Bar(string name, Transform parent)
    {
        var bar = Node<ProgressBar>(name, parent);
        bar.Bar = Sprite("Bar", bar.transform, "Progress_Bar").transform;
        return bar;
    }

    /// <summary>A mission list of three slots (description, progress, done tick); the screen is its UI root.</summary>
    public static MissionScreen Missions(string name, Transform parent)
    {
        var screen = Node<MissionScreen>(name, parent);
        screen.UIRoot = screen.gameObject;
        const int slots = 3;
        screen.MissionRoots = new GameObject[slots];
        screen.DescriptionTexts = new tk2dTextMesh[slots];
        screen.ProgressTexts = new tk2dTextMesh[slots];
        screen.DoneTicks = new GameObject[slots];
        for (var i = 0; i < slots; i++)
        {
            var slot = Node("Mission" + (i + 1), screen.transform).transform;
            screen.MissionRoots[i] = slot.gameObject;
            screen.DescriptionTexts[i] = Text("DescriptionText", slot);
            screen.ProgressTexts[i] = Text("ProgressText", slot);
            screen.DoneTicks[i] = Sprite("DoneTick", slot, "MissionDone").gameObject;
        }
        return screen;
    }

    /// <summary>A button: a click sends the method name to the target, as the toolkit's inspector wires it.</summary>
    public static tk2dUIItem Button(string name, Transform parent, GameObject target, string method, bool active = true)
    {
        var item = Node<tk2dUIItem>(name, parent, active);
        item.sendMessageTarget = target;
        item.SendMessageOnClickMethodName = method;
        return item;
    }
}

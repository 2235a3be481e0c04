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

    /// <summary>A button: a click sends the method name to the target, as the toolkit's inspector wires it.</summary>
    public static tk2dUIItem Button(string name, Transform parent, GameObject target, string method, bool active = true)
    {
        var item = Node<tk2dUIItem>(name, parent, active);
        item.sendMessageTarget = target;
        item.SendMessageOnClickMethodName = method;
        return item;
    }
}

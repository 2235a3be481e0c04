// Stand-in for the 2D toolkit's sprites (tk2dBaseSprite, tk2dSprite, tk2dSpriteFromTexture) and sprite
// collections (tk2dSpriteCollectionData, tk2dSpriteDefinition): a sprite keeps which sprite of its collection
// it shows (by id or name) and its colour; nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>One sprite of a collection.</summary>
[Serializable]
public class tk2dSpriteDefinition
{
    public string name = "";
}

/// <summary>A set of sprites that sprites pick from by id (the index) or by name.</summary>
public class tk2dSpriteCollectionData : ScriptableObject
{
    public tk2dSpriteDefinition[] spriteDefinitions = new tk2dSpriteDefinition[0];

    /// <summary>The id of the sprite of this name; -1 when the collection has none.</summary>
    public int GetSpriteIdByName(string name)
    {
        for (var i = 0; i < spriteDefinitions.Length; i++)
            if (spriteDefinitions[i] != null && spriteDefinitions[i].name == name) return i;
        return -1;
    }
}

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class tk2dBaseSprite : MonoBehaviour
{
    // Sprites given no collection draw from this one: the game's art is not here, so every sprite
    // name the game asks for is a blank placeholder sprite, added on first use (id 0 is the unnamed one).
    static readonly List<tk2dSpriteDefinition> Placeholders = new List<tk2dSpriteDefinition> { new tk2dSpriteDefinition() };

    /// <summary>The collection this sprite picks from; null: the placeholder set.</summary>
    public tk2dSpriteCollectionData Collection;
    [SerializeField] int _spriteId;
    [SerializeField] Color _color = Color.white;

    int Count { get { return Collection != null ? Collection.spriteDefinitions.Length : Placeholders.Count; } }

    tk2dSpriteDefinition Definition(int id)
    {
        if (id < 0 || id >= Count) return null;
        return Collection != null ? Collection.spriteDefinitions[id] : Placeholders[id];
    }

    public Color color
    {
        get { return _color; }
        set { _color = value; }
    }

    /// <summary>The shown sprite's id; an id outside the collection is clamped into it.</summary>
    public int spriteId
    {
        get { return _spriteId; }
        set { _spriteId = Mathf.Clamp(value, 0, Math.Max(Count - 1, 0)); }
    }

    /// <summary>The shown sprite (its definition: name...); null when the collection is empty.</summary>
    public tk2dSpriteDefinition CurrentSprite { get { return Definition(_spriteId); } }

    /// <summary>The id of the named sprite in this sprite's collection, -1 when it has none.</summary>
    public int GetSpriteIdByName(string name)
    {
        if (Collection != null) return Collection.GetSpriteIdByName(name);
        if (name == null) return -1;
        lock (Placeholders)
        {
            var id = Placeholders.FindIndex(d => d.name == name);
            if (id >= 0) return id;
            Placeholders.Add(new tk2dSpriteDefinition { name = name });
            return Placeholders.Count - 1;
        }
    }

    /// <summary>Shows the sprite of this id.</summary>
    public void SetSprite(int newSpriteId)
    {
        spriteId = newSpriteId;
    }

    /// <summary>Shows the named sprite; false (and the sprite unchanged) when the collection has none.</summary>
    public bool SetSprite(string spriteName)
    {
        var id = GetSpriteIdByName(spriteName);
        if (id < 0)
        {
            Debug.LogError("SetSprite - Sprite not found in collection: " + spriteName);
            return false;
        }
        spriteId = id;
        return true;
    }

    protected virtual void Awake()
    {
        var r = GetComponent<MeshRenderer>();
        if (r != null && r.sharedMaterial == null) r.sharedMaterial = new Material(Shader.Find("tk2d/BlendVertexColor"));
    }
}

public class tk2dSprite : tk2dBaseSprite
{
}

/// <summary>A sprite made from a texture given at run time.</summary>
public class tk2dSpriteFromTexture : MonoBehaviour
{
    public Texture texture;
}

// Stand-in for the 2D toolkit's text mesh and font (tk2dTextMesh, tk2dFontData): the text mesh keeps its text,
// colour, font, scale, anchor, character limit and spacing, and Commit builds a quad mesh of the size the
// text would take, so renderer bounds follow the text; nothing is drawn.
using System;
using UnityEngine;

/// <summary>A font: a component on a font prefab. Character sizes are estimated from its line height.</summary>
public class tk2dFontData : MonoBehaviour
{
    /// <summary>Height of one line of text in local units (before the text mesh's scale).</summary>
    public float lineHeight = 1f;
}

[RequireComponent(typeof(MeshRenderer), typeof(MeshFilter))]
public class tk2dTextMesh : MonoBehaviour
{
    [SerializeField] string _text = "";
    [SerializeField] Color _color = Color.white;
    [SerializeField] tk2dFontData _font;
    [SerializeField] Vector3 _scale = Vector3.one;
    [SerializeField] TextAnchor _anchor = TextAnchor.LowerLeft;
    [SerializeField] int _maxChars = 16;
    [SerializeField] float _spacing;
    [SerializeField] float _lineSpacing;

    [NonSerialized] Mesh _mesh;
    [NonSerialized] bool _dirty = true;

    /// <summary>The game's localizer of this text, cached by the game's own helpers.</summary>
    [NonSerialized] public dynamic Localizer;

    public string text
    {
        get { return _text; }
        set { _text = value ?? ""; _dirty = true; }
    }

    public Color color
    {
        get { return _color; }
        set { _color = value; _dirty = true; }
    }

    public tk2dFontData font
    {
        get { return _font; }
        set { _font = value; _dirty = true; }
    }

    public Vector3 scale
    {
        get { return _scale; }
        set { _scale = value; _dirty = true; }
    }

    public TextAnchor anchor
    {
        get { return _anchor; }
        set { _anchor = value; _dirty = true; }
    }

    /// <summary>How many characters of the text are laid out; the rest is clipped.</summary>
    public int maxChars
    {
        get { return _maxChars; }
        set { _maxChars = Math.Max(value, 0); _dirty = true; }
    }

    /// <summary>Extra space between characters.</summary>
    public float Spacing
    {
        get { return _spacing; }
        set { _spacing = value; _dirty = true; }
    }

    /// <summary>Extra space between lines.</summary>
    public float LineSpacing
    {
        get { return _lineSpacing; }
        set { _lineSpacing = value; _dirty = true; }
    }

    void Awake()
    {
        var r = GetComponent<MeshRenderer>();
        if (r != null && r.sharedMaterial == null) r.sharedMaterial = new Material(Shader.Find("tk2d/BlendVertexColor"));
        Commit();
    }

    void LateUpdate()
    {
        if (_dirty) Commit();
    }

    /// <summary>Lays the text out again: rebuilds this text's own mesh with the size the clipped text takes.</summary>
    public void Commit()
    {
        _dirty = false;
        var filter = GetComponent<MeshFilter>();
        if (_mesh == null || filter != null && filter.sharedMesh != _mesh)
        {
            _mesh = new Mesh { name = "tk2dTextMesh" };
            if (filter != null) filter.sharedMesh = _mesh;
        }
        var shown = _text.Length > _maxChars ? _text.Substring(0, _maxChars) : _text;
        var size = GetMeshDimensionsForString(shown);
        float x0, y0;
        switch (_anchor)
        {
            case TextAnchor.UpperLeft: case TextAnchor.MiddleLeft: case TextAnchor.LowerLeft: x0 = 0; break;
            case TextAnchor.UpperRight: case TextAnchor.MiddleRight: case TextAnchor.LowerRight: x0 = -size.x; break;
            default: x0 = -size.x * 0.5f; break;
        }
        switch (_anchor)
        {
            case TextAnchor.UpperLeft: case TextAnchor.UpperCenter: case TextAnchor.UpperRight: y0 = -size.y; break;
            case TextAnchor.LowerLeft: case TextAnchor.LowerCenter: case TextAnchor.LowerRight: y0 = 0; break;
            default: y0 = -size.y * 0.5f; break;
        }
        _mesh.vertices = new[]
        {
            new Vector3(x0, y0, 0), new Vector3(x0 + size.x, y0, 0),
            new Vector3(x0, y0 + size.y, 0), new Vector3(x0 + size.x, y0 + size.y, 0)
        };
        _mesh.triangles = new[] { 0, 2, 1, 2, 3, 1 };
        _mesh.uv = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
        _mesh.colors = new[] { _color, _color, _color, _color };
        _mesh.RecalculateBounds();
    }

    /// <summary>The size (width, height), scale included, that a string takes in this text's font:
    /// characters are measured from the font's line height by their shape, plus the spacings.</summary>
    public Vector2 GetMeshDimensionsForString(string str)
    {
        if (string.IsNullOrEmpty(str)) return Vector2.zero;
        var lineHeight = _font != null ? _font.lineHeight : 1f;
        var lines = str.Split('\n');
        float width = 0;
        foreach (var line in lines)
        {
            float w = 0;
            foreach (var c in line) w += CharWidth(c) * lineHeight;
            if (line.Length > 1) w += _spacing * (line.Length - 1);
            width = Math.Max(width, w);
        }
        var height = lines.Length * lineHeight + (lines.Length - 1) * _lineSpacing;
        return new Vector2(width * _scale.x, height * _scale.y);
    }

    static float CharWidth(char c)
    {
        if (c == ' ') return 0.3f;
        if ("il.,:;'!|`".IndexOf(c) >= 0) return 0.25f;
        if ("fjrtI()[]{}\"".IndexOf(c) >= 0) return 0.35f;
        if (c >= '0' && c <= '9') return 0.55f;
        if ("mwMW@%".IndexOf(c) >= 0) return 0.8f;
        if (c >= 'A' && c <= 'Z') return 0.65f;
        if (c == '\r' || c == '\t' || char.IsControl(c)) return 0f;
        return 0.5f;
    }
}

/*
 * Keeps a tk2d text mesh showing the localized string for TextName in the current language's font,
 * spacing, scale and line spacing, and redoes this on every LanguageChanged event. Awake
 * subscribes, Start applies once, and setting Parameters re-renders the text with format
 * arguments. Optionally it shifts the mesh vertices so the chosen anchor sits on the object's
 * pivot. It also keeps an "outline" child mesh in step with the main text.
 */
using System.Collections;
using UnityEngine;

public class Localizer : MonoBehaviour
{
	/// <summary>
	/// The key looked up through LocalizationManager.GetText; a missing key shows "...".
	/// </summary>
	public string TextName;
	/// <summary>
	/// Orange-brown, given in 0 to 255 components as a Color32.
	/// </summary>
	public Color OutlineColor = new Color32(145,65,0, 143);

	protected tk2dTextMesh _textMesh;
	protected MeshFilter MeshFilter;
	protected Transform Transform;

	protected MeshFilter OutlineMeshFilter;
	protected Transform OutlineTransform;
	public float PersianLineSpacing;
	public float ForeignLineSpacing;

	/// <summary>
	/// The Persian locale uses PersianLineSpacing; every other locale uses ForeignLineSpacing.
	/// </summary>
	public float LineSpacing { get { return LocalizationManager.Instance.Locale == GameLocale.Persian ? PersianLineSpacing : ForeignLineSpacing; } }

	/// <summary>
	/// The setter shows the value as given, formatted with Parameters if they are set, without any
	/// localization lookup.
	/// </summary>
	public object Text
	{
		get
		{
			return _textMesh.text;
		}
		set
		{
			if (_textMesh == null)
				_textMesh = GetComponent<tk2dTextMesh>();
			_textMesh.text = Parameters != null ? string.Format(value.ToString(), Parameters) : value.ToString();
			_textMesh.Commit();
		}
	}

	public void SetText(string textName)
	{
		TextName = textName;
		OnLangChanged();
	}

	public void SetParametes(params object[] parameters)
	{
		Parameters = parameters;
	}

	private object[] _parameters;
	/// <summary>
	/// Setting this re-renders at once through UpdateText, even before Awake has run.
	/// </summary>
	public object[] Parameters
	{
		get { return _parameters; }
		set
		{
			_parameters = value;
			UpdateText();
		}
	}

	public bool HasOutline;
	private tk2dTextMesh _outlineTextMesh;
    public bool FixAnchor;
    private bool _fixPositionOnEnable;
	protected virtual void Awake()
	{
		_textMesh = GetComponent<tk2dTextMesh>();
		Transform = transform;
		MeshFilter = GetComponent<MeshFilter>();
		LocalizationManager.Instance.LanguageChanged += OnLangChanged;
	}


	protected virtual void Start()
	{
		OnLanguageChanged();
	}

	/// <summary>
	/// This is the handler actually subscribed; forwarding to the virtual method lets subclasses'
	/// overrides handle the events.
	/// </summary>
	void OnLangChanged()
	{
		OnLanguageChanged();
	}

	public virtual void OnLanguageChanged()
	{
		if (LocalizationManager.Instance == null || _textMesh == null)
			return;
		_textMesh.font = LocalizationManager.Instance.FontData;
		_textMesh.Spacing = LocalizationManager.Instance.Spacing;
		var text = Parameters == null ? LocalizationManager.Instance.GetText(TextName) : LocalizationManager.Instance.GetText(TextName, Parameters);
		_textMesh.text = text;
		// The transform's scale is replaced outright by the language's FontScale, not multiplied.
		_textMesh.transform.localScale = Vector3.one * LocalizationManager.Instance.FontScale;
		_textMesh.LineSpacing = LineSpacing;
		_textMesh.Commit();
		// Commit comes first because the anchor fix reads the rebuilt mesh's bounds.
		FixPosition(Transform, MeshFilter, _textMesh.anchor);
		HandleOutline(text);
	}

	[ContextMenu("Fix Text Position")]
	void FixTextPositionEditor()
	{
		FixPosition(transform, GetComponent<MeshFilter>(), GetComponent<tk2dTextMesh>().anchor);
	}

	void FixTextPosition()
	{
		FixPosition(Transform, MeshFilter, _textMesh.anchor);
	}

	/// <summary>
	/// Does nothing unless FixAnchor is set. On an inactive object the fix waits for OnEnable,
	/// which fixes only the main mesh.
	/// </summary>
	void FixPosition(Transform tfm, MeshFilter meshFilter, TextAnchor anchor,bool apply=true)
	{
		if (!FixAnchor)
			return;
		if (!apply) return;
		if (gameObject.activeInHierarchy)
			StartCoroutine(FixPositionCo(tfm, meshFilter, anchor));
        else
            _fixPositionOnEnable = true;
	}

    void OnEnable()
    {
        if (_fixPositionOnEnable)
        {
            FixTextPosition();
            _fixPositionOnEnable = false;
        }
    }

	/// <summary>
	/// Waits to the end of the frame, then moves every vertex so the anchor point of the mesh
	/// bounds lands on the local origin.
	/// </summary>
	IEnumerator FixPositionCo(Transform tfm, MeshFilter meshFilter, TextAnchor anchor)
	{
		yield return new WaitForEndOfFrame();
		var bounds = meshFilter.sharedMesh.bounds;
		Vector3 anchorPos = Vector3.zero;
		switch (anchor)
		{
			case TextAnchor.UpperLeft:
				anchorPos = new Vector3(bounds.min.x, bounds.max.y, 0);
				break;
			case TextAnchor.UpperCenter:
				anchorPos = new Vector3(bounds.center.x, bounds.max.y, 0);
				break;
			case TextAnchor.UpperRight:
				anchorPos = new Vector3(bounds.max.x, bounds.max.y, 0);
				break;
			case TextAnchor.MiddleLeft:
				anchorPos = new Vector3(bounds.min.x, bounds.center.y, 0);
				break;
			case TextAnchor.MiddleCenter:
				anchorPos = new Vector3(bounds.center.x, bounds.center.y, 0);
				break;
			case TextAnchor.MiddleRight:
				anchorPos = new Vector3(bounds.max.x, bounds.center.y, 0);
				break;
			case TextAnchor.LowerLeft:
				anchorPos = new Vector3(bounds.min.x, bounds.min.y, 0);
				break;
			case TextAnchor.LowerCenter:
				anchorPos = new Vector3(bounds.center.x, bounds.min.y, 0);
				break;
			case TextAnchor.LowerRight:
				anchorPos = new Vector3(bounds.max.x, bounds.min.y, 0);
				break;
		}
		// The local origin minus the anchor point: bounds with x from -1 to 3 and y centred at 0.5
		// under MiddleRight give a shift of (-3, -0.5). An anchor outside the nine cases leaves
		// the anchor point at zero.
		Vector3 diff = tfm.InverseTransformPoint(tfm.position) - anchorPos;
		diff.z = 0;
		Vector3[] vertices = meshFilter.sharedMesh.vertices;
		for (int i = 0; i < vertices.Length; i++) {
			vertices[i] += diff;
		}
		meshFilter.sharedMesh.vertices = vertices;
		meshFilter.sharedMesh.RecalculateBounds();
	}

	public void HandleOutline(string text, tk2dFontData outlineFontdata = null)
	{
		if (HasOutline)
		{
			if (_outlineTextMesh == null)
			{
				// An existing "outline" child, such as one saved in the prefab, is reused instead
				// of being created.
				var transform = base.transform.FindChild("outline");
				if (transform == null)
				{
					var go = new GameObject("outline");
					transform = go.transform;
					OutlineTransform = transform;
					transform.parent = base.transform;
					// Applied only when the child is created, so the z offsets do not stack: the
					// parent moves 0.01 along -z and the child sits 0.01 along +z from it.
					base.transform.localPosition += Vector3.forward * (-0.01f);
					transform.localPosition = Vector3.forward * (0.01f);
					transform.localScale = Vector3.one;
					transform.localRotation = Quaternion.identity;
					go.layer = gameObject.layer;
					_outlineTextMesh = go.AddComponent<tk2dTextMesh>();
					// Taken once the text mesh has added its MeshFilter, for the outline's FixPosition.
					OutlineMeshFilter = transform.GetComponent<MeshFilter>();
				}
				else
				{
					OutlineMeshFilter = transform.GetComponent<MeshFilter>();
					OutlineTransform = transform;
					_outlineTextMesh = transform.GetComponent<tk2dTextMesh>();
				}
			}
			// An explicitly passed font takes precedence over the manager's; the remaining
			// settings copy the main mesh so both meshes match.
			_outlineTextMesh.font = outlineFontdata ?? LocalizationManager.Instance.OutlineFontData;
			_outlineTextMesh.LineSpacing = _textMesh.LineSpacing;
			_outlineTextMesh.maxChars = _textMesh.maxChars;
			_outlineTextMesh.scale = _textMesh.scale;
			_outlineTextMesh.color = OutlineColor;
			_outlineTextMesh.anchor = _textMesh.anchor;
			_outlineTextMesh.text = text;
			_outlineTextMesh.Commit();
			FixPosition(OutlineTransform, OutlineMeshFilter, _outlineTextMesh.anchor);
		}
		else
		{
			// Without HasOutline, an existing outline child is hidden, not removed.
			if (transform.FindChild("outline"))
				transform.FindChild("outline").gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Like OnLanguageChanged, but it only replaces the text; font, spacing and scale are left as
	/// they are.
	/// </summary>
	void UpdateText()
	{
		if (_textMesh == null)
			Awake();
		_textMesh.text = Parameters != null ? LocalizationManager.Instance.GetText(TextName, Parameters) : LocalizationManager.Instance.GetText(TextName);
		_textMesh.Commit();
		FixPosition(Transform, MeshFilter, _textMesh.anchor);
		HandleOutline(_textMesh.text);
	}

    public void OnDestroy()
    {
        LocalizationManager.Instance.LanguageChanged -= OnLangChanged;
    }

}

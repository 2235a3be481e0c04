using UnityEngine;

public class TextSettingLocalizer : Localizer
{
	private Vector3 _scale;

	protected override void Awake()
	{
		base.Awake();
		// The mesh's own scale, which each language's font scale multiplies.
		_scale = _textMesh.scale;
	}

	protected override void Start()
	{
		if (_textMesh == null)
			_textMesh = GetComponent<tk2dTextMesh>();
		OnLanguageChanged();
	}
    void Update()
    {
    }

	public override void OnLanguageChanged()
	{
		_textMesh.font = LocalizationManager.Instance.FontData;
		_textMesh.Spacing = LocalizationManager.Instance.Spacing;
		// Multiplies the mesh's own scale, not the current one, so repeated changes do not compound.
		_textMesh.scale = _scale * LocalizationManager.Instance.FontScale;
		_textMesh.LineSpacing = LineSpacing;
		_textMesh.Commit();
		// The text is not re-fetched here. Only the font settings and the outline are refreshed.
		HandleOutline(_textMesh.text);
	}
}

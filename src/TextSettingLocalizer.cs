using UnityEngine;

public class TextSettingLocalizer : Localizer
{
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
		// Multiplies the existing scale, so every language change compounds it. For example, 1.2
		// applied twice gives 1.44.
		_textMesh.scale *= LocalizationManager.Instance.FontScale;
		_textMesh.LineSpacing = LineSpacing;
		_textMesh.Commit();
		// The text is not re-fetched here. Only the font settings and the outline are refreshed.
		HandleOutline(_textMesh.text);
	}
}

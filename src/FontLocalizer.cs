/*
 * Swaps a text mesh's font and uniform scale for each language from an inspector list, leaving its
 * text untouched. The language is read from GameDesignSettings rather than LocalizationManager.
 * The base class's event subscription still routes each language change here through the virtual
 * override.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FontLocalizer : Localizer
{
	public LanguageFontDataRelation[] LanguageFontDataRelations;

	private Dictionary<Language, LanguageFontDataRelation> _languageFontDataTable = new Dictionary<Language, LanguageFontDataRelation>();

	protected override void Awake()
	{
		// Built before base.Awake subscribes to language changes; ToDictionary throws if two
		// entries share a Language.
		_languageFontDataTable = LanguageFontDataRelations.ToDictionary(relation => relation.Language, relation => relation);
		base.Awake();
	}

	protected override void Start()
	{
		if (_textMesh == null)
			_textMesh = GetComponent<tk2dTextMesh>();
		OnLanguageChanged();
	}

	public override void OnLanguageChanged()
	{
        if (!_languageFontDataTable.ContainsKey(GameDesignSettings.Instance.Language))
            return;
		_textMesh.transform.localScale = Vector3.one * _languageFontDataTable[GameDesignSettings.Instance.Language].Scale;
		_textMesh.font = _languageFontDataTable[GameDesignSettings.Instance.Language].FontData;
		_textMesh.Commit();
	}

	[System.Serializable]
	public class LanguageFontDataRelation
	{
		public Language Language;
		public tk2dFontData FontData;
		public float Scale = 1f;
	}
}

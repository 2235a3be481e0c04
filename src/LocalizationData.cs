/*
 * Holds one language's strings and display settings as an asset, with a name-to-text lookup built
 * lazily from the serialized list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LocalizationData : ScriptableObject
{
	public Language Language;
	public string FontData;
	public float Scale = 1f;
	public string OutlineFonData;
	public float Spacing;
	public LanguageDirection Direction;
	public List<LocalizationText> LocalizationTexts;
	public Dictionary<string, string> _localizationTextsTable;
	public GameLocale LanguageLocale
	{
		get { return Language == Language.Fa ? GameLocale.Persian : GameLocale.Foreign; }
	}
	public Dictionary<string, string> LocalizationTextsTable
	{
		get
		{
			// Unity does not serialize Dictionary fields, so after loading the table starts null
			// and the first read builds it.
			if (_localizationTextsTable == null)
				PopulateTable();
			return _localizationTextsTable;
		}
		set { _localizationTextsTable = value; }
	}

	public Dictionary<string, string> PopulateTable()
	{

		LocalizationTextsTable = new Dictionary<string, string>();
		foreach (var localizationText in LocalizationTexts)
		{
			// On duplicate names the first entry wins.
			if (!LocalizationTextsTable.ContainsKey(localizationText.Name))
				LocalizationTextsTable.Add(localizationText.Name, localizationText.Text);
		}
		return LocalizationTextsTable;
	}
}

/*
 * Loads per-language LocalizationData assets and their tk2d fonts from Resources, tracks the
 * current language, and serves strings prepared for display. Init sets the folder and loads every
 * asset there. ChangeLanguage then picks one language, loading it singly if Init found none,
 * copies its font, spacing and scale into public fields, and raises LanguageChanged so components
 * restyle. CurrentLanguageData is set only by ChangeLanguage, so Locale, LocalizationTextsTable
 * and GetText need a successful call first.
 */
using System;
using System.Collections.Generic;
using NBidi;
using UnityEngine;

[Serializable]
public class LocalizationManager
{
    public static LocalizationManager Instance;
    public event Action LanguageChanged;

    public void OnLanguageChanged()
    {
        var handler = LanguageChanged;
        if (handler != null) handler();
    }

    public tk2dFontData FontData;

    public tk2dFontData OutlineFontData;

    public LocalizationData CurrentLanguageData;

    public Language Language = Language.Fa;

    public float Spacing;

    public GameLocale Locale { get { return CurrentLanguageData.LanguageLocale; } }

    Dictionary<Language, LocalizationData> localizationDataTable = new Dictionary<Language, LocalizationData>();
    
    private Dictionary<Language, tk2dFontData> _fontDataTable = new Dictionary<Language, tk2dFontData>();
    private Dictionary<Language, tk2dFontData> _outlineFontDataTable = new Dictionary<Language, tk2dFontData>();

    private string _localizationDataPath = string.Empty;

	public Dictionary<string, string> LocalizationTextsTable
	{
		get { return CurrentLanguageData.LocalizationTextsTable; }
	} 

	public float FontScale { get; set; }

	/// <summary>
	/// Resources.Load paths are relative to a Resources folder. For example, "Assets/Resources/Loc"
	/// becomes "Loc", the slash after the folder trimmed, and "Assets/Resources" becomes "".
	/// </summary>
	public void Init(string resourcesPath)
	{
		// The font tables are reset, but the language data table is kept until LoadData finds
		// assets.
		_fontDataTable = new Dictionary<Language, tk2dFontData>();
		_outlineFontDataTable = new Dictionary<Language, tk2dFontData>();
        if (resourcesPath.Contains("Resources"))
            resourcesPath = resourcesPath.Substring(resourcesPath.IndexOf("Resources") + "Resources".Length).TrimStart('/');
	    _localizationDataPath = resourcesPath;
        LoadData();
	}

	private void LoadData()
	{
        var data = Resources.LoadAll(_localizationDataPath, typeof(LocalizationData));
        // When no assets are found, every table stays as it was.
        if (data.Length == 0)
            return;
		localizationDataTable = new Dictionary<Language, LocalizationData>();
		foreach (LocalizationData languageData in data)
		{
			// Fonts are prefabs under <path>/Font/, named by the asset's FontData; a missing
			// prefab just leaves no entry for that language.
			var fontPrefab = Resources.Load(_localizationDataPath + "/Font/" + languageData.FontData) as GameObject;
			if (fontPrefab != null)
				_fontDataTable[languageData.Language] = (fontPrefab.GetComponent<tk2dFontData>());
		    // An outline font is looked up only when one is named.
		    if (!string.IsNullOrEmpty(languageData.OutlineFonData))
		    {
		        fontPrefab = Resources.Load(_localizationDataPath + "/Font/" + languageData.OutlineFonData) as GameObject;
		        if (fontPrefab != null)
		            _outlineFontDataTable[languageData.Language] = (fontPrefab.GetComponent<tk2dFontData>());
		    }
			localizationDataTable[languageData.Language] = languageData;
			languageData.PopulateTable();
		}
	}

	private void LoadData(Language language)
	{
		// This single-language load expects the asset to be named after the enum value and its
		// fonts to sit in a per-language subfolder, e.g. <path>/Font/Fa/<name>.
		var languageData = Resources.Load(_localizationDataPath + "/" + language, typeof(LocalizationData)) as LocalizationData;
        if (languageData == null)
            return;
		var fontPrefab = Resources.Load(_localizationDataPath + "/Font/" + languageData.Language + "/" + languageData.FontData) as GameObject;
        if (fontPrefab != null)
		    _fontDataTable[languageData.Language] = (fontPrefab.GetComponent<tk2dFontData>());
		fontPrefab = Resources.Load(_localizationDataPath + "/Font/" + languageData.Language + "/" + languageData.OutlineFonData) as GameObject;
        if (fontPrefab != null)
		    _outlineFontDataTable[languageData.Language] = (fontPrefab.GetComponent<tk2dFontData>());
		localizationDataTable[languageData.Language] = languageData;
		languageData.PopulateTable();
	}

	public void ChangeLanguage(Language lang)
	{
        if (!localizationDataTable.ContainsKey(lang))
        {
            LoadData(lang);
        }
		// An unknown language leaves everything unchanged and raises no event.
		if (!localizationDataTable.ContainsKey(lang))
			return;
		Language = lang;
		CurrentLanguageData = localizationDataTable[lang];
		// Throws KeyNotFoundException if the language's font prefab was not found.
		FontData = GetFontData(lang);
        // If the new language has no outline font, the previous OutlineFontData stays.
        if (_outlineFontDataTable.ContainsKey(lang))
            OutlineFontData = _outlineFontDataTable[lang];
		Spacing = CurrentLanguageData.Spacing;
	    FontScale = CurrentLanguageData.Scale;
		OnLanguageChanged();
		Resources.UnloadUnusedAssets();
	}

	private tk2dFontData GetFontData(Language lang)
	{
		return _fontDataTable[lang];
	}

	public string GetText(string name, params object[] parameters)
	{
		// A missing name yields "...". Parameters are formatted in before NBidi reorders the
		// string into visual order, and for Fa the digits are swapped after that.
		var value = LocalizationTextsTable.ContainsKey(name) ? LocalizationTextsTable[name] : "...";
		if(Language == Language.Fa)
			return SubtituteNumbers(NBidi.NBidi.LogicalToVisual(parameters.Length > 0 ? string.Format(value, parameters) : value));
		return NBidi.NBidi.LogicalToVisual(parameters.Length > 0 ? string.Format(value, parameters) : value);
	}

    public string GetLocalizedString(string str)
    {
        if (Language == Language.Fa)
            return SubtituteNumbers(NBidi.NBidi.LogicalToVisual(str));
        return NBidi.NBidi.LogicalToVisual(str);
    }


	/// <summary>
	/// Same lookup and fallback, but with no formatting, reordering or digit swap.
	/// </summary>
	public string GetTextWithoutNbidi(string name)
	{
		return LocalizationTextsTable.ContainsKey(name) ? LocalizationTextsTable[name] : "...";
	}

	/// <summary>
	/// Throws KeyNotFoundException if the language has no font, no outline font or no loaded data.
	/// </summary>
	public void GetLangSetting(Language language, out tk2dFontData fontdata, out tk2dFontData outlineFontdata, out float spacing)
	{
		fontdata = GetFontData(language);
		outlineFontdata = _outlineFontDataTable[language];
		spacing = localizationDataTable[language].Spacing;
	}

	/// <summary>
	/// Adds 1584 to each digit's character code, so 12 becomes the characters coded 1633 and 1634.
	/// </summary>
	private string NumberInArabicForm(int number)
	{
		var result=new System.Text.StringBuilder();
		var text = number.ToString();
		foreach (char digit in text)
		{
			var digitCode = Convert.ToUInt16(digit);
			digitCode += 1584;
			result.Append(Convert.ToChar(digitCode));
		}
		return result.ToString();
	}

	private char NumberInArabicForm(char number)
	{
		var digitCode = Convert.ToUInt16(number);
		digitCode += 1584;
		return Convert.ToChar(digitCode);
	}

	/// <summary>
	/// Only '0' to '9' change, by the same offset: "x5" becomes 'x' followed by the character coded
	/// 1637.
	/// </summary>
	private string SubtituteNumbers(string str)
	{
		var sb=new System.Text.StringBuilder();
		foreach (char digit in str)
		{
			char replace = digit;
			if (digit >= '0' && digit <= '9')
				replace = NumberInArabicForm(digit);
			sb.Append(replace);
		}
		return sb.ToString();
	}
}

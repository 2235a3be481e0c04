using UnityEngine;

/// <summary>
/// Where the localization data lives: ResourcesPath is handed to LocalizationManager.Init;
/// ExcelPath is not read.
/// </summary>
public class LocalizationConfig : ScriptableObject
{
	public string ExcelPath;
	public string ResourcesPath;
}

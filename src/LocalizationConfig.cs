using UnityEngine;

/// <summary>
/// Holds two configured paths. Neither is read in the code shown.
/// </summary>
public class LocalizationConfig : ScriptableObject
{
	public string ExcelPath;
	public string ResourcesPath;
}

/*
 * A serializable name-and-text pair, and an asset that holds a list of text ids.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LocalizationText
{
	public string Name;
	public string Text;
}


public class LocalizationTextIds : ScriptableObject
{
	public List<string> TextIds = new List<string>();
}

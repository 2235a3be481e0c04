/*
 * Holds one AchievementDefinition as a ScriptableObject so it can live as a Unity asset.
 */
using UnityEngine;

public class AchievementDefinitionAsset : ScriptableObject
{
	public AchievementDefinition Definition;
}

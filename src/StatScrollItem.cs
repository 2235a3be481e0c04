/*
 * A stats list row that fills its title and value from the StatsMenu description at its own list
 * index.
 */
using UnityEngine;

public class StatScrollItem : ScrollItem
{
    public tk2dTextMesh TitleText;
    public tk2dTextMesh StateText;

    public override void Init(int itemIndex)
    {
        base.Init(itemIndex);
        // ScrollArea passes each item's list position, so rows follow the order of
        // GameStatDescriptions.
        GameStatDescription gameStatDescription = StatsMenu.Instance.GameStatDescriptions[itemIndex];

        Utility.SetText(TitleText, LocalizationManager.Instance.GetText(gameStatDescription.Title), false);
        // The stat's value string is fetched first and then localized.
        Utility.SetText(StateText, LocalizationManager.Instance.GetLocalizedString(StatsMenu.Instance.GetStatValueString(gameStatDescription.StatType)), false);
    }
}

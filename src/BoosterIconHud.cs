/*
 * Rebuilds a centered row of booster icons, one sprite for each booster the player owns. Init
 * clears the previous icons and filters the three sprite names by the player's coin, distance and
 * health booster flags. It then clones IconSample for each remaining name and lays the clones out
 * from left to right.
 */
using System;
using System.Linq;
using UnityEngine;

public class BoosterIconHud : SingletonMono<BoosterIconHud>
{
    public tk2dSprite IconSample;
    public string CoinName;
    public string RecordName;
    public string HealthName;

    public float IconWidth = 1.09f;
    public float IconOffset = 0.1f;

    private void Awake()
    {
        Instance = this;
    }

    public void Init()
    {
        var tran = transform;

        if (tran.childCount > 0)
        {
            for (var i = 0; i < tran.childCount; i++)
            {
                // Destroy is deferred to the end of the frame, so childCount stays fixed while
                // this loop runs.
                Destroy(tran.GetChild(i).gameObject);
            }
        }

        var names = new string[]
            {
                CoinName,
                RecordName,
                HealthName
            };

        var list = new bool[]
        {
            Player.Instance.BoosterItemCoin,
            Player.Instance.BoosterItemDistance,
            Player.Instance.BoosterItemHealth
        };

        var count = list.Count(s => s);

        names = list
            .Select((s, i) => new
            {
                S = s,
                I = i
            })
            .Where(s => s.S)
            .Select(s => names[s.I])
            .ToArray();

        // With 3 icons, width 1.09 and offset 0.1, the row is 3.47 wide and the icons sit at
        // -1.19, 0 and 1.19.
        var rowWidth = count * (IconOffset + IconWidth) - IconOffset;

        var x = -rowWidth * 0.5f + IconWidth * 0.5f;

        for (var i = 0; i < count; i++)
        {
            var icon = Instantiate(IconSample, Vector3.zero, Quaternion.identity);
            icon.SetSprite(names[i]);
            var newTran = icon.transform;
            newTran.parent = tran;
            newTran.localPosition = Vector3.right * x;
            icon.gameObject.SetActive(true);
            x += IconOffset + IconWidth;
        }
    }
}

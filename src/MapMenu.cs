using UnityEngine;

/// <summary>
/// Map page of the social menu: one point per map point of the design settings. Points the player
/// has reached (up to LastMapPoint) show their icon; the others show their distance label.
/// </summary>
public class MapMenu : MonoBehaviour
{
    public GameObject MapRoot;

    /// <summary>
    /// Point i shows map point i; points past the last map point are hidden.
    /// </summary>
    public PointInfo[] Points;

    public void ShowHideMap(bool show)
    {
        MapRoot.SetActive(show);

        if (!show)
        {
            return;
        }

        GameDesignSettings.MapPointDefinition[] mapPoints = GameDesignSettings.Instance.MapPoints;
        for (int i = 0; i < Points.Length; i++)
        {
            PointInfo point = Points[i];
            bool onMap = i < mapPoints.Length;
            point.gameObject.SetActive(onMap);

            if (!onMap)
            {
                continue;
            }

            bool reached = i <= Game.StatsData.LastMapPoint;
            point.Index = i;
            point.PointIcon.gameObject.SetActive(reached);
            point.InfoRoot.SetActive(!reached);
            Utility.SetText(point.DistanceText, mapPoints[i].Distance, true);
        }
    }
}

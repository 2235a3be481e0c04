/*
 * Draws an energy gauge as a ring split by divider lines, plus a radial bar. The two-argument Init
 * collects the child lines and must run before the other calls. SetEnergySize places the lines for
 * a capacity, and SetAvailableEnergy fills the bar to the share of energy available.
 */
using UnityEngine;

public class EnergyGUI : MonoBehaviour
{
    private int _energySize = 7;
    private int _energyCount = 1;

    public Transform LinesRoot;
    public ShaderProgressBar RadialProgressBar;

    Transform[] _lines;

    public void Init(int size, int count)
    {
        _energySize = size;
        _energyCount = count;
        _lines = new Transform[LinesRoot.childCount];
        for (int i = 0; i < LinesRoot.childCount; i++)
        {
            _lines[i] = LinesRoot.GetChild(i);
        }
        SetEnergySize(_energySize);
        SetAvailableEnergy(_energyCount);
    }

    /// <summary>
    /// Reapplies the stored size and count, and expects the two-argument Init to have filled _lines
    /// first.
    /// </summary>
    public void Init()
    {
        SetEnergySize(_energySize);
        SetAvailableEnergy(_energyCount);
    }

    public void SetEnergySize(int size)
    {
        _energySize = size;

        float degree = 360f / size;
        for (int i = 1; i < _lines.Length; i++)
        {
            if (i < size)
            {
                _lines[i].localRotation = Quaternion.Euler(0, 0, 360 - i * degree);
            }
            else
            {
                _lines[i].localRotation = Quaternion.identity;
            }
        }
    }

    public void SetAvailableEnergy(int energyCount)
    {
        _energyCount = energyCount;
        
        // For example, 3 of 7 gives about 0.43.
        float percent = (float) energyCount / _energySize;
        RadialProgressBar.Progress = percent;
    }

}

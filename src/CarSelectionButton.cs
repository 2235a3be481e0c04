/*
 * Carousel entry for one car type that holds its icon and type index and shows a highlight while
 * Selected is true.
 */
using System;
using UnityEngine;

public class CarSelectionButton : MonoBehaviour
{
    public GameObject SelectionHighlightObject;
    private bool _selected;

    public tk2dSprite CarIconSprite;
    public Action<int> CarSelected;
    public int CarType;

    /// <summary>
    /// Setting Selected only toggles the highlight object.
    /// </summary>
    public bool Selected
    {
        get { return _selected; }
        set
        {
            _selected = value;
            SelectionHighlightObject.SetActive(_selected);
        }
    }

    private void OnCarSelected(int carType)
    {
        if (CarSelected != null)
        {
            CarSelected(carType);
        }
    }

    public void OnClick()
    {
    }
}

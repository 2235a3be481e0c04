/*
 * Button for one booster type that shows an owned or not-owned look and raises Click with its type
 * only while it is not active.
 */
using System;
using UnityEngine;

public class BoosterItemPurchaseButton : MonoBehaviour
{
    public BoosterItem BoosterType;
    public event Action<BoosterItem> Click;
    private bool _active;

    public GameObject ActiveState;
    public GameObject DeactiveState;

    public tk2dTextMesh PriceText;

    /// <summary>
    /// Setting Active swaps which of the two state objects is visible; while Active is true,
    /// OnButtonPress returns early, so Click is no longer raised.
    /// </summary>
    public bool Active
    {
        get { return _active; }
        set
        {
            _active = value;
            ActiveState.SetActive(Active);
            DeactiveState.SetActive(!Active);
        }
    }


    public void OnButtonPress()
    {
        if (Active)
        {
            return;
        }

        OnClick(BoosterType);
    }

    protected virtual void OnClick(BoosterItem boosterItem)
    {
        Action<BoosterItem> handler = Click;
        if (handler != null) handler(boosterItem);
    }
}

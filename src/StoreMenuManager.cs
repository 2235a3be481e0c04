/*
 * Opens and closes the store UI around StoreMenu and EnergyShopMenu. ShowStoreMenu may refuse to
 * open, based on a GameManager check. CloseMenu hides both menus and then invokes MenuClose.
 * StoreMenu.CloseMenu calls back into OnStoreMenuClose.
 */
using System;
using UnityEngine;

public class StoreMenuManager : SingletonMono<StoreMenuManager>
{
    public GameObject UiRoot;
    public StoreMenu StoreMenu;
    public EnergyShopMenu EnergyShopMenu;
    public Camera ViewCamera;

    public Action MenuClose;

    private void Awake()
    {
        // Unlike StoreMenu, this assigns the instance every time, so the last one to wake wins.
        SingletonMono<StoreMenuManager>.Instance = this;
    }

    public void ShowStoreMenu(StoreMenu.Page page)
    {
        // When this check returns true, nothing is shown.
        if (GameManager.IsLuckyPatcherInstalled(true))
        {
            return;
        }
        // The music scroll area is given this camera before the page is built.
        StoreMenu.MusicScrollArea.ViewCamera = ViewCamera;
        UiRoot.SetActive(true);
        StoreMenu.ShowStorePage(page);
    }

    public void ShowEnergyShopMenu()
    {
        EnergyShopMenu.Show();
    }

    void CloseMenu()
    {
        UiRoot.SetActive(false);
        StoreMenu.CloseMenu();
        EnergyShopMenu.Hide();

        if (MenuClose != null)
        {
            MenuClose();
        }
    }

    /// <summary>
    /// Only deactivates the root; unlike CloseMenu, it does not invoke MenuClose.
    /// </summary>
    public void OnStoreMenuClose()
    {
        UiRoot.SetActive(false);
    }
}

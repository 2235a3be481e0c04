using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the screens made of sub-menus. Each sub-menu is a child GameObject of the menu, named
/// exactly like the subclass's SubMenu value (e.g. "Hub"), and OpenMenu takes that name. Only one
/// sub-menu shows at a time; the ones left behind form the history that BackToPrevious walks.
/// </summary>
public class Menu : MonoBehaviour
{
    public static Menu Instance { get; set; }

    /// <summary>
    /// The child GameObjects keyed by their names, filled by Start or by the first OpenMenu.
    /// </summary>
    public Dictionary<string, GameObject> MenuTable = new Dictionary<string, GameObject>();

    private readonly Stack<string> _history = new Stack<string>();

    public string CurrentMenu { get; private set; }
    public string PreviousMenu { get; private set; }

    public virtual void Start()
    {
        RegisterSubMenus();
    }

    /// <summary>
    /// Rebuilt on every call, so calling Start again (as GarageMenu does on its first show) keeps
    /// one entry per child.
    /// </summary>
    private void RegisterSubMenus()
    {
        MenuTable.Clear();
        foreach (Transform child in transform)
        {
            MenuTable[child.name] = child.gameObject;
        }
    }

    /// <summary>
    /// PreviousMenu and CurrentMenu are updated before any hook runs. Reopening the current menu
    /// runs the hooks again but adds nothing to the history and does not hide it.
    /// </summary>
    public void OpenMenu(string menuName)
    {
        // A menu opened before its Start ran (e.g. right after its root was activated) registers
        // its sub-menus here.
        if (MenuTable.Count == 0)
        {
            RegisterSubMenus();
        }

        if (!string.IsNullOrEmpty(CurrentMenu) && CurrentMenu != menuName)
        {
            _history.Push(CurrentMenu);
        }

        PreviousMenu = CurrentMenu;
        CurrentMenu = menuName;

        ChangeMenu();
    }

    /// <summary>
    /// Goes back to the menu opened before the current one; with no history left the menu is
    /// exited.
    /// </summary>
    public virtual void BackToPrevious()
    {
        if (_history.Count == 0)
        {
            OnExit();
            return;
        }

        PreviousMenu = CurrentMenu;
        CurrentMenu = _history.Pop();

        ChangeMenu();
    }

    public void ClearHistory()
    {
        _history.Clear();
    }

    /// <summary>
    /// OnMenuToChange runs first, then the previous menu is hidden and the current one shown,
    /// then OnMenuChanged.
    /// </summary>
    private void ChangeMenu()
    {
        OnMenuToChange();

        if (PreviousMenu != CurrentMenu)
        {
            OpenCloseMenu(PreviousMenu, false);
        }
        OpenCloseMenu(CurrentMenu, true);

        OnMenuChanged();
    }

    /// <summary>
    /// A null, empty or unknown name is ignored.
    /// </summary>
    public virtual void OpenCloseMenu(string menu, bool open)
    {
        if (string.IsNullOrEmpty(menu) || !MenuTable.ContainsKey(menu))
        {
            return;
        }

        MenuTable[menu].SetActive(open);
    }

    public virtual void OnMenuToChange()
    {
    }

    public virtual void OnMenuChanged()
    {
    }

    /// <summary>
    /// A visit starts clean: the sub-menu left open by the last visit is closed and the history
    /// is cleared.
    /// </summary>
    public virtual void OnEnter()
    {
        Leave();
    }

    public virtual void OnExit()
    {
        Leave();
    }

    private void Leave()
    {
        OpenCloseMenu(CurrentMenu, false);
        PreviousMenu = null;
        CurrentMenu = null;
        ClearHistory();
    }
}

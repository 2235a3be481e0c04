/*
 * Routes the info menu's buttons to submenus by their enum names, shows the credits when the
 * Credit submenu opens, and returns to the main menu on exit.
 */
using UnityEngine;

public class InfoMenu : Menu
{
    public enum SubMenu
    {
        Hub,
        OtherGames,
        About,
        Credit,
    }


    public CreditMenu CreditMenu;

	public void Show () 
    {
        OpenMenu(SubMenu.Hub.ToString());
	}

    void OnCreditPressed()
    {
        OpenMenu(SubMenu.Credit.ToString());
    }

    void OnOtherGamesPressed()
    {
        OpenMenu(SubMenu.OtherGames.ToString());
    }

    public override void OnMenuChanged()
    {
        if (CurrentMenu == SubMenu.Credit.ToString())
        {
            CreditMenu.Show();
        }
    }

    public override void OnExit()
    {
        SingletonMono<MainMenu>.Instance.OnMainMenu();
    }
}

using UnityEngine;

/// <summary>
/// Profile page of the social menu: the front page shows the account of ServiceManager, the login
/// page signs in to an existing account with its user name and password.
/// </summary>
public class ProfileMenu : MonoBehaviour
{
    public enum PageName
    {
        Login,
        FrontPage
    }

    public GameObject LoginPage;
    public TextMeshField UserNameField;
    public TextMeshField PasswordField;
    public GameObject SignInFailedMessage;

    public GameObject FrontPage;
    public tk2dTextMesh NameText;
    public tk2dTextMesh AccountNumberText;

    private string _password;

    public void Show(PageName page)
    {
        LoginPage.SetActive(page == PageName.Login);
        FrontPage.SetActive(page == PageName.FrontPage);

        if (page == PageName.Login)
        {
            SignInFailedMessage.SetActive(false);
        }
        else
        {
            Utility.SetText(NameText, LocalizationManager.Instance.GetLocalizedString(SingletonMono<ServiceManager>.Instance.GetName()));
            Utility.SetText(AccountNumberText, Game.StatsData.AccountNumber, true);
        }
    }

    /// <summary>
    /// A sign-in still running when the page closes is no longer waited for.
    /// </summary>
    public void Close()
    {
        SingletonMono<ServiceManager>.Instance.AccountRestoreComplete -= OnAccountRestoreComplete;
        LoginPage.SetActive(false);
        FrontPage.SetActive(false);
    }

    private void OnLoginPagePressed()
    {
        Show(PageName.Login);
    }

    /// <summary>
    /// Both fields need input; the answer comes through ServiceManager.AccountRestoreComplete.
    /// </summary>
    private void OnSignInPressed()
    {
        if (!UserNameField.HasInput || !PasswordField.HasInput)
        {
            SignInFailedMessage.SetActive(true);
            return;
        }

        SignInFailedMessage.SetActive(false);
        _password = PasswordField.Text;

        SingletonMono<ServiceManager>.Instance.AccountRestoreComplete -= OnAccountRestoreComplete;
        SingletonMono<ServiceManager>.Instance.AccountRestoreComplete += OnAccountRestoreComplete;
        SingletonMono<ServiceManager>.Instance.RestoreAccount(UserNameField.Text, _password);
    }

    /// <summary>
    /// On success the found account becomes the player's account (number, name and the password
    /// typed) and is saved, then the front page shows it.
    /// </summary>
    private void OnAccountRestoreComplete(bool success)
    {
        SingletonMono<ServiceManager>.Instance.AccountRestoreComplete -= OnAccountRestoreComplete;

        if (!success)
        {
            SignInFailedMessage.SetActive(true);
            return;
        }

        var accountInfo = SingletonMono<ServiceManager>.Instance.RestoredAccountInfo;
        Game.StatsData.AccountNumber = accountInfo.AccountNumber;
        Game.StatsData.ProfileName = accountInfo.UserName;
        Game.StatsData.Password = _password;
        Game.SaveUtility.SaveToDisk(false);

        Show(PageName.FrontPage);
    }
}

/*
 * Scene singleton holding references to in-game cameras, HUD texts and buttons, item progress
 * bars, continue and pause menus, and tutorial UI. Other code reaches them through
 * SingletonMono<ReferenceManagerInGame>.Instance.
 */
using UnityEngine;

public class ReferenceManagerInGame : SingletonMono<ReferenceManagerInGame>
{
    /// <summary>
    /// PlayerHealthUI uses both cameras to map the player's world anchor onto the UI layer, so
    /// neither may be left unassigned while it runs.
    /// </summary>
    public Camera SceneCamera;
    public Camera UICamera;

    public GameObject RestartButton;
    public tk2dTextMesh CarRateText;

    public ProgressBar NitroProgressBar;
    public GameObject NitroButton;
	public Transform NitroTapPos;
	public Transform NitroSwipePos;
    public ProgressBar InvincibilityBar;
    public ProgressBar DistanceItemBar;
    public ProgressBar PoliceItemBar;
    public ProgressBar RollerItemBar;

    public tk2dTextMesh DistanceMeterText;
    public tk2dTextMesh CashMeterText;
    public ProgressBar PoliceLevelProgressBar;
    public tk2dTextMesh PoliceLevelTextMesh;

    public GameObject ContinueButton;
    public GameObject SkipWithVideoButton;

    public ScoreInfoGroup[] ContinueScoreInfos;
    public ProgressBar ContinueProgressBar;
    public tk2dTextMesh ContinuePriceText;
    public tk2dTextMesh NitroCountText;

    public GameObject CollisionHud;
    public GameObject OvertakeSprite;
    public tk2dSprite OvertakeSpriteIcon;

    public GameObject PauseMenu;
    public SettingMenu PauseSetting;
    public MissionScreen PauseMenuMissionScreen;

    public GameObject[] Hud;
    public GameObject PauseButton;

    public TutorialUIElements TutorialUIElements;

}

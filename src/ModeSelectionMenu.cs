/*
 * Menu for choosing single-player levels, endless mode or online competitive play. Level selection
 * shows pages of twelve buttons. Click handlers and the page count are set up once, on first
 * opening, and each page change relabels and restates the buttons from SP_Level. Local modes end
 * in OnGameModeSelected, which asks DesignSettings.NewGameStrarted and routes to the game, the
 * garage or the energy shop. Online play first passes a chain of energy, connection, version and
 * settings checks, then goes to matchmaking.
 */
#region

using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

#endregion

public class ModeSelectionMenu : Menu
{
    public enum SubMenu
    {
        MainHub,
        LevelSelection,
        Multiplayer,
    }

    /// <summary>
    /// Button i on page p stands for level index p * 12 + i.
    /// </summary>
    private const int LevelsPerPage = 12;
    private int _levelSelectionPageIndex;
    private int _pageCount;
    private bool _levelSelectionMenuInitialized;


    public List<LevelSelectionButton> LevelButtons;
    public tk2dSprite[] LevelPageIndicators;

    private void Awake()
    {
        // Setting Instance in Awake makes it available before other objects' Start methods run.
        Instance = this;
    }

    public override void OnEnter()
    {
        base.OnEnter();
        // Each entry to this menu opens on the MainHub sub-menu.
        OpenMenu(SubMenu.MainHub.ToString());
    }

    public override void OnMenuToChange()
    {
        base.OnMenuToChange();
    }

    public override void OnExit()
    {
        base.OnExit();
        MainMenu.Instance.OnMainMenu();
    }

    #region private

    private void InitLevelSelectionMenu()
    {
        // Copying the loop variable gives each lambda its own index; capturing i would not in
        // older C# compilers.
        for (int i = 0; i < LevelButtons.Count; i++)
        {
            int buttonIndex = i;
            LevelButtons[i].Button.OnClick += () => OnLevelSelected(buttonIndex);
        }
        // The page count rounds up, so 30 levels give 30 / 12 = 2.5, which becomes 3 pages.
        _pageCount = Mathf.CeilToInt(MainMenu.Instance.DesignSettings.SinglePlayerLevels.Length/(float) LevelsPerPage);
        _levelSelectionMenuInitialized = true;
    }

    private static LevelState GetLevelState(int lvlIndex)
    {
        // Indices at or below SP_Level are Completed, the next one is Open and the rest are
        // Locked. With SP_Level 4, levels 0–4 are completed, 5 is open and 6 onward are locked.
        return lvlIndex <= Game.StatsData.SP_Level ? LevelState.Completed : lvlIndex == Game.StatsData.SP_Level + 1 ? LevelState.Open : LevelState.Locked;
    }

    #endregion

    #region Level Selection events

    private void OnLevelPageChanged()
    {
        for (int i = 0; i < LevelButtons.Count; i++)
        {
            LevelSelectionButton levelButton = LevelButtons[i];
            int lvlIndex = _levelSelectionPageIndex*LevelsPerPage + i;
            LevelState lvlState = GetLevelState(lvlIndex);
            levelButton.State = lvlState;
            // Buttons past the last level are hidden. With 30 levels, page 2 covers indices 24–35,
            // so 30–35 are hidden.
            levelButton.gameObject.SetActive((lvlIndex < MainMenu.Instance.DesignSettings.SinglePlayerLevels.Length));
            // The label is 1-based, so index 0 shows as level 1.
            int lvlNumber = lvlIndex + 1;
            Utility.SetText(levelButton.LevelNumberText, lvlNumber);
        }
        
        for (int i = 0; i < LevelPageIndicators.Length; i++)
        {
           // Only the dot for the current page is filled.
           LevelPageIndicators[i].SetSprite(i == _levelSelectionPageIndex ? "dot_fill" : "dot_empty"); 
        }
    }

    private void OnLevelPageToNext()
    {
        _levelSelectionPageIndex++;
        // Paging is clamped to the last page and doesn't wrap.
        if (_levelSelectionPageIndex >= _pageCount)
        {
            _levelSelectionPageIndex = _pageCount - 1; 
        }
        OnLevelPageChanged();
    }

    private void OnLevelPageToPrevious()
    {
        _levelSelectionPageIndex--;
        if (_levelSelectionPageIndex < 0)
        {
            _levelSelectionPageIndex = 0;
        }
        OnLevelPageChanged();
    }

    private void OnLevelSelected(int levelButtonIndex)
    {
        // Uses the same page mapping as OnLevelPageChanged; clicks on locked levels are ignored.
        int lvlIndex = _levelSelectionPageIndex*LevelsPerPage + levelButtonIndex;
        bool levelUnlocked = GetLevelState(lvlIndex) != LevelState.Locked;

        if (levelUnlocked)
        {
            var designSettings = MainMenu.Instance.DesignSettings;
            // The level index is set first, then that level's chunk design becomes current and the
            // mode is set to SPLevel before the start is attempted.
            designSettings.CurrenSPLevelIndex = lvlIndex;
            designSettings.CurrentChunkDesign = designSettings.CurrentSPLevel.ChunkDesign;
            designSettings.GameMode = GameMode.SPLevel;

            OnGameModeSelected();
        }
    }

    #endregion

    private void OnGameModeSelected()
    {
        // A result not listed here falls through the switch with no action.
        switch (MainMenu.Instance.DesignSettings.NewGameStrarted())
        {
            case GameDesignSettings.StartingGameResult.Success:
                MainMenu.Instance.OnStartSelected();
                break;
            case GameDesignSettings.StartingGameResult.NeedRepair:
                MainMenu.Instance.OnGarageSelected();
                break;
            case GameDesignSettings.StartingGameResult.NoEnergy:
                MainMenu.Instance.OnEnergyShopSelected();
                break;
        }
    }

    private void OnLevelSelectionMenu()
    {
        // Initialization runs once; a second run would attach duplicate OnClick handlers to every
        // button.
        if (!_levelSelectionMenuInitialized) InitLevelSelectionMenu();
        OnLevelPageChanged();
        OpenMenu(SubMenu.LevelSelection.ToString());
    }

    public void OnEndlessModeSelected()
    {
        // Any multiplayer connection is closed before the endless single-player mode is set up.
        MultiplayerManager.Instance.Disconnect();
        MainMenu.Instance.DesignSettings.GameMode = GameMode.SPEndless;
        ChunkManager.SelectEndlessChunk();
        OnGameModeSelected();
    }

    public void OnNetModeSelected()
    {
        // The checks run in order and the first failure returns. Play needs at least 1 energy, an
        // internet connection, a finished version check, a GameVersion not below LastVersion, and
        // GlobalSettings loaded with NetGameOnline on. Failures after the energy check show a
        // toast.
        if(Game.StatsData.Energy<1)
        {
            MainMenu.Instance.OnEnergyShopSelected();
            return;
        }
        if(!InternetConnectionDetector.Instance.HasInternetConnection)
        {
            UnityAndroidExtras.instance.makeToast("عدم دسترسی به اینترنت", 10);
            return;
        }
        if(!ServiceManager.Instance.VersionChecked)
        {
            UnityAndroidExtras.instance.makeToast("در حال بررسی نسخه بازی", 10);
            return;
        }
        if(GameManager.GameVersion<Game.StatsData.LastVersion)
        {
            UnityAndroidExtras.instance.makeToast("بازی رو بروز رسانی کنید", 10);
            return;
        }
        if (!GlobalSettings.Loaded||!GlobalSettings.NetGameOnline)
        {
            UnityAndroidExtras.instance.makeToast("در حال حاضر انجام بازی آنلاین امکان پذیر نیست", 10);
            return;
        }
        // The net chunk design becomes current and matchmaking opens before the net game starts.
        MainMenu.Instance.DesignSettings.GameMode = GameMode.Competetive;
        GameDesignSettings.Instance.CurrentChunkDesign = GameDesignSettings.Instance.NetChunkDesign;
        MainMenu.Instance.OnMatchMakeSelected();
        MultiplayerManager.Instance.StartNetGame();
    }
}

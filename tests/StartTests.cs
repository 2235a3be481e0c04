using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The path of a new player from the start command: boot, main menu, a race, its end screen.</summary>
public class StartTests : GameTest
{
    [Fact]
    public void FirstRun_PlayRacesThroughTheTutorialToTheEndScreen_AndTheProfileKeepsTheRun()
    {
        Boot();
        var cashBefore = Game.StatsData.Cash;
        Click("PlayButton");
        WaitForRun();

        // The first run's tutorial stops at each prompt until that swipe is made; the car follows it.
        var prompts = ReferenceManagerInGame.Instance.TutorialUIElements;
        var tracks = new System.Collections.Generic.List<int>();
        var game = SingletonMono<Game>.Instance;
        Assert.True(EngineLoop.StepUntil(() =>
        {
            var swipe = prompts.LeftSwipe.activeInHierarchy ? "left" : prompts.RightSwipe.activeInHierarchy ? "right"
                      : prompts.UpSwipe.activeInHierarchy ? "up" : null;
            if (swipe != null)
            {
                Program.Swipe(swipe);
                EngineLoop.Step(15);
                tracks.Add(Player.Instance.CurrentTrack);
            }
            return game.GameOver;
        }, 9000), "the run never ended");
        Assert.Equal(new[] { 1, 2, 2 }, tracks);
        Assert.True(Player.Instance.Crashed);
        var coins = game.Coin;
        var record = game.Record;
        Assert.True(coins > 0, "no coin was picked up");

        // The end screen's popups (map points reached, rating) come before the score screen.
        Assert.True(EngineLoop.StepUntil(() =>
        {
            foreach (var popupButton in new[] { "MapPointOkButton", "RateLaterButton", "TelegramLaterButton", "OfferCloseButton" })
                if (Object.FindObjectsOfType<tk2dUIItem>().Any(i => i.name == popupButton)) Program.Click(popupButton);
            return Object.FindObjectsOfType<tk2dTextMesh>().Any(m => m.name == "CashText");
        }, 900), "no score screen");
        EngineLoop.Step(120);
        Assert.Equal(coins.ToString(), Text("CashText"));
        Assert.Equal(record.ToString(), Text("RecordText"));
        Assert.Empty(Errors());

        Restart();
        Assert.Equal(1, Game.StatsData.PlayCount);
        Assert.Equal(record, (int)Game.StatsData.BestRecord);
        Assert.True(Game.StatsData.Cash >= cashBefore + coins);
    }
}

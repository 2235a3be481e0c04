/*
 * Runs one in-game tutorial step per TutorialPoint: it hides the HUD, shows the matching hint and
 * text, and slows time along a curve while the player crosses the point's distance. A step ends on
 * a tap or on a swipe in the required direction. Ending clears the hint, restores normal time and
 * saves that the tutorial was seen. TutorialRunning stays true after a step ends; only a point of
 * type End clears it and fades the HUD back in.
 */
using System;
using UnityEngine;

public class TutorialManager : SingletonMono<TutorialManager>
{
    private TutorialPoint _tutorialPoint;
    private float _startZ;
    private float _endZ;
    private Action _tutorialEndAction;
    public AnimationCurve SlowMotionCurve;
    private bool _detectTap;

    private TutorialUIElements UI
    {
        get { return SingletonMono<ReferenceManagerInGame>.Instance.TutorialUIElements; }
    }

    public void StartTutorial(TutorialPoint tutorialPoint)
    {
        // A null point is ignored, and an End point finishes the tutorial instead of starting a
        // step.
        if (tutorialPoint == null)
        {
            return;
        }

        _tutorialPoint = tutorialPoint;
        if (_tutorialPoint.TutorialType == TutorialType.End)
        {
            FinishTutorial();
            return;
        }

        SingletonMono<Game>.Instance.TutorialRunning = true;
        // The slow-motion window starts at the near z edge of the point's collider, so
        // TutorialPoint.Init must already have found that collider.
        _startZ = tutorialPoint.Collider.bounds.min.z;
        _endZ = _startZ + _tutorialPoint.TutorialDistance;

        if (_tutorialPoint.TutorialType == TutorialType.SwipRight || _tutorialPoint.TutorialType == TutorialType.SwipeLeft || _tutorialPoint.TutorialType == TutorialType.SwipeUp)
        {
            SwipeActionRegister();
        }

        if (tutorialPoint.TutorialType == TutorialType.Tap)
        {
            _detectTap = true;
        }

        foreach (var hudObject in SingletonMono<ReferenceManagerInGame>.Instance.Hud)
        {
            hudObject.SetActive(false);
        }

        ShowTutorialUI();
    }

    private static void FinishTutorial()
    {
        SingletonMono<Game>.Instance.TutorialRunning = false;
        Time.timeScale = 1;
        foreach (var hudObject in SingletonMono<ReferenceManagerInGame>.Instance.Hud)
        {
            Utility.FadeGUIElements(hudObject, false, 0.5f, 0);
        }
    }

    private void ShowTutorialUI()
    {
        HideTutorialUI();
        switch (_tutorialPoint.TutorialType)
        {
            case TutorialType.SwipeLeft:
                // Left and right hints show a tap image when tap control is on and a swipe image
                // otherwise; up always shows a swipe.
                if(Game.StatsData.TapControl)
                    UI.LeftTap.SetActive(true);
                else UI.LeftSwipe.SetActive(true);
                break;
            case TutorialType.SwipRight:
                if (Game.StatsData.TapControl)
                    UI.RightTap.SetActive(true);
                else UI.RightSwipe.SetActive(true);
                break;
            case TutorialType.SwipeUp:
                UI.UpSwipe.SetActive(true);
                break;
            case TutorialType.Tap:
                UI.Tap.SetActive(true);
                break;
        }

        Utility.SetText(UI.Text, LocalizationManager.Instance.GetText(_tutorialPoint.Text), false);
        UI.Text.gameObject.SetActive(true);
    }

    private void HideTutorialUI()
    {
        UI.LeftSwipe.SetActive(false);
        UI.RightSwipe.SetActive(false);
        UI.UpSwipe.SetActive(false);

        UI.LeftTap.SetActive(false);
        UI.RightTap.SetActive(false);
        UI.Tap.SetActive(false);

        UI.Text.gameObject.SetActive(false);
    }

    private void Update()
    {
        if (!SingletonMono<Game>.Instance.TutorialRunning)
        {
            return;
        }

        // The time scale follows the curve across the window and is clamped at both ends. Example:
        // start z 100, distance 20 and the player at z 110 give 0.5 on the curve. After a step
        // ends the point is null and time stays at 1.
        if (_tutorialPoint != null)
            Time.timeScale = SlowMotionCurve.Evaluate(Mathf.InverseLerp(_startZ, _endZ, Player.Instance.Position.z));


        if (_detectTap && Input.GetMouseButtonUp(0))
        {
            OnTap();
        }
    }

    private void OnTap()
    {
        _detectTap = false;
        EndTutorial();
        
    }

    void EndTutorial()
    {
        _tutorialPoint = null;
        Time.timeScale = 1;

        HideTutorialUI();

        Game.StatsData.SeenTutorial = true;
        GameDesignSettings.Instance.ShowTutorial = false;
        Game.SaveUtility.SaveToDisk(true);
    }

    private void SwipeActionRegister()
    {
        // Removing before adding keeps a single subscription if a step starts while one is still
        // waiting.
        SingletonMono<SwipeController>.Instance.Swipe -= SwipeActionCallback;
        SingletonMono<SwipeController>.Instance.Swipe += SwipeActionCallback;
    }
    private void SwipeActionCallback(Tuple<int> direction)
    {
        // Unsubscribing first keeps the RaiseSwipe call below from calling this handler again.
        SingletonMono<SwipeController>.Instance.Swipe -= SwipeActionCallback;
        bool success = false;
        switch (_tutorialPoint.TutorialType)
        {
            case TutorialType.SwipeLeft:
                // Left and right need a zero vertical part and up needs a zero horizontal part;
                // any other tutorial type throws.
                success = direction.x < 0 && direction.y == 0;
                break;
            case TutorialType.SwipRight:
                success = direction.x > 0 && direction.y == 0;
                break;
            case TutorialType.SwipeUp:
                success = direction.x == 0 && direction.y > 0;
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        if (success)
        {
            // A matching swipe is raised again while TutorialRunning is briefly false, so
            // listeners see the flag cleared as they handle it; the flag is restored before the
            // step ends.
            SingletonMono<Game>.Instance.TutorialRunning = false;
            SingletonMono<SwipeController>.Instance.RaiseSwipe(direction);
            SingletonMono<Game>.Instance.TutorialRunning = true;
            EndTutorial();
        }
        else
        {
            // A wrong swipe is not passed on, and the handler subscribes again to wait for the
            // next swipe.
            SingletonMono<SwipeController>.Instance.Swipe += SwipeActionCallback;
        }
    }
}

using System;
using UnityEngine;

/// <summary>
/// Turns a mouse or finger drag into a swipe: the direction of its larger axis, as x (left -1,
/// right 1) or y (down -1, up 1), once it is longer than MinSwipePercent of the screen height.
/// With tap control a short touch is a sideways swipe toward its half of the screen. The arrow keys
/// swipe too.
/// </summary>
public class SwipeController : SingletonMono<SwipeController>
{
    public event Action<Tuple<int>> Swipe = delegate { };

    private bool _touching;
    private Vector3 _touchStartPosition;

    private void Awake()
    {
        Instance = this;
    }

    public void RaiseSwipe(Tuple<int> direction)
    {
        Swipe(direction);
    }

    private void Update()
    {
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            RaiseSwipe(new Tuple<int>(-1, 0));
        }
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            RaiseSwipe(new Tuple<int>(1, 0));
        }
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            RaiseSwipe(new Tuple<int>(0, 1));
        }
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            RaiseSwipe(new Tuple<int>(0, -1));
        }

        if (Input.GetMouseButtonDown(0))
        {
            _touching = true;
            _touchStartPosition = Input.mousePosition;
        }

        if (_touching && Input.GetMouseButtonUp(0))
        {
            _touching = false;
            Vector3 delta = Input.mousePosition - _touchStartPosition;

            if (delta.magnitude >= Screen.height * GameDesignSettings.Instance.MinSwipePercent)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
                {
                    RaiseSwipe(new Tuple<int>(delta.x > 0 ? 1 : -1, 0));
                }
                else
                {
                    RaiseSwipe(new Tuple<int>(0, delta.y > 0 ? 1 : -1));
                }
            }
            else if (Game.StatsData.TapControl)
            {
                RaiseSwipe(new Tuple<int>(_touchStartPosition.x < Screen.width * 0.5f ? -1 : 1, 0));
            }
        }
    }
}

/*
 * Scrolls a block of content (ScrollRoot) vertically through a window area and loops it. Show must
 * be called first: it reads the window and content colliders and stores two stop positions, one
 * with the content just above the window and one just below it. Update then moves the content each
 * frame at ScrollSpeed in the chosen direction, and jumps it back to the starting stop when it
 * passes the far one. A left-button press inside the window pauses the automatic motion and lets
 * the user drag the content between the two stops.
 */
using UnityEngine;

public class CreditMenu : MonoBehaviour
{

    public Collider WindowCollider;
    private float _minY;
    private Vector3 _topPos;
    private Vector3 _bottomPos;
    public Transform ScrollRoot;
    private Collider _scrollAreaCollider;
    public float ScrollSpeed = 1;
    public ScrollDirection _ScrollDirection = ScrollDirection.Down;
    private bool _stopScroll;
    private Vector3 _mouseStartPos;
    private Transform _viewCameraTfm;
    public Camera MenuCamera;
    /// <summary>
    /// Distance from the root's pivot to the top of its collider, so stops can be set for the
    /// content's top edge rather than its pivot.
    /// </summary>
    private float _contentTfmBoundsOffset;

    private Bounds _windowBounds
    {
        get { return WindowCollider.bounds; }
    }
    private Bounds _scrollAreaBounds
    {
        get { return _scrollAreaCollider.bounds; }
    }
    public void Show()
    {
        _scrollAreaCollider = ScrollRoot.GetComponent<Collider>();
        if (MenuCamera == null)
            MenuCamera = Camera.main;
        _viewCameraTfm = MenuCamera.transform;
        _contentTfmBoundsOffset = ScrollRoot.transform.position.y - _scrollAreaBounds.max.y;
        // The content's bottom lands on the window top, so the whole block sits above the window.
        _topPos = new Vector3(ScrollRoot.position.x, _windowBounds.max.y + _scrollAreaBounds.size.y + _contentTfmBoundsOffset, ScrollRoot.position.z);
        // The content's top lands on the window bottom, so the whole block sits below the window.
        _bottomPos = new Vector3(ScrollRoot.position.x, _windowBounds.min.y + _contentTfmBoundsOffset, ScrollRoot.position.z);
        ScrollRoot.transform.position = _ScrollDirection == ScrollDirection.Down ? _topPos : _bottomPos;
    }
    Vector3 GetMouseWorldPos()
    {
        // The screen z is the depth from the camera to the window plane: camera z -10 and window z
        // 0 give 10.
        return MenuCamera.ScreenToWorldPoint(Input.mousePosition + Vector3.back * (_viewCameraTfm.position.z - _windowBounds.center.z)).SetAxisValue(Axis.Z, _windowBounds.center.z);
    }

    void Update()
    {
        if (!_stopScroll)
        {
            // The enum value gives the sign: Down (-1) lowers the root and Up (+1) raises it.
            ScrollRoot.position += Vector3.up * ScrollSpeed * Time.deltaTime * (int)_ScrollDirection;
        }

        // Passing the far stop jumps back to the starting stop, which makes the credits loop.
        if (_ScrollDirection == ScrollDirection.Down)
        {
            if (ScrollRoot.position.y < _bottomPos.y)
                ScrollRoot.position = _topPos;
        }

        if (_ScrollDirection == ScrollDirection.Up)
        {
            if (ScrollRoot.position.y > _topPos.y)
                ScrollRoot.position = _bottomPos;
        }

        if (Input.GetMouseButtonDown(0))
        {
            Vector3 mouseWorldPos = GetMouseWorldPos();
            // Only a press inside the window pauses scrolling and starts a drag.
            if (_windowBounds.Contains(mouseWorldPos))
            {
                _stopScroll = true;
                _mouseStartPos = mouseWorldPos;
            }
        }
        if (Input.GetMouseButton(0))
        {
            Vector3 mouseWorldPos = GetMouseWorldPos();
            if (_stopScroll)
            {
                Vector3 newPos = ScrollRoot.position + Vector3.up * (mouseWorldPos.y - _mouseStartPos.y);
                // Clamping keeps a drag between the two stops, so dragging never triggers the
                // wrap.
                newPos.y = Mathf.Clamp(newPos.y, _bottomPos.y, _topPos.y);
                ScrollRoot.position = newPos;
            }
            // This is updated every frame, so the next move uses only that frame's mouse delta.
            _mouseStartPos = mouseWorldPos;
        }
        if (Input.GetMouseButtonUp(0))
        {
            // Releasing the button resumes automatic scrolling.
            _stopScroll = false;
        }
    }
    public enum ScrollDirection : int
    {
        Up = +1,
        Down = -1,
    }
}

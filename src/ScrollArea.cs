/*
 * Scrolls a row or column of items inside a box collider by mouse drag, gliding on release and
 * optionally snapping the nearest item to the box centre. Init builds or adopts the items, lays
 * them out under ButtonRoot and aims the first target. Update then reads the mouse, writes
 * _targetPos, clamps it with the limit methods and eases ButtonRoot toward it. All motion goes
 * through _targetPos and the state field: a drag sets the root directly, while Moving lerps until
 * close, then turns Static and reports the centred index through ItemCentered.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class ScrollArea : MonoBehaviour
{
    public enum CaroselState
    {
        Moving,
        Static,
        Selected
    }

    public bool VerticalScroll;
    public BoxCollider Boundary;
    public Camera ViewCamera;
    public bool CenterFocusedButton;
    public bool LimitScrollOnCenterMode;
    public bool AlwaysSmoothStop;
    /// <summary>
    /// World units the target may pass the scroll limits while dragging, or at all times when
    /// CenterFocusedButton is on and LimitScrollOnCenterMode is off.
    /// </summary>
    public float MaxBoundaryExceed = 2;
    public bool ScaleScrollItems;

    /// <summary>
    /// Set only when the press began over Boundary; drag and release handling are skipped
    /// otherwise, so presses elsewhere do not scroll.
    /// </summary>
    private bool _downOnBoundary = false;

    /// <summary>
    /// Parent movement measured in the previous Update, added to _targetPos so the world-space
    /// target follows a moving parent.
    /// </summary>
    private Vector3 _parentOffset = Vector3.zero;
    private Vector3 _lastParentPos;

    public Transform ButtonRoot;
    public ScrollItem ScrollItemPrefab;
    public float ButtonOffset = 1;
    public int ItemCount { get; set; }

    public List<ScrollItem> ScrollItems = new List<ScrollItem>();

    private Vector3 _startPos;
    /// <summary>
    /// World position that ButtonRoot is driven to; every input path writes here and then clamps.
    /// </summary>
    private Vector3 _targetPos;

    /// <summary>
    /// Sign of the last non-zero drag step, kept so a final still frame does not lose the swipe
    /// direction.
    /// </summary>
    private int _lastDirection = 0;

    /// <summary>
    /// Length of all items plus gaps along the scroll axis, read by the limit methods.
    /// </summary>
    private float _contentSize;
    private float _itemSize;

    private CaroselState _state = CaroselState.Static;

    private CaroselState State
    {
        get { return _state; }
        set { _state = value; }
    }

    private float _staticTimer;

    /// <summary>
    /// Unused; only _staticTimer is reset.
    /// </summary>
    private float _staticDuration = 0.3f; //seconds

    public int MinSwipeSpeed = 5;
    public float SwipeSpeedMultiplier = 1;

    private bool _initialized;

    private Action<int> _itemCentered;

    /// <summary>
    /// Adopts the given items, destroying current ones not in that list, or with null regenerates
    /// ItemCount items from the prefab. It then gives each item its index and aims the target at
    /// the first slot, so the next Updates ease the content into place and fire ItemCentered.
    /// </summary>
    public void Init(List<ScrollItem> preMadeScrollItems = null)
    {
        _initialized = true;

        if (preMadeScrollItems != null)
        {
            if (ScrollItems != null)
            {
                foreach (ScrollItem scrollItem in ScrollItems)
                {
                    if (preMadeScrollItems.Contains(scrollItem))
                    {
                        continue;
                    }

                    Destroy(scrollItem.gameObject);
                }
            }

            ScrollItems = preMadeScrollItems;
            ItemCount = ScrollItems.Count;

            PlaceScrollItems();
        }
        else
        {
            GenerateItems();
        }

        InitializeItems();

        // The target starts at the same first-item position the limit methods use as their upper
        // bound, e.g. Boundary min x 0 with ButtonOffset 1 gives x 1.
        _targetPos = new Vector3(Boundary.bounds.center.x, Boundary.bounds.center.y, ButtonRoot.position.z);

        if (VerticalScroll)
            _targetPos.y = Boundary.bounds.max.y - ButtonOffset;
        else
            _targetPos.x = Boundary.bounds.min.x + ButtonOffset;

        State = CaroselState.Moving;
        // Needed before the first Update so the first parent offset is measured from here rather
        // than from zero, and no offset measured before is added to the new target.
        _lastParentPos = ButtonRoot.parent.position;
        _parentOffset = Vector3.zero;
    }

    /// <summary>
    /// Rebuilds only when the count changes or forceInit is set; Init() with no list destroys and
    /// recreates every item from the prefab.
    /// </summary>
    public void Init(int itemCount, bool forceInit = false)
    {
        if (!forceInit && itemCount == ItemCount)
        {
            return;
        }

        ItemCount = itemCount;
        _initialized = false;
        Init();
    }

    private void GenerateItems()
    {
        // Every existing item is destroyed and the list emptied, so the new set is created fresh
        // from the prefab.
        for (int i = 0; i < ScrollItems.Count; i++)
        {
            ScrollItem scrollItem = ScrollItems[i];
            Destroy(scrollItem.gameObject);
        }

        ScrollItems.Clear();

        if (ScrollItems.Count > ItemCount)
        {
            var tmpScrollItems = new List<ScrollItem>();

            for (int i = 0; i < ScrollItems.Count; i++)
            {
                if (i < ItemCount)
                {
                    tmpScrollItems.Add(ScrollItems[i]);
                    continue;
                }

                Destroy(ScrollItems[i].gameObject);
            }

            ScrollItems = tmpScrollItems;
        }
        else if (ScrollItems.Count < ItemCount)
        {

            var additionalCount = ItemCount - ScrollItems.Count;

            for (int i = 0; i < additionalCount; i++)
            {
                ScrollItem scrollItem = Instantiate(ScrollItemPrefab, Vector3.zero, Quaternion.identity);
                // Names get a one-based suffix, e.g. with ItemCount 3 and three to add: _1, _2,
                // _3.
                scrollItem.name += "_" + (i + ItemCount - additionalCount + 1);
                ScrollItems.Add(scrollItem);
                scrollItem.Transform.parent = ButtonRoot;
            }
        }

        PlaceScrollItems();
    }

    private void PlaceScrollItems()
    {
        for (int i = 0; i < ScrollItems.Count; i++)
        {
            var item = ScrollItems[i];
            item.Transform.parent = ButtonRoot;
            item.Transform.localPosition = Vector3.zero;
            // Item length along the scroll axis is collider size times local scale; the last
            // item's value is the one kept, so layout and content size assume equal sizes.
            _itemSize = item.GetComponent<BoxCollider>().size[VerticalScroll ? 1 : 0] * item.Transform.localScale[VerticalScroll ? 1 : 0];

            // Item i is centred at half an item plus i steps of item size and gap, e.g. size 2 and
            // offset 1 give centres 1, 4, 7 right of (or below) ButtonRoot.
            var pos = (VerticalScroll ? Vector3.down : Vector3.right) * (_itemSize * 0.5f + i * (ButtonOffset + _itemSize));

            item.Transform.localPosition = pos;
        }

        // With those numbers and three items: 3*2 + 1*2 = 8, the far edge of the last item.
        _contentSize = ItemCount * _itemSize + ButtonOffset * (ItemCount - 1);
    }

    private void InitializeItems()
    {
        for (int i = 0; i < ScrollItems.Count; i++)
        {
            ScrollItem scrollItem = ScrollItems[i];
            scrollItem.Init(i);
        }
    }

    private void Update()
    {
        // Adds the parent's movement from the previous frame before measuring this frame's, so
        // each offset reaches the target one frame later.
        _targetPos += _parentOffset;

        _parentOffset = ButtonRoot.parent.position - _lastParentPos;
        _lastParentPos = ButtonRoot.parent.position;

        if (Input.GetMouseButtonDown(0))
        {
            _state = CaroselState.Moving;
            _staticTimer = 0;
            _startPos = ViewCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, Boundary.center.z));
            RaycastHit hit;
            // The ray test against Boundary decides whether this press scrolls; on a hit the
            // target is reset to the current root so any glide stops where it is.
            _downOnBoundary = Boundary.Raycast(ViewCamera.ScreenPointToRay(Input.mousePosition), out hit, 1000);

            if (_downOnBoundary)
            {
                _targetPos = ButtonRoot.position;
            }
        }

        if (_downOnBoundary && Input.GetMouseButton(0))
        {
            Vector3 pos = ViewCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, Boundary.center.z));
            // Per-frame world delta along the scroll axis; _startPos then moves up so each frame
            // adds only its own step.
            float distance = VerticalScroll ? pos.y - _startPos.y : pos.x - _startPos.x;
            _lastDirection = Mathf.Abs(distance) > Mathf.Epsilon ? (int)Mathf.Sign(distance) : _lastDirection;
            _startPos = pos;
            _targetPos = ButtonRoot.transform.position + distance * (VerticalScroll ? Vector3.up : Vector3.right);
            LimitTargetPosInBound(true);
            UpdateButtonScales();

            // While dragging, the root jumps straight to the clamped target, which may pass the
            // limits by MaxBoundaryExceed, instead of easing.
            ButtonRoot.position = _targetPos;
        }

        if (_downOnBoundary && Input.GetMouseButtonUp(0))
        {
            Vector3 endPos = ViewCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, Boundary.center.z));
            // Speed is the last step's world distance over Time.deltaTime, in units per second.
            float releaseSpeed = (VerticalScroll ? endPos.y - _startPos.y : endPos.x - _startPos.x) / Time.deltaTime;

            if (AlwaysSmoothStop || Mathf.Abs(releaseSpeed) > MinSwipeSpeed)
            {
                // A fast release, or any release with AlwaysSmoothStop, pushes the target by speed
                // times one item step, e.g. speed 10, item 2, offset 1, multiplier 1 gives 30
                // units; Mathf.Sign returns 1 for a zero direction.
                _targetPos[VerticalScroll ? 1 : 0] += Mathf.Abs(releaseSpeed) * Mathf.Sign(_lastDirection) * (_itemSize + ButtonOffset) * SwipeSpeedMultiplier;
            }

            // Snaps to the item nearest the pushed target first, then clamps without the drag
            // allowance, so the glide ends inside the limits.
            CenterClosestButton();
            LimitTargetPosInBound(false);

            State = CaroselState.Moving;
            _downOnBoundary = false;
        }

        float distanceToTarget = Vector3.SqrMagnitude(ButtonRoot.position - _targetPos);

        switch (_state)
        {
            case CaroselState.Moving:
                // Moving eases by 5*deltaTime of the remaining gap per frame; once the squared gap
                // is 0.002 or less (about 0.045 units) the root snaps, turns Static and reports
                // the centred item.
                if (distanceToTarget > 0.002f)
                {
                    ButtonRoot.position = Vector3.Lerp(ButtonRoot.position, _targetPos, Time.deltaTime * 5);
                    UpdateButtonScales();
                }
                else
                {
                    ButtonRoot.position = _targetPos;
                    _state = CaroselState.Static;
                    UpdateButtonScales();
                    int index = GetCenterItemIndex();
                    OnItemCentered(index);
                }
                break;
            case CaroselState.Static:
                break;
            case CaroselState.Selected:
                break;
        }
    }

    /// <summary>
    /// Ranks items by where they will sit once the root reaches _targetPos (current position plus
    /// the remaining root offset) against the box centre; ties keep the lower index and an empty
    /// list gives 0.
    /// </summary>
    private int GetCenterItemIndex()
    {
        float minDist = float.MaxValue;
        int index = 0;

        for (int i = 0; i < ScrollItems.Count; i++)
        {
            ScrollItem scrollItem = ScrollItems[i];
            Transform scrollItemTransform = scrollItem.Transform;

            float dist = VerticalScroll ? Mathf.Abs(Boundary.bounds.center.y - (scrollItemTransform.position.y + _targetPos.y - ButtonRoot.position.y)) : 
                                          Mathf.Abs(Boundary.bounds.center.x - (scrollItemTransform.position.x + _targetPos.x - ButtonRoot.position.x));


            if (dist < minDist)
            {
                minDist = dist;
                index = i;
            }
        }

        return index;
    }

    private void UpdateButtonScales()
    {
        if (!ScaleScrollItems)
            return;

        foreach (ScrollItem scrollItem in ScrollItems)
        {
            // Scale is 2 at the centre of the boundary along the scroll axis and 1 at its edges.
            int axis = VerticalScroll ? 1 : 0;
            // InverseLerp clamps to 0..1, so items outside the box get scale 1; an item three
            // quarters along is 0.25*2 = 0.5 from the centre and gets scale 1.5.
            float scale = Mathf.Lerp(1, 2, 1 - Mathf.Abs((Mathf.InverseLerp(Boundary.bounds.min[axis], Boundary.bounds.max[axis], scrollItem.Transform.position[axis]) - 0.5f) * 2));
            scrollItem.Transform.localScale = Vector3.one * scale;
        }
    }

    /// <summary>
    /// Setting the callback while Static fires it at once with the current centred index, so a late
    /// subscriber still learns the current item.
    /// </summary>
    public Action<int> ItemCentered
    {
        get
        {
            return _itemCentered;
        }

        set
        {
            _itemCentered = value;
            if (State == CaroselState.Static)
                OnItemCentered(GetCenterItemIndex());
        }
    }

    private void OnItemCentered(int itemIndex)
    {
        if (ItemCentered != null)
        {
            ItemCentered(itemIndex);
        }
    }

    /// <summary>
    /// Indices above the range use the last item. The root is moved by the gap between the item and
    /// the box centre, then clamped without the drag allowance, so end items may stop short of the
    /// centre.
    /// </summary>
    public void CenterItem(int itemIndex)
    {
        if (itemIndex > ScrollItems.Count - 1)
        {
            itemIndex = ScrollItems.Count - 1;
        }

        float dist = VerticalScroll ? Boundary.bounds.center.y - ScrollItems[itemIndex].Transform.position.y : Boundary.bounds.center.x - ScrollItems[itemIndex].Transform.position.x;

        _state = CaroselState.Moving;
        _staticTimer = 0;
        _targetPos = ButtonRoot.position + dist * (VerticalScroll ? Vector3.up : Vector3.right);
        LimitTargetPosInBound(false);
    }

    /// <summary>
    /// Runs only with CenterFocusedButton; picks the item nearest the centre at its projected
    /// position, as GetCenterItemIndex does, and aims the root so that item lands on the centre.
    /// With no items the target is left as it is.
    /// </summary>
    private void CenterClosestButton()
    {
        if (!CenterFocusedButton)
        {
            return;
        }

        _state = CaroselState.Moving;
        _staticTimer = 0;
        float minDist = float.MaxValue;
        Transform closestItem = null;

        foreach (ScrollItem scrollItem in ScrollItems)
        {
            var itemTransform = scrollItem.Transform;
            float dist = VerticalScroll ? Mathf.Abs(Boundary.bounds.center.y - (itemTransform.position.y + _targetPos.y - ButtonRoot.position.y)) : Mathf.Abs(Boundary.bounds.center.x - (itemTransform.position.x + _targetPos.x - ButtonRoot.position.x));


            if (dist < minDist)
            {
                minDist = dist;
                closestItem = itemTransform;
            }
        }

        if (closestItem == null)
            return;

        _targetPos = VerticalScroll ? ButtonRoot.position + (Boundary.bounds.center.y - closestItem.position.y) * Vector3.up : ButtonRoot.position + (Boundary.bounds.center.x - closestItem.position.x) * Vector3.right;
        LimitTargetPosInBound(false);
    }

    private void LimitTargetPosInBound(bool dragging)
    {
        // In centre mode without LimitScrollOnCenterMode the drag allowance always applies, so
        // centring an end item can push the content past the normal limits.
        if (CenterFocusedButton && !LimitScrollOnCenterMode)
        {
            dragging = true;
        }

        if (VerticalScroll)
        {
            LimitTargetPosInVerticalBound(dragging);
        }
        else
        {
            LimitTargetPosInHorizontalBound(dragging);
        }
    }

    private void LimitTargetPosInVerticalBound(bool dragging)
    {
        bool atTop = false;

        // Items hang below ButtonRoot, so root y is kept between this top value, where the first
        // item starts ButtonOffset below the box top, and a bottom value that leaves the last
        // item's end ButtonOffset above the box bottom.
        float topBoundary = Boundary.bounds.max.y - ButtonOffset;

        if (dragging)
        {
            topBoundary -= MaxBoundaryExceed;
        }

        if (_targetPos.y < topBoundary)
        {
            atTop = true;
            _targetPos.y = topBoundary;
        }

        // When the box is longer than the content, maxContentSize is the box minus both offsets,
        // so bottom equals top and the content stays pinned at the top.
        float maxContentSize = Boundary.bounds.size.y > _contentSize ? (Boundary.bounds.size.y - ButtonOffset * 2) : _contentSize;
        float bottomBoundary = Boundary.bounds.min.y + maxContentSize + ButtonOffset;

        if (dragging)
        {
            bottomBoundary += MaxBoundaryExceed;
        }

        if (_targetPos.y > bottomBoundary)
        {
            _targetPos.y = bottomBoundary;
        }
    }

    private void LimitTargetPosInHorizontalBound(bool dragging)
    {
        // Items extend right of ButtonRoot, so root x is held at most at this value, which puts
        // the first item ButtonOffset inside the left edge.
        float topBoundary = Boundary.bounds.min.x + ButtonOffset;

        if (dragging)
        {
            topBoundary += MaxBoundaryExceed;
        }

        if (_targetPos.x > topBoundary)
        {
            _targetPos.x = topBoundary;
        }

        float maxContentSize = Boundary.bounds.size.x > _contentSize ? (Boundary.bounds.size.x - ButtonOffset * 2) : _contentSize;
        // Lowest root x leaves the last item's far edge ButtonOffset inside the right edge, e.g.
        // box 0..10, offset 1, content 14 gives -5; content shorter than the box makes this equal
        // the upper limit.
        float bottomBoundary = Boundary.bounds.max.x - maxContentSize - ButtonOffset;

        if (dragging)
        {
            bottomBoundary -= MaxBoundaryExceed;
        }

        if (_targetPos.x < bottomBoundary)
        {
            _targetPos.x = bottomBoundary;
        }
    }
}

/*
 * Horizontal drag carousel of car buttons. Init builds one button per car product under ButtonRoot
 * once. Update drags the row while the pointer is held on the Boundary collider and eases it
 * toward a target after release. Once the row has rested for _staticDuration, it reports the car
 * chosen for centering to GarageMenu, and buttons shrink toward the boundary edges. The state goes
 * Moving, then Static, then Selected, and a press or any centering call sets it back to Moving.
 */
using System.Collections.Generic;
using UnityEngine;

public class CarSelectionCarosol : MonoBehaviour
{
    public Camera ViewCamera;
    public GarageMenu GarageMenu;

    public float MaxBoundaryExceed = 2f;
    public float ButtonOffset = 1f;

    public BoxCollider Boundary;
    public Transform ButtonRoot;

    public CarSelectionButton CarButtonPrefab;
    private float _carosolwidth;

    private bool _downOnBoundary;

    /// <summary>
    /// Seconds the row must stay still before the centered car is selected.
    /// </summary>
    private float _staticDuration = 0.3f;
    private float _staticTimer;
    private CarSelectionButton _buttonToSelect;

    private Dictionary<int, CarSelectionButton> _carTypeButtonTable = new Dictionary<int, CarSelectionButton>();
    private List<Transform> _buttonTransforms = new List<Transform>();
    private Vector3 _startPos;
    private int _buttonCount;
    private Vector3 _targetPos;


    #region State

    public enum CaroselState
    {
        Moving,
        Static,
        Selected
    }

    private CaroselState state = CaroselState.Static;

    private CaroselState _state
    {
        get { return state; }
        set { state = value; }
    }

    #endregion

 
    private float _buttonWidth;

    private void Start()
    {
        ButtonRoot.position = new Vector3(Boundary.bounds.center.x, Boundary.bounds.center.y, ButtonRoot.parent.position.z - 2);
        _targetPos = ButtonRoot.position;
        // Start centers the row on the saved car; SelectTheButton runs Init first, so the buttons
        // exist before the lookup.
        SelectTheButton(Game.StatsData.CarIndex);
    }

    private bool _buttonsGenerated;

    private bool _initialized;

    public void Init()
    {
        if (!_initialized)
        {
            _initialized = true;
            GenerateButtons();
        }

        // Runs on every call, so each Init retargets the row to the button nearest the center.
        CenterClosestButton();
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            _staticTimer = 0;
            _startPos = Input.mousePosition;
            _startPos = ViewCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, Boundary.center.z));
            RaycastHit hit;
            // Dragging only starts when the press ray hits the Boundary collider within 1000
            // units.
            _downOnBoundary = Boundary.Raycast(ViewCamera.ScreenPointToRay(Input.mousePosition), out hit, 1000);
            if (_downOnBoundary)
            {
                _state = CaroselState.Moving;
                _targetPos = ButtonRoot.position;
                GarageMenu.ResetTargetRotaion();
            }
        }

        if (_downOnBoundary && Input.GetMouseButton(0))
        {
            var mouseWorldPos = ViewCamera.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, Boundary.center.z));
            // dx is the pointer's world movement since the last frame, so the row follows the
            // finger step by step as _startPos moves forward each frame.
            var dx = mouseWorldPos.x - _startPos.x;
            _startPos = mouseWorldPos;
            _targetPos = ButtonRoot.position + dx * Vector3.right;
            LimitTargetPosInBound();
            ButtonRoot.position = _targetPos;
            UpdateButtonScales();
        }

        if (_downOnBoundary && Input.GetMouseButtonUp(0))
        {
            CenterClosestButton();
            _downOnBoundary = false;
        }

        var sqrMag = (ButtonRoot.position - _targetPos).sqrMagnitude;
        if (_state == CaroselState.Moving)
        {
            // Once released and within 0.002 squared distance (or already there), it snaps to the
            // target and the timer starts.
            if (sqrMag > 0.002f)
            {
                // Each frame covers a fixed share of the remaining distance, about 8 percent at 60
                // fps, so the movement slows near the target; while the pointer is held the root
                // already sits on the target.
                ButtonRoot.position = Vector3.Lerp(ButtonRoot.position, _targetPos, Time.deltaTime*5);
                UpdateButtonScales();
            }
            else if (!_downOnBoundary)
            {
                ButtonRoot.position = _targetPos;
                _state = CaroselState.Static;
                UpdateButtonScales();
            }
        }

        if (_state == CaroselState.Static)
        {
            _staticTimer += Time.deltaTime;
            if (_staticTimer > _staticDuration)
            {
                // Entering Selected stops the timer, so a car is reported once per move.
                SelectCenterButton();
                _state = CaroselState.Selected;
            }
        }
    }

    

    private void SelectCenterButton()
    {
        OnCarSelected(_buttonToSelect.CarType);
    }

    /// <summary>
    /// Throws KeyNotFoundException when buttonCarType is not a generated index from 0 to the
    /// product count minus 1.
    /// </summary>
    public void SelectTheButton(int buttonCarType)
    {
        Init();
        _state = CaroselState.Moving;
        _staticTimer = 0;
        var target = _carTypeButtonTable[buttonCarType];
        var dx = Boundary.bounds.center.x - target.transform.position.x;
        _buttonToSelect = target;
        _targetPos = ButtonRoot.position + dx * Vector3.right;
        LimitTargetPosInBound();
    }

    private void UpdateButtonScales()
    {
        foreach (var buttonTransform in _buttonTransforms)
        {
            // t runs from -0.5 at the left boundary to 0.5 at the right and is clamped beyond
            // them, so scale is 1 at the center and 0.6 at or past the edges. Example: a button a
            // quarter of the way across has t = -0.25 and scale 0.8.
            var t = Mathf.InverseLerp(Boundary.bounds.min.x, Boundary.bounds.max.x, buttonTransform.position.x) - 0.5f;
            var carMinScale = 0.6f;
            var carMaxScale = 1f;
            var scale = Mathf.Lerp(carMinScale, carMaxScale, (1 - Mathf.Abs(t) * 2));
            buttonTransform.localScale = Vector3.one * scale;
        }
    }

    private void CenterClosestButton()
    {
        _state = CaroselState.Moving;
        _staticTimer = 0;
        float closestDistance = float.MaxValue;

        Transform closestTransform = null;
        foreach (var buttonTransform in _buttonTransforms)
        {
            // Each button's position is shifted by the pending move (_targetPos minus the current
            // root position), so the choice reflects where the row is heading. With no buttons,
            // closestTransform stays null and the lines after the loop throw.
            var distance = Mathf.Abs(Boundary.bounds.center.x - (buttonTransform.position.x + _targetPos.x - ButtonRoot.position.x));
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestTransform = buttonTransform;
            }
        }

        _buttonToSelect = closestTransform.GetComponent<CarSelectionButton>(); 

        _targetPos = ButtonRoot.position + (Boundary.bounds.center.x - closestTransform.position.x) * Vector3.right;
        LimitTargetPosInBound();
    }

    /// <summary>
    /// ButtonRoot marks the left end of the row. The first check stops it moving right past
    /// Boundary min plus MaxBoundaryExceed; the second keeps the row's right end from going left of
    /// Boundary max minus MaxBoundaryExceed.
    /// </summary>
    private void LimitTargetPosInBound()
    {
        var exceedInMin = _targetPos.x - MaxBoundaryExceed - Boundary.bounds.min.x;
        if (exceedInMin > 0)
        {
            _targetPos.x = Boundary.bounds.min.x + MaxBoundaryExceed;
        }
        var exceedInMax = _targetPos.x + _carosolwidth + MaxBoundaryExceed - Boundary.bounds.max.x;
        if (exceedInMax < 0)
        {
            _targetPos.x = Boundary.bounds.max.x - MaxBoundaryExceed - _carosolwidth;
        }
    }

    private void GenerateButtons()
    {
        if (_buttonsGenerated)
        {
            return;
        }
        _buttonCount = Singleton<DataHolder>.Instance.CarData.CarProducts.Count;
        for (var i = 0; i < Singleton<DataHolder>.Instance.CarData.CarProducts.Count; i++)
        {
            var button = Instantiate(CarButtonPrefab, Vector3.zero, Quaternion.identity);
            _carTypeButtonTable.Add(i, button);
            button.Selected = false;
            button.CarSelected += OnCarSelected;

            // The icon sprite is looked up with the car index as its name, for example sprite "3"
            // for car 3.
            button.CarIconSprite.spriteId = button.CarIconSprite.GetSpriteIdByName(i.ToString());

            button.CarType = i;

            var buttonTransform = button.transform;
            buttonTransform.parent = ButtonRoot;
            buttonTransform.localPosition = Vector3.zero;
            _buttonTransforms.Add(buttonTransform);

            // The width comes from the first button's BoxCollider and is reused for all. Example:
            // width 2 and ButtonOffset 1 place button centers at local x 1, 4 and 7.
            _buttonWidth = _buttonWidth > 0 ? _buttonWidth : Mathf.Abs(button.GetComponent<BoxCollider>().bounds.size.x);
            var targetpos = Vector3.right * (_buttonWidth * 0.5f + (i) * (ButtonOffset + _buttonWidth));

            buttonTransform.localPosition = targetpos;
        }
        // Widening the overshoot by the boundary's half-width minus half a button lets the end
        // buttons reach the middle. With the clamps, the first button's center can go to Boundary
        // center plus the original MaxBoundaryExceed, and the last one to center minus it; this
        // runs only once.
        MaxBoundaryExceed += Boundary.bounds.extents.x - _buttonWidth * 0.5f;
        // Example: three buttons of width 2 with offset 1 give 3*2 + 1*2 = 8.
        _carosolwidth = (_buttonCount * _buttonWidth) + ButtonOffset * (_buttonCount - 1);
        _buttonsGenerated = true;
    }

    private void OnCarSelected(int carType)
    {
        // Clears every highlight before setting the chosen one, so only one button is highlighted,
        // then passes the car to GarageMenu.
        foreach (var carSelectionButton in _carTypeButtonTable.Values)
        {
            carSelectionButton.Selected = false;
        }
        _carTypeButtonTable[carType].Selected = true;
        GarageMenu.OnCarSelected(carType);
    }

}

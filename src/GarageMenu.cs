/*
 * Runs the garage screen, where the player browses cars on a stage, rotates the camera by
 * dragging, swaps body, wheel, spoiler and material parts, and buys, repairs or tunes them.
 * ShowHideMenu leads to InitCarStage, which validates the saved car and calls OnCarSelected.
 * OnCarSelected caches the car's product and state, then rebuilds the model inside a scale-out and
 * scale-in tween. The part handlers share the _loadingCarState and _loadingKit flags. While set,
 * these flags mute sounds, suppress some buy prompts and let unusable owned parts be shown.
 * Purchases go through BuyMenu callbacks that change the GarageCarState, save to disk and return
 * through BackToPrevious, while Update drives the drag rotation and a throttled repair check.
 */
using System;
using System.Collections.Generic;
using Holoville.HOTween;
using System.Linq;
using NBidi;
using UnityEngine;

public class GarageMenu : Menu
{
	/// <summary>
	/// Pitch limits in degrees: x is the minimum and y the maximum the drag can reach. y is also
	/// used as the default pitch in SetDefaultRotations.
	/// </summary>
	public Vector2 XRotationRange = new Vector2(15f, 45f);
	/// <summary>
	/// Rate at which the leftover drag vector decays toward zero after each frame. For example, 5
	/// with a 0.02 s frame removes about 10% of it per frame, which gives the spin its inertia.
	/// </summary>
	public float StageRotationSmoothness = 5f;
	/// <summary>
	/// True only from a press that hit CarStageBounds until that button is released, so drags that
	/// start off the stage never rotate the camera.
	/// </summary>
	private bool _downOnCarStageBound;
	/// <summary>
	/// Slerp rate that pulls both pivots toward their target rotations, for example after
	/// ResetTargetRotaion.
	/// </summary>
	public float DefaultingRotationSpeed = 5f;
	public BoxCollider CarStageBounds;
	public Transform CameraPivotYTfm;
	public Transform CameraPivotXTfm;
	[HideInInspector]
	public Quaternion DefaultXRotaion;
	[HideInInspector]
	public Quaternion DefaultYRotaion;
	/// <summary>
	/// Targets the pivots are slerped toward in Update. Dragging overwrites them with the current
	/// rotation so the slerp does not fight the drag.
	/// </summary>
	private Quaternion _targetXRotaion;
	private Quaternion _targetYRotaion;
	/// <summary>
	/// Pitch gain for vertical drag; Update doubles it. It also scales the squared drag magnitude
	/// in the stop threshold.
	/// </summary>
	public float StateRotationSpeed = 10f;
	public float StateYRotationSpeed = 3f;
	public SelectionButton HubButtonKit;
	public SelectionButton HubButtonWheel;
	public SelectionButton HubButtonSpoiler;
	public SelectionButton HubButtonMaterial;
	public BuyItemMenu BuyMenu;
	public RepairMenu RepairMenu;
	public PreviewMenu PreviewMenu;
	public CarMusicMenu CarMusicMenu;
	public tk2dTextMesh CarNameText;
	public tk2dTextMesh CarRateText;
	/// <summary>
	/// World-space drag delta of the last frame. It keeps rotating the camera after release until
	/// its decayed magnitude falls under the threshold in Update.
	/// </summary>
	private Vector3 _moveVector;
	public const string AssetLockTextName = "MenuGarage.AssetLock";
	public const string ItemLockTextName = "MenuGarage.ItemLock";
	public const string AssetBuyTextName = "MenuGarage.AssetBuying";
	public const string ItemBuyTextName = "MenuGarage.ItemBuying";
	public const string CarTextName = "MenuGarage.Car";
	public const string BodyTextName = "MenuGarage.Kit";
	public const string WheelTextName = "MenuGarage.Wheel";
	public const string SpoilerTextName = "MenuGarage.Spoiler";
	public const string MaterialTextName = "MenuGarage.Color";
	public const string NitroTextName = "MenuGarage.Nitro";
	public const string MusicTextName = "MenuGarage.Music";
	/// <summary>
	/// Seconds of real time between calls to the selected car's CheckRepairStates.
	/// </summary>
	private const float RepairCheckInterval = 1f;
	/// <summary>
	/// Guards the one-time Init done on the first ShowHideMenu call.
	/// </summary>
	private bool _inited;
	public Camera ViewCamera { get; set; }
	public Camera StageCamera { get; set; }
	public GameObject MenuRoot;
	public GameObject CarInfoGroup;
	private Vector3 _startTouchPos;
	private float _nextRepairCheckTime;
	/// <summary>
	/// Spawned part models of the local car under ModelRoot. LoadPartModel destroys and replaces
	/// them through these references.
	/// </summary>
	private GameObject _bodyInstance;
	private GameObject _wheelInstance;
	private GameObject _spoilerInstance;
	/// <summary>
	/// Separate part models under ModelRootNet, built only by LoadNetCarModel, so they never
	/// disturb the local garage car.
	/// </summary>
	private GameObject _bodyInstanceNet;
	private GameObject _wheelInstanceNet;
	private GameObject _spoilerInstanceNet;
	public Transform ModelRoot;
	public Transform ModelRootNet;
	public GameObject CarLockIcon;
	public SaveData Save { get; set; }

	/// <summary>
	/// Working selections shown on the stage; they can point at unowned parts being previewed. The
	/// saved choices live in _selectedCarState.SelectedX, and UpdateCarRate and the hub repair
	/// icons read these working values.
	/// </summary>
	private int _bodyIndexSelected;
	private int _wheelSelectedIndex;
	private int _spoilerSelectedIndex;
	private int _materialSelectedIndex;
	private int _currentKitPrice;
	/// <summary>
	/// Starts at -1 so the first OnCarSelected call always loads a car, since no real index equals
	/// it.
	/// </summary>
	private int _carIndexSelected = -1;

	private GarageCarState _selectedCarState;
	private CarProduct _selectedCarProduct;
	/// <summary>
	/// While true, part handlers skip sounds, accept owned but unusable parts without opening
	/// Repair, and OnMaterialSelected skips its buy prompt. BackToPrevious and OnCarChange also
	/// return early, which blocks input during the car swap tween.
	/// </summary>
	private bool _loadingCarState;
	/// <summary>
	/// Suppresses only the body buy prompt; OnBodySelected clears it at its end, so it lasts for a
	/// single call.
	/// </summary>
	private bool _loadingKit;

	public tk2dSprite KitSprite;
	public GameObject KitBuyButton;
	public GameObject KitInstallButton;
	public GameObject KitRemoveButton;
	public GameObject KitRepairButton;
	
	public enum ItemListType
	{
		Wheel,
		Spoiler,
		Material
	}

	/// <summary>
	/// Remembered so the list can be rebuilt after a buy, a repair or a return from BuyItem.
	/// </summary>
	private ItemListType _itemListType;

	public Transform ItemListButtonsRoot;

	public enum SubMenu
	{
		Main,
		Tuning,
		Kit,
		AssetsHub,
		AssetsWheel,
		AssetsSpoiler,
		AssetsMaterial,
		ItemList,
		Items,
		Music,
		BuyItem,
		Repair,
		Preview,
		CarMusicMenu,
        KitColor
	}

	/// <summary>
	/// The level holder taken from the car state for the stat being tuned. TuneSelectedParameter
	/// reads its Value and increments it on purchase.
	/// </summary>
	private BoxedValueType<int> _tuneParamterRefrence;
	/// <summary>
	/// Prices indexed by target level: entry n is the price of reaching level n.
	/// </summary>
	private VirtualPrice[] _tunePriceList;

	public tk2dSprite TuneSpeedLevelSprite;

	public tk2dSprite TuneAccelerationLevelSprite;

	public tk2dSprite TuneNitroDurationLevelSprite;

	public tk2dSprite TuneHealthLevelSprite;

	public tk2dSprite TuneHandlingLevelSprite;

	public tk2dSprite TuneSpeedIcon;
	public tk2dSprite TuneAccelerationIcon;
	public tk2dSprite TuneNitroDurationIcon;
	public tk2dSprite TuneHealthIcon;
	public tk2dSprite TuneHandlingIcon;

	private int _tuneIconSpriteId;

	/// <summary>
	/// Registers this instance as the singleton and subscribes to part-repair events, which can
	/// arrive whatever page is open.
	/// </summary>
	private void Awake()
	{
		Singleton<GarageMenu>.Instance = this;

		Messaging.Game.Register<string>(EventGame.CarPartRepaired, OnCarPartRepaired);
	}

	/// <summary>
	/// Cameras are resolved and the default rotations captured from the Y pivot's current pose
	/// before InitCarStage, so ResetTargetRotaion has real values to copy.
	/// </summary>
	public override void Start()
	{
		base.Start();

		ViewCamera = tk2dCamera.CameraForLayer(CarStageBounds.gameObject.layer).GetComponent<Camera>();
		StageCamera = CameraPivotXTfm.GetComponentInChildren<Camera>();
		SetDefaultRotations();
		InitCarStage();
	}

	private void OnStartRacePress()
	{
		Singleton<MainMenu>.Instance.OnStartSelected();
	}

	/// <summary>
	/// Lazy setup on the first ShowHideMenu; binds Save to the shared Game.StatsData.
	/// </summary>
	private void Init()
	{
		_inited = true;
		base.Start();

		Save = Game.StatsData;
	}

	/// <summary>
	/// The stage is rebuilt on every call, hide included. OnCarSelected skips the model reload when
	/// the car has not changed, but it still opens Preview.
	/// </summary>
	public void ShowHideMenu(bool show)
	{
		if (!_inited)
		{
			Init();
		}

		MenuRoot.SetActive(show);

		InitCarStage();
	}

	/// <summary>
	/// The order matters: targets reset first, then the saved car is made valid, and only then
	/// selected.
	/// </summary>
	private void InitCarStage()
	{
		ResetTargetRotaion();
		CheckSelectedCar();
		OnCarSelected(Game.StatsData.CarIndex);
		ModelRoot.gameObject.SetActive(true);
	}

	/// <summary>
	/// If the saved car is owned but needs a higher player level, switches to the owned car with
	/// the highest required level the player meets. For example, at level 5 with owned cars needing
	/// 1, 4 and 7 and the saved one needing 7, it picks the one needing 4. At least one owned car
	/// must qualify, otherwise First() throws.
	/// </summary>
	private void CheckSelectedCar()
	{
		var product = Singleton<DataHolder>.Instance.CarData.CarProductTable[Game.StatsData.CarIndex];
		var state = Game.StatsData.GetGarageCarState(Game.StatsData.CarIndex);

		if (state.Owned && product.CarPrice.PlayerLevel > Game.StatsData.Level)
		{
			Game.StatsData.CarIndex = Singleton<DataHolder>.Instance.CarData.CarProductTable
				.Where(pair => Game.StatsData.GetGarageCarState(pair.Key).Owned && !(pair.Value.CarPrice.PlayerLevel > Game.StatsData.Level))
				.OrderByDescending(pair => pair.Value.CarPrice.PlayerLevel)
				.First().Key;

			Game.SaveUtility.SaveToDisk();
		}
	}

	/// <summary>
	/// A hub button shows its repair icon when the working selection for that part is not usable.
	/// </summary>
	private void RefreshCarPartButtons()
	{
		HubButtonWheel.RepairIcon.SetActive(!_selectedCarState.IsWheelUsable(_wheelSelectedIndex));
		HubButtonSpoiler.RepairIcon.SetActive(!_selectedCarState.IsSpoilerUsable(_spoilerSelectedIndex));
		HubButtonMaterial.RepairIcon.SetActive(!_selectedCarState.IsMaterialUsable(_materialSelectedIndex));
		HubButtonKit.RepairIcon.SetActive(!_selectedCarState.IsBodyUsable(_bodyIndexSelected));
	}

	/// <summary>
	/// Input is ignored while a car or kit is loading. Backing out with an unowned car leaves the
	/// garage entirely.
	/// </summary>
	public override void BackToPrevious()
	{
		if (_loadingCarState)
		{
			return;
		}

		if (!_selectedCarState.Owned)
		{
			OnExit();
			return;
		}

		// When leaving BuyItem, the page underneath is restored before base navigation. For Kit,
		// the saved body is reselected so an unbought preview body is removed, then the kit
		// buttons are refreshed. ItemList and Repair rebuild their list, and Tuning refreshes its
		// level sprites.
		if (CurrentMenu == SubMenu.BuyItem.ToString())
		{
			if (PreviousMenu == SubMenu.Kit.ToString())
			{
				OnBodySelected(_selectedCarState.SelectedBody);
			}
			if (PreviousMenu == SubMenu.ItemList.ToString())
			{
				InitItemListMenu(_itemListType);
			}
			if (PreviousMenu == SubMenu.Repair.ToString())
			{
				InitItemListMenu(_itemListType);
			}
			if (PreviousMenu == SubMenu.Tuning.ToString())
			{
				RefreshTunePage();
			}
			if (PreviousMenu == SubMenu.Kit.ToString())
			{
				OnOpeningKitMenu();
			}
		}

		base.BackToPrevious();
	}

	/// <summary>
	/// While Preview is current, requests for other menus are not passed to base. The named menu
	/// object is handed to Utility.FadeGUIElements with the inverted open flag instead, and empty
	/// names are ignored.
	/// </summary>
	public override void OpenCloseMenu(string menu, bool open)
	{
		if (CurrentMenu == SubMenu.Preview.ToString())
		{
			if (string.IsNullOrEmpty(menu))
			{
				return;
			}

			// Names missing from MenuTable give null and are skipped.
			var menuObject = MenuTable.ContainsKey(menu) ? MenuTable[menu] : null;
			if (menuObject != null)
			{
				Utility.FadeGUIElements(menuObject, !open);
			}

			return;
		}

		base.OpenCloseMenu(menu, open);
	}

	/// <summary>
	/// Refreshes whichever page is being entered and closes the car music menu when leaving it.
	/// </summary>
	public override void OnMenuToChange()
	{
		base.OnMenuToChange();

		if (CurrentMenu == SubMenu.Preview.ToString())
		{
			RefereshPreviewMenu();
		}

		if (CurrentMenu == SubMenu.Tuning.ToString())
		{
			RefreshTunePage();
		}

		if (CurrentMenu == SubMenu.Main.ToString())
		{
			RefreshCarPartButtons();
		}

		if (CurrentMenu == SubMenu.Kit.ToString())
		{
			OnOpeningKitMenu();
		}

		if (CurrentMenu == SubMenu.CarMusicMenu.ToString())
		{
			CarMusicMenu.ShowMenu(_carIndexSelected);
		}

		if (PreviousMenu == SubMenu.CarMusicMenu.ToString())
		{
			CarMusicMenu.Close();
		}

		// Returning from Kit to Main reloads the saved body with both loading flags set. This
		// replaces a previewed kit silently, without a buy prompt or sound. OnBodySelected clears
		// _loadingKit itself.
		if (CurrentMenu == SubMenu.Main.ToString() && PreviousMenu == SubMenu.Kit.ToString())
		{
			_loadingCarState = true;
			_loadingKit = true;

			OnBodySelected(_selectedCarState.SelectedBody);

			_loadingCarState = false;
		}
	}

	/// <summary>
	/// Hides all four kit buttons, then shows exactly the requested one.
	/// </summary>
	private void ShowKitButton(GameObject buttonToShow)
	{
		KitBuyButton.SetActive(false);
		KitInstallButton.SetActive(false);
		KitRemoveButton.SetActive(false);
		KitRepairButton.SetActive(false);

		buttonToShow.SetActive(true);
	}

	/// <summary>
	/// Body 0 is the stock body and body 1 the kit offered on this page. With the stock body
	/// selected and the kit owned, it shows Install, or Repair if the kit is unusable. If the kit
	/// is not owned, it previews the kit model with the buy prompt suppressed (unless
	/// updateButtonOnly) and shows Buy. Any other selected body shows Remove.
	/// </summary>
	private void OnOpeningKitMenu(bool updateButtonOnly = false)
	{
		KitSprite.SetSprite(_selectedCarProduct.BodySpriteName);

		if (_selectedCarState.SelectedBody == 0)
		{
			if (_selectedCarState.OwnedBody(1))
			{
				ShowKitButton(_selectedCarState.IsBodyUsable(1) ? KitInstallButton : KitRepairButton);
			}
			else
			{
				if (!updateButtonOnly)
				{
					_loadingKit = true;
					OnBody2Selected();
					_loadingKit = false;
				}

				ShowKitButton(KitBuyButton);
			}
		}
		else
		{
			ShowKitButton(KitRemoveButton);
		}
	}

	public override void OnExit()
	{
		MenuRoot.SetActive(false);
		base.OnExit();
		AudioManager.Instance.PlayFx(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.GarageToMain));
		Singleton<MainMenu>.Instance.OnMainMenu();
	}

	/// <summary>
	/// Editor context-menu helper that adds cash and refreshes the HUD.
	/// </summary>
	[ContextMenu("Add 1000 Cash")]
	private void AddCash()
	{
		Game.StatsData.Cash += 1000;
		Singleton<MainMenu>.Instance.UpdateStatsInfoHud();
	}

	/// <summary>
	/// Resets the targets and applies them immediately, skipping the slerp.
	/// </summary>
	public void ResetCemera()
	{
		ResetTargetRotaion();
		SnapToTargetRotation();
	}

	public void ResetTargetRotaion()
	{
		_targetXRotaion = DefaultXRotaion;
		_targetYRotaion = DefaultYRotaion;
	}

	/// <summary>
	/// The repair check runs every frame, even when CarInfoGroup is hidden; camera input and
	/// rotation run only while it is active.
	/// </summary>
	private void Update()
	{
		CheckForPartRepairState();

		if (!CarInfoGroup.activeSelf)
		{
			return;
		}

		// eulerAngles report 0 to 360, so pitch values stay positive within the clamp range.
		var currentXRotation = CameraPivotXTfm.localRotation.eulerAngles.x;
		var currentYRotation = CameraPivotYTfm.localRotation.eulerAngles.y;

		if (Input.GetMouseButtonDown(0))
		{
			_moveVector = Vector3.zero;
			RaycastHit hit;
			// Only presses whose ray hits the stage box start a drag.
			_downOnCarStageBound = CarStageBounds.Raycast(ViewCamera.ScreenPointToRay(Input.mousePosition), out hit, ViewCamera.farClipPlane);

			if (_downOnCarStageBound)
			{
				// Converts the press to world space at the depth of the box centre, so later
				// deltas are measured in that plane.
				_startTouchPos = ViewCamera.ScreenToWorldPoint(Input.mousePosition.SetAxisValue(2, CarStageBounds.center.z));
			}
		}

		if (_downOnCarStageBound)
		{
			if (Input.GetMouseButton(0))
			{
				var touchPos = ViewCamera.ScreenToWorldPoint(Input.mousePosition.SetAxisValue(2, CarStageBounds.center.z));

				// The start point moves every frame, so _moveVector is a per-frame delta, not the
				// total drag.
				_moveVector = touchPos - _startTouchPos;
				_startTouchPos = touchPos;
			}

			if (Input.GetMouseButtonUp(0))
			{
				_downOnCarStageBound = false;
			}
		}
		
		// DoRotation
		if (Vector3.SqrMagnitude(_moveVector) * StateRotationSpeed > 0.001f)
		{
			// Horizontal drag yaws. Vertical drag pitches at twice StateRotationSpeed, with the
			// sign inverted.
			var newYrotation = currentYRotation + _moveVector.x * StateYRotationSpeed;
			var newXrotation = currentXRotation - _moveVector.y * StateRotationSpeed * 2;

			// Example: pitch 40 with y delta −0.5 gives 40 + 0.5 × 10 × 2 = 50, which is clamped
			// to 45.
			var clampedRotation = Mathf.Clamp(newXrotation, XRotationRange.x, XRotationRange.y);
			
			// The targets are set to the applied pose so the slerp below does not pull back during
			// the drag.
			_targetXRotaion = Quaternion.Euler(clampedRotation, 0f, 0f);
			_targetYRotaion = Quaternion.Euler(0f, newYrotation, 0f);

			CameraPivotXTfm.localRotation = Quaternion.Euler(clampedRotation, 0f, 0f);
			CameraPivotYTfm.localRotation = Quaternion.Euler(0f, newYrotation, 0f);
			
			// Decays the delta so the rotation keeps coasting after release.
			_moveVector = Vector3.Lerp(_moveVector, Vector3.zero, Time.deltaTime * StageRotationSmoothness);
		}

		// The 1° dead zone stops endless tiny slerps once the pivot is close enough.
		if (Quaternion.Angle(CameraPivotXTfm.localRotation, _targetXRotaion) > 1.0f)
		{
			CameraPivotXTfm.localRotation = Quaternion.Slerp(CameraPivotXTfm.localRotation, _targetXRotaion, Time.deltaTime * DefaultingRotationSpeed);
		}

		if (Quaternion.Angle(CameraPivotYTfm.localRotation, _targetYRotaion) > 1.0f)
		{
			CameraPivotYTfm.localRotation = Quaternion.Slerp(CameraPivotYTfm.localRotation, _targetYRotaion, Time.deltaTime * DefaultingRotationSpeed);
		}
	}

	/// <summary>
	/// Uses realtimeSinceStartup, so the once-per-second interval ignores Time.timeScale.
	/// </summary>
	private void CheckForPartRepairState()
	{
		if (Time.realtimeSinceStartup > _nextRepairCheckTime)
		{
			_nextRepairCheckTime = Time.realtimeSinceStartup + RepairCheckInterval;
			_selectedCarState.CheckRepairStates();
		}
	}

	/// <summary>
	/// Refreshes hub icons and saves after any repair. If the Repair page is open, it also rebuilds
	/// the item list so the repaired item loses its icon.
	/// </summary>
	private void OnCarPartRepaired(string partName)
	{
		RefreshCarPartButtons();
		Game.SaveUtility.SaveToDisk();

		if (CurrentMenu == SubMenu.Repair.ToString())
		{
			InitItemListMenu(_itemListType);
		}
	}

	/// <summary>
	/// Default pitch is the top of XRotationRange. Default yaw is whatever the Y pivot holds when
	/// this runs.
	/// </summary>
	[ContextMenu("Set Default Rotation")]
	private void SetDefaultRotations()
	{
		_targetXRotaion = DefaultXRotaion = Quaternion.Euler(XRotationRange.y, 0, 0);
		_targetYRotaion = DefaultYRotaion = CameraPivotYTfm.localRotation;
	}

	private void SnapToTargetRotation()
	{
		CameraPivotXTfm.localRotation = _targetXRotaion;
		CameraPivotYTfm.localRotation = _targetYRotaion;
	}

	#region Car & Kit 

	/// <summary>
	/// Uses the working indices, so previewing an unowned part shows the rate with that part
	/// fitted.
	/// </summary>
	private void UpdateCarRate()
	{
		Utility.SetText(CarRateText, _selectedCarState.CalculateCarRate(_bodyIndexSelected, _wheelSelectedIndex, _spoilerSelectedIndex, _materialSelectedIndex));
	}

	/// <summary>
	/// When the index changes, it caches product and state and copies the saved selections. It then
	/// scales the model to zero over 0.5 s, swaps the parts and scales back to 1.5 after a 0.4 s
	/// delay. _loadingCarState stays true until the second tween ends, blocking car changes and
	/// Back for about 1.4 s.
	/// </summary>
	public void OnCarSelected(int carIndex)
	{
		if (_carIndexSelected != carIndex)
		{
			_loadingCarState = true;
			_carIndexSelected = carIndex;

			_selectedCarProduct = Singleton<DataHolder>.Instance.CarData.CarProductTable[carIndex];
			_selectedCarState = Game.StatsData.GetGarageCarState(carIndex);
			_garageCarIndex = _selectedCarProduct.GarageIndex;

			_bodyIndexSelected = _selectedCarState.SelectedBody;
			_wheelSelectedIndex = _selectedCarState.SelectedWheel;
			_spoilerSelectedIndex = _selectedCarState.SelectedSpoiler;
			_materialSelectedIndex = _selectedCarState.SelectedMaterial;

			RefreshCarPartButtons();

			// The lock icon shows only for cars neither owned nor reachable at the player's level.
			var locked = !_selectedCarState.Owned && Game.StatsData.Level < _selectedCarProduct.CarPrice.PlayerLevel;
			CarLockIcon.SetActive(locked);

			HOTween.To(ModelRoot, 0.5f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseInBack).OnComplete(() =>
			{
				ResetTargetRotaion();
				ModelRoot.localScale = Vector3.one * 1.5f;
				// Unowned cars are shown with part index 0 of every kind.
				OnBodySelected(_selectedCarState.Owned ? _selectedCarState.SelectedBody : 0);
				OnWheelSelected(_selectedCarState.Owned ? _selectedCarState.SelectedWheel : 0);
				OnSpoilerSelected(_selectedCarState.Owned ? _selectedCarState.SelectedSpoiler : 0);
				OnMaterialSelected(_selectedCarState.Owned ? _selectedCarState.SelectedMaterial : 0);
				// Reset to zero so the second tween grows the model from nothing.
				ModelRoot.localScale = Vector3.zero;
				HOTween.To(ModelRoot, 0.5f, new TweenParms().Prop("localScale", Vector3.one * 1.5f).Delay(0.4f).Ease(EaseType.EaseOutBack).OnComplete(() =>
				{
					_loadingCarState = false;
				}));
			}));
		}

		var price = _selectedCarProduct.CarPrice;

		// The car counts as owned for Preview only if it is also within the player's level.
		PreviewMenu.CarOwned = _selectedCarState.Owned && !(price.PlayerLevel > Game.StatsData.Level);

		// Unowned cars and owned cars above the player's level both get a buy setup. The purchase
		// marks the car owned, makes it the saved car, saves, clears history and reopens Preview.
		if (!_selectedCarState.Owned || (price.PlayerLevel > Game.StatsData.Level))
		{
			price.ItemName = _selectedCarProduct.Name + "_Car";
			price.SpriteName = _selectedCarProduct.SpecSpriteName;
			PreviewMenu.BuyMenu.SetupMenu(price, () => {
				_selectedCarState.Owned = true;
				_selectedCarState.CarId = carIndex;

				Game.StatsData.CarIndex = carIndex;

				Game.SaveUtility.SaveToDisk();
				ClearHistory();

				PreviewMenu.CarOwned = true;

				OpenMenu(SubMenu.Preview.ToString());
			});

			OpenMenu(SubMenu.Preview.ToString());
		}
		else
		{
			OpenMenu(SubMenu.Preview.ToString());
		}
	}

	/// <summary>
	/// Destroys the previous instance held in instanceRef and spawns the prefab at the root's local
	/// origin. Only z is scaled, for example a multiplier of 1.2 gives (1, 1, 1.2).
	/// </summary>
	private void LoadPartModel(Transform prefab, Transform modelRoot, ref GameObject instanceRef, float scaleMultiplier = 1f)
	{
		if (instanceRef != null)
		{
			Destroy(instanceRef);
		}

		// Spawned in world space, then reparented; the local values are reset afterwards so the
		// root's transform applies.
		var partInstance = Instantiate(prefab, Vector3.zero, Quaternion.identity);
		partInstance.parent = modelRoot;
		partInstance.localPosition = Vector3.zero;
		partInstance.localRotation = Quaternion.identity;

		var scale = Vector3.one;
		scale.z *= scaleMultiplier;

		partInstance.localScale = scale;
		instanceRef = partInstance.gameObject;
	}

	/// <summary>
	/// An owned body within level that is usable, or any owned body while loading, is committed as
	/// SelectedBody and only the kit buttons are refreshed. An owned but unusable body opens
	/// Repair. An unowned or over-level body opens the buy menu unless _loadingKit is set. The
	/// saved material and wheel are then reapplied, because the material list and the wheel scale
	/// both depend on the body.
	/// </summary>
	public void OnBodySelected(int bodyIndex)
	{
		_bodyIndexSelected = bodyIndex;
		UpdateCarRate();

		Utility.SetText(CarNameText, NBidi.NBidi.LogicalToVisual(_selectedCarProduct.BodyNames[bodyIndex]));
		if (bodyIndex < 0)
		{
			return;
		}

		var bodyModelPrefab = _selectedCarProduct.BodyModels[bodyIndex];

		LoadPartModel(bodyModelPrefab, ModelRoot, ref _bodyInstance);

		var price = _selectedCarProduct.BodyPrices[bodyIndex];

		if (_selectedCarState.OwnedBody(bodyIndex) && price.PlayerLevel <= Game.StatsData.Level)
		{
			if (_selectedCarState.IsBodyUsable(bodyIndex) || _loadingCarState)
			{
				_selectedCarState.SelectedBody = bodyIndex;

				if (!_loadingCarState)
				{
					AudioManager.Instance.PlayFx(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.BodyKitSelect));
				}

				OnOpeningKitMenu(true);
			}
			else
			{
				// _bodyIndexSelected already equals bodyIndex here, so the repair price is that of
				// the chosen body.
				RepairMenu.SetupMenu(CarData.GetBodyPartName(bodyIndex), _selectedCarState, _selectedCarProduct.BodyPrices[_bodyIndexSelected]);
				OpenMenu(SubMenu.Repair.ToString());
			}
		}
		else
		{
			if (!_loadingKit)
			{
				// Item name is the prefab name up to its last underscore, for example "KitA_Body"
				// gives "KitA". Prefab names therefore need an underscore, or Substring gets −1
				// and throws.
				price.ItemName = bodyModelPrefab.name.Substring(0, bodyModelPrefab.name.LastIndexOf("_"));
				price.SpriteName = _selectedCarProduct.BodySpriteName;
				BuyMenu.SetupMenu(price, () =>
				{
					_selectedCarState.OwnedBodies.Add(bodyIndex);
					_selectedCarState.SelectedBody = bodyIndex;

					if (!_loadingCarState)
					{
						AudioManager.Instance.PlayFx(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.BodyKitSelect));
					}

					Messaging.Stats.Fire(EventStatChange.AssetBought, new MessageItemStatsCounter { Item = bodyModelPrefab.name });
					Game.StatsData.IncreamentItemBoughtCount(price.ItemName);
					Game.SaveUtility.SaveToDisk();
					BackToPrevious();
				});

				OpenMenu(SubMenu.BuyItem.ToString());
			}
		}

		// The caller's flag is saved and restored so the nested reselections run silently without
		// changing the caller's loading state.
		var loadingCarState = _loadingCarState;
		_loadingCarState = true;
		OnMaterialSelected(_selectedCarState.SelectedMaterial);

		OnWheelSelected(_selectedCarState.SelectedWheel);

		_loadingCarState = loadingCarState;
		_loadingKit = false;
	}

	/// <summary>
	/// Follows the body pattern, but the buy branch is not gated by either loading flag, so an
	/// unowned wheel opens the buy menu even during a load.
	/// </summary>
	public void OnWheelSelected(int wheelIndex)
	{
		_wheelSelectedIndex = wheelIndex;
		UpdateCarRate();

		if (wheelIndex < 0)
		{
			return;
		}

		var wheelModelPrefab = _selectedCarProduct.WheelModels[wheelIndex];
		// Any body other than 0 stretches the wheel's z scale by KitWheelScale.
		LoadPartModel(wheelModelPrefab, ModelRoot, ref _wheelInstance, _bodyIndexSelected > 0 ? _selectedCarProduct.KitWheelScale : 1f);

		var price = _selectedCarProduct.WheelPrices[wheelIndex];

		if (_selectedCarState.OwnedWheel(wheelIndex) && price.PlayerLevel <= Game.StatsData.Level)
		{
			if (_selectedCarState.IsWheelUsable(wheelIndex) || _loadingCarState)
			{
				_selectedCarState.SelectedWheel = wheelIndex;

				if (!_loadingCarState)
				{
					AudioManager.Instance.PlayFx(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.WheelSelect));
				}
			}
			else
			{
				RepairMenu.SetupMenu(CarData.GetWheelPartName(wheelIndex), _selectedCarState, _selectedCarProduct.WheelPrices[_wheelSelectedIndex]);
				OpenMenu(SubMenu.Repair.ToString());
			}
		}
		else
		{
			price.ItemName = wheelModelPrefab.name.Substring(0, wheelModelPrefab.name.LastIndexOf("_"));
			price.SpriteName = _selectedCarProduct.WheelSpriteNames[wheelIndex];
			BuyMenu.SetupMenu(price, () =>
		   {
				_selectedCarState.OwnedWheels.Add(wheelIndex);
				_selectedCarState.SelectedWheel = wheelIndex;

				if (!_loadingCarState)
				{
					AudioManager.Instance.PlayFx(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.WheelSelect));
				}

				Game.SaveUtility.SaveToDisk();

				Messaging.Stats.Fire(EventStatChange.AssetBought, new MessageItemStatsCounter { Item = price.ItemName });
				Game.StatsData.IncreamentItemBoughtCount(price.ItemName);

				BackToPrevious();
			});

			OpenMenu(SubMenu.BuyItem.ToString());
		}
	}

	/// <summary>
	/// Same pattern as wheels. Afterwards the saved material is reapplied, because the spoiler was
	/// just re-spawned and LoadMaterials recolors it.
	/// </summary>
	public void OnSpoilerSelected(int spoilerIndex)
	{
		_spoilerSelectedIndex = spoilerIndex;
		UpdateCarRate();

		if (spoilerIndex < 0)
		{
			return;
		}

		var spoilerPrefab = _selectedCarProduct.SpoilerModels[spoilerIndex];
		LoadPartModel(spoilerPrefab, ModelRoot, ref _spoilerInstance);

		var price = _selectedCarProduct.SpoilerPrices[spoilerIndex];

		if (_selectedCarState.OwnedSpoilerr(spoilerIndex) && price.PlayerLevel <= Game.StatsData.Level)
		{
			if (_selectedCarState.IsSpoilerUsable(spoilerIndex) || _loadingCarState)
			{
				_selectedCarState.SelectedSpoiler = spoilerIndex;

				if (!_loadingCarState)
				{
					AudioManager.Instance.PlayFx(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.WingSelect));
				}
			}
			else
			{
				RepairMenu.SetupMenu(CarData.GetSpoilerPartName(spoilerIndex), _selectedCarState, _selectedCarProduct.SpoilerPrices[_spoilerSelectedIndex]);
				OpenMenu(SubMenu.Repair.ToString());
			}
		}
		else
		{
			price.ItemName = spoilerPrefab.name.Substring(0, spoilerPrefab.name.LastIndexOf("_"));
			price.SpriteName = _selectedCarProduct.SpoilerSpriteNames[spoilerIndex];
			BuyMenu.SetupMenu(price, () =>
			{
				_selectedCarState.OwnedSpoiler.Add(spoilerIndex);
				_selectedCarState.SelectedSpoiler = spoilerIndex;

				if (!_loadingCarState)
				{
					AudioManager.Instance.PlayFx(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.WingSelect));
				}

				Game.SaveUtility.SaveToDisk();

				Messaging.Stats.Fire(EventStatChange.AssetBought, new MessageItemStatsCounter { Item = price.ItemName });
				Game.StatsData.IncreamentItemBoughtCount(price.ItemName);

				BackToPrevious();
			});

			OpenMenu(SubMenu.BuyItem.ToString());
		}

		var loadingCarState = _loadingCarState;
		_loadingCarState = true;
		OnMaterialSelected(_selectedCarState.SelectedMaterial);
		_loadingCarState = loadingCarState;
	}

	/// <summary>
	/// Replaces each material slot listed by SwappableMaterial with the chosen body or spoiler
	/// material. The array is read, edited and assigned back because Unity's sharedMaterials getter
	/// returns a copy. The body instance is expected to exist; only the spoiler instance is
	/// null-checked.
	/// </summary>
	private void LoadMaterials(List<CarMaterialProduct> materials, int materialIndex, GameObject bodyInstance, GameObject spoilerInstance)
	{
		var swapMaterials = bodyInstance.GetComponent<SwappableMaterial>();
		if (swapMaterials != null)
		{
			foreach (var i in swapMaterials.MaterialIndecis)
			{
				var materialSharedMaterials = swapMaterials.Renderer.sharedMaterials;
				materialSharedMaterials[i] = materials[materialIndex].BodyMaterial;
				swapMaterials.Renderer.sharedMaterials = materialSharedMaterials;
			}
		}

		if (spoilerInstance != null)
		{
			swapMaterials = spoilerInstance.GetComponent<SwappableMaterial>();
			if (swapMaterials != null)
			{
				foreach (var i in swapMaterials.MaterialIndecis)
				{
					var materialSharedMaterials = swapMaterials.Renderer.sharedMaterials;
					materialSharedMaterials[i] = materials[materialIndex].SpoilerMaterial;
					swapMaterials.Renderer.sharedMaterials = materialSharedMaterials;
				}
			}
		}
	}

	/// <summary>
	/// The material palette belongs to the current body, so ownership is checked per body and
	/// index. For example, body 1 reads Materials[1].KitMaterials. The buy prompt appears only when
	/// not loading.
	/// </summary>
	public void OnMaterialSelected(int materialIndex)
	{
		_materialSelectedIndex = materialIndex;
		UpdateCarRate();

		if (materialIndex < 0)
		{
			return;
		}

		var materials = _selectedCarProduct.Materials[_bodyIndexSelected].KitMaterials;

		LoadMaterials(materials, materialIndex, _bodyInstance, _spoilerInstance);

		// The price comes from SportMaterialPrices by index, whichever body is selected.
		var price = _selectedCarProduct.SportMaterialPrices[materialIndex];

		if (_selectedCarState.IsOwnedMaterial(_bodyIndexSelected, materialIndex) && price.PlayerLevel <= Game.StatsData.Level)
		{
			if (_selectedCarState.IsMaterialUsable(materialIndex) || _loadingCarState)
			{
				_selectedCarState.SelectedMaterial = materialIndex;

				if (!_loadingCarState)
				{
					AudioManager.Instance.PlayFx(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.ColorSelect));
				}
			}
			else
			{
				RepairMenu.SetupMenu(CarData.GetMaterialPartName(materialIndex), _selectedCarState, _selectedCarProduct.SportMaterialPrices[_materialSelectedIndex]);
				OpenMenu(SubMenu.Repair.ToString());
			}
			
		}
		else
		{
			if (!_loadingCarState)
			{
				var itemName = materials[materialIndex].BodyMaterial.name;

				price.ItemName = itemName.Substring(0, itemName.LastIndexOf("_"));
				price.SpriteName = _selectedCarProduct.MaterialSpriteNames[materialIndex];
				BuyMenu.SetupMenu(price, () =>
				{
					_selectedCarState.AddToOwnedMaterial(_bodyIndexSelected, materialIndex);
					_selectedCarState.SelectedMaterial = materialIndex;

					if (!_loadingCarState)
					{
						AudioManager.Instance.PlayFx(SingletonScriptable<AudioDataBase>.Instance.GetClip(AudioTypeName.ColorSelect));
					}

					Game.SaveUtility.SaveToDisk();

					Messaging.Stats.Fire(EventStatChange.AssetBought, new MessageItemStatsCounter { Item = price.ItemName });
					Messaging.Stats.Fire(EventStatChange.AnyItemCollected);
					Game.StatsData.IncreamentItemBoughtCount(price.ItemName);

					BackToPrevious();
				});

				OpenMenu(SubMenu.BuyItem.ToString());
			}
		}
	}

	/// <summary>
	/// Builds a second car from explicit indices under ModelRootNet, with no ownership, price or
	/// menu logic. Every index must be valid for that car's lists.
	/// </summary>
	public void LoadNetCarModel(int carIndex, int bodyIndex, int wheelIndex, int spoilerIndex, int materialIndex)
	{
		var carProduct = Singleton<DataHolder>.Instance.CarData.CarProductTable[carIndex];

		LoadPartModel(carProduct.BodyModels[bodyIndex], ModelRootNet, ref _bodyInstanceNet);
		LoadPartModel(carProduct.WheelModels[wheelIndex], ModelRootNet, ref _wheelInstanceNet);
		LoadPartModel(carProduct.SpoilerModels[spoilerIndex], ModelRootNet, ref _spoilerInstanceNet);

		LoadMaterials(carProduct.Materials[bodyIndex].KitMaterials, materialIndex, _bodyInstanceNet, _spoilerInstanceNet);
	}

	/// <summary>
	/// Button handlers mapping the three body buttons to body indices 0, 1 and 2.
	/// </summary>
	private void OnBody1Selected()
	{
		OnBodySelected(0);
	}

	private void OnBody2Selected()
	{
		OnBodySelected(1);
	}

	private void OnBody3Selected()
	{
		OnBodySelected(2);
	}

	/// <summary>
	/// Does nothing if the car has no music entry or its music is already bought. Otherwise it
	/// prices the track in gold. The purchase marks it bought, saves, refreshes the available
	/// musics and plays the clip.
	/// </summary>
	private void OnCarMusicSelected()
	{
		var carMusicTable = GameDesignSettings.Instance.MusicDataBase.CarIndexMusicTable;
		if (!carMusicTable.ContainsKey(_carIndexSelected))
		{
			return;
		}

		if (Game.StatsData.CarMusicIsBought(_carIndexSelected))
		{
			return;
		}

		var musicInfo = carMusicTable[_carIndexSelected];

		var music = new VirtualPrice();
		// For example, car 3 gives "Music_C_3".
		music.ItemName = "Music_C_" + _carIndexSelected;
		music.SpriteName = "Button_Frame_Fill";
		music.GoldPrice = musicInfo.Price;

		BuyMenu.SetupMenu(music, () =>
		{
			Game.StatsData.CarMusicsBought[_carIndexSelected] = true;
			Game.SaveUtility.SaveToDisk();
			SingletonMono<MusicManager>.Instance.UpdateAvaialbleMusics();
			SingletonMono<MusicManager>.Instance.PlayMusic(musicInfo.Clip.name);

			BackToPrevious();
		});

		OpenMenu(SubMenu.BuyItem.ToString());

	}

	/// <summary>
	/// Gathers the list buttons ordered by Index and picks the click handler, usability check,
	/// prices and sprites for the list type. It reselects the saved item silently so any preview
	/// reverts, then configures each button.
	/// </summary>
	private void InitItemListMenu(ItemListType itemListType)
	{
		_itemListType = itemListType;

		// Cast<Transform> enumerates the root's direct children; each must carry a
		// SelectionButton.
		var buttonsList = ItemListButtonsRoot.Cast<Transform>().Where(tfm => tfm != ItemListButtonsRoot).Select(tfm => tfm.GetComponent<SelectionButton>()).OrderBy(b => b.Index).ToList();

		Action<int> onClick = null;
		Func<int, bool> isUsableCallback = null;
		VirtualPrice[] priceList;
		string[] spriteNames;
		var selectedIndex = 0;

		switch (itemListType)
		{
			case ItemListType.Wheel:
				onClick = OnWheelSelected;
				selectedIndex = _selectedCarState.SelectedWheel;
				isUsableCallback = _selectedCarState.IsWheelUsable;
				priceList = _selectedCarProduct.WheelPrices;
				spriteNames= _selectedCarProduct.WheelSpriteNames;

				// Loading mode lets an unusable saved wheel be shown without opening Repair.
				_loadingCarState = true;
				OnWheelSelected(selectedIndex);
				_loadingCarState = false;

				break;
			case ItemListType.Spoiler:
				onClick = OnSpoilerSelected;
				selectedIndex = _selectedCarState.SelectedSpoiler;
				isUsableCallback = _selectedCarState.IsSpoilerUsable;
				priceList = _selectedCarProduct.SpoilerPrices;
				spriteNames = _selectedCarProduct.SpoilerSpriteNames;

				_loadingCarState = true;
				OnSpoilerSelected(selectedIndex);
				_loadingCarState = false;

				break;
			case ItemListType.Material:
				onClick = OnMaterialSelected;
				selectedIndex = _selectedCarState.SelectedMaterial;
				isUsableCallback = _selectedCarState.IsMaterialUsable;
				priceList = _selectedCarProduct.SportMaterialPrices;
				spriteNames = _selectedCarProduct.MaterialSpriteNames;

				_loadingCarState = true;
				OnMaterialSelected(selectedIndex);
				_loadingCarState = false;
				
				break;
			default:
				throw new ArgumentOutOfRangeException("itemListType");
		}

		for (var i = 0; i < buttonsList.Count; i++)
		{
			var button = buttonsList[i];

			// Buttons beyond the sprite list keep their current icon, and names missing from the
			// atlas (id −1) are skipped. priceList is indexed for every button, so it needs at
			// least as many entries as there are buttons.
			if (i < spriteNames.Length)
			{
				var spriteId = button.IconSprite.GetSpriteIdByName(spriteNames[i]);
				if (spriteId != -1)
				{
					button.IconSprite.spriteId = spriteId;
				}
			}

			button.Click = onClick;
			// Selection compares button.Index with the saved choice, while lock and repair state
			// use the button's position i in the sorted list.
			button.Selected = button.Index == selectedIndex;
			var isLocked = Game.StatsData.Level < priceList[i].PlayerLevel;
			button.LockIcon.SetActive(isLocked);
			// Locked items never show a repair icon.
			button.RepairIcon.SetActive(!isLocked && !isUsableCallback(i));
		}
	}

	/// <summary>
	/// The sprite number is level + 1, clamped to [0, MaxTuneLevel]; for example, level 2 gives
	/// "Upgrade_Level03".
	/// </summary>
	private string GetTuneLevelSpriteName(int level)
	{
		return string.Format("Upgrade_Level0{0}", Mathf.Clamp(level + 1, 0, GameDesignSettings.MaxTuneLevel));
	}

	private void RefereshPreviewMenu()
	{
		// Falls back to the body sprite when the car has no spec sprite.
		PreviewMenu.CarSpecSprite.SetSprite(string.IsNullOrEmpty(_selectedCarProduct.SpecSpriteName) ? _selectedCarProduct.BodySpriteName : _selectedCarProduct.SpecSpriteName);
		PreviewMenu.ShowMenu(_carIndexSelected);
	}

	private void RefreshTunePage()
	{
		TuneSpeedLevelSprite.spriteId = TuneSpeedLevelSprite.GetSpriteIdByName(GetTuneLevelSpriteName(_selectedCarState.SpeedRangeLevel));
		TuneAccelerationLevelSprite.spriteId = TuneAccelerationLevelSprite.GetSpriteIdByName(GetTuneLevelSpriteName(_selectedCarState.AccelerationLevel));
		TuneNitroDurationLevelSprite.spriteId = TuneNitroDurationLevelSprite.GetSpriteIdByName(GetTuneLevelSpriteName(_selectedCarState.NitroDurationLevel));
		TuneHealthLevelSprite.spriteId = TuneHealthLevelSprite.GetSpriteIdByName(GetTuneLevelSpriteName(_selectedCarState.HealthLevel));
		TuneHandlingLevelSprite.spriteId = TuneHandlingLevelSprite.GetSpriteIdByName(GetTuneLevelSpriteName(_selectedCarState.TrackChangeSpeedLevel));
	}

	/// <summary>
	/// Each tune handler stores the stat's level holder, its price list and its icon, then starts
	/// the shared purchase flow.
	/// </summary>
	private void OnTuneSpeedPressed()
	{
		_tuneParamterRefrence = _selectedCarState.SpeedRangeLevel;
		_tunePriceList = _selectedCarProduct.SpeedRangePrices;
		_tuneIconSpriteId = TuneSpeedIcon.spriteId;
		TuneSelectedParameter();
	}

	private void OnTuneAccelerationPressed()
	{
		_tuneParamterRefrence = _selectedCarState.AccelerationLevel;
		_tunePriceList = _selectedCarProduct.AccelerationPrices;
		_tuneIconSpriteId = TuneAccelerationIcon.spriteId;
		TuneSelectedParameter();
	}

	private void OnTuneNitroDurationPressed()
	{
		_tuneParamterRefrence = _selectedCarState.NitroDurationLevel;
		_tunePriceList = _selectedCarProduct.NitroDurationPrices;
		_tuneIconSpriteId = TuneNitroDurationIcon.spriteId;
		TuneSelectedParameter();
	}

	private void OnTuneHealthPressed()
	{
		_tuneParamterRefrence = _selectedCarState.HealthLevel;
		_tunePriceList = _selectedCarProduct.HealthPrices;
		_tuneIconSpriteId = TuneHealthIcon.spriteId;
		TuneSelectedParameter();
	}

	private void OnTuneHandlingPressed()
	{
		_tuneParamterRefrence = _selectedCarState.TrackChangeSpeedLevel;
		_tunePriceList = _selectedCarProduct.TrackChangeSpeedPrices;
		_tuneIconSpriteId = TuneHandlingIcon.spriteId;
		TuneSelectedParameter();
	}

	/// <summary>
	/// Level 3 is the cap, and the price of the next level is entry Value + 1; for example, level 1
	/// buys with prices[2], so each price list needs entries up to index 3. A purchase increments
	/// the level and saves. Below the cap it immediately offers the next level, and at the cap it
	/// goes back. The level sprite id always comes from TuneSpeedLevelSprite's collection.
	/// </summary>
	private void TuneSelectedParameter()
	{
		if (_tuneParamterRefrence.Value >= 3)
		{
			return;
		}

		var nextPrice = _tunePriceList[_tuneParamterRefrence.Value + 1];
		BuyMenu.SetupTuningMenu(nextPrice, () =>
		{
			_tuneParamterRefrence.Value++;

			Game.SaveUtility.SaveToDisk();

			if (_tuneParamterRefrence.Value < 3)
			{
				TuneSelectedParameter();
			}
			else
			{
				BackToPrevious();
			}
		}, TuneSpeedLevelSprite.GetSpriteIdByName(GetTuneLevelSpriteName(_tuneParamterRefrence.Value)), _tuneIconSpriteId);
		
		OpenMenu(SubMenu.BuyItem.ToString());
	}

	private void OnCustomizePressed()
	{
		OpenMenu(SubMenu.Main.ToString());
	}

	private void OnTuningPressed()
	{
		OpenMenu(SubMenu.Tuning.ToString());
	}

	private void OnKitPressed()
	{
		OpenMenu(SubMenu.Kit.ToString());
	}

	private void OnAssetsHubPressed()
	{
		OpenMenu(SubMenu.AssetsHub.ToString());
	}

	private void OnAssetsWheelPressed()
	{
		InitItemListMenu(ItemListType.Wheel);
		OpenMenu(SubMenu.ItemList.ToString());
	}

	private void OnAssetsSpoilerPressed()
	{
		InitItemListMenu(ItemListType.Spoiler);
		OpenMenu(SubMenu.ItemList.ToString());
	}
	
	/// <summary>
	/// Only the stock body uses the material item list; any other body opens the KitColor page
	/// instead.
	/// </summary>
	private void OnAssetsMaterialPressed()
	{
		if (_bodyIndexSelected == 0)
		{
			InitItemListMenu(ItemListType.Material);
			OpenMenu(SubMenu.ItemList.ToString());
		}
		else
		{
			OpenMenu(SubMenu.KitColor.ToString());
		}
		
	}

	private void OnItemsPressed()
	{
		OpenMenu(SubMenu.Items.ToString());
	}

	private void OnCarMusicPressed()
	{
		OpenMenu(SubMenu.CarMusicMenu.ToString());
	}

	private void OnMusicPressed()
	{
		OpenMenu(SubMenu.Music.ToString());
	}

	private void OnBuyItemMenuPressed()
	{
		OpenMenu(SubMenu.BuyItem.ToString());
	}

	private void OnLeftCarPressed()
	{
		OnCarChange(-1);
	}

	private void OnRightCarPressed()
	{
		OnCarChange(1);
	}

	/// <summary>
	/// Steps through CarProducts in garage order without wrapping, and is ignored while a car is
	/// loading. For example, at position 0 with dir −1 the clamp keeps 0 and it returns. The
	/// product's Index converts the garage position back to a car index.
	/// </summary>
	private void OnCarChange(int dir)
	{
		if (_loadingCarState)
		{
			return;
		}

		var garageIndex = Mathf.Clamp(_garageCarIndex + dir, 0, Singleton<DataHolder>.Instance.CarData.CarProducts.Count - 1);
		if (garageIndex == _garageCarIndex)
		{
			return;
		}

		ClearHistory();
		var newCarIndex = Singleton<DataHolder>.Instance.CarData.CarProducts[garageIndex].Index;

		OnCarSelected(newCarIndex);
	}

	/// <summary>
	/// Position of the selected car in CarProducts, taken from GarageIndex in OnCarSelected;
	/// OnCarChange steps from it.
	/// </summary>
	private int _garageCarIndex;

	#endregion
}

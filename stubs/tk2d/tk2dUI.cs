// Stand-in for the 2D toolkit's UI (tk2dUIItem, tk2dUIToggleButton, tk2dUIToggleButtonGroup, tk2dUIProgressBar,
// tk2dUIManager) and its older tk2dButton: buttons raise their events and send their method names to their
// target objects as the toolkit does; a press is made by the host with tk2dUIItem.SimulateClick.
using System;
using UnityEngine;

/// <summary>A pressable UI item (a button).</summary>
public class tk2dUIItem : MonoBehaviour
{
    /// <summary>The object that is sent SendMessageOnClickMethodName when the item is clicked.</summary>
    public GameObject sendMessageTarget;
    public string SendMessageOnClickMethodName = "";

    [NonSerialized] bool _pressed;

    public event Action OnDown;
    public event Action OnUp;
    public event Action OnClick;
    public event Action OnRelease;

    /// <summary>Host: one whole press of the item (down, up, click, release, in the toolkit's order), as a
    /// touch that goes down and comes up on it. Only an active and enabled item reacts.</summary>
    public void SimulateClick()
    {
        if (!isActiveAndEnabled) return;
        _pressed = true;
        if (OnDown != null) OnDown();
        if (!_pressed) return;
        _pressed = false;
        if (OnUp != null) OnUp();
        if (OnClick != null) OnClick();
        if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnClickMethodName))
            sendMessageTarget.SendMessage(SendMessageOnClickMethodName, this, SendMessageOptions.RequireReceiver);
        if (OnRelease != null) OnRelease();
    }

    /// <summary>Ends a press that is under way without a click.</summary>
    internal void ClearPress()
    {
        if (!_pressed) return;
        _pressed = false;
        if (OnRelease != null) OnRelease();
    }
}

/// <summary>An on/off button: flips on its item's click.</summary>
public class tk2dUIToggleButton : MonoBehaviour
{
    /// <summary>The item whose click flips the toggle (this object's item when none is given).</summary>
    public tk2dUIItem uiItem;
    [SerializeField] bool isOn;
    /// <summary>The object that is sent SendMessageOnToggleMethodName (with this toggle) when a click flips it.</summary>
    public GameObject sendMessageTarget;
    public string SendMessageOnToggleMethodName = "";
    [NonSerialized] internal bool isInToggleGroup;
    [NonSerialized] tk2dUIItem _subscribed;

    public event Action<tk2dUIToggleButton> OnToggle;

    public bool IsOn
    {
        get { return isOn; }
        set
        {
            if (isOn == value) return;
            isOn = value;
            if (OnToggle != null) OnToggle(this);
        }
    }

    internal void SetQuietly(bool value) { isOn = value; }

    void OnEnable()
    {
        if (uiItem == null) uiItem = GetComponent<tk2dUIItem>();
        if (uiItem == null) return;
        _subscribed = uiItem;
        uiItem.OnClick += ButtonClick;
    }

    void OnDisable()
    {
        if (!ReferenceEquals(_subscribed, null)) _subscribed.OnClick -= ButtonClick;
        _subscribed = null;
    }

    void ButtonClick()
    {
        // In a group a click turns a toggle on; only the group turns it off.
        if (isInToggleGroup && isOn) return;
        IsOn = !isOn;
        // The message goes with a player's click only: the game sets IsOn from code to show saved state.
        if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnToggleMethodName))
            sendMessageTarget.SendMessage(SendMessageOnToggleMethodName, this, SendMessageOptions.RequireReceiver);
    }
}

/// <summary>Toggles of which one is on: the selected one.</summary>
public class tk2dUIToggleButtonGroup : MonoBehaviour
{
    public tk2dUIToggleButton[] ToggleBtns = new tk2dUIToggleButton[0];
    [SerializeField] int selectedIndex;
    /// <summary>The object that is sent SendMessageOnChangeMethodName (with this group) on each change.</summary>
    public GameObject sendMessageTarget;
    public string SendMessageOnChangeMethodName = "";
    [NonSerialized] tk2dUIToggleButton[] _subscribed;

    public event Action<tk2dUIToggleButtonGroup> OnChange;

    /// <summary>The selected toggle's index: setting a new one turns that toggle on and the others off and
    /// raises OnChange.</summary>
    public int SelectedIndex
    {
        get { return selectedIndex; }
        set
        {
            if (selectedIndex == value) return;
            selectedIndex = value;
            for (var i = 0; i < ToggleBtns.Length; i++)
                if (ToggleBtns[i] != null) ToggleBtns[i].IsOn = i == selectedIndex;
            if (OnChange != null) OnChange(this);
            if (sendMessageTarget != null && !string.IsNullOrEmpty(SendMessageOnChangeMethodName))
                sendMessageTarget.SendMessage(SendMessageOnChangeMethodName, this, SendMessageOptions.RequireReceiver);
        }
    }

    void Awake()
    {
        for (var i = 0; i < ToggleBtns.Length; i++)
        {
            if (ToggleBtns[i] == null) continue;
            ToggleBtns[i].isInToggleGroup = true;
            ToggleBtns[i].SetQuietly(i == selectedIndex);
        }
    }

    void OnEnable()
    {
        _subscribed = (tk2dUIToggleButton[])ToggleBtns.Clone();
        foreach (var toggle in _subscribed)
            if (toggle != null) toggle.OnToggle += ButtonToggle;
    }

    void OnDisable()
    {
        if (_subscribed == null) return;
        foreach (var toggle in _subscribed)
            if (!ReferenceEquals(toggle, null)) toggle.OnToggle -= ButtonToggle;
        _subscribed = null;
    }

    void ButtonToggle(tk2dUIToggleButton toggle)
    {
        if (toggle.IsOn) SelectedIndex = Array.IndexOf(ToggleBtns, toggle);
    }
}

/// <summary>A progress bar: Value from 0 to 1.</summary>
public class tk2dUIProgressBar : MonoBehaviour
{
    [SerializeField] float percent;

    public float Value
    {
        get { return percent; }
        set { percent = Mathf.Clamp01(value); }
    }
}

/// <summary>The scene's UI manager (made on first use when the scene has none).</summary>
public class tk2dUIManager : MonoBehaviour
{
    static tk2dUIManager _instance;

    public static tk2dUIManager Instance
    {
        get
        {
            if (_instance == null) _instance = FindObjectOfType<tk2dUIManager>();
            if (_instance == null) _instance = new GameObject("tk2dUIManager").AddComponent<tk2dUIManager>();
            return _instance;
        }
    }

    void Awake()
    {
        if (_instance == null) _instance = this;
    }

    /// <summary>Ends, without a click, the presses under way on the items below this one.</summary>
    public void OverrideClearAllChildrenPresses(tk2dUIItem item)
    {
        foreach (var child in item.GetComponentsInChildren<tk2dUIItem>(true))
            if (child != item) child.ClearPress();
    }
}

/// <summary>The toolkit's older button: sends messageName to targetObject.</summary>
public class tk2dButton : MonoBehaviour
{
    public GameObject targetObject;
    public string messageName = "";
}

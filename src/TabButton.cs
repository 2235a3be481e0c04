using UnityEngine;

/// <summary>
/// A tab that shows one of two state objects and its menu root according to Active. Awake pushes
/// the initial false value into the objects.
/// </summary>
public class TabButton : MonoBehaviour
{
    private bool _active;

    public GameObject ActiveState;
    public GameObject DeactiveState;
    public tk2dUIItem UiItem;
    public GameObject MenuRoot;

    public bool Active
    {
        get { return _active; }
        set
        {
            _active = value;
            ActiveState.SetActive(_active);
            DeactiveState.SetActive(!_active);
            MenuRoot.SetActive(_active);
        }
    }

    private void Awake()
    {
        // Assigning the property to itself runs the setter, so the objects match the starting
        // state.
        Active = Active;
    }
}

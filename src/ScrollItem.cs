/*
 * Base for the items ScrollArea lays out; caches its transform and gives subclasses an Init hook
 * with the item's list index.
 */
using UnityEngine;

public class ScrollItem : MonoBehaviour
{
    private Transform _transform;
    public Transform Transform
    {
        get
        {
            if (_transform != null)
            {
                return _transform;
            }

            return _transform = transform;
        }
    }

    public virtual void Init(int itemIndex)
    {
    }
}

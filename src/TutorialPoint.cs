/*
 * Marks a tutorial step with its type, slow-motion distance and text key; Init, called from Awake,
 * fills Collider from this object unless it was already set.
 */
using UnityEngine;

public class TutorialPoint : MonoBehaviour
{
    public TutorialType TutorialType;
    public float TutorialDistance;
    public string Text;

    public Collider Collider { get; set; }

    public void Init()
    {
        if (Collider == null)
        {
            Collider = GetComponent<Collider>();
        }
    }

    private void Awake()
    {
        Init();
    }
}

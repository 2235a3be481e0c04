/*
 * Hides ObjectToEnable on Awake. When PlayerCrashed fires, it deactivates both this object and
 * ObjectToEnable, and it unregisters the handler on destroy.
 */
using UnityEngine;

public class OvertakeSwitcher : MonoBehaviour
{
    public GameObject ObjectToEnable;
    // Use this for initialization
    void Awake()
    {
        Messaging.Game.Register(EventGame.PlayerCrashed, OnPlayerCrashed);

        ObjectToEnable.SetActive(false);

    }

    void OnPlayerCrashed()
    {
        gameObject.SetActive(false);
        ObjectToEnable.SetActive(false);
    }

    void OnDestroy()
    {
        Messaging.Game.UnRegister(EventGame.PlayerCrashed, OnPlayerCrashed);
    }
}

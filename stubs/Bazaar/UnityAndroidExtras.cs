// Stand-in for the UnityAndroidExtras plug-in (Android toasts, installed-app checks, immersive mode):
// no other app is installed here and a toast is written to the log.
using UnityEngine;

public class UnityAndroidExtras
{
    public static readonly UnityAndroidExtras instance = new UnityAndroidExtras();

    public bool isApplicationIstalled(string packageName)
    {
        return false;
    }

    public void makeToast(string text, int duration)
    {
        Debug.Log("[Toast] " + text);
    }

    public void setImmersiveMode()
    {
    }
}

/*
 * Opens the store app's details page for a package on Android: it builds an intent through Unity's
 * Java bridge and has the current Unity activity start it.
 */
using System;
using UnityEngine;

public class BazaarUtility
{
    static AndroidJavaObject _rateIntentObject;
    static AndroidJavaObject _rateCurrentActivity;

    public static void RateAppInBazaar(string packageName)
    {
        // The intent and activity are built on the first call and kept in statics. Later calls
        // reuse that intent, whose data URI holds the first call's packageName.
        if (_rateCurrentActivity == null)
        {
            var javaClass = new AndroidJavaClass("android.content.Intent");
            _rateIntentObject = new AndroidJavaObject("android.content.Intent");

            var javaClassUri = new AndroidJavaClass("android.net.Uri");

            _rateIntentObject.Call<AndroidJavaObject>("setAction", javaClass.GetStatic<string>("ACTION_EDIT"));
            _rateIntentObject.Call<AndroidJavaObject>("setData",
                                javaClassUri.CallStatic<AndroidJavaObject>("parse",
                                    "bazaar://details?id=" + packageName));

            _rateIntentObject.Call<AndroidJavaObject>("setPackage", "com.farsitel.bazaar");
            AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            _rateCurrentActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity");
        }

        _rateCurrentActivity.Call("startActivity", _rateIntentObject);
    }
}

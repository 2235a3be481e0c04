/*
 * Three lazily resolved single-instance accessors: a static class for any UnityEngine.Object type,
 * and generic base classes for MonoBehaviour and ScriptableObject types. Each Instance getter
 * returns the cached object. Failing that, it searches loaded objects with FindObjectOfType, then
 * Resources.FindObjectsOfTypeAll, which also sees inactive objects and assets, and caches the
 * first match. If nothing is found it returns null and searches again on the next call. Each
 * closed generic type has its own cache, which the setter overwrites.
 */
using UnityEngine;
using System.Linq;

public static class Singleton<T> where T : Object
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            // T is constrained to a Unity object type, so this uses Unity's equality: a destroyed
            // instance counts as null and triggers a new search.
            if (_instance != null)
            {
                return _instance;
            }

            _instance = Object.FindObjectOfType<T>();

            if (_instance != null)
            {
                return _instance;
            }

            _instance = Resources.FindObjectsOfTypeAll<T>().FirstOrDefault();

            if (_instance != null)
            {
                return _instance;
            }

            return _instance;
        }
        set { _instance = value; }
    }
}

public class SingletonMono<T> : MonoBehaviour where T : MonoBehaviour
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance != null)
            {
                return _instance;
            }

            _instance = (T)FindObjectOfType(typeof(T));

            if (_instance != null)
            {
                return _instance;
            }

            _instance = Resources.FindObjectsOfTypeAll<T>().FirstOrDefault();

            if (_instance != null)
            {
                return _instance;
            }
            
            return _instance;
        }
        set { _instance = value; }
    }

    /// <summary>
    /// Reads only the cache and never searches, so it can be false while Instance would still find
    /// an object.
    /// </summary>
    public static bool HasInstance
    {
        get { return _instance != null; }
    }
}

public class SingletonScriptable<T> : ScriptableObject where T : ScriptableObject
{
    private static T _instance;

    public static T Instance
    {
        get
        {
            if (_instance != null)
            {
                return _instance;
            }

            _instance = (T) FindObjectOfType(typeof (T));

            if (_instance != null)
            {
                return _instance;
            }

            _instance = Resources.FindObjectsOfTypeAll<T>().FirstOrDefault();

            if (_instance != null)
            {
                return _instance;
            }

            return _instance;
        }
        set
        {
            _instance = value;
        }
    }

    public static bool HasInstance
    {
        get { return _instance != null; }
    }
}

/*
 * Maps each AudioTypeName to an AudioClip from the serialized AudioClips pairs, building the
 * lookup table on first access and caching it. GetClip returns null and GetClipName an empty
 * string for names with no clip. OnEnable sets this asset as the singleton Instance.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AudioDataBase : SingletonScriptable<AudioDataBase>
{
    public AudioTypeClip[] AudioClips;
    private Dictionary<AudioTypeName, AudioClip> _audioClipTable;

    public Dictionary<AudioTypeName, AudioClip> AudioClipTable
    {
        get
        {
            if (_audioClipTable == null)
            {
                _audioClipTable = new Dictionary<AudioTypeName, AudioClip>();
                // ToDictionary throws if two pairs share a TypeName. Once the table is cached,
                // later edits to AudioClips are not picked up.
                _audioClipTable = AudioClips.ToDictionary(clip => clip.TypeName, clip => clip.Clip);
            }

            return _audioClipTable;
        }
        set
        {
            _audioClipTable = value;
        }
    }

    public AudioClip GetClip(AudioTypeName typeName)
    {
        if (AudioClipTable.ContainsKey(typeName))
            return AudioClipTable[typeName];

        return null;
    }

    public string GetClipName(AudioTypeName typeName)
    {
        var clip = GetClip(typeName);

        return clip != null ? clip.name : string.Empty;
    }

    void OnEnable()
    {
        Instance = this;
    }
}

[System.Serializable]
public class AudioTypeClip
{
    public AudioTypeName TypeName;
    public AudioClip Clip;
}

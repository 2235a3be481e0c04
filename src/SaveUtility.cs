using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

/// <summary>
/// Keeps one save object in a binary file under the persistent data path. Data stays null until
/// LoadFromDisk runs.
/// </summary>
public class SaveUtility<T> where T : class, new()
{
    /// <summary>
    /// While false (as during a run), a save that is not forced leaves the change in Data for the
    /// next write.
    /// </summary>
    public bool WriteToDiskImmediatly = true;

    public T Data { get; private set; }

    private static string FilePath
    {
        get { return Path.Combine(Application.persistentDataPath, typeof(T).Name + ".dat"); }
    }

    /// <summary>
    /// A missing file gives a new T.
    /// </summary>
    public T LoadFromDisk()
    {
        if (File.Exists(FilePath))
        {
            using (FileStream stream = File.OpenRead(FilePath))
            {
                Data = (T)new BinaryFormatter().Deserialize(stream);
            }
        }
        else
        {
            Data = new T();
        }
        return Data;
    }

    /// <summary>
    /// Nothing is written before a load or after a Reset, so a wiped save stays wiped.
    /// </summary>
    public void SaveToDisk(bool force = false)
    {
        if (Data == null || (!force && !WriteToDiskImmediatly))
            return;

        File.WriteAllBytes(FilePath, GetInBytes());
    }

    public void Reset()
    {
        if (File.Exists(FilePath))
            File.Delete(FilePath);
        Data = null;
    }

    public byte[] GetInBytes()
    {
        using (MemoryStream stream = new MemoryStream())
        {
            new BinaryFormatter().Serialize(stream, Data);
            return stream.ToArray();
        }
    }
}

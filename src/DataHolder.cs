/// <summary>
/// Registers itself as Instance and as Singleton&lt;DataHolder&gt;.Instance in Awake, exposing
/// CarData.
/// </summary>
public class DataHolder : SingletonMono<DataHolder>
{
    public CarData CarData;

    void Awake()
    {
        Instance = this;
        Singleton<DataHolder>.Instance = this;
    }
}

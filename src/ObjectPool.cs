using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Keeps the traffic car models by type name. Each prefab in CarModels is named by the
/// ObjectType.TypeName it stands for; pooled models wait inactive under this object.
/// </summary>
public class ObjectPool : SingletonMono<ObjectPool>
{
    public GameObject[] CarModels;
    public int InstancesPerModel = 3;

    private Pool<GameObject> _carModelPool = new Pool<GameObject>();
    private Dictionary<string, GameObject> _carModelPrefabs = new Dictionary<string, GameObject>();

    private void Awake()
    {
        Instance = this;
    }

    public void InitPool()
    {
        _carModelPool = new Pool<GameObject>();
        _carModelPrefabs = new Dictionary<string, GameObject>();

        foreach (var prefab in CarModels)
        {
            _carModelPrefabs[prefab.name] = prefab;
            for (var i = 0; i < InstancesPerModel; i++)
            {
                AddModelToPool(CreateModel(prefab), prefab.name);
            }
        }
    }

    /// <summary>
    /// Takes a pooled model of the type, or makes a new one when none is left.
    /// </summary>
    public GameObject GetCarModel(string typeName)
    {
        var model = _carModelPool.GetAndRemoveInstance(typeName).SingleOrDefault() ?? CreateModel(_carModelPrefabs[typeName]);
        model.SetActive(true);
        return model;
    }

    public void AddModelToPool(GameObject model, string typeName)
    {
        model.transform.parent = transform;
        model.SetActive(false);
        _carModelPool.AddToPool(typeName, model);
    }

    private GameObject CreateModel(GameObject prefab)
    {
        var model = Instantiate(prefab, Vector3.zero, Quaternion.identity);
        model.name = prefab.name;
        return model;
    }
}

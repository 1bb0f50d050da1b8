using System.Collections.Generic;
using UnityEngine;
using System;

public class PrefabManager : MonoBehaviour {

    public static PrefabManager instance; // :: We can have singeltons if we want to, but it should not be used without reason, and worst; not be mandatory to the games

    void Awake()
    {
        // Last instance to wake replaces any earlier one.
        instance = this;
    }

    Dictionary<string, GameObject> prefabs = new Dictionary<string, GameObject>();

    private  GameObject LoadPrefab(string name)
    {
        UnityEngine.Object obj = Resources.Load<GameObject>(name);

        // Resources.Load returns null when the name is missing or is not a GameObject.
        if (obj == null) { return null; } // Other types than GameObject in resources will give error - so return silent


        return (GameObject)obj;
    }

    public  GameObject getPrefab(string name)
    {
        if(prefabs.ContainsKey(name))
        {
            return prefabs[name];
        }

        GameObject prefab = LoadPrefab(name);

        // Missing prefabs are not cached, so every later request retries the load.
        if(prefab)
        {
            prefabs[name] = prefab;
        }
 
        return prefab;
    }

    public void preloadPrefabs(List<string> list)
    {
        foreach(string prefab_name in list)
        {
            getPrefab(prefab_name);
        }
    }

    public void unloadPrefabs(List<string> list)
    {
        foreach (string prefab_name in list)
        {
            // Only drops the cache reference; names not in the cache are ignored.
            prefabs.Remove(prefab_name);
        }
    }

    public void clearCache()
    {
        prefabs.Clear();
    }
}

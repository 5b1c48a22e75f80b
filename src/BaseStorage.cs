/*
 * Loads every asset under Config.PrefabPath from Resources and keeps in PrefabList the component
 * of type I, cast to BasePref, from each loaded GameObject. Other assets are skipped, and each
 * Init call replaces the list.
 */
using UnityEngine;
using System.Collections.Generic;
using QuadaTix.Framework;

public abstract class BaseStorage<T> : Singleton<T> where T : new()
{
    public List<BasePref> PrefabList { get; protected set; }

    public void Init<I>()
    {
        PrefabList = new List<BasePref>();

        var objList = Resources.LoadAll(Config.PrefabPath);

        for (int i = 0; i < objList.Length; i++)
        {
            var pref = objList[i] is GameObject prefab ? prefab.GetComponent<I>() as BasePref : null;

            if (pref != null)
            {
                PrefabList.Add(pref);
            }
        }
    }
}

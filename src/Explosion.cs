/*
 * Sets IsRunning when it starts, waits for the configured BombBlastDuration, then removes its Pref
 * through MapStorage; IsRunning is never reset here.
 */
using System.Collections;
using System.Collections.Generic;
using QuadaTix.Framework;
using UnityEngine;

public class Explosion : MonoBehaviour
{
    public bool IsRunning = false;
    public PlayerModel Player;
    void Start()
    {
        StartCoroutine(DestroyAfterPlay());
    }

    IEnumerator DestroyAfterPlay()
    {
        IsRunning = true;
        yield return new WaitForSeconds(MonoSingleton<Config>.Instance.BombBlastDuration);
        Singleton<MapStorage>.Instance.Destroy(this.gameObject.GetComponent<Pref>());
    }



}

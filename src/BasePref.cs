/*
 * Holds the string ID that ArenaScene sets to the prefab's name.
 */
using UnityEngine;

public class BasePref : MonoBehaviour
{
    public string ID;
}

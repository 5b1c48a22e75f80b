/*
 * A scene component that stores one public Direction value per object.
 */
using UnityEngine;

public class SpawnPref : MonoBehaviour
{
    public Direction Direction;
}

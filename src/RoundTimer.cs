using System;
using UnityEngine;

/// <summary>
/// Counts a round down in game time, so it stands still while time is frozen.
/// </summary>
public class RoundTimer : MonoBehaviour
{
    // A timer that was never started never runs out.
    public float SecondsLeft { get; private set; } = float.MaxValue;

    public void StartRoundTimer(DateTime start, int seconds)
    {
        SecondsLeft = seconds - (float)(DateTime.Now - start).TotalSeconds;
    }

    private void Update()
    {
        SecondsLeft -= Time.deltaTime;
    }
}

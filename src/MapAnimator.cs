/*
 * Drops a set of transforms from Config.SpawnHeight to a rest height, each after its own random
 * delay. Animate stores the array, draws the delays and subscribes AnimateTileFallDown to
 * Updater's OnUpdate. That handler moves the units every frame and unsubscribes once all of them
 * are at rest. IsAnimating is true in between, and callers poll it.
 */
using UnityEngine;
using System.Collections.Generic;
using QuadaTix.Framework;

public class MapAnimator
{
    private Dictionary<int, float> fallDownDelays;
    private float elapsedTime;
    private bool isAnimating;

    private float unitPosY;
    private Transform[] unitList;

    public bool IsAnimating { get { return isAnimating; } }

    public MapAnimator()
    {
        fallDownDelays = new Dictionary<int, float>();
    }

    public void Animate(Transform[] unitList, float unitPosY)
    {
        fallDownDelays.Clear();
        elapsedTime = 0f;

        this.unitList = unitList;
        this.unitPosY = unitPosY;

        for (int i = 0; i < this.unitList.Length; i++)
        {
            // Each delay is keyed by its index in the unit array.
            float delay = RandomGenerator.Instance.NextFloat(Config.Instance.MaxDelayTime);
            fallDownDelays.Add(i, delay);
        }

        // A call during a running animation replaces the array and delays in place and keeps the
        // single subscription. The -= before += also guards against double subscription.
        if (!isAnimating)
        {
            isAnimating = true;
            Updater.Instance.OnUpdate -= AnimateTileFallDown;
            Updater.Instance.OnUpdate += AnimateTileFallDown;
        }
    }

    private void AnimateTileFallDown()
    {
        elapsedTime += Time.deltaTime;

        bool animationFinished = true;

        for (int i = 0; i < unitList.Length; i++)
        {
            if (unitList[i] == null)
            {
                continue;
            }

            float delay = 0;
            fallDownDelays.TryGetValue(i, out delay);

            // Time since this unit's own delay ran out. It is capped at 1 / FallDownSpeed, the
            // full fall time.
            float time = elapsedTime - delay;

            if (time > 0)
            {
                if (time > 1f / Config.Instance.FallDownSpeed)
                {
                    time = 1f / Config.Instance.FallDownSpeed;
                }

                // Linear fall. With SpawnHeight 10 and FallDownSpeed 2, the unit is at 5 after
                // 0.25 s and at 0 after 0.5 s.
                float newPosY = Config.Instance.SpawnHeight - time * Config.Instance.SpawnHeight * Config.Instance.FallDownSpeed;

                if (newPosY <= unitPosY)
                {
                    newPosY = unitPosY;
                }

                Vector3 localPos = unitList[i].position;
                
                localPos.y = newPosY;
                unitList[i].position = localPos;

                // Finished means the unit is at its rest height.
                if (newPosY != unitPosY)
                {
                    animationFinished = false;
                }
                else
                {
                    // Finished units are nulled in the caller's array and skipped from then on.
                    unitList[i] = null;
                }
            }
            else
            {
                animationFinished = false;
            }
        }

        if (animationFinished)
        {
            isAnimating = false;
            Updater.Instance.OnUpdate -= AnimateTileFallDown;
        }
    }
}

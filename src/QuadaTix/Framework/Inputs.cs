/*
 * Raises OnLeftMouseDown in each frame the left mouse button goes down, when there is a
 * subscriber.
 */
using System;
using UnityEngine;

namespace QuadaTix.Framework
{
    public class Inputs : MonoSingleton<Inputs>
    {
        public event Action OnLeftMouseDown;

        private void Update()
        {
            if (Input.GetMouseButtonDown(0) && OnLeftMouseDown != null)
            {
                OnLeftMouseDown();
            }
        }
    }
}

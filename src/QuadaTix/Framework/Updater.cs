/*
 * Raises OnUpdate from Unity's Update, once each frame, while anything is subscribed.
 */
using System;
using UnityEngine;

namespace QuadaTix.Framework
{
    public class Updater : MonoSingleton<Updater>
    {
        public event Action OnUpdate;

        private void Update()
        {
            if (OnUpdate != null)
            {
                OnUpdate();
            }
        }
    }
}

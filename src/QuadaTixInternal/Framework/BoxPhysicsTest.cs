using UnityEngine;

namespace QuadaTixInternal.Framework
{
    public class BoxPhysicsTest : MonoBehaviour
    {
        // Breaks the crate: plainly, it goes away.
        public void BlowUp()
        {
            Destroy(gameObject);
        }
    }
}

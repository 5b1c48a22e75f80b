/*
 * Returns Unity random floats between two bounds; the one-argument form uses zero as its lower
 * bound.
 */
namespace QuadaTix.Framework
{
    public class RandomGenerator : Singleton<RandomGenerator>
    {
        public float NextFloat(float max)
        {
            return NextFloat(0f, max);
        }

        public float NextFloat(float min, float max)
        {
            return UnityEngine.Random.Range(min, max);
        }
    }
}

/*
 * Names the save methods TileManagement accepts; TextAsset is the only one.
 */
namespace QuadaTix.Framework
{
    public enum SaveMethod
    {
        TextAsset
    }
}

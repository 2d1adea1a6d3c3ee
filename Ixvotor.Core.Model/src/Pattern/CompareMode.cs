/*
 * Has two choices by position: Edge = 0, which is the default, and WindowCompare = 1.
 */
namespace Ixvotor.Core.Model.Pattern
{
    public enum CompareMode
    {
        Edge,
        WindowCompare
    }
}

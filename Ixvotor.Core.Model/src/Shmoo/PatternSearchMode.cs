/*
 * Pattern search axis, X or Y, each with a Search-suffixed alias.
 */
namespace Ixvotor.Core.Model.Shmoo
{
    public enum PatternSearchMode
    {
        X,
        Y,
        XSearch = X,
        YSearch = Y
    }
}

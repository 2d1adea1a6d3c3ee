/*
 * A name-keyed object store with set, untyped get, class-constrained typed get and ClearAll.
 */
namespace Ixvotor.Core.Model
{
    public interface IObjectProvider
    {
        void SetObject(string name, object value);

        object GetObject(string name);

        T GetObject<T>(string name) where T : class;

        void ClearAll();
    }
}

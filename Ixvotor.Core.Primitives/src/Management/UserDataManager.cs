/*
 * Stores user program objects by name in a thread-safe map, with names compared
 * case-insensitively. Setting an existing name replaces its object, and getting an unknown name
 * returns null. The typed getter casts with "as", so a wrong type also gives null.
 */
using System;
using System.Collections.Concurrent;
using Ixvotor.Core.Common;
using Ixvotor.Core.Model;

namespace Ixvotor.Core.Primitives.Management
{
    /// <summary>
    /// 用户数据管理
    /// </summary>
    public class UserDataManager : IObjectProvider
    {
        /// <summary>
        /// 用户数据以及名称对象
        /// </summary>
        private ConcurrentDictionary<string, Object> _UserProgramObjectDataByNameDictionary;

        public UserDataManager()
        {
            // OrdinalIgnoreCase makes "Gain" and "gain" the same entry.
            this._UserProgramObjectDataByNameDictionary = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 设置User对象
        /// </summary>
        /// <param name="key">对象名称</param>
        /// <param name="obj">对象</param>
        public void SetObject(string key, Object obj)
        {
            // Adds the object, or replaces whatever is stored under the name, so the last value
            // set wins.
            this._UserProgramObjectDataByNameDictionary.AddOrUpdate(key, obj, (k, v) => { return obj; });
        }

        /// <summary>
        /// 获取定义的顶层User对象
        /// </summary>
        /// <param name="key">对象名称</param>
        /// <returns></returns>
        public object GetObject(string key)
        {
            Object obj;
            if (this._UserProgramObjectDataByNameDictionary.TryGetValue(key, out obj))
            {
                return obj;
            }
            // A missing name and a stored null both return null.
            return null;
        }

        /// <summary>
        /// 获取对象
        /// </summary>
        /// <typeparam name="T">类型</typeparam>
        /// <param name="name"></param>
        /// <returns></returns>
        public T GetObject<T>(string name) where T : class
        {
            // Returns null when the name is missing or the stored object is not a T.
            return this.GetObject(name) as T;
        }

        /// <summary>
        /// 重置UserData
        /// </summary>
        public void ClearAll()
        {
            this._UserProgramObjectDataByNameDictionary.Clear();
        }
    }
}

namespace Ixvotor.Core.Model.Flow
{
    /// <summary>
    /// 用到的参数特性类
    /// </summary>
    [System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = true)]
    public class ParametersAttribute : System.Attribute
    {
        /// <summary>
        /// 参数值类型
        /// </summary>
        public System.Type ValueType { get; }
        /// <summary>
        /// 展示名称
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// 说明
        /// </summary>
        public string Description { get; set; }
        /// <summary>
        /// 初始化参数特性类
        /// </summary>
        public ParametersAttribute(System.Type valueType)
        {
            // ValueType can only be set here, while DisplayName and Description stay optional
            // named arguments; the type is stored unchecked, and a field may carry several of
            // these attributes.
            this.ValueType = valueType;
        }
    }
}

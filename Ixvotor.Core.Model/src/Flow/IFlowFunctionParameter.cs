/*
 * A named flow parameter that reports whether it is valid through IsValid, with the error text as
 * an out string; the generic form adds a settable Value of type T.
 */
namespace Ixvotor.Core.Model.Flow
{
    public interface IFlowFunctionParameter:IFormatter
    {
        string Name { get; }
        bool IsValid(out string error);
    }
    public interface IFlowFunctionParameter<T>:IFlowFunctionParameter,IFormatter
    {
        T Value { get; set; }
    }
}

/*
 * Builds an InternalService over the given flow runner context.
 */
namespace Ixvotor.Core.Primitives.Service.Internal
{
    public static class InternalServiceFactory
    {
        public static IInternal Create(IFlowRunnerContext context)
        {
            return new InternalService(context);
        }
    }
}

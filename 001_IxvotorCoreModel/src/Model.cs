namespace Ixvotor.Core.Model
{
}

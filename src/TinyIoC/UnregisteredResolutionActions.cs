/*
 * Three choices for resolving a type that was never registered.
 */
namespace TinyIoC
{
    public enum UnregisteredResolutionActions
    {
        AttemptResolve,
        Fail,
        GenericsOnly
    }
}

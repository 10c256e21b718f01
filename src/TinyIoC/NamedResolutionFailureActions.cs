/*
 * Chooses whether a failed named resolution retries unnamed or fails.
 */
namespace TinyIoC
{
    public enum NamedResolutionFailureActions
    {
        AttemptUnnamedResolution,
        Fail
    }
}

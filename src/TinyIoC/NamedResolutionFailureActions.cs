namespace TinyIoC
{
    public enum NamedResolutionFailureActions
    {
        /// <summary>
        /// For a failed named resolution, chooses between trying the unnamed registration and
        /// failing.
        /// </summary>
        AttemptUnnamedResolution,
        Fail
    }
}

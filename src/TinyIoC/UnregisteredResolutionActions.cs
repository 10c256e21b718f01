namespace TinyIoC
{
    public enum UnregisteredResolutionActions
    {
        /// <summary>
        /// For unregistered types, chooses between resolving them anyway, failing, or resolving
        /// only generic types.
        /// </summary>
        AttemptResolve,
        Fail,
        GenericsOnly
    }
}

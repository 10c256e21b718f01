namespace Millipede.Core
{
    /// <summary>
    /// A sound loaded by an IAudioEngine, returned by Load as a handle to it.
    /// </summary>
    public interface IAudioSound
    {
    }
}

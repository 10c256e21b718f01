/*
 * Abstract context that subclasses make current for drawing and then present.
 */
using RALTAVIO;

namespace RALTAVIO
{
    public abstract class ITK421Context
    {
        public abstract void MakeCurrent();

        public abstract void Present();
    }
}

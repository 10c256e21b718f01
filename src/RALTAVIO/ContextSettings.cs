/*
 * Plain holder for requested stencil, depth and colour bit counts; colour defaults to 32.
 */
using OpenTK.Graphics;
using OpenTK.Platform;

namespace RALTAVIO
{
    public class ContextSettings
    {
        public int StencilBits;
        public int DepthBits;
        public int ColourBits = 32;
    }
}

/*
 * Describes interface orientation as combinable flag values and tests whether a single flag is
 * present in a combined value.
 */
using System;

namespace Millipede.Core
{
    public class InterfaceOrient
    {
        //values are combined as flags
        [Flags]
        public enum Orientations
        {
            Unknown = 0x00,
            UpsideUp = 0x01,
            UpsideDown = 0x02,
            /// <summary>
            /// The axis flags sit in a different bit range from the up/down flags, so a value such
            /// as Portrait | UpsideDown (0x12) carries both.
            /// </summary>
            Portrait = 0x10,
            Landscape = 0x20
        }

        public InterfaceOrient()
        {
        }

        /// <summary>
        /// Each test masks one flag and ignores all other bits. Unknown (0) makes all three tests
        /// return false.
        /// </summary>
        public static bool IsUpsideDown(Orientations orientation)
        {
            return (orientation & Orientations.UpsideDown) == Orientations.UpsideDown;
        }

        public static bool IsPortrait(Orientations orientation)
        {
            return (orientation & Orientations.Portrait) == Orientations.Portrait;
        }

        public static bool IsLandscape(Orientations orientation)
        {
            return (orientation & Orientations.Landscape) == Orientations.Landscape;
        }
    }
}

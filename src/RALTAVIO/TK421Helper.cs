using System;
using Millipede.Core;
using OpenTK.Graphics.ES20;

namespace RALTAVIO
{
    public static class TK421Helper
    {
        /// <summary>
        /// Runs a GL call and logs the error that GL reports after it, if any.
        /// </summary>
        public static void Verify(Action glCall)
        {
            glCall();

            var error = GL.GetError();
            if (error != ErrorCode.NoError)
                Logger.Error("RALTAVIO", "GL error {0}", error);
        }
    }
}

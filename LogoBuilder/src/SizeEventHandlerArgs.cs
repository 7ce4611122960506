/*
 * Carries the size chosen in the size dialog to DefaultImageSizeChanged handlers.
 */
using System;

namespace LogoBuilder
{
    public sealed class SizeEventHandlerArgs : EventArgs
    {
        public SizeEventHandlerArgs(LogoSize defaultImageSize)
        {
            DefaultImageSize = defaultImageSize;
        }

        public LogoSize DefaultImageSize { get; private set; }
    }
}

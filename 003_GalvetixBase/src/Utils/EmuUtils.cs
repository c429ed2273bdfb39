// ReSharper disable once CheckNamespace
namespace Galvetix.Base.Utils
{
    /// <summary>
    /// Unit to convert Emu to pixel and vice versa.
    /// </summary>
    public static class EmuUtils
    {
        public static int PixelsToEmu(int pixels)
        {
            // 2 pixels give 19050; above 225457 pixels the int cast throws OverflowException.
            return (int)System.Math.Round(pixels * 9525M);
        }

        public static int EmuToPixels(int emu)
        {
            if (emu == default(int))
                return default(int);
            // Rounds to the nearest: 14288 gives 2, 14287 gives 1.
            return (int)System.Math.Round(emu / 9525M);
        }
    }
}

/*
 * Converts 0–100 picture settings to float scales and back by linear rescaling: brightness maps to
 * -1..1, and contrast and saturation map to 0..2. Hue passes through unchanged, except that it is
 * truncated on the way back. Nothing clamps the inputs, so out-of-range values extrapolate.
 */
namespace NorreTra.Common.Utilities
{
    public static class NorreTraConverter
    {
        public static float ToVwBrightness(int brightness)
        {
            // 0 gives -1, 50 gives 0, and 100 gives 1. An input of 150 gives 2.
            return ChangeScaleToFloat(brightness, 100, 0, -1.0f, 1.0f);
        }

        public static float ToVwContrast(int contrast)
        {
            // 50 maps to 1.0, the midpoint of 0..2.
            return ChangeScaleToFloat(contrast, 100, 0, 0.0f, 2.0f);
        }

        public static float ToVwSaturation(int saturation)
        {
            return ChangeScaleToFloat(saturation, 100, 0, 0.0f, 2.0f);
        }

        public static float ToVwHue(int hue)
        {
            return (float) hue;
        }

        public static int FromVwBrightness(float brightness)
        {
            // Traced: 0.5 becomes (0.5 + 1) * 100 / 2 = 75.
            return ChangeScaleToInt(brightness, 1.0f, -1.0f, 0, 100);
        }

        public static int FromVwSaturation(float saturation)
        {
            return ChangeScaleToInt(saturation, 2.0f, 0.0f, 0, 100);
        }

        public static int FromVwContrast(float contrast)
        {
            return ChangeScaleToInt(contrast, 2.0f, 0.0f, 0, 100);
        }

        public static int FromVwHue(float hue)
        {
            // The cast truncates toward zero, so 12.7 becomes 12 and -12.7 becomes -12.
            return (int) hue;
        }

        static int ChangeScaleToInt(float oldValue, float oldMax, float oldMin, int newMin, int newMax)
        {
            int newValue = 0;
            // The old span is truncated to an int. The result is also truncated rather than
            // rounded, so FromVwContrast(1.999) gives 99.95, which becomes 99.
            int oldRange = (int) (oldMax - oldMin);
            // A zero span would divide by zero, so newMin is returned instead.
            if (oldRange == 0)
            {
                newValue = newMin;
            }
            else
            {
                int newRange = (newMax - newMin);
                newValue = (int) (((oldValue - oldMin) * newRange) / oldRange) + newMin;
            }

            return newValue;
        }

        static  float ChangeScaleToFloat(int oldValue, int oldMax, int oldMin, float newMin, float newMax)
        {
            float newValue = 0;
            float oldRange = (float) oldMax - (float) oldMin;
            if (oldRange == 0)
            {
                newValue = newMin;
            }
            else
            {
                float newRange = (newMax - newMin);
                // The subtraction is done in int, and the result is then scaled in float.
                newValue = (float) (((oldValue - oldMin) * newRange) / oldRange) + newMin;
            }

            return newValue;
        }
    }
}

using System;
using System.Windows.Media;

namespace ObvoNo.View;

public class ColorGenerator
{
    /// <summary>
    /// One shared instance, seeded from the clock, so colors differ between runs.
    /// </summary>
    private static Random _rnd = new Random((int)DateTime.Now.Ticks);
    private static double _saturation = 0.85;
    private static double _brightness = 0.65;

    public static Color GetRandomColor(byte alpha = 255)
    {
        var red = (byte)_rnd.Next(256);
        var green = (byte)_rnd.Next(256);
        var blue = (byte)_rnd.Next(256);
        // Both branches give the same result for 255, because FromRgb produces an opaque color.
        if (alpha < 255)
        {
            return Color.FromArgb(alpha, red, green, blue);
        }
        else
        {
            return Color.FromRgb(red, green, blue);
        }
    }

    /// <summary>
    /// Generates visually evenly spaced colors based on saturation and lightness.
    /// </summary>
    /// <param name="count">The number of colors to generate.</param>
    /// <returns>An array of visually distinct Color objects.</returns>
    public static Color[] GetDistinctColors(int count)
    {
        Color[] colors = new Color[count];
        // Example: count 4 gives hues 0, 90, 180 and 270. Count 0 skips the loop and returns an
        // empty array; a negative count throws when the array is created.
        double hueStep = 360.0 / count; // Ensures equal spacing

        for (int i = 0; i < count; i++)
        {
            double hue = i * hueStep; // Equal spacing across the color wheel
            colors[i] = ColorFromHSL(hue, _saturation, _brightness);
        }

        return colors;
    }

    /// <summary>
    /// Brightens a given color by multiplying its RGB values by the specified factor.
    /// </summary>
    /// <param name="color">The original color to brighten.</param>
    /// <param name="brightnessFactor">
    /// A multiplier to adjust brightness. Values greater than 1 brighten the color, while values between 0 and 1 darken it.
    /// </param>
    /// <returns>The brightened Color.</returns>
    public static Color BrightenColor(Color color, double brightnessFactor)
    {
        // Ensures the new color values stay within the range [0, 255]
        byte Clamp(double value) => (byte)(value < 0 ? 0 : value > 255 ? 255 : value);

        // The byte cast inside Clamp drops the fraction instead of rounding.
        byte newR = Clamp(color.R * brightnessFactor);
        byte newG = Clamp(color.G * brightnessFactor);
        byte newB = Clamp(color.B * brightnessFactor);

        return Color.FromArgb(color.A, newR, newG, newB);
    }

    /// <summary>
    /// Converts an HSL color to a WPF Color (RGB).
    /// </summary>
    private static Color ColorFromHSL(double hue, double saturation, double lightness)
    {
        // Example with saturation 0.85 and lightness 0.65: chroma = 0.7 * 0.85 = 0.595 and match =
        // 0.3525. Hue 0 then gives RGB (241, 89, 89).
        double chroma = (1 - Math.Abs(2 * lightness - 1)) * saturation;
        double secondary = chroma * (1 - Math.Abs((hue / 60) % 2 - 1));
        double match = lightness - chroma / 2;

        double red = 0, green = 0, blue = 0;

        // Determine RGB values based on hue segment
        if (hue < 60) { red = chroma; green = secondary; blue = 0; }
        else if (hue < 120) { red = secondary; green = chroma; blue = 0; }
        else if (hue < 180) { red = 0; green = chroma; blue = secondary; }
        else if (hue < 240) { red = 0; green = secondary; blue = chroma; }
        else if (hue < 300) { red = secondary; green = 0; blue = chroma; }
        else { red = chroma; green = 0; blue = secondary; }

        // The cast truncates. Hue is expected in [0, 360); anything at or above 300 falls into the
        // last segment.
        byte r = (byte)((red + match) * 255);
        byte g = (byte)((green + match) * 255);
        byte b = (byte)((blue + match) * 255);

        return Color.FromRgb(r, g, b);
    }
}

// Stand-in for the CAD host's drawing database (not rebuilt): entity and layer colours.
namespace NordaRia.Colors
{
    public enum ColorMethod { ByLayer, ByColor, ByAci }

    public class Color
    {
        public ColorMethod ColorMethod { get; set; } = ColorMethod.ByLayer;
        public short ColorIndex { get; set; } = 256;
        public byte Red { get; set; }
        public byte Green { get; set; }
        public byte Blue { get; set; }

        public static Color FromRgb(byte red, byte green, byte blue) =>
            new Color { ColorMethod = ColorMethod.ByColor, Red = red, Green = green, Blue = blue, ColorIndex = -1 };

        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex) =>
            new Color { ColorMethod = colorMethod, ColorIndex = colorIndex };

        public bool IsByLayer => ColorMethod == ColorMethod.ByLayer && ColorIndex == 256;

        public override string ToString() =>
            ColorMethod == ColorMethod.ByColor ? $"{Red},{Green},{Blue}" : IsByLayer ? "BYLAYER" : ColorIndex.ToString();
    }
}

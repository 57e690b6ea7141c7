// Stands in for Syncfusion.Drawing (Color, SizeF, PointF): plain value types, no package needed.
namespace Syncfusion.Drawing;

public readonly struct Color
{
    public byte A { get; }
    public byte R { get; }
    public byte G { get; }
    public byte B { get; }

    private Color(int a, int r, int g, int b)
    {
        A = (byte)a; R = (byte)r; G = (byte)g; B = (byte)b;
    }

    /// <summary>
    /// Black is the only named color here; Syncfusion's Color has many more.
    /// </summary>
    public static Color Black => new(255, 0, 0, 0);

    public static Color FromArgb(int alpha, int red, int green, int blue) => new(alpha, red, green, blue);
}

public struct SizeF
{
    public SizeF(float width, float height) { Width = width; Height = height; }
    public float Width { get; set; }
    public float Height { get; set; }
}

public struct PointF
{
    public PointF(float x, float y) { X = x; Y = y; }
    public float X { get; set; }
    public float Y { get; set; }
}

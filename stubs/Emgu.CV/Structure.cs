// Stand-in for the Emgu.CV package (Emgu.CV.Structure): the colour and value types the program uses.
namespace Emgu.CV.Structure;

/// <summary>A colour of one pixel; its channel values in the order the image stores them.</summary>
public interface IColor
{
    int Dimension { get; }
    MCvScalar MCvScalar { get; set; }
}

public struct MCvScalar
{
    public double V0, V1, V2, V3;
    public MCvScalar(double v0, double v1 = 0, double v2 = 0, double v3 = 0) { V0 = v0; V1 = v1; V2 = v2; V3 = v3; }
    internal static MCvScalar From(double[] v) => new(v.Length > 0 ? v[0] : 0, v.Length > 1 ? v[1] : 0, v.Length > 2 ? v[2] : 0, v.Length > 3 ? v[3] : 0);
}

public struct Bgr : IColor
{
    private MCvScalar _s;
    public Bgr(double blue, double green, double red) { _s = new MCvScalar(blue, green, red); }
    public Bgr(System.Drawing.Color color) : this(color.B, color.G, color.R) { }
    public double Blue { get => _s.V0; set => _s.V0 = value; }
    public double Green { get => _s.V1; set => _s.V1 = value; }
    public double Red { get => _s.V2; set => _s.V2 = value; }
    public int Dimension => 3;
    public MCvScalar MCvScalar { get => _s; set => _s = value; }
    public override string ToString() => $"[{Blue},{Green},{Red}]";
}

public struct Rgb : IColor
{
    private MCvScalar _s;
    public Rgb(double red, double green, double blue) { _s = new MCvScalar(red, green, blue); }
    public double Red { get => _s.V0; set => _s.V0 = value; }
    public double Green { get => _s.V1; set => _s.V1 = value; }
    public double Blue { get => _s.V2; set => _s.V2 = value; }
    public int Dimension => 3;
    public MCvScalar MCvScalar { get => _s; set => _s = value; }
}

public struct Gray : IColor
{
    private MCvScalar _s;
    public Gray(double intensity) { _s = new MCvScalar(intensity); }
    public double Intensity { get => _s.V0; set => _s.V0 = value; }
    public int Dimension => 1;
    public MCvScalar MCvScalar { get => _s; set => _s = value; }
}

public struct RangeF
{
    public RangeF(float min, float max) { Min = min; Max = max; }
    public float Min { get; set; }
    public float Max { get; set; }
}

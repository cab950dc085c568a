// Stand-in for the Emgu.CV package (Emgu.CV.CvEnum): the enums the program passes.
namespace Emgu.CV.CvEnum;

public enum DepthType { Default = -1, Cv8U = 0, Cv8S = 1, Cv16U = 2, Cv16S = 3, Cv32S = 4, Cv32F = 5, Cv64F = 6 }
/// <summary>
/// Only these four modes exist here; OpenCV's Lanczos4 (4) and its later modes are missing.
/// </summary>
public enum Inter { Nearest = 0, Linear = 1, Cubic = 2, Area = 3 }
public enum ReduceDimension { SingleRow = 0, SingleCol = 1, Auto = -1 }
public enum ReduceType { ReduceSum = 0, ReduceAvg = 1, ReduceMax = 2, ReduceMin = 3 }
public enum LineType { Filled = -1, FourConnected = 4, EightConnected = 8, AntiAlias = 16 }
public enum BorderType { Constant = 0, Replicate = 1, Reflect = 2, Wrap = 3, Reflect101 = 4, Default = 4 }

using System.Text;
using System.Threading.Tasks;
using Caliburn.Micro;
using iXProcess.Project;
using MathNet.Numerics;

namespace iXProcess.UiInfo.UiGlobalColorBalancing.ColorBalancingHelpers
{
	partial class ImageAnalysisWindowViewModel
	{
		/// <summary>
		/// Clears the thumbnail colour balance flag of every image in the tool, so the stored
		/// thumbnail gains are no longer used.
		/// </summary>
		public Task OnRemoveColorBalanceFlags()
		{
			return Task.Run(() =>
			{
				foreach (var imageData in _imageList)
				{
					imageData.IsThumbnailColorbalancingSet = false;
				}
			});
		}

		/// <summary>
		/// Sets the thumbnail colour balance flag of every image in the tool, so the stored
		/// thumbnail gains are used again.
		/// </summary>
		public Task OnSetColorBalanceFlags()
		{
			return Task.Run(() =>
			{
				foreach (var imageData in _imageList)
				{
					imageData.IsThumbnailColorbalancingSet = true;
				}
			});
		}
	}

	/// <summary>
	/// One row of the image list: intensities and the gain found for one image.
	/// </summary>
	internal class ImageInfo : PropertyChangedBase
	{
		private double _gain = 1;
		private string _overlapInfo = "";
		private string _sidelapInfo = "";

		public ImageInfo(ImageData imageData)
		{
			ImageData = imageData;
		}

		public ImageData ImageData { get; }

		/// <summary>Intensity in the overlap with the previous image.</summary>
		public double IPrev { get; set; }

		/// <summary>Intensity in the overlap with the next image.</summary>
		public double INext { get; set; }

		public double AverageIntensity { get; set; }

		public double OriginalAverage { get; set; }

		public double RawGain { get; set; }

		public double Gain
		{
			get => _gain;
			set => Set(ref _gain, value);
		}

		public string OverlapInfo
		{
			get => _overlapInfo;
			set => Set(ref _overlapInfo, value);
		}

		public string SidelapInfo
		{
			get => _sidelapInfo;
			set => Set(ref _sidelapInfo, value);
		}
	}

	/// <summary>
	/// Gains of the images of one line, by their number in the line.
	/// </summary>
	internal class LineInfo
	{
		public SortedDictionary<int, double> ImageGains { get; } = new();

		/// <summary>The gain of the image before the given one in the line; 1 when there is none.</summary>
		public double GetPreviousImageGain(int noInLine)
		{
			return ImageGains.TryGetValue(noInLine - 1, out double gain) ? gain : 1.0;
		}
	}

	/// <summary>
	/// Luminosity averages of one image: the whole image, its side of each overlap (This...) and
	/// the neighbour's side of the same overlap (Other...). A missing overlap keeps 0.
	/// </summary>
	internal class ImageOverlapInfo
	{
		private string _text = "";

		public ImageOverlapInfo(ImageData? imageData)
		{
			ImageData = imageData;
		}

		public ImageData? ImageData { get; }

		public bool IsForwardUpRelatedToSensor { get; set; } = true;

		public double Average { get; set; }

		public double ThisForwardAverage { get; set; }
		public double ThisBackwardAverage { get; set; }
		public double ThisLeft0Average { get; set; }
		public double ThisLeft1Average { get; set; }
		public double ThisRight0Average { get; set; }
		public double ThisRight1Average { get; set; }

		public double OtherForwardAverage { get; set; }
		public double OtherBackwardAverage { get; set; }
		public double OtherLeft0Average { get; set; }
		public double OtherLeft1Average { get; set; }
		public double OtherRight0Average { get; set; }
		public double OtherRight1Average { get; set; }

		public ImageData? ForwardImage { get; set; }
		public ImageData? BackwardImage { get; set; }
		public ImageData? Left0Image { get; set; }
		public ImageData? Left1Image { get; set; }
		public ImageData? Right0Image { get; set; }
		public ImageData? Right1Image { get; set; }

		/// <summary>Mean of the image's own side of its left (or right) sidelaps; 0 without any.</summary>
		public double LeftAverage => Mean(ThisLeft0Average, ThisLeft1Average);
		public double RightAverage => Mean(ThisRight0Average, ThisRight1Average);

		/// <summary>
		/// Builds the summary of the filled values: each overlap as this side / other side and its
		/// ratio to the image average.
		/// </summary>
		public void Calculate()
		{
			var text = new StringBuilder();
			text.AppendLine($"{ImageData?.NiceName} Avg={Average:F2}");
			Append(text, "Fwd", ThisForwardAverage, OtherForwardAverage);
			Append(text, "Back", ThisBackwardAverage, OtherBackwardAverage);
			Append(text, "L0", ThisLeft0Average, OtherLeft0Average);
			Append(text, "L1", ThisLeft1Average, OtherLeft1Average);
			Append(text, "R0", ThisRight0Average, OtherRight0Average);
			Append(text, "R1", ThisRight1Average, OtherRight1Average);
			_text = text.ToString();
		}

		private void Append(StringBuilder text, string name, double thisAverage, double otherAverage)
		{
			if (thisAverage == 0 && otherAverage == 0)
			{
				return;
			}

			double ratio = Average == 0 ? 0 : thisAverage / Average;
			text.AppendLine($"{name}: {thisAverage:F2}/{otherAverage:F2} ({ratio:F4})");
		}

		internal static double Mean(params double[] values)
		{
			var set = values.Where(v => v != 0).ToList();
			return set.Count > 0 ? set.Average() : 0;
		}

		public override string ToString() => _text;
	}

	/// <summary>
	/// The overlap averages of all images of one line, and on which side the next line lies.
	/// </summary>
	internal class LineOverlapInfo
	{
		public enum OverlapDirection
		{
			This,
			Forward,
			Backward,
			Left,
			Right
		}

		private readonly List<ImageOverlapInfo> _images;

		public LineOverlapInfo(int lineNo, Dictionary<ulong, ImageOverlapInfo> overlapInfoList)
		{
			LineNo = lineNo;
			_images = overlapInfoList.Values.Where(o => o.ImageData != null && o.ImageData.LineNo == lineNo)
				.OrderBy(o => o.ImageData!.NoInLine).ToList();

			// Most images decide: the line is flown forward when most see forward as up on the
			// sensor, and the next line lies right when most right neighbours have a higher line
			// number than the left ones.
			IsForwardNext = _images.Count(o => o.IsForwardUpRelatedToSensor) * 2 >= _images.Count;
			int rightNext = _images.Count(o => (o.Right0Image?.LineNo ?? int.MinValue) > lineNo);
			int leftNext = _images.Count(o => (o.Left0Image?.LineNo ?? int.MinValue) > lineNo);
			IsRightNext = rightNext >= leftNext;

			Info = $"Line {LineNo}: images={_images.Count} Avg={GetAverage(OverlapDirection.This):F2} " +
				   $"Fwd={GetAverage(OverlapDirection.Forward):F2} Back={GetAverage(OverlapDirection.Backward):F2} " +
				   $"L={GetAverage(OverlapDirection.Left):F2} R={GetAverage(OverlapDirection.Right):F2} " +
				   $"Next={(IsRightNext ? "right" : "left")}";
		}

		public int LineNo { get; }

		public string Info { get; }

		public bool IsForwardNext { get; }

		public bool IsRightNext { get; }

		public OverlapDirection NextSidelapDirection => IsRightNext ? OverlapDirection.Right : OverlapDirection.Left;

		public OverlapDirection PreviousSidelapDirection => IsRightNext ? OverlapDirection.Left : OverlapDirection.Right;

		/// <summary>Mean over the line's images of the asked average; images without that overlap are left out.</summary>
		public double GetAverage(OverlapDirection direction)
		{
			return ImageOverlapInfo.Mean(_images.Select(o => direction switch
			{
				OverlapDirection.Forward => o.ThisForwardAverage,
				OverlapDirection.Backward => o.ThisBackwardAverage,
				OverlapDirection.Left => o.LeftAverage,
				OverlapDirection.Right => o.RightAverage,
				_ => o.Average
			}).ToArray());
		}

		/// <summary>Quadratic p0 + p1 x + p2 x^2 through the left side (x = 0), the average (mid) and the right side (x = cols).</summary>
		public double[] AnalyzeGradientX(int cols)
		{
			return Fit.Polynomial(new[] { 0, cols / 2.0, cols },
				new[] { GetAverage(OverlapDirection.Left), GetAverage(OverlapDirection.This), GetAverage(OverlapDirection.Right) }, 2,
				MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
		}

		/// <summary>Quadratic p0 + p1 y + p2 y^2 through the forward side (y = 0), the average (mid) and the backward side (y = rows).</summary>
		public double[] AnalyzeGradientY(int rows)
		{
			return Fit.Polynomial(new[] { 0, rows / 2.0, rows },
				new[] { GetAverage(OverlapDirection.Forward), GetAverage(OverlapDirection.This), GetAverage(OverlapDirection.Backward) }, 2,
				MathNet.Numerics.LinearRegression.DirectRegressionMethod.QR);
		}
	}
}

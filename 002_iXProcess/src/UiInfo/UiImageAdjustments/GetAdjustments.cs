/*
 * Builds a multi-line text summary of an image's current conversion settings, listing mostly the
 * ones that differ from a baseline config. ReturnAdjustments picks the baseline from the image's
 * proof-read preview set if it has one, otherwise its preview-analysis set, otherwise the image's
 * default config. It then compares that baseline with the config deserialized from the image's
 * serialized settings. Return does the comparison and joins the resulting lines with newline
 * characters.
 */
using P1.ImageSdk;
using System.Collections.Generic;
using System.Linq;
using iXProcess.PreviewsManagement;
using iXProcess.Project;
using DalveRix.Logging;

namespace iXProcess.UiInfo.UiImageAdjustments
{
    class GetAdjustments
    {
        /// <summary>
        /// Both are taken from the same project manager in the constructor; the previews manager
        /// supplies the per-set convert configs used as the baseline.
        /// </summary>
        private ProjectManager _projectManager;
        private PreviewsManager _previewManager;

        public GetAdjustments(ProjectManager projectManager)
        {
            _projectManager = projectManager;
            _previewManager = projectManager.PreviewsManager;
        }
        public string ReturnAdjustments(ImageData imageData)
        {
            ConvertConfig setup = null;

            // The proof-read set is checked first, so when an image belongs to both sets its
            // proof-read config wins as the baseline.
            if (imageData.HasSetId(_projectManager.ProofReadPreviewSetId))
            {
                setup = _previewManager.GetConvertConfig(imageData.UniqueID, _projectManager.ProofReadPreviewSetId);
            }
            else
                if (imageData.HasSetId(_projectManager.PreviewAnalysisPreviewSetId))
            {
                setup = _previewManager.GetConvertConfig(imageData.UniqueID, _projectManager.PreviewAnalysisPreviewSetId);

            }
            // Also reached when the image is in one of the sets but GetConvertConfig returns null
            // for it.
            if (setup==null)
            {
                Logger.LogWarning($"GetAdjustments: using default convert config");
                setup = imageData.DefaultConfig;
            }

            // The config being described always comes from the image's serialized settings; only
            // the baseline depends on the preview sets.
            var config = ConvertConfig.Deserialize(imageData.GetSerializedConvertConfig());
            return Return(config, setup);
        }

        public string Return(ConvertConfig config, ConvertConfig defaultValues)
        {
            var result = "";

            // Either config being null gives an empty string rather than a partial list.
            if (config == null || defaultValues == null)
                return result;

            // Unchanged settings add an empty string and are dropped when joining, so the order of
            // the Add calls fixes the output order. For example, Exposure 0.5 against a baseline
            // of 0.0 adds "Exposure: 0.5".
            var internalResult = new List<string>();

            internalResult.Add(config.Exposure != defaultValues.Exposure ? $"Exposure: {config.Exposure:0.0}" : "");
            internalResult.Add(config.Saturation != defaultValues.Saturation ? $"Saturation: {config.Saturation:0.0}" : "");
            internalResult.Add(config.Brightness != defaultValues.Brightness ? $"Brightness: {config.Brightness:0.0}" : "");
            internalResult.Add(config.Contrast != defaultValues.Contrast ? $"Contrast: {config.Contrast:0.0}" : "");
            internalResult.Add(config.SharpeningAmount != defaultValues.SharpeningAmount ? $"Sharpening: {config.SharpeningAmount:0.0}" : "");
            internalResult.Add(config.HighlightRecovery != defaultValues.HighlightRecovery ? $"Highlight: {config.HighlightRecovery:0.0}" : "");
            internalResult.Add(config.ShadowRecovery != defaultValues.ShadowRecovery ? $"Shadow: {config.ShadowRecovery:0.0}" : "");

            // Only the red and blue gains are compared, but all three gains are printed when
            // either of them differs.
            internalResult.Add((config.WhiteBalanceGain.Red != defaultValues.WhiteBalanceGain.Red || config.WhiteBalanceGain.Blue != defaultValues.WhiteBalanceGain.Blue) ? $"White Balance: ({config.WhiteBalanceGain.Red:0.00},{config.WhiteBalanceGain.Green:0.00},{config.WhiteBalanceGain.Blue:0.00})" : "");

            // Each channel's line is triggered by its black or white level; the midtone value is
            // printed but not compared.
            if (config.BlackLevel.Red != defaultValues.BlackLevel.Red || config.WhiteLevel.Red != defaultValues.WhiteLevel.Red)
                internalResult.Add($"Red level: {config.BlackLevel.Red:0.00}, {config.MidtoneLevel.Red:0.00}, {config.WhiteLevel.Red:0.00}");
            if (config.BlackLevel.Green != defaultValues.BlackLevel.Green || config.WhiteLevel.Green != defaultValues.WhiteLevel.Green)
                internalResult.Add($"Green level: {config.BlackLevel.Green:0.00}, {config.MidtoneLevel.Green:0.00}, {config.WhiteLevel.Green:0.00}");
            if (config.BlackLevel.Blue != defaultValues.BlackLevel.Blue || config.WhiteLevel.Blue != defaultValues.WhiteLevel.Blue)
                internalResult.Add($"Blue level: {config.BlackLevel.Blue:0.00}, {config.MidtoneLevel.Blue:0.00}, {config.WhiteLevel.Blue:0.00}");

            // Curves are not compared with the baseline. Any curve whose point count is other than
            // two is listed with all its points, e.g. three points give "RGB Curve:
            // (0.00,0.00)(0.50,0.60)(1.00,1.00)".
            if (config.RGBCurve.Length != 2)
            {
                string rgbCurve = "";

                foreach (var point2D in config.RGBCurve)
                {
                    rgbCurve += $"({point2D.x:0.00},{point2D.y:0.00})";
                }

                internalResult.Add($"RGB Curve: {rgbCurve}");
            }
            if (config.LumaCurve.Length != 2)
            {
                string lumaCurve = "";

                foreach (var point2D in config.LumaCurve)
                {
                    lumaCurve += $"({point2D.x:0.00},{point2D.y:0.00})";
                }

                internalResult.Add($"Luma Curve: {lumaCurve}");
            }
            if (config.RedCurve.Length != 2)
            {
                string redCurve = "";

                foreach (var point2D in config.RedCurve)
                {
                    redCurve += $"({point2D.x:0.00},{point2D.y:0.00})";
                }

                internalResult.Add($"Red Curve: {redCurve}");
            }
            if (config.GreenCurve.Length != 2)
            {
                string greenCurve = "";

                foreach (var point2D in config.GreenCurve)
                {
                    greenCurve += $"({point2D.x:0.00},{point2D.y:0.00})";
                }

                internalResult.Add($"Green Curve: {greenCurve}");
            }
            if (config.BlueCurve.Length != 2)
            {
                string blueCurve = "";

                foreach (var point2D in config.BlueCurve)
                {
                    blueCurve += $"({point2D.x:0.00},{point2D.y:0.00})";
                }

                internalResult.Add($"Blue Curve: {blueCurve}");
            }
            // Light falloff is reported whether or not it changed, so the result is never empty
            // once both configs are non-null.
            internalResult.Add(config.LightFalloffCorrectionEnabled ? "Light Falloff: ON" : "Light Falloff: OFF");
            internalResult.Add(config.FilmCurveFileName != defaultValues.FilmCurveFileName ? "Film Curve: " + config.FilmCurveFileName : "");
            internalResult.Add(config.IccProfileFileName != defaultValues.IccProfileFileName ? "Color Profile: " + config.IccProfileFileName : "");

            // The first non-empty line starts the text and each later one is appended after a
            // newline, so there is no trailing newline.
            foreach (var r in internalResult.Where(r => r != ""))
            {
                result = result == "" ? r : result + "\n" + r;
            }

            return result;
        }
    }
}

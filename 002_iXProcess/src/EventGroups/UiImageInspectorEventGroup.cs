/*
 * Groups the adjustable settings of an image inspector into one set of named event objects. Values
 * of several kinds (float, bool, enum, string, point lists and an RGB tuple) are wrapped in
 * DataEvent, and parameterless signals are TriggerEvent instances. The constructor holds all the
 * logic: it builds each event once and names nearly every one after its property. Most numeric
 * events take their default and bounds from the ConvertConfig range tables, and a few use literal
 * ranges. Every property has a public setter, so an event can be replaced later; code that kept
 * the earlier instance would not see the new one.
 */
using DalveRix.DataEvents;
using DalveRix.Logging;

using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Windows;
using System.Text.Json;
using P1.ImageSdk;
using System.Numerics;

namespace iXProcess.EventGroups
{
    /// <summary>
    /// Defines the <see cref="UiImageInspectorEventGroup" />
    /// </summary>
    internal class UiImageInspectorEventGroup
    {
        #region Properties...



        /// <summary>
        /// Float settings from here on are built with a default plus a min and max, and the shared
        /// ConvertConfig range is used for each of them.
        /// </summary>
        public DataEvent<float> Exposure { get; set; }


        public DataEvent<float> Contrast { get; set; }


        public DataEvent<float> Brightness { get; set; }


        public DataEvent<float> Saturation { get; set; }


        public DataEvent<float> HighlightRecovery { get; set; }


        public DataEvent<float> ShadowRecovery { get; set; }


        /// <summary>
        /// Boolean switches like this one are built with a default only, with no bounds.
        /// </summary>
        public DataEvent<bool> LightFalloff { get; set; }


        /// <summary>
        /// The five curve lists below all start as the same two-point diagonal built in the
        /// constructor.
        /// </summary>
        public DataEvent<List<Point>> RGBPoints { get; set; }


        public DataEvent<List<Point>> LumaPoints { get; set; }


        public DataEvent<List<Point>> RedPoints { get; set; }


        public DataEvent<List<Point>> GreenPoints { get; set; }


        public DataEvent<List<Point>> BluePoints { get; set; }


        public DataEvent<float> WhiteLevelRed { get; set; }


        public DataEvent<float> WhiteLevelGreen { get; set; }


        public DataEvent<float> WhiteLevelBlue { get; set; }


        public DataEvent<float> MidtoneLevelRed { get; set; }


        public DataEvent<float> MidtoneLevelGreen { get; set; }


        public DataEvent<float> MidtoneLevelBlue { get; set; }


        public DataEvent<float> BlackLevelRed { get; set; }


        public DataEvent<float> BlackLevelGreen { get; set; }


        public DataEvent<float> BlackLevelBlue { get; set; }


        /// <summary>
        /// The trigger events come in pairs (Start/End or Dragged/DraggedStop), and each one
        /// carries only its name.
        /// </summary>
        public TriggerEvent AutoClickedEnd { get; set; }


        public TriggerEvent AutoClickedStart { get; set; }


        public TriggerEvent CurveDragged { get; set; }


        public TriggerEvent CurveDraggedStop { get; set; }


        public TriggerEvent SliderDragged { get; set; }


        public TriggerEvent SliderDraggedStop { get; set; }


        public TriggerEvent RestoreClickedEnd { get; set; }


        public TriggerEvent RestoreClickedStart { get; set; }


        public TriggerEvent WbDragged { get; set; }


        public TriggerEvent WbDraggedStop { get; set; }


        public TriggerEvent LevelsDragged { get; set; }


        public TriggerEvent LevelsDraggedStop { get; set; }


        /// <summary>
        /// Unlike the tone curves, this point list starts empty rather than with two end points.
        /// </summary>
        public DataEvent<List<Point>> WhiteBalanceGainPoints { get; set; }


        /// <summary>
        /// This holds a named tuple of three floats, starts at (0, 0, 0) and has no range.
        /// </summary>
        public DataEvent<(float Red, float Green, float Blue)> WhiteBalanceGainValue { get; set; }


        public DataEvent<float> ColorTemperature { get; set; }


        public DataEvent<float> Tint { get; set; }


        /// <summary>
        /// This flag starts false and has no bounds, like the other bool events.
        /// </summary>
        public DataEvent<bool> Picker { get; set; }

        /// <summary>
        /// The three sharpening events are declared here in one order but built in the reverse
        /// order in the constructor.
        /// </summary>
        public DataEvent<float> SharpeningThreshold { get; set; }

        public DataEvent<float> SharpeningRadius { get; set; }

        public DataEvent<float> SharpeningAmount { get; set; }

        

        public DataEvent<float> LuminanceNoiseReduction { get; set; }

        public DataEvent<float> ColorNoiseReduction { get; set; }

        public DataEvent<float> HaloSuppression { get; set; }
        /// <summary>
        /// The events from here to the end mix enum, bool, float and string types, and each one
        /// still gets its name from its own property.
        /// </summary>
        public DataEvent<bool> SinglePixel { get; set; }
        public DataEvent<WhiteBalanceMode> WhiteBalanceMode { get; set; }
        public DataEvent<bool> LinearPath { get; set; }
        public DataEvent<float> Gain { get; set; }
        /// <summary>
        /// DualExposureOutput is a type from P1.ImageSdk, and this event starts at its Average
        /// member.
        /// </summary>
        public DataEvent<DualExposureOutput> DualExposureMode { get; set; }
        public DataEvent<bool> ChromaticAberration { get; set; }
        public DataEvent<float> ClarityFactor { get; set; }
        public DataEvent<ClarityMethod> ClarityMethod { get; set; }
        public DataEvent<string> ColorProfileFile { get; set; }
        public DataEvent<string> FilmCurveFile { get; set; }

        /// <summary>
        /// This flag is built with a target-typed new, so its DataEvent&lt;bool&gt; type comes from
        /// the property declaration.
        /// </summary>
        public DataEvent<bool> UseGainMap { get; set; }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="UiImageInspectorEventGroup"/> class.
        /// </summary>
        public UiImageInspectorEventGroup()
        {
            // A range's DefaultValue is nullable here, and "?? default" turns a missing default
            // into 0f. For example, a null ExposureRange.DefaultValue gives an initial exposure of
            // 0.
            Exposure = new DataEvent<float>(nameof(Exposure), ConvertConfig.ExposureRange.DefaultValue ?? default, ConvertConfig.ExposureRange.MinValue, ConvertConfig.ExposureRange.MaxValue);
            Contrast = new DataEvent<float>(nameof(Contrast), ConvertConfig.ContrastRange.DefaultValue ?? default, ConvertConfig.ContrastRange.MinValue, ConvertConfig.ContrastRange.MaxValue);
            Brightness = new DataEvent<float>(nameof(Brightness), ConvertConfig.BrightnessRange.DefaultValue ?? default, ConvertConfig.BrightnessRange.MinValue, ConvertConfig.BrightnessRange.MaxValue);
            Saturation = new DataEvent<float>(nameof(Saturation), ConvertConfig.SaturationRange.DefaultValue ?? default, ConvertConfig.SaturationRange.MinValue, ConvertConfig.SaturationRange.MaxValue);
            HighlightRecovery = new DataEvent<float>(nameof(HighlightRecovery), ConvertConfig.HighlightRecoveryRange.DefaultValue ?? default, ConvertConfig.HighlightRecoveryRange.MinValue, ConvertConfig.HighlightRecoveryRange.MaxValue);
            ShadowRecovery = new DataEvent<float>(nameof(ShadowRecovery), ConvertConfig.ShadowRecoveryRange.DefaultValue ?? default, ConvertConfig.ShadowRecoveryRange.MinValue, ConvertConfig.ShadowRecoveryRange.MaxValue);

            // No range is passed for this boolean, only the initial value false.
            LightFalloff = new DataEvent<bool>(nameof(LightFalloff), false);


            // This builds a straight diagonal from (min, min) to (max, max) of CurveInOutRange.
            // For example, a range of 0..255 gives the points (0,0) and (255,255).
            List<Point> initPoint = new List<Point>() { new Point(ConvertConfig.CurveInOutRange.MinValue, ConvertConfig.CurveInOutRange.MinValue), new Point(ConvertConfig.CurveInOutRange.MaxValue, ConvertConfig.CurveInOutRange.MaxValue) };
            // The same initPoint list object goes to all five curve events. No separate list is
            // made for each one here.
            RGBPoints = new DataEvent<List<Point>>(nameof(RGBPoints), initPoint);
            LumaPoints = new DataEvent<List<Point>>(nameof(LumaPoints), initPoint);
            RedPoints = new DataEvent<List<Point>>(nameof(RedPoints), initPoint);
            GreenPoints = new DataEvent<List<Point>>(nameof(GreenPoints), initPoint);
            BluePoints = new DataEvent<List<Point>>(nameof(BluePoints), initPoint);


            
            // All three white-level channels share WhiteLevelRange. The midtone and black-level
            // groups below work the same way with their own ranges.
            WhiteLevelRed = new DataEvent<float>(nameof(WhiteLevelRed), ConvertConfig.WhiteLevelRange.DefaultValue ?? default, ConvertConfig.WhiteLevelRange.MinValue, ConvertConfig.WhiteLevelRange.MaxValue);
            WhiteLevelGreen = new DataEvent<float>(nameof(WhiteLevelGreen), ConvertConfig.WhiteLevelRange.DefaultValue ?? default, ConvertConfig.WhiteLevelRange.MinValue, ConvertConfig.WhiteLevelRange.MaxValue);
            WhiteLevelBlue = new DataEvent<float>(nameof(WhiteLevelBlue), ConvertConfig.WhiteLevelRange.DefaultValue ?? default, ConvertConfig.WhiteLevelRange.MinValue, ConvertConfig.WhiteLevelRange.MaxValue);

            MidtoneLevelRed = new DataEvent<float>(nameof(MidtoneLevelRed), ConvertConfig.MidtoneLevelRange.DefaultValue ?? default, ConvertConfig.MidtoneLevelRange.MinValue, ConvertConfig.MidtoneLevelRange.MaxValue);
            MidtoneLevelGreen = new DataEvent<float>(nameof(MidtoneLevelGreen), ConvertConfig.MidtoneLevelRange.DefaultValue ?? default, ConvertConfig.MidtoneLevelRange.MinValue, ConvertConfig.MidtoneLevelRange.MaxValue);
            MidtoneLevelBlue = new DataEvent<float>(nameof(MidtoneLevelBlue), ConvertConfig.MidtoneLevelRange.DefaultValue ?? default, ConvertConfig.MidtoneLevelRange.MinValue, ConvertConfig.MidtoneLevelRange.MaxValue);

            BlackLevelRed = new DataEvent<float>(nameof(BlackLevelRed), ConvertConfig.BlackLevelRange.DefaultValue ?? default, ConvertConfig.BlackLevelRange.MinValue, ConvertConfig.BlackLevelRange.MaxValue);
            BlackLevelGreen = new DataEvent<float>(nameof(BlackLevelGreen), ConvertConfig.BlackLevelRange.DefaultValue ?? default, ConvertConfig.BlackLevelRange.MinValue, ConvertConfig.BlackLevelRange.MaxValue);
            BlackLevelBlue = new DataEvent<float>(nameof(BlackLevelBlue), ConvertConfig.BlackLevelRange.DefaultValue ?? default, ConvertConfig.BlackLevelRange.MinValue, ConvertConfig.BlackLevelRange.MaxValue);

            // Each trigger is built with only the text of its property name.
            AutoClickedEnd = new TriggerEvent(nameof(AutoClickedEnd));
            AutoClickedStart = new TriggerEvent(nameof(AutoClickedStart));

            CurveDragged = new TriggerEvent(nameof(CurveDragged));
            CurveDraggedStop = new TriggerEvent(nameof(CurveDraggedStop));

            SliderDragged = new TriggerEvent(nameof(SliderDragged));
            SliderDraggedStop = new TriggerEvent(nameof(SliderDraggedStop));

            RestoreClickedEnd = new TriggerEvent(nameof(RestoreClickedEnd));
            RestoreClickedStart = new TriggerEvent(nameof(RestoreClickedStart));

            WbDragged = new TriggerEvent(nameof(WbDragged));
            WbDraggedStop = new TriggerEvent(nameof(WbDraggedStop));

            LevelsDragged = new TriggerEvent(nameof(LevelsDragged));
            LevelsDraggedStop = new TriggerEvent(nameof(LevelsDraggedStop));

            // A fresh empty list is made here for the white-balance gain points. It is a separate
            // list from initPoint.
            List<Point> initWB = new();
            WhiteBalanceGainPoints = new DataEvent<List<Point>>(nameof(WhiteBalanceGainPoints), initWB);
            // The tuple elements are unnamed here and are matched by position to Red, Green and
            // Blue, so all three gains start at 0.
            WhiteBalanceGainValue = new DataEvent<(float Red, float Green, float Blue)>(nameof(WhiteBalanceGainValue), (0, 0, 0));

            // This range is written as literals, not taken from ConvertConfig: the default is 5000
            // and the range is 0 to 10000.
            ColorTemperature = new DataEvent<float>(nameof(ColorTemperature), 5000, 0, 10000);
            // The tint range is also written as literals: it runs from -50 to 50 and starts at the
            // neutral midpoint 0.
            Tint = new DataEvent<float>(nameof(Tint), 0, -50, 50);

            Picker = new DataEvent<bool>(nameof(Picker), false);

            SharpeningAmount = new DataEvent<float>(nameof(SharpeningAmount), ConvertConfig.SharpeningAmountRange.DefaultValue ?? default, ConvertConfig.SharpeningAmountRange.MinValue, ConvertConfig.SharpeningAmountRange.MaxValue);
            // Unlike the other events, this name is a literal string that differs from the
            // property name, so any lookup by event name has to use this exact text.
            SharpeningRadius = new DataEvent<float>("SharpeningRaduis", ConvertConfig.SharpeningRadiusRange.DefaultValue ?? default, ConvertConfig.SharpeningRadiusRange.MinValue, ConvertConfig.SharpeningRadiusRange.MaxValue);
            SharpeningThreshold = new DataEvent<float>(nameof(SharpeningThreshold), ConvertConfig.SharpeningThresholdRange.DefaultValue ?? default, ConvertConfig.SharpeningThresholdRange.MinValue, ConvertConfig.SharpeningThresholdRange.MaxValue);

            LuminanceNoiseReduction = new DataEvent<float>(nameof(LuminanceNoiseReduction), ConvertConfig.LuminanceNoiseReductionAmountRange.DefaultValue ?? default, ConvertConfig.LuminanceNoiseReductionAmountRange.MinValue, ConvertConfig.LuminanceNoiseReductionAmountRange.MaxValue);
            ColorNoiseReduction = new DataEvent<float>(nameof(ColorNoiseReduction), ConvertConfig.ColorNoiseReductionAmountRange.DefaultValue ?? default, ConvertConfig.ColorNoiseReductionAmountRange.MinValue, ConvertConfig.ColorNoiseReductionAmountRange.MaxValue);
            SinglePixel = new DataEvent<bool>(nameof(SinglePixel), false);
            HaloSuppression = new DataEvent<float>(nameof(HaloSuppression), ConvertConfig.HaloSuppressionAmountRange.DefaultValue ?? default, ConvertConfig.HaloSuppressionAmountRange.MinValue, ConvertConfig.HaloSuppressionAmountRange.MaxValue);

            // The enum is fully qualified because, inside this class, the bare name
            // WhiteBalanceMode would resolve to the DataEvent property of that name instead of the
            // P1.ImageSdk type.
            WhiteBalanceMode = new DataEvent<WhiteBalanceMode>(nameof(WhiteBalanceMode), P1.ImageSdk.WhiteBalanceMode.Neutral);

            LinearPath = new DataEvent<bool>(nameof(LinearPath), false);
            // The gain range is written as literals: it starts at 1 and is bounded from 0 to 10.
            Gain = new DataEvent<float>(nameof(Gain), 1, 0, 10);

            DualExposureMode = new DataEvent<DualExposureOutput>(nameof(DualExposureMode), P1.ImageSdk.DualExposureOutput.Average);

            ChromaticAberration = new DataEvent<bool>(nameof(ChromaticAberration), false);

            ClarityFactor = new DataEvent<float>(nameof(ClarityFactor), ConvertConfig.ClarityFactorRange.DefaultValue ?? default, ConvertConfig.ClarityFactorRange.MinValue, ConvertConfig.ClarityFactorRange.MaxValue);
            // This is qualified with the namespace for the same reason as WhiteBalanceMode: the
            // property ClarityMethod would otherwise shadow the enum type.
            ClarityMethod = new DataEvent<ClarityMethod>(nameof(ClarityMethod), iXProcess.EventGroups.ClarityMethod.Neutral);

            // Both file-path events start as an empty string and have no bounds.
            ColorProfileFile = new DataEvent<string>(nameof(ColorProfileFile), string.Empty);
            FilmCurveFile = new DataEvent<string>(nameof(FilmCurveFile), string.Empty);

            // UseGainMap starts false; it is the last event built, after every other property has
            // been assigned.
            UseGainMap = new(nameof(UseGainMap), false);
        }

    }
}

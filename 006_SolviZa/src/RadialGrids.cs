/*
 * Exposes a native radial grid layer to managed code as a presentation layer. Every public method
 * fetches the native object through getNativeObject and forwards its arguments unchanged. It then
 * calls GC.KeepAlive so the wrapper, and with it the native object, cannot be finalized while the
 * native call is still running. The intensity level setting is the only value translated on the
 * way, through a private mapping between the managed and native enums. Disposal always ends in the
 * base Dispose with the same disposing flag.
 */
using InterMAPhics;
using System;

namespace SolviZa
{
    public class RadialGrids : PresentationLayer2D
    {
        /// <summary>
        /// Called by the public Dispose method and the Finalize method to release all resources
        /// associated with this class.
        /// </summary>
        /// <param name="disposing"><code>true</code> if managed objects should be disposed; 
        /// otherwise, <code>false</code>.</param>
        protected override void Dispose(bool disposing)
        {
            // The finally block guarantees that the base Dispose runs even if the try block
            // throws.
            if (disposing)
            {
                try
                {
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }
        /// <summary>
        /// Managed mirror of the native intensity enum; the conversion helpers map its values 0 to
        /// 2 one to one.
        /// </summary>
        public enum IntensityLevelType
        {
            MAXIMUM_INTENSITY_LEVEL_TYPE = 0,
            AVERAGE_INTENSITY_LEVEL_TYPE = 1,
            CLOSEST_INTENSITY_LEVEL_TYPE = 2,
        };

        /// <summary>
        /// Forwards straight to the native layer, and no azimuth state is kept on the managed side.
        /// </summary>
        public unsafe void NextCurrentAzimuth()
        {
            this.getNativeObject()->NextCurrentAzimuth();
            GC.KeepAlive(this);
        }
        /// <summary>
        /// The index is passed through without any managed range check.
        /// </summary>
        public unsafe void NextCurrentAzimuthAtIndex(int index)
        {
            this.getNativeObject()->NextCurrentAzimuthAtIndex(index);
            GC.KeepAlive(this);
        }
        public unsafe int GetCurrentAzimuth()
        {
            
            // Read back from the native layer on each call, since nothing is cached here.
            int __retval = this.getNativeObject()->GetCurrentAzimuth();
            GC.KeepAlive(this);
            return __retval;
        }
        /// <summary>
        /// The value is forwarded as is; GetSamplesPerAzimuth later reads it back from the native
        /// layer, not from a managed copy.
        /// </summary>
        public unsafe void SetSamplesPerAzimuth(int perRadius)
        {
            this.getNativeObject()->SetSamplesPerAzimuth(perRadius);
            GC.KeepAlive(this);
        }
        public unsafe void SetAzimuthsPerRotation(int perRotation)
        {
            this.getNativeObject()->SetAzimuthsPerRotation(perRotation);
            GC.KeepAlive(this);
        }
        public unsafe void SetAzimuthCorrection(double azimuthCorrection)
        {
            this.getNativeObject()->SetAzimuthCorrection(azimuthCorrection);
            GC.KeepAlive(this);
        }
        public unsafe int GetAzimuthsPerRotation()
        {
            
            int __retval = this.getNativeObject()->GetAzimuthsPerRotation();
            GC.KeepAlive(this);
            return __retval;
        }
        public unsafe int GetSamplesPerAzimuth()
        {
            
            int __retval = this.getNativeObject()->GetSamplesPerAzimuth();
            GC.KeepAlive(this);
            return __retval;
        }
        /// <summary>
        /// Translates the managed enum before the call, so the native layer only ever receives 0, 1
        /// or 2.
        /// </summary>
        public unsafe void SetIntensityLevelType(IntensityLevelType type)
        {
            global::IntensityLevelType param1 = ConvertIntensityLevelTypeToNative(type);
            this.getNativeObject()->SetIntensityLevelType(param1);
            GC.KeepAlive(this);
        }
        public unsafe void SetResolution(int r)
        {
            this.getNativeObject()->SetResolution(r);
            GC.KeepAlive(this);
        }
        public unsafe void SetAlpha(int t)
        {
            this.getNativeObject()->SetAlpha(t);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Forwards the notification with no arguments; the managed side does not tie it to
        /// SetAutoUpdateDisplay.
        /// </summary>
        public unsafe void DisplayUpdated()
        {
            this.getNativeObject()->DisplayUpdated();
            GC.KeepAlive(this);
        }
        public unsafe void SetAutoUpdateDisplay(bool autoUpdate)
        {
            this.getNativeObject()->SetAutoUpdateDisplay(autoUpdate);
            GC.KeepAlive(this);
        }
        public unsafe void Clear()
        {
            this.getNativeObject()->Clear();
            GC.KeepAlive(this);
        }
        public unsafe void SetRectangularGrid(bool rectangle)
        {
            this.getNativeObject()->SetRectangularGrid(rectangle);
            GC.KeepAlive(this);
        }
        public unsafe void SetRGBAMode(bool useARGB)
        {
            this.getNativeObject()->SetRGBAMode(useARGB);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// The rate is passed in seconds as a float and is not validated here; the delayed rate
        /// below follows the same path.
        /// </summary>
        public unsafe void SetRegularConversionRate(float seconds)
        {
            this.getNativeObject()->SetRegularConversionRate(seconds);
            GC.KeepAlive(this);
        }
        public unsafe void SetDelayedConversionRate(float seconds)
        {
            this.getNativeObject()->SetDelayedConversionRate(seconds);
            GC.KeepAlive(this);
        }
        /// <summary>
        /// Reinterprets the base native pointer as the radial grid type without a runtime check, so
        /// the base object must have been created as that type.
        /// </summary>
        public unsafe new global::RSC* getNativeObject()
        {
            return (global::RSC*)base.getNativeObject();
        }
    /// <summary>
    /// Maps a native value to the managed enum: 0 becomes maximum, the native average value becomes
    /// 1, and every other nonzero value becomes 2.
    /// </summary>
    private IntensityLevelType ConvertIntensityLevelTypeFromNative(global::IntensityLevelType type)
    {
        if ((int)type != 0)
        {
            int result;
            if (type == global::IntensityLevelType.AVERAGE_INTENSITY_LEVEL_TYPE)
            {
                result = 1;
            }
            else
            {
                result = 2;
            }
            return (IntensityLevelType)result;
        }
        return IntensityLevelType.MAXIMUM_INTENSITY_LEVEL_TYPE;
    }
    /// <summary>
    /// Maps the managed value to native: 0 stays 0, average becomes 1, and any other value falls to
    /// 2; for example, (IntensityLevelType)7 is sent as native value 2.
    /// </summary>
    private global::IntensityLevelType ConvertIntensityLevelTypeToNative(IntensityLevelType type)
    {
        if ((int)type != 0)
        {
            int result;
            if (type == IntensityLevelType.AVERAGE_INTENSITY_LEVEL_TYPE)
            {
                result = 1;
            }
            else
            {
                result = 2;
            }
            return (global::IntensityLevelType)result;
        }
        return (global::IntensityLevelType)IntensityLevelType.MAXIMUM_INTENSITY_LEVEL_TYPE;
    }
    }
}

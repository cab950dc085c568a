namespace SolviZa
{
	using System;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

    public class MapStyle : Style
    {
#pragma warning disable 1591
        #region Class MapStyle

		// Method				:: setUnitsOfMeasure
		// 
		// Description			:: Set the units of measure for the specified tag.
		// 
		// Results/Side-Efects	:: none.
		// 
		public void setUnitsOfMeasure(BaseObject.UnitsOfMeasure unit, BaseObject.MeasurementTag tag)
        {
            // The native pointer is read and used inside the unsafe block. GC.KeepAlive at the end
            // keeps this object reachable until that use is over.
            unsafe
            {
                InterMAPhics.MapStyle* printer_map_style = this.getNativeObject();
                if( null != printer_map_style)
                {
                    // These defaults are never sent when the input is not mapped, because each
                    // switch returns early before the native call.
                    InterMAPhics.Object.UnitsOfMeasure system = InterMAPhics.Object.UnitsOfMeasure.Unit_SI_Meters;
                    InterMAPhics.Object.MeasurementTag nativeTag = InterMAPhics.Object.MeasurementTag.Measurement_All;

                    // convert to ENUM values used by the library
                    switch( tag)
                    {
                        case BaseObject.MeasurementTag.Measurement_All:
                            nativeTag = InterMAPhics.Object.MeasurementTag.Measurement_All;
                            break;

                        case BaseObject.MeasurementTag.Measurement_Depth:
                            nativeTag = InterMAPhics.Object.MeasurementTag.Measurement_Depth;
                            break;

                        // An unmapped tag returns without calling the native library, so the
                        // current setting stays as it is.
                        default:
                            return;
                    }

                    // convert to ENUM values used by the library
                    switch (unit)
                    {
                        case BaseObject.UnitsOfMeasure.Unit_SI_Meters:
                            system = InterMAPhics.Object.UnitsOfMeasure.Unit_SI_Meters;
                            break;

                        case BaseObject.UnitsOfMeasure.Unit_SI_Kilometers:
                            system = InterMAPhics.Object.UnitsOfMeasure.Unit_SI_Kilometers;
                            break;

                        case BaseObject.UnitsOfMeasure.Unit_US_Inches:
                            system = InterMAPhics.Object.UnitsOfMeasure.Unit_US_Inches;
                            break;

                        case BaseObject.UnitsOfMeasure.Unit_US_Feet:
                            system = InterMAPhics.Object.UnitsOfMeasure.Unit_US_Feet;
                            break;

                        case BaseObject.UnitsOfMeasure.Unit_US_Yards:
                            system = InterMAPhics.Object.UnitsOfMeasure.Unit_US_Yards;
                            break;

                        case BaseObject.UnitsOfMeasure.Unit_US_Miles:
                            system = InterMAPhics.Object.UnitsOfMeasure.Unit_US_Miles;
                            break;

                        case BaseObject.UnitsOfMeasure.Unit_NauticalMiles:
                            system = InterMAPhics.Object.UnitsOfMeasure.Unit_NauticalMiles;
                            break;

                        case BaseObject.UnitsOfMeasure.Unit_Fathom:
                            system = InterMAPhics.Object.UnitsOfMeasure.Unit_Fathom;
                            break;

                        // An unmapped unit is ignored in the same way, so the native style is left
                        // unchanged.
                        default:
                            return;
                    }
                    IMG.mapStyle_setUnitsOfMeasure(printer_map_style, system, nativeTag);
                }
            }
            GC.KeepAlive(this);
        }

		// Method				:: getUnitsOfMeasure
		// 
		// Description			:: Retrieve the units of measure for the specified tag.
		// 
		// Results/Side-Efects	:: none.
		// 
		public BaseObject.UnitsOfMeasure getUnitsOfMeasure(BaseObject.MeasurementTag tag)
		{
		    unsafe
		    {
				// Unit_None is returned when the native pointer is null, when the tag is unmapped,
				// or when the native library reports a unit that is not in the switch below.
				BaseObject.UnitsOfMeasure result = BaseObject.UnitsOfMeasure.Unit_None;
				InterMAPhics.MapStyle* printer_map_style = this.getNativeObject();
				if( null != printer_map_style)
				{
					InterMAPhics.Object.MeasurementTag nativeTag;

					// convert to ENUM values used by the library
					switch( tag)
					{
						case BaseObject.MeasurementTag.Measurement_All:
							nativeTag = InterMAPhics.Object.MeasurementTag.Measurement_All;
							break;

						case BaseObject.MeasurementTag.Measurement_Depth:
							nativeTag = InterMAPhics.Object.MeasurementTag.Measurement_Depth;
							break;

						default:
							// This early return skips GC.KeepAlive, but by this point the native
							// pointer has not been handed to the library.
							return BaseObject.UnitsOfMeasure.Unit_None;
					}

					// convert from ENUM values used by the library
					InterMAPhics.Object.UnitsOfMeasure nativeUnit = IMG.mapStyle_unitsOfMeasure(printer_map_style, nativeTag);
					switch (nativeUnit)
					{
						case InterMAPhics.Object.UnitsOfMeasure.Unit_SI_Meters:
							result = BaseObject.UnitsOfMeasure.Unit_SI_Meters;
							break;

						case InterMAPhics.Object.UnitsOfMeasure.Unit_SI_Kilometers:
							result = BaseObject.UnitsOfMeasure.Unit_SI_Kilometers;
							break;

						case InterMAPhics.Object.UnitsOfMeasure.Unit_US_Inches:
							result = BaseObject.UnitsOfMeasure.Unit_US_Inches;
							break;

						case InterMAPhics.Object.UnitsOfMeasure.Unit_US_Feet:
							result = BaseObject.UnitsOfMeasure.Unit_US_Feet;
							break;

						case InterMAPhics.Object.UnitsOfMeasure.Unit_US_Yards:
							result = BaseObject.UnitsOfMeasure.Unit_US_Yards;
							break;

						case InterMAPhics.Object.UnitsOfMeasure.Unit_US_Miles:
							result = BaseObject.UnitsOfMeasure.Unit_US_Miles;
							break;

						case InterMAPhics.Object.UnitsOfMeasure.Unit_NauticalMiles:
							result = BaseObject.UnitsOfMeasure.Unit_NauticalMiles;
							break;

						case InterMAPhics.Object.UnitsOfMeasure.Unit_Fathom:
							result = BaseObject.UnitsOfMeasure.Unit_Fathom;
							break;
					}
				}
		        GC.KeepAlive(this);
				return result;
		    }
		}
        #endregion
#pragma warning restore 1591

		public override StyleType Type
		{
			// Property				:: Type
			// Desciption			:: Gets the type of MapStyle.
			// Results/Side-Efects	:: none.
			// 
			get 
			{ 
				return StyleType.StyleTypeMap;
		}
		}

		#region Labels
		public unsafe List<Label> Labels
		{
			// Property				:: Labels
			// Desciption			:: Gets a list of Labels for the MapStyle.
			// Results/Side-Efects	:: none.
			// 
			get
			{
				ulong i;
				// The list holds new wrappers built from the native label pointers at the moment
				// of reading. Labels added or removed later do not show up in it.
				NativeInterop.NativeBlock88Size24* labelList = IMG.mapStyle_labels((InterMAPhics.MapStyle*)getNativeObject());
				List<Label> result = new List<Label>();
				// The size is asked for again on each pass, so the count comes from the native
				// vector itself.
				for (i = 0; i < IMG.labelVector_size(labelList); i++) 
				{
					InterMAPhics.Label* localLabel = *IMG.labelVector_at(labelList, i);
					result.Add(Label.getLabel((long)localLabel));
		}
				GC.KeepAlive(this);
				return result;
		}
		}
		#endregion

		#region Fill
		public unsafe FillStyle Fill
		{
			// Property				:: Fill
			// Desciption			:: Gets the FillStyle of the MapStyle.
			// Results/Side-Efects	:: none.
			// 
			get
			{
				InterMAPhics.FillStyle* temp = IMG.mapStyle_fill((InterMAPhics.MapStyle*)getNativeObject());
				FillStyle result;
				// A null native fill is returned to the caller as null instead of a wrapper around
				// a null pointer.
				if (temp != null)
				{
					result = FillStyle.getFillStyle(temp);
				}
				else
				{
					result = null;
				}
				GC.KeepAlive(this);
				return result;
			}

			// Property				:: Fill
			// Desciption			:: Sets the FillStyle of the MapStyle.
			// Results/Side-Efects	:: none.
			set
			{
				// A null value is ignored, so this setter cannot clear the fill. Line,
				// SymbolStyle, Font and ContourLines behave the same way.
				if (value != null)
				{
					IMG.mapStyle_setFill((InterMAPhics.MapStyle*)getNativeObject(), 
										 value.getNativeObject());
				}
				GC.KeepAlive(this);
			}
		}
		#endregion

		#region Line
		public unsafe LineStyle Line
		{
			// Property				:: Line
			// Desciption			:: Gets the LineStyle of the MapStyle.
			// Results/Side-Efects	:: none.
			// 
			get
			{
				InterMAPhics.LineStyle* temp = IMG.mapStyle_line((InterMAPhics.MapStyle*)getNativeObject());
				LineStyle result;
				if (temp != null)
				{
					result = LineStyle.getLineStyle(temp);
				}
				else
				{
					result = null;
				}
				GC.KeepAlive(this);
				return result;
			}

			// Property				:: Line
			// Desciption			:: Sets the LineStyle of the MapStyle.
			// Results/Side-Efects	:: none.
			set
			{
				if (value != null)
				{
					IMG.mapStyle_setLine((InterMAPhics.MapStyle*)getNativeObject(), 
										 value.getNativeObject());
				}
				GC.KeepAlive(this);
			}
		}

		public unsafe int LineWidth
		{
			// Property				:: LineWidth
			// Desciption			:: Gets the LineWidth of the MapStyle.
			// Results/Side-Efects	:: none.
			// 
			get
			{
				int temp = IMG.mapStyle_lineWidth((InterMAPhics.MapStyle*)getNativeObject());
				GC.KeepAlive(this);
				return temp;
			}

			// Property				:: LineWidth
			// Desciption			:: Sets the LineWidth of the MapStyle.
			// Results/Side-Efects	:: none.
			set
			{
				IMG.mapStyle_setLineWidth((InterMAPhics.MapStyle*)getNativeObject(), value);
				GC.KeepAlive(this);
			}
		}
		#endregion

		#region Symbol
		public unsafe Symbol SymbolStyle
		{
			// Property				:: SymbolStyle
			// Desciption			:: Gets the point Symbol of the MapStyle.
			// Results/Side-Efects	:: none.
			// 
			get
			{
				InterMAPhics.Symbol* temp = IMG.mapStyle_symbolStyle((InterMAPhics.MapStyle*)getNativeObject());
				Symbol result;
				if (temp != null)
				{
					result = Symbol.getSymbol(temp);
				}
				else
				{
					result = null;
				}
				GC.KeepAlive(this);
				return result;
			}

			// Property				:: SymbolStyle
			// Desciption			:: Sets the point Symbol of the MapStyle.
			// Results/Side-Efects	:: none.
			set
			{
				if (value != null)
				{
					IMG.mapStyle_setSymbolStyle((InterMAPhics.MapStyle*)getNativeObject(), 
											 	value.getNativeObject());
				}
				GC.KeepAlive(this);
			}
		}

		public unsafe int SymbolSize
		{
			// Property				:: SymbolSize
			// Desciption			:: Gets the size of the MapStyle's point Symbol.
			// Results/Side-Efects	:: none.
			// 
			get
			{
				int temp = IMG.mapStyle_symbolSize((InterMAPhics.MapStyle*)getNativeObject());
				GC.KeepAlive(this);
				return temp;
			}

			// Property				:: SymbolSize
			// Desciption			:: Sets the size of the MapStyle's point Symbol.
			// Results/Side-Efects	:: none.
			set
			{
				IMG.mapStyle_setSymbolSize((InterMAPhics.MapStyle*)getNativeObject(), value);
				GC.KeepAlive(this);
			}
		}
		#endregion

		#region Font
		public unsafe FontStyle Font
		{
			// Property				:: Font
			// Desciption			:: Gets the FontStyle of the MapStyle.
			// Results/Side-Efects	:: none.
			// 
			get
			{
				InterMAPhics.FontStyle* temp = IMG.mapStyle_font((InterMAPhics.MapStyle*)getNativeObject());
				FontStyle result;
				if (temp != null)
				{
					result = FontStyle.getFontStyle(temp);
				}
				else
				{
					result = null;
				}
				GC.KeepAlive(this);
				return result;
			}

			// Property				:: Font
			// Desciption			:: Sets the FontStyle of the MapStyle.
			// Results/Side-Efects	:: none.
			// 
			set
			{
				if (value != null)
				{
					IMG.mapStyle_setFont((InterMAPhics.MapStyle*)getNativeObject(), 
										 value.getNativeObject());
				}
				GC.KeepAlive(this);
			}
		}

		public unsafe int FontSize
		{
			// Property				:: FontSize
			// Desciption			:: Gets the size in printer points of the MapStyle's FontStyle.
			// Results/Side-Efects	:: none.
			// 
			get
			{
				int temp = IMG.mapStyle_fontSize((InterMAPhics.MapStyle*)getNativeObject());
				GC.KeepAlive(this);
				return temp ;
			}

			// Property				:: FontSize
			// Desciption			:: Sets the size in printer points of the MapStyle's FontStyle.
			// Results/Side-Efects	:: none.
			// 
			set
			{
				IMG.mapStyle_setFontSize((InterMAPhics.MapStyle*)getNativeObject(), value);
				GC.KeepAlive(this);
			}
		}

		public unsafe float OutlineSize
		{
			// Property				:: OutlineSize
			// Desciption			:: Gets the size of the MapStyle's outline size.
			// Results/Side-Efects	:: none.
			// 
			get
			{
				float temp = IMG.mapStyle_outlineSize((InterMAPhics.MapStyle*)getNativeObject());
				GC.KeepAlive(this);
				return temp;
			}

			// Property				:: OutlineSize
			// Desciption			:: Sets the size of the MapStyle's outline size.
			// Results/Side-Efects	:: none.
			// 
			set
			{
				IMG.mapStyle_setOutlineSize((InterMAPhics.MapStyle*)getNativeObject(), value);
				GC.KeepAlive(this);
			}
		}

		public unsafe float OutlineFade
		{
			// Property				:: OutlineFade
			// Desciption			:: Gets the size of the MapStyle's outline fade.
			// Results/Side-Efects	:: none.
			// 
			get
			{
				float temp = IMG.mapStyle_outlineFade((InterMAPhics.MapStyle*)getNativeObject());
				GC.KeepAlive(this);
				return temp;
			}

			// Property				:: outlineFade
			// Desciption			:: Sets the size of the MapStyle's outline fade.
			// Results/Side-Efects	:: none.
			// 
			set
			{
				IMG.mapstyle_setoutlinefade((InterMAPhics.MapStyle*)getNativeObject(), value);
				GC.KeepAlive(this);
			}
		}

		public unsafe Alignment TextAlignment
		{
			// Property				:: TextAlignment
			// Desciption			:: Sets the MapStyle's text alignment.
			// Results/Side-Efects	:: none.
			set
			{
				// Any Alignment value not listed is ignored, and the native alignment stays
				// unchanged.
				switch (value)
				{
					case Alignment.TopLeft:
						IMG.mapStyle_setTextAlignment((InterMAPhics.MapStyle*)getNativeObject(), 
													  InterMAPhics.Style.HorizontalAlignment.Align_Left, 
													  InterMAPhics.Style.VerticalAlignment.Align_Top);
						break;

					case Alignment.TopCenter:
						IMG.mapStyle_setTextAlignment((InterMAPhics.MapStyle*)getNativeObject(), 
													  InterMAPhics.Style.HorizontalAlignment.Align_HCenter,
													  InterMAPhics.Style.VerticalAlignment.Align_Top);
						break;

					case Alignment.TopRight:
						IMG.mapStyle_setTextAlignment((InterMAPhics.MapStyle*)getNativeObject(),
													  InterMAPhics.Style.HorizontalAlignment.Align_Right,
													  InterMAPhics.Style.VerticalAlignment.Align_Top);
						break;

					case Alignment.MiddleLeft:
						IMG.mapStyle_setTextAlignment((InterMAPhics.MapStyle*)getNativeObject(),
													  InterMAPhics.Style.HorizontalAlignment.Align_Left,
													  InterMAPhics.Style.VerticalAlignment.Align_VCenter);
						break;

					case Alignment.MiddleCenter:
						IMG.mapStyle_setTextAlignment((InterMAPhics.MapStyle*)getNativeObject(),
													  InterMAPhics.Style.HorizontalAlignment.Align_HCenter,
													  InterMAPhics.Style.VerticalAlignment.Align_VCenter);
						break;

					case Alignment.MiddleRight:
						IMG.mapStyle_setTextAlignment((InterMAPhics.MapStyle*)getNativeObject(),
													  InterMAPhics.Style.HorizontalAlignment.Align_Right,
													  InterMAPhics.Style.VerticalAlignment.Align_VCenter);
						break;

					case Alignment.BottomLeft:
						IMG.mapStyle_setTextAlignment((InterMAPhics.MapStyle*)getNativeObject(),
													  InterMAPhics.Style.HorizontalAlignment.Align_Left,
													  InterMAPhics.Style.VerticalAlignment.Align_Bottom);
						break;

					case Alignment.BottomCenter:
						IMG.mapStyle_setTextAlignment((InterMAPhics.MapStyle*)getNativeObject(),
													  InterMAPhics.Style.HorizontalAlignment.Align_HCenter,
													  InterMAPhics.Style.VerticalAlignment.Align_Bottom);
						break;

					case Alignment.BottomRight:
						IMG.mapStyle_setTextAlignment((InterMAPhics.MapStyle*)getNativeObject(),
													  InterMAPhics.Style.HorizontalAlignment.Align_Right,
													  InterMAPhics.Style.VerticalAlignment.Align_Bottom);
						break;
				}
				GC.KeepAlive(this);
			}
		}
		#endregion

		public unsafe DisplayPriority Priority
		{
			// Property				:: Priority
			// Desciption			:: Sets the MapStyle's DisplayPriority.
			// Results/Side-Efects	:: none.
			set
			{
				// Offset and level are passed straight through to the native library, without
				// range checks.
				int offset = value.Offset;
				int level = value.Level;
				IMG.mapStyle_setPriority((InterMAPhics.MapStyle*)getNativeObject(), offset, level);
			}
		}

		public unsafe Boolean Pickability
		{
			// Property				:: Pickability
			// Desciption			:: Gets the MapStyle's pickability trigger.
			// Results/Side-Efects	:: none.
			// 
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				Boolean temp = IMG.mapStyle_pickability((InterMAPhics.MapStyle*)getNativeObject());
				GC.KeepAlive(this);
				return temp;
			}

			// Property				:: Pickability
			// Desciption			:: Sets the MapStyle's pickability trigger.
			// Results/Side-Efects	:: none.
			// 
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				IMG.mapStyle_setPickability((InterMAPhics.MapStyle*)getNativeObject(), value);
				GC.KeepAlive(this);
			}
		}

		public unsafe byte Alpha
		{
			// Property				:: Alpha
			// Desciption			:: Gets the MapStyle's alpha blending level.
			// Results/Side-Efects	:: none.
			get
			{
				byte temp = IMG.mapStyle_alpha((InterMAPhics.MapStyle*)getNativeObject());
				GC.KeepAlive(this);
				return temp;
			}

			// Property				:: Alpha
			// Desciption			:: Sets the MapStyle's alpha blending level.
			// Results/Side-Efects	:: none.
			set
			{
				IMG.mapStyle_setAlpha((InterMAPhics.MapStyle*)getNativeObject(), value);
				GC.KeepAlive(this);
			}
		}

        public unsafe byte Intensity
        {
            // Property             :: Intensity
            // Descriptiion         :: Gets the MapStyle's intensity level.
            // Results/Side-Effects :: none.
            get
            {
                byte temp = IMG.mapStyle_intensity((InterMAPhics.MapStyle*)getNativeObject());
                GC.KeepAlive(this);
                return temp;
            }

            // Property             :: Intensity
            // Descriptiion         :: Sets the MapStyle's intensity level.
            // Results/Side-Effects :: none.
            set
            {
                IMG.mapStyle_setIntensity((InterMAPhics.MapStyle*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe float Saturation
        {
            // Property             :: Saturation
            // Descriptiion         :: Gets the MapStyle's saturation level.
            // Results/Side-Effects :: none.
            get
            {
                float temp = IMG.mapStyle_saturation((InterMAPhics.MapStyle*)getNativeObject());
                GC.KeepAlive(this);
                return temp;
            }

            // Property             :: Saturation
            // Descriptiion         :: Sets the MapStyle's saturation level.
            // Results/Side-Effects :: none.
            set
            {
                IMG.mapStyle_setSaturation((InterMAPhics.MapStyle*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe float Brightness
        {
            // Property             :: Brightness
            // Descriptiion         :: Gets the MapStyle's brightness level.
            // Results/Side-Effects :: none.
            get
            {
                float temp = IMG.mapStyle_brightness((InterMAPhics.MapStyle*)getNativeObject());
                GC.KeepAlive(this);
                return temp;
            }

            // Property             :: Brightness
            // Descriptiion         :: Sets the MapStyle's brightness level.
            // Results/Side-Effects :: none.
            set
            {
                IMG.mapStyle_setBrightness((InterMAPhics.MapStyle*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe float Contrast
        {
            // Property             :: Contrast
            // Descriptiion         :: Gets the MapStyle's contrast level.
            // Results/Side-Effects :: none.
            get
            {
                float temp = IMG.mapStyle_contrast((InterMAPhics.MapStyle*)getNativeObject());
                GC.KeepAlive(this);
                return temp;
            }

            // Property             :: Contrast
            // Descriptiion         :: Sets the MapStyle's contrast level.
            // Results/Side-Effects :: none.
            set
            {
                IMG.mapStyle_setContrast((InterMAPhics.MapStyle*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

        public unsafe Boolean RasterCompression
        {
            // Property				:: RasterCompression
            // Desciption			:: Gets the MapStyle's setting for compressing a Raster image.
            // Results/Side-Efects	:: none.
            // 
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                Boolean temp = IMG.mapStyle_rasterCompression((InterMAPhics.MapStyle*)getNativeObject());
                GC.KeepAlive(this);
                return temp;
            }

            // Property				:: RasterCompression
            // Desciption			:: Sets the MapStyle's setting for compressing a Raster image.
            // Results/Side-Efects	:: none.
            // 
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                IMG.mapStyle_setRasterCompression((InterMAPhics.MapStyle*)getNativeObject(), value);
                GC.KeepAlive(this);
            }
        }

		public unsafe SunshadeStyle Sunshade
		{
			// Property				:: Sunshade
			// Desciption			:: Sets the MapStyle's Sunshade style.
			// Results/Side-Efects	:: none.
			set
			{
				// Unlike Fill or Line, there is no null check here, so a null value throws before
				// the native call. ColorTransform behaves the same way.
				IMG.mapstyle_setSunshade((InterMAPhics.MapStyle*)getNativeObject(), value.getNativeObject());
				GC.KeepAlive(this);
			}
		}

        public unsafe ContourLinesStyle ContourLines
        {
			// Property				:: ContourLines
			// Desciption			:: Sets the MapStyle's ContourLines style.
			// Results/Side-Efects	:: none.
			set
			{
			    if( null != value)
			    {
			        IMG.mapstyle_setContourLines((InterMAPhics.MapStyle*)getNativeObject(), value.getNativeObject());
			    }
				GC.KeepAlive(this);
			}
        }

        public unsafe ImageFilteringStyle ImageFiltering
        {
            // Property             :: ImageFiltering
            // Descriptiion         :: Gets the MapStyle's image filtering style.
            // Results/Side-Effects :: none.
            get
            {
                InterMAPhics.ImageFiltering temp = IMG.mapStyle_imageFiltering((InterMAPhics.MapStyle*)getNativeObject());
                GC.KeepAlive(this);
                // This is a plain numeric cast, so the managed and native enums must keep matching
                // values.
                return (ImageFilteringStyle)temp;
            }

            // Property             :: ImageFiltering
            // Descriptiion         :: Sets the MapStyle's image filtering style.
            // Results/Side-Effects :: none.
            set
            {
                IMG.mapStyle_setImageFiltering((InterMAPhics.MapStyle*)getNativeObject(), (InterMAPhics.ImageFiltering)value);
            }
        }

		public unsafe ColorTransform ColorTransform
		{
			// Property				:: ColorTransform
			// Desciption			:: Sets the MapStyle's ColorTransform style.
			// Results/Side-Efects	:: none.
			set
			{
				IMG.mapstyle_setColorTransform((InterMAPhics.MapStyle*)getNativeObject(), value.getNativeObject());
				GC.KeepAlive(this);
			}
		}

        /// <summary>
        /// This hides the base getNativeObject and returns the same pointer typed as the native map
        /// style.
        /// </summary>
        public unsafe new InterMAPhics.MapStyle* getNativeObject()
        {
            return (InterMAPhics.MapStyle*)base.getNativeObject();
        }
    };

    public class SunshadeStyle : BaseObject
    {
		public unsafe float ZFactor
		{
			// Property				:: ZFactor
			// Desciption			:: Gets the Sunshade's elevation exagerration factor.
			// Results/Side-Efects	:: none.
			// 
			get
			{
				float result = IMG.sunshadeSystem_zFactor((InterMAPhics.Sunshade*)getNativeObject());
				GC.KeepAlive(this);
				return result;
			}

			// Property				:: ZFactor
			// Desciption			:: Sets the Sunshade's elevation exagerration factor.
			// Results/Side-Efects	:: none.
			// 
			set
			{
				IMG.sunshadeSystem_setZFactor((InterMAPhics.Sunshade*)getNativeObject(), value);
				GC.KeepAlive(this);
			}
		}

		public unsafe float MinimumElevation
		{
			// Property				:: MinimumElevation
			// Desciption			:: Gets the Sunshade's minimum elevation.
			// Results/Side-Efects	:: none.
			// 
			get
			{
				float result = IMG.sunshadeSystem_minimumElevation((InterMAPhics.Sunshade*)getNativeObject());
				GC.KeepAlive(this);
				return result;
			}

			// Property				:: MinimumElevation
			// Desciption			:: Sets the Sunshade's minimum elevation.
			// Results/Side-Efects	:: none.
			// 
			set
			{
				IMG.sunshadeSystem_setMinimumElevation((InterMAPhics.Sunshade*)getNativeObject(), value);
				GC.KeepAlive(this);
			}
		}

        internal unsafe new InterMAPhics.Sunshade* getNativeObject()
        {
            return (InterMAPhics.Sunshade*)base.getNativeObject();
        }
    };

	public class SystemStyle : Style
	{
		public override StyleType Type
		{
			get
			{
				return StyleType.StyleType_System;
			}
		}

		internal unsafe new InterMAPhics.SystemStyle* getNativeObject()
		{
			return (InterMAPhics.SystemStyle*)base.getNativeObject();
		}
	};

	public class S52Style : SystemStyle
	{
#pragma warning disable 1591
		#region S52Style::CallbackValue Class
		// Class			:: S52Style::CallbackValue
		// 
		// Description		:: Custom value used to return results from the S52-callback.
		//						This is just a simple union that allows for quickly devising 
		//						a means of storing 'any' type of result.
		// 
		//						The 'Type'-field indicates which union-member is used and can
		//						be selected via the 'getValueType' method.
		//						Individual members can be accessed using either the 'get'-
		//						or 'set'-methods. 'set'-methods return 'true' if the 
		//						member's value was set sucessfully.
		// 
		public class CallbackValue
		{
			// Enum				:: ValueType
			// 
			// Description		:: The possible value-types used by this class.
			// 
			public enum ValueType
			{
				/// <summary> None </summary> 
				Type_None = 0,

				/// <summary> .Net 'Object' with units of 'Meter'. </summary> 
				Type_Object_Meter = 1,

				/// <summary> Boolean </summary> 
				Type_Boolean = 2,

				/// <summary> Int </summary> 
				Type_Int = 3,

				/// <summary> Double </summary> 
				Type_Double = 4
			};

			/// <summary>
			/// A single double holds every kind of value. type tells how to read it: Boolean is
			/// stored as 1 or 0, an int is widened to double, and a distance is stored in metres.
			/// </summary>
			internal CallbackValue.ValueType type;
			internal double value;

			public CallbackValue( CallbackValue source)
			{
				// copy constructor
				if( null != source)
				{
					type = source.type;
					value = source.value;
				}
				else
				{
					// This creates an object and throws it away, so it does not touch this
					// instance. With a null source, the fields keep their field defaults, and that
					// matches Type_None with value 0 because Type_None is 0.
					new CallbackValue();
				}
			}

			public CallbackValue( double value)
			{
				// double constructor
				this.type = ValueType.Type_Double;
				this.value = value;
			}

			public CallbackValue( [MarshalAs(UnmanagedType.U1)] Boolean value)
			{
				// Boolean constructor
				this.type = ValueType.Type_Boolean;
				this.value = (value) ? 1 : 0;
			}

			public CallbackValue( WorldDistance value)
			{
				// constructor for euclidian objects.
				this.type = ValueType.Type_Object_Meter;
				// Only the metre value is kept, so the unit subclass of the argument is lost.
				// getDistanceValue always returns a Meter.
				this.value = value._meterValue;
			}

			public CallbackValue( int value)
			{
				// int constructor
				this.type = ValueType.Type_Int;
				this.value = value;
			}

			public CallbackValue()
			{
				// default constructor
				this.type = ValueType.Type_None;
				this.value = 0;
			}

			[return: MarshalAs(UnmanagedType.U1)]
			public Boolean setValue(int value)
			{
				type = ValueType.Type_Int;
				this.value = value;
				// These setters never fail, so every setValue overload always returns true.
				return true;
			}

			[return: MarshalAs(UnmanagedType.U1)]
			public Boolean setValue(double value)
			{
				type = ValueType.Type_Double;
				this.value = value;
				return true;
			}

			[return: MarshalAs(UnmanagedType.U1)]
			public Boolean setValue( [MarshalAs(UnmanagedType.U1)] Boolean value)
			{
				type = ValueType.Type_Boolean;
				this.value = (value) ? 1 : 0;
				return true;
			}

			[return: MarshalAs(UnmanagedType.U1)]
			public Boolean setValue(WorldDistance value)
			{
				type = ValueType.Type_Object_Meter;
				this.value = value._meterValue;
				return true;
			}

			public WorldDistance getDistanceValue()
			{
				// This returns null for every type except Type_Object_Meter, even when value holds
				// a number.
				if (type != ValueType.Type_Object_Meter)
					return null;
				return new Meter(value);
			}

			public double getNumericValue()
			{
				// The raw double is returned whatever the type, so a Boolean reads as 1 or 0 and
				// Type_None reads as 0.
				return value;
			}

			public ValueType getValueType()
			{
				return type;
			}
		};
		#endregion CallbackValue Class
#pragma warning restore 1591

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe static bool exportS52ColorTables( string path)
		{
			// create the byte-representation
			sbyte* native_path = (sbyte*)Marshal.StringToHGlobalAnsi(path);
			// On success the string is freed after the native call, because the native side reads
			// the buffer during the call.
			if (native_path != null)
			{
				// convert result
				bool result = (IMG.hardcopyUtility_exportS52ColorTables((sbyte*)native_path) == InterMAPhics.Error.ErrorType.ErrorTypeNone) ? true : false;

				// clear the byte-representation
				Marshal.FreeHGlobal(new IntPtr((void*)native_path));

				return result;
			}
			else
				Marshal.FreeHGlobal(new IntPtr((void*)native_path));
			// False is returned both when the buffer could not be allocated and when the native
			// export reported an error, so callers cannot tell these two cases apart.
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe Boolean loadS52ColorTables( string fileName)
		{
			// create the byte-representation
			sbyte* native_fileName = (sbyte*)Marshal.StringToHGlobalAnsi( fileName);
			// The ANSI buffer has to stay valid for the whole native call and is freed right after
			// it, on both paths.
			if (native_fileName != null) 
			{
				// store the result
				bool result = (IMG.s52Style_LoadColorTables((InterMAPhics.S52Style*)getNativeObject(), (sbyte*)native_fileName) == InterMAPhics.Error.ErrorType.ErrorTypeNone) ? true : false;

				// clear the byte-representation
				Marshal.FreeHGlobal(new IntPtr((void*)native_fileName));
				// GC.KeepAlive keeps this object reachable until the native call that uses its
				// pointer has finished, so the native style is not released while it is in use.
				GC.KeepAlive(this);

				// return the result
				return result;
			}

			// clear the byte-representation
			Marshal.FreeHGlobal(new IntPtr((void*)native_fileName));
			GC.KeepAlive(this);
			return false;
		}


        public unsafe S57Information.ColorTableType colorTableType
        {
            // Property             :: ColorTableType
            // Descriptiion         :: Gets the current S52Style-color table in use.
            // Results/Side-Effects :: none.
            get
            {
                // Any native table type not listed falls through and returns ColorTable_None.
                switch ( IMG.s52Style_ColorTableType((InterMAPhics.S52Style*)getNativeObject()) )
				{
					case InterMAPhics.S57Information.ColorTableType.ColorTable_DAY :
						GC.KeepAlive(this);
						return S57Information.ColorTableType.ColorTable_DAY;

					case  InterMAPhics.S57Information.ColorTableType.ColorTable_NIGHT:
						GC.KeepAlive(this);
						return S57Information.ColorTableType.ColorTable_NIGHT;

					case  InterMAPhics.S57Information.ColorTableType.ColorTable_DUSK:
						GC.KeepAlive(this);
						return S57Information.ColorTableType.ColorTable_DUSK;

					case  InterMAPhics.S57Information.ColorTableType.ColorTable_CUSTOM:
						GC.KeepAlive(this);
						return S57Information.ColorTableType.ColorTable_CUSTOM;
				}
				return S57Information.ColorTableType.ColorTable_None;
            }

            // Property             :: ColorTableType
            // Descriptiion         :: Sets the current S52Style-color table in use.
            // Results/Side-Effects :: none.
            set
            {
				// Any value not listed, including ColorTable_None, is ignored and the native table
				// stays unchanged.
				switch (value )
				{
					case S57Information.ColorTableType.ColorTable_DAY:
						IMG.s52Style_setColorTableType((InterMAPhics.S52Style*)getNativeObject(), InterMAPhics.S57Information.ColorTableType.ColorTable_DAY);
						break;

					case S57Information.ColorTableType.ColorTable_NIGHT:
						IMG.s52Style_setColorTableType((InterMAPhics.S52Style*)getNativeObject(), InterMAPhics.S57Information.ColorTableType.ColorTable_NIGHT);
						break;

					case S57Information.ColorTableType.ColorTable_DUSK:
						IMG.s52Style_setColorTableType((InterMAPhics.S52Style*)getNativeObject(), InterMAPhics.S57Information.ColorTableType.ColorTable_DUSK);
						break;

					case S57Information.ColorTableType.ColorTable_CUSTOM:
						IMG.s52Style_setColorTableType((InterMAPhics.S52Style*)getNativeObject(), InterMAPhics.S57Information.ColorTableType.ColorTable_CUSTOM);
						break;
				}
				GC.KeepAlive(this);
            }
        }


		internal unsafe new InterMAPhics.S52Style* getNativeObject()
		{
			return (InterMAPhics.S52Style*)base.getNativeObject();
		}
	};

	public class SystemStyleSheet : StyleSheet
	{
		// Method				:: apply
		// 
		// Description			:: Apply the stylesheet to the viewport, either appending to
		//						or replacing the styles already in use.
		// 
		// Results/Side-Efects	:: none.
		// 
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool apply(Viewport view, ApplyMode mode)
		{
			// check params are not null
			if (view != null)
			{
				// convert to ENUM values used by the library
                switch (mode)
                {
                    case ApplyMode.ApplyMode_Append:
                        return (InterMAPhics.Error.ErrorType.ErrorTypeNone == IMG.systemStyleSheet_apply((InterMAPhics.SystemStyleSheet*)getNativeObject(), view.getNativeObject(), InterMAPhics.StyleSheet.ApplyMode.ApplyMode_Append));

                    case ApplyMode.ApplyMode_Replace:
                        return (InterMAPhics.Error.ErrorType.ErrorTypeNone == IMG.systemStyleSheet_apply((InterMAPhics.SystemStyleSheet*)getNativeObject(), view.getNativeObject(), InterMAPhics.StyleSheet.ApplyMode.ApplyMode_Replace));
                }
			}
			return false;
		}

		// Method				:: add
		// 
		// Description			:: Add the style to the previous stylesheet with the following
		//						styles overriding the prior styles.
		// 
		// Results/Side-Efects	:: none.
		// 
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool add( SystemStyle style)
		{
			// check params are not null
			if (style != null)
			{
				// This is true only when the native library reports no error, and false for a null
				// style.
				return (InterMAPhics.Error.ErrorType.ErrorTypeNone == IMG.systemStyleSheet_add((InterMAPhics.SystemStyleSheet*)getNativeObject(), style.getNativeObject()));
			}
			return false;
		}

		internal unsafe new InterMAPhics.SystemStyleSheet* getNativeObject()
		{
			return (InterMAPhics.SystemStyleSheet*)base.getNativeObject();
		}
	};

	public class ECEFPoint : GeoPoint3D, IDisposable
	{
		internal unsafe InterMAPhics.ECEFPoint* native;

		/// <summary>
		/// A new native point is created from the one passed in, so this wrapper owns its own copy
		/// and does not own the argument.
		/// </summary>
		internal unsafe ECEFPoint( InterMAPhics.ECEFPoint* nativeECEFPoint)
		{
			// The wrapper owns this native object and must release it through Dispose.
			native = IMG.createECEFPoint( nativeECEFPoint);
			GC.KeepAlive(this);
		}

		public unsafe ECEFPoint()
		{
			native = IMG.createECEFPoint();
			GC.KeepAlive(this);
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe static bool operator ==( ECEFPoint first, ECEFPoint second)
		{
			// The casts to object stop these null checks from calling this operator again, which
			// would recurse forever.
			if( ((object)first == null) && ((object)second == null)) return true;
			if( (object)first == null) return false;
			if( (object)second == null) return false;
			// Two wrappers are equal only when they share the same native pointer. Two separate
			// points with the same coordinates compare unequal, and two disposed points compare
			// equal because both pointers are zero.
			return first.native == second.native;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public static bool operator !=( ECEFPoint first, ECEFPoint second)
		{
			return !(first == second);
		}

		/// <summary>
		/// The pointer is zeroed after it is destroyed, so a second Dispose does nothing instead of
		/// destroying it twice.
		/// </summary>
		private unsafe void destroyNative()
		{
			InterMAPhics.ECEFPoint* toDelete = native;
			if( (InterMAPhics.ECEFPoint*)0 != toDelete)
			{
				IMG.destroyECEFPoint(toDelete);
				native = (InterMAPhics.ECEFPoint*)0;
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Native memory is freed only when disposing is true. No finalizer is shown, so an
		/// ECEFPoint that is never disposed keeps its native point.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				destroyNative();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			System.GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
    };

}

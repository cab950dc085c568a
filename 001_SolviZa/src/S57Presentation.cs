/*
 * Controls how a native S-57 presentation layer draws its charts: colour tables, symbol choices,
 * sounding units, automatic updates and loading state. Most members cast the typed native pointer
 * and forward one getter or setter, followed by GC.KeepAlive. Three members also keep managed
 * state or translate values: getS57DataSet caches the wrapper the factory returns, getS57NavID
 * records navigational-purpose objects in a Hashtable keyed by purpose ID, and ColorTable maps
 * between the managed and native colour-type enums. The obsolete integer-based filter methods
 * reduce their argument to a bool and call the newer ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using InterMAPhics;

namespace SolviZa
{
    public partial class S57Presentation: PresentationLayer2D
    {
        /// <summary>
        /// Last wrapper returned by getS57DataSet, overwritten on every call to it.
        /// </summary>
        protected S57DataSet _s57DataSet;
        /// <summary>
        /// Maps navigational purpose IDs, stored as boxed uint, to S57NavID wrappers. Hashtable
        /// compares boxed keys by type as well as value, so lookups must use uint keys: an int 1
        /// does not find a uint 1.
        /// </summary>
        protected Hashtable _s57NavIDs;
        protected Hashtable _s57FeatureMap;

        public virtual S57DataSet getS57DataSet()
        {
            unsafe
            {
                InterMAPhics.S57Presentation* pNative = (InterMAPhics.S57Presentation*)this.getNativeObject();
                // The factory resolves the native data set pointer to its managed wrapper; the
                // cast throws if that wrapper is not an S57DataSet.
                _s57DataSet = (S57DataSet)IVCCLIFactory.GetCLIObject((InterMAPhics.Object*)pNative->get_S57DataSet());
                // Each native call in this class is followed by GC.KeepAlive so this wrapper stays
                // reachable until the call has returned.
                GC.KeepAlive(this);
                return _s57DataSet;
            }
        }

        public uint NavigationalPurposeID
        {
            get
            {
                unsafe
                {
                    // Reads and writes the native value directly and never touches the _s57NavIDs
                    // table.
                    uint value = ((InterMAPhics.S57Presentation*)this.getNativeObject())->get_navigational_purpose_ID();
                    GC.KeepAlive(this);
                    return value;
                }
            }
            set
            {
                unsafe
                {
                    InterMAPhics.S57Presentation* pNative = (InterMAPhics.S57Presentation*)this.getNativeObject();
                    pNative->set_navigational_purpose_ID(value);
                    GC.KeepAlive(this);
                }
            }
        }


        public bool AutoSetViewRanges
        {
            get
            {
                unsafe
                {
                    bool value = ((InterMAPhics.S57Presentation*)this.getNativeObject())->get_automatic_view_ranges();
                    GC.KeepAlive(this);
                    return value;
                }
            }
            set
            {
                unsafe
                {
                    ((InterMAPhics.S57Presentation*)this.getNativeObject())->set_automatic_view_ranges(value);
                    GC.KeepAlive(this);
                }
            }
        }

        public S57NavID getS57NavID(uint navPurposeID, bool bAutoCreate)
        {
            S57NavID iobj = null;
            // Only IDs 1 to 6 reach the native side. An ID of 0 or 7 leaves iobj null and the
            // table unchanged, yet refreshList still runs and null is returned.
            if (navPurposeID > 0 && navPurposeID <= 6)
            {
                unsafe
                {
                    // bAutoCreate goes straight to the native lookup, and the factory returns the
                    // display-object wrapper for whatever pointer comes back.
                    iobj = (S57NavID)(IVCCLIFactory.GetCLIDisplayObject((InterMAPhics.DisplayObject*)((InterMAPhics.S57Presentation*)this.getNativeObject())->get_S57NavID(navPurposeID, bAutoCreate)));
                    // The table mirrors the latest answer: a found object replaces the entry for
                    // its ID, and a null answer removes any stale entry. For example, purpose 3
                    // found once and later absent is dropped from _s57NavIDs.
                    if (iobj != null)
                        _s57NavIDs[navPurposeID] = iobj;
                    else
                        _s57NavIDs.Remove(navPurposeID);
                }
            }
            refreshList();

            return iobj;
        }

        public bool ControlOnlyAutoGeneragedFeatures
        {
            get
            {
                unsafe
                {
                    bool value = ((InterMAPhics.S57Presentation*)this.getNativeObject())->is_controlled_only_auto_generated_features();
                    GC.KeepAlive(this);
                    return value;
                }
            }
            set
            {
                unsafe
                {
                    ((InterMAPhics.S57Presentation*)this.getNativeObject())->control_only_auto_generated_features(value);
                    GC.KeepAlive(this);
                }
            }
        }
        public bool loadS52ColorTables(string fileName)
        {
            unsafe
            {
                // The file name is copied to unmanaged ANSI memory because the native call takes a
                // char pointer, and the buffer is freed as soon as the call returns.
                sbyte* _charPointerFileName = (sbyte*)Marshal.StringToHGlobalAnsi(fileName);
                unsafe
                {
                    bool value = ((InterMAPhics.S57Presentation*)this.getNativeObject())->load_S52_color_tables(_charPointerFileName);
                    Marshal.FreeHGlobal(new IntPtr(_charPointerFileName));
                    GC.KeepAlive(this);
                    return value;
                }
            }
        }

        public bool exportS52ColorTables(string path)
        {
            unsafe
            {
                // Same ANSI copy-and-free steps as loadS52ColorTables, applied to the export path.
                sbyte* _charPointerPath = (sbyte*)Marshal.StringToHGlobalAnsi(path);
                unsafe
                {
                    bool value = ((InterMAPhics.S57Presentation*)this.getNativeObject())->export_S52_color_tables(_charPointerPath);
                    Marshal.FreeHGlobal(new IntPtr(_charPointerPath));
                    GC.KeepAlive(this);
                    return value;
                }
            }
        }

        public S57MapLayer.ColorType ColorTable
        {
            get
            {
                unsafe
                {
                    // The cast to BaseObject reaches the untyped base getNativeObject, because
                    // this class declares its own typed getNativeObject.
                    InterMAPhics.Object* pNative = ((BaseObject)this).getNativeObject();
                    // DAY is the fallback, so a native colour type other than the four handled
                    // below is reported as DAY.
                    S57MapLayer.ColorType local = S57MapLayer.ColorType.DAY;
                    InterMAPhics.S57MapLayer.ColorType local1 = ((InterMAPhics.S57Presentation*)pNative)->get_color_table();

                    // Mapping traced: ECDIS_S52_Day_bright gives DAY, ECDIS_S52_Dusk gives DUSK,
                    // ECDIS_S52_Night gives NIGHT and custom gives CUSTOM.
                    if (local1 == (InterMAPhics.S57MapLayer.ColorType.ECDIS_S52_Day_bright))
                    {
                        local = S57MapLayer.ColorType.DAY;
                    }
                    else
                    {
                        InterMAPhics.S57MapLayer.ColorType local2 = local1;
                        if (local2 != (InterMAPhics.S57MapLayer.ColorType.ECDIS_S52_Dusk))
                        {
                            if (local2 == (InterMAPhics.S57MapLayer.ColorType.ECDIS_S52_Night))
                            {
                                local = S57MapLayer.ColorType.NIGHT;
                            }
                            else if (local2 == (InterMAPhics.S57MapLayer.ColorType.custom))
                            {
                                local = S57MapLayer.ColorType.CUSTOM;
                            }
                        }
                        else
                        {
                            local = S57MapLayer.ColorType.DUSK;
                        }
                    }
                    GC.KeepAlive(this);
                    return local;
                }
            }
            set
            {
                unsafe
                {
                    InterMAPhics.Object* pNative = ((BaseObject)this).getNativeObject();
                    // Day-bright is the default sent to the native side, so a managed value other
                    // than DAY, NIGHT, DUSK or CUSTOM sets the day table.
                    InterMAPhics.S57MapLayer.ColorType local = InterMAPhics.S57MapLayer.ColorType.ECDIS_S52_Day_bright;

                    if (value == S57MapLayer.ColorType.DAY)
                    {
                        local = InterMAPhics.S57MapLayer.ColorType.ECDIS_S52_Day_bright;
                    }
                    else
                    {
                        // The inverse of the getter's mapping; for example, DUSK becomes
                        // ECDIS_S52_Dusk.
                        switch (value)
                        {
                            case S57MapLayer.ColorType.NIGHT:
                                local = InterMAPhics.S57MapLayer.ColorType.ECDIS_S52_Night;
                                break;
                            case S57MapLayer.ColorType.DUSK:
                                local = InterMAPhics.S57MapLayer.ColorType.ECDIS_S52_Dusk;
                                break;
                            case S57MapLayer.ColorType.CUSTOM:
                                local = InterMAPhics.S57MapLayer.ColorType.custom;
                                break;
                        }
                    }
                    ((InterMAPhics.S57Presentation*)pNative)->set_color_table(local);
                    GC.KeepAlive(this);
                }
            }
        }

        public void clearColorTableSetting()
        {
            unsafe
            {
                ((InterMAPhics.S57Presentation*)this.getNativeObject())->clear_color_table_setting();
                GC.KeepAlive(this);
            }
        }

        [Obsolete("Please use setVisibleByFilter")]
        public virtual void setVisibilityByFilter(int visible, S57Information s57Information)
        {
            // Negative values leave visibility untouched, 0 means hidden and any positive value
            // means visible. For example, 5 calls setVisibleByFilter with true and 0 calls it with
            // false.
            if (visible >= 0)
            {
                byte vis = (byte)(visible > 0 ? 1 : 0);
                setVisibleByFilter(vis > 0, s57Information);
            }
        }

        [Obsolete("Please use setPickableByFilter")]
        public virtual void setPickabilityByFilter(int pickable, S57Information s57Information)
        {
            // Same rule for pickability: below 0 does nothing, 0 clears and above 0 sets.
            if (pickable >= 0)
            {
                byte pic = (byte)(pickable > 0 ? 1 : 0);
                setPickableByFilter(pic > 0, s57Information);
            }
        }

        public void setSimplifiedSymbolEnabled(bool useSimplifiedSymbol)
        {
            unsafe
            {
                ((InterMAPhics.S57Presentation*)this.getNativeObject())->set_simplified_symbol_enabled(useSimplifiedSymbol);
                GC.KeepAlive(this);
            }
        }

        public bool isSimplifiedSymbolEnabled()
        {
            unsafe
            {
                bool value = ((InterMAPhics.S57Presentation*)this.getNativeObject())->is_simplified_symbol_enabled();
                GC.KeepAlive(this);
                return value;
            }
        }

        public void setUsingS52DefaultSymbolEnabled(bool useDefaultSymbol)
        {
            unsafe
            {
                ((InterMAPhics.S57Presentation*)this.getNativeObject())->set_using_S52_default_symbol_enabled(useDefaultSymbol);
                GC.KeepAlive(this);
            }
        }

        public bool isS52DefaultSymbolUsed()
        {
            unsafe
            {
                bool value = ((InterMAPhics.S57Presentation*)this.getNativeObject())->is_S52_default_symbol_used();
                GC.KeepAlive(this);
                return value;
            }
        }

        public double SymbolSizeScale
        {
            get
            {
                unsafe
                {
                    double value = ((InterMAPhics.S57Presentation*)this.getNativeObject())->get_symbol_size_scale();
                    GC.KeepAlive(this);
                    return value;
                }
            }
            set
            {
                unsafe
                {
                    ((InterMAPhics.S57Presentation*)this.getNativeObject())->set_symbol_size_scale(value);
                    GC.KeepAlive(this);
                }
            }
        }

        public BaseObject.UnitsOfMeasure SoundingUnits
        {
            get
            {
                unsafe
                {
                    InterMAPhics.Object.UnitsOfMeasure value = ((InterMAPhics.S57Presentation*)this.getNativeObject())->get_sounding_units();
                    GC.KeepAlive(this);
                    // Converted by underlying value, so the managed and native UnitsOfMeasure
                    // enums must keep the same numbering in both directions.
                    return (BaseObject.UnitsOfMeasure)value;
                }
            }
            set
            {
                unsafe
                {
                    ((InterMAPhics.S57Presentation*)this.getNativeObject())->set_sounding_units((InterMAPhics.Object.UnitsOfMeasure)value);
                    GC.KeepAlive(this);
                }
            }
        }

        public bool AutoUpdateEnabled
        {
            get
            {
                unsafe
                {
                    bool value = ((InterMAPhics.S57Presentation*)this.getNativeObject())->is_auto_update_enabled();
                    GC.KeepAlive(this);
                    return value;
                }
            }
            set
            {
                unsafe
                {
                    ((InterMAPhics.S57Presentation*)this.getNativeObject())->set_auto_update_enabled(value);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Read-only in this wrapper; no setter for the native value is offered here.
        /// </summary>
        public uint DeltaOfTimeFrame
        {
            get
            {
                unsafe
                {
                    uint value = ((InterMAPhics.S57Presentation*)this.getNativeObject())->get_delta_of_time_frame();
                    GC.KeepAlive(this);
                    return value;
                }
            }
        }

        public bool DisplayLowerLevelDataEnabled
        {
            get
            {
                unsafe
                {
                    bool value = ((InterMAPhics.S57Presentation*)this.getNativeObject())->is_display_lower_level_data_enabled();
                    GC.KeepAlive(this);
                    return value;
                }
            }
            set
            {
                unsafe
                {
                    ((InterMAPhics.S57Presentation*)this.getNativeObject())->set_display_lower_level_data_enabled(value);
                    GC.KeepAlive(this);
                }
            }
        }

        /// <summary>
        /// Reports the layer's own loading state, while Viewport.isMapLoadingComplete asks the
        /// viewport instead.
        /// </summary>
        public bool isLoadingComplete()
        {
            unsafe
            {
                bool value = ((InterMAPhics.S57Presentation*)this.getNativeObject())->is_loading_complete();
                GC.KeepAlive(this);
                return value;
            }
        }

        public unsafe InterMAPhics.S57Presentation* getNativeObject()
        {
            // The BaseObject cast calls the base getNativeObject; without it this method would
            // call itself.
            return (InterMAPhics.S57Presentation*)((BaseObject)this).getNativeObject();
        }
    }
}

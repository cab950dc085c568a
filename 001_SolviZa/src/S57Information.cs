using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolviZa
{
    /// <summary>
    ///   This class provides a container for S57 feature information, which is a set of
    ///   <see cref="SolviZa.FeatureSource"/> attributes specific to
    ///   <see cref="SolviZa.S57FeatureSource"/>. It serves as a convenient mechanism
    ///   for filtering operations when querying a maps object source, or for populating
    ///   attributes on a newly created maps object source.
    /// </summary>
    /// <remarks>
    ///   Note that in general S57 maps may contain many features other
    ///   than the primary 'maps feature' that is of primary interest to
    ///   the user (that is, whatever feature one gets for the feature
    ///   name associated with the object id of interest).  For
    ///   example, WRECKS with a 'valsou' attribute may contain accompanying
    ///   SOUNDG and/or POINT features.  Therefore, users should always
    ///   carefully check every feature type that an object id maps to.
    /// </remarks>
    public class S57Information
    {
        /// <summary>
        /// Each value field is paired with a flag that records whether it holds a real value;
        /// empty() and the equality operator read these flags rather than the values.
        /// </summary>
        internal bool _bFeatureIDSet = false;
        /// <summary>
        /// -1 is the "unset" value for the ID; the FeatureID setter restores it for any negative
        /// input.
        /// </summary>
        internal int _nFeatureID = -1;
        internal bool _bFeatureNameSet = false;
        internal string _strFeatureName = null;
        internal bool _b57FeatureTypeSet = false;
        internal S57FeatureType _s57FeatureType = S57FeatureType.S57NoFeature;
        internal bool _bDatabaseNameSet = false;
        internal string _strDatabaseName = null;
        internal bool _bMapExtentSet = false;
        internal MapExtent _mapExtent = null;
        internal bool _bNavPurposeIDSet = false;
        internal int _navPurposeID = -1;
        internal bool _bDisplayPrioritySet = false;
        internal int _displayPriority = 0;
        internal bool _bVisibilitySet = false;
        internal bool _visibility = false;

        /// <summary>
        ///   Constructs an object.
        /// </summary>
        /// <param name="strFeatureName">
        ///   The feature name.
        /// </param>
        public S57Information(string strFeatureName)
        {
            // clear() resets every field to its unset value before the name is applied, so only
            // the name can end up marked as set.
            clear();
            FeatureName = strFeatureName;
        }

        /// <summary>
        ///   Constructs an object.
        /// </summary>
        /// <param name="s57FeatureSource">
        ///   The feature source that defines the required attributes.
        /// </param>
        public S57Information(S57FeatureSource s57FeatureSource)
        {
            // copyS57FeatureSource clears the fields first, so a null source gives an empty
            // container.
            copyS57FeatureSource(s57FeatureSource);
        }

        /// <summary>
        ///   Constructs an object.
        /// </summary>
        /// <param name="s57FeatureRecord">
        ///   The feature record that defines the required attributes.
        /// </param>
        public S57Information(S57FeatureRecord s57FeatureRecord)
        {
            // A null record gives an empty container, because op_Assign is then never called and
            // the field initializers stay in effect.
            if (s57FeatureRecord is not null)
            {
                op_Assign(s57FeatureRecord.S57Info);
            }
            // Keeps this instance reachable until the copy is finished.
            GC.KeepAlive(this);
        }

        /// <summary>
        ///   Constructs an object.
        /// </summary>
        /// <param name="s57Feature">
        ///   The feature that defines the required attributes.
        /// </param>
        public S57Information(S57Feature s57Feature)
        {
            if (s57Feature is not null)
            {
                op_Assign(s57Feature.S57Info);
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        ///   Constructs an object.
        /// </summary>
        /// <param name="source">
        ///   The source object that defines the required attributes.
        /// </param>
        public unsafe S57Information(InterMAPhics.S57Information* source)
        {
            // Resetting first means any value the native getters report as out of range leaves its
            // field unset, since each setter rejects it.
            clear();
            FeatureID = Module1.ezi(source);
            sbyte *featureName = Module1.ezj(source);
            // A null native name leaves FeatureName unset rather than creating an empty string.
            if (featureName is not null)
            {
                FeatureName = new string(featureName);
            }
            // Any native type not listed below stays S57NoFeature, which leaves the feature type
            // unset.
            S57FeatureType featureType = S57FeatureType.S57NoFeature;
            switch (Module1.ezk(source))
            {
                case InterMAPhics.S57FeatureType.S57Point: featureType = S57FeatureType.S57Point; break;
                case InterMAPhics.S57FeatureType.S57Line: featureType = S57FeatureType.S57Line; break;
                case InterMAPhics.S57FeatureType.S57Area: featureType = S57FeatureType.S57Area; break;
                case InterMAPhics.S57FeatureType.S57PointText: featureType = S57FeatureType.S57PointText; break;
                case InterMAPhics.S57FeatureType.S57LineText: featureType = S57FeatureType.S57LineText; break;
                case InterMAPhics.S57FeatureType.S57AreaText: featureType = S57FeatureType.S57AreaText; break;
                case InterMAPhics.S57FeatureType.S57Point3D: featureType = S57FeatureType.S57Point3D; break;
            }
            FeatureType = featureType;
            sbyte *databaseName = Module1.ezl(source);
            if (databaseName is not null)
            {
                DatabaseName = new string(databaseName);
            }
            // The extent is always wrapped, even when the other native getters report nothing, so
            // this constructor always marks the extent as set unless the wrapper compares equal to
            // null.
            Extent = new(Module1.ezm(source));
            // The setter range-checks the native value, so anything above 6 leaves the purpose ID
            // unset.
            NavigationalPurposeID = Module1.ezn(source);
            DisplayPriority = Module1.ezo(source);
            GC.KeepAlive(this);
        }

        /// <summary>
        ///   Copy constructor.
        /// </summary>
        /// <param name="source">
        ///   The source S57 information container.
        /// </param>
        public S57Information(S57Information source)
        {
            // A null source gives an empty container, because op_Assign clears first and copies
            // nothing.
            op_Assign(source);
            GC.KeepAlive(this);
        }

        /// <summary>
        ///   Constructs an empty object.
        /// </summary>
        public S57Information()
        {
            clear();
        }

        /// <summary>
        ///   This method creates a list of feature names from a list of
        ///   <see cref="S57Information"/> objects.
        /// </summary>
        /// <param name="sourceList">
        ///   A list of <see cref="S57Information"/> objects.
        /// </param>
        /// <returns>
        ///   A list of strings.
        /// </returns>
        public static List<string> convertList(List<S57Information> sourceList)
        {
            // A null list gives null, not an empty list. Null entries and entries with no name are
            // dropped, so the result can be shorter than the input.
            if (sourceList is null)
            {
                return null;
            }
            List<string> temporarylist = new(sourceList.Count);
            foreach (S57Information info in sourceList)
            {
                if (info != null)
                {
                    string featureName = info._strFeatureName;
                    if (featureName is not null)
                    {
                        temporarylist.Add(featureName);
                    }
                }
            }
            return temporarylist;
        }

        /// <summary>
        ///   This method creates a list of <see cref="S57Information"/> objects from a list of
        ///   feature names.
        /// </summary>
        /// <param name="sourceList">
        ///   A list object.
        /// </param>
        /// <param name="s57InfoTemplate">
        ///   A <see cref="S57Information"/> object template.
        /// </param>
        /// <returns>
        ///   A list of objects of <see cref="S57Information"/> type.
        /// </returns>
        public static List<S57Information> convertList(List<string> sourceList, S57Information s57InfoTemplate)
        {
            // Null names are skipped. Each kept name gets its own copy of the template, so
            // changing one result does not affect the others or the template. A null template
            // gives entries that hold only the name.
            if (sourceList is null)
            {
                return null;
            }
            List<S57Information> temporarylist = new(sourceList.Count);
            S57Information s57Info;
            foreach (string featureName in sourceList)
            {
                if (featureName is not null)
                {
                    s57Info = new(s57InfoTemplate);
                    s57Info.FeatureName = featureName;
                    temporarylist.Add(s57Info);
                }
            }
            return temporarylist;
        }

        /// <summary>
        ///   This method creates a list of <see cref="S57Information"/> objects from a list of
        ///   feature IDs.
        /// </summary>
        /// <param name="sourceList">
        ///   A list object.
        /// </param>
        /// <param name="s57InfoTemplate">
        ///   A <see cref="S57Information"/> object template.
        /// </param>
        /// <returns>
        ///   A list of objects of <see cref="S57Information"/> type.
        /// </returns>
        public static List<S57Information> convertList(List<int> sourceList, S57Information s57InfoTemplate)
        {
            // Every ID becomes an entry. A negative ID leaves that entry's FeatureID unset,
            // holding only what it copied from the template.
            if (sourceList is null)
            {
                return null;
            }
            S57Information s57Info;
            List<S57Information> temporarylist = new(sourceList.Count);
            foreach (int featureId in sourceList)
            {
                s57Info = new(s57InfoTemplate);
                s57Info.FeatureID = featureId;
                temporarylist.Add(s57Info);
            }
            return temporarylist;
        }

        /// <summary>
        ///   Assignment operator.
        /// </summary>
        /// <param name="source">
        ///   The source S57 information container.
        /// </param>
        /// <returns>
        ///   The updated container.
        /// </returns>
        public S57Information op_Assign(S57Information source)
        {
            // Clearing first makes the copy exact: any field unset in the source is also unset
            // here.
            clear();
            if (source is not null)
            {
                // These go through the setters rather than copying the fields directly, so each
                // set flag is worked out again from the value. The visibility flag is not copied
                // and stays unset.
                FeatureID = source._nFeatureID;
                FeatureName = source._strFeatureName;
                FeatureType = source._s57FeatureType;
                DatabaseName = source._strDatabaseName;
                // The extent object is shared by reference, not duplicated.
                Extent = source._mapExtent;
                // An unset source ID of -1 casts to a very large uint, which is above 6, so the
                // setter leaves it unset again.
                NavigationalPurposeID = (uint)source._navPurposeID;
                DisplayPriority = source._displayPriority;
            }
            return this;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator ==(S57Information first, S57Information second)
        {
            if (first is null)
            {
                return second is null;
            }
            if (second is null)
            {
                return false;
            }
            // Two empty containers are equal whatever their fields hold, and an empty container
            // never equals a non-empty one.
            if (first.empty() && second.empty())
            {
                return true;
            }
            if (first.empty() || second.empty())
            {
                return false;
            }
            if (first._nFeatureID != second._nFeatureID)
            {
                return false;
            }
            string featureName = second._strFeatureName;
            if (first._strFeatureName != featureName)
            {
                return false;
            }
            if (first._s57FeatureType != second._s57FeatureType)
            {
                return false;
            }
            string databaseName = second._strDatabaseName;
            if (first._strDatabaseName != databaseName)
            {
                return false;
            }
            MapExtent mapExtent = second._mapExtent;
            // The extents are compared through the GeoExtent equality operator.
            if ((GeoExtent)first._mapExtent != (GeoExtent)mapExtent)
            {
                return false;
            }
            // An unset purpose ID compares as 0, so unset and an explicit 0 count as equal.
            int navigationalPurposeID = first._bNavPurposeIDSet ? first._navPurposeID : 0;
            int navPurposeID = second._bNavPurposeIDSet ? second._navPurposeID : 0;
            if (navigationalPurposeID != navPurposeID)
            {
                return false;
            }
            // The visibility flag is not part of equality, so containers that differ only in
            // visibility compare equal.
            return first._displayPriority == second._displayPriority;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool operator !=(S57Information first, S57Information second)
        {
            return !(first == second);
        }

        /// <summary>
        ///   Determine whether this feature information container is empty.
        /// </summary>
        /// <returns>
        ///   <c>true</c> when this feature information container is empty, else <c>false</c>.
        /// </returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool empty()
        {
            // Visibility counts here even though equality ignores it, so a container with only
            // visibility set is not empty.
            return !(_bFeatureIDSet || _bFeatureNameSet || _b57FeatureTypeSet ||
                _bDatabaseNameSet || _bMapExtentSet || _bDisplayPrioritySet ||
                _bNavPurposeIDSet || _bVisibilitySet);
        }

        /// <summary>
        ///   Clears this feature information content.
        /// </summary>
        public void clear()
        {
            _bFeatureIDSet = false;
            _nFeatureID = -1;

            _bFeatureNameSet = false;
            _strFeatureName = null;

            _b57FeatureTypeSet = false;
            _s57FeatureType = S57FeatureType.S57NoFeature;

            _bDatabaseNameSet = false;
            _strDatabaseName = null;

            _bMapExtentSet = false;
            _mapExtent = null;

            _bNavPurposeIDSet = false;
            _navPurposeID = -1;

            _bDisplayPrioritySet = false;
            _displayPriority = 0;

            _bVisibilitySet = false;
            _visibility = false;
        }

        /// <summary>
        ///   Convert a <see cref="S57FeatureSource"/> to a <see cref="S57Information"/> container.
        /// </summary>
        /// <param name="s57FeatureSource">
        ///   A <see cref="S57FeatureSource"/> object.
        /// </param>
        public void copyS57FeatureSource(S57FeatureSource s57FeatureSource)
        {
            clear();
            if (s57FeatureSource != (FeatureSource)null)
            {
                FeatureID = s57FeatureSource.getFeatureCode();
                FeatureName = s57FeatureSource.getFeatureName();
                FeatureType = s57FeatureSource.getFeatureType();
                DatabaseName = s57FeatureSource.getDatabaseName();
                Extent = s57FeatureSource.getExtent();
                NavigationalPurposeID = s57FeatureSource.getNavigationalPurposeID();
                DisplayPriority = (int)s57FeatureSource.getDisplayPriority();
            }
            GC.KeepAlive(this);
        }

        /// <summary>
        ///   Gets or sets the feature ID.
        /// </summary>
        public int FeatureID
        {
            get => _nFeatureID;
            set
            {
                // Negative IDs are stored as -1 and marked unset; 0 is a valid ID.
                if (value >= 0)
                {
                    _bFeatureIDSet = true;
                    _nFeatureID = value;
                }
                else
                {
                    _bFeatureIDSet = false;
                    _nFeatureID = -1;
                }
            }
        }

        /// <summary>
        ///   Gets or sets the maps feature name, which is preferably the 6-letter S57 feature name.
        /// </summary>
        public string FeatureName
        {
            set
            {
                _strFeatureName = value;
                // Both null and "" count as unset, but the value passed in is still stored, so the
                // getter can return "".
                if (value is not null && _strFeatureName.Length > 0)
                {
                    _bFeatureNameSet = true;
                }
                else
                {
                    _bFeatureNameSet = false;
                }
            }
            get => _strFeatureName;
        }

        /// <summary>
        ///   Gets or sets the feature type.
        /// </summary>
        public S57FeatureType FeatureType
        {
            set
            {
                _s57FeatureType = value;
                // S57NoFeature works as the "unset" value: assigning it clears the flag.
                _b57FeatureTypeSet = value != S57FeatureType.S57NoFeature ? true : false;
            }
            get => _s57FeatureType;
        }

        /// <summary>
        ///   Gets or sets the database name.
        /// </summary>
        public string DatabaseName
        {
            set
            {
                _strDatabaseName = value;
                // As with FeatureName, "" is stored but counts as unset.
                if (value is not null && _strDatabaseName.Length > 0)
                {
                    _bDatabaseNameSet = true;
                }
                else
                {
                    _bDatabaseNameSet = false;
                }
            }
            get => _strDatabaseName;
        }

        /// <summary>
        ///   Gets or sets the maps object spatial extent.
        /// </summary>
        public MapExtent Extent
        {
            get => _mapExtent;
            set
            {
                _mapExtent = value;
                // The comparison goes through the GeoExtent equality operator to decide whether a
                // real extent was given.
                if (value != (GeoExtent)null)
                {
                    _bMapExtentSet = true;
                }
                else
                {
                    _bMapExtentSet = false;
                }
            }
        }

        /// <summary>
        ///   Gets or sets the navigational purpose ID. Values above 6 leave it unset.
        /// </summary>
        public uint NavigationalPurposeID
        {
            // When the ID is unset this returns 0, so callers cannot tell unset apart from 0.
            get => _bNavPurposeIDSet ? (uint)_navPurposeID : 0;
            set
            {
                // Only 0 to 6 are accepted. value >= 0 is always true for a uint, so only the
                // upper bound has an effect. For example, 7 clears the ID.
                if (value >= 0 && value <= 6)
                {
                    _bNavPurposeIDSet = true;
                    _navPurposeID = (int)value;
                }
                else
                {
                    _bNavPurposeIDSet = false;
                    _navPurposeID = -1;
                }
            }
        }

        /// <summary>
        ///   Gets or sets the display priority.
        /// </summary>
        public int DisplayPriority
        {
            get => _displayPriority;
            set
            {
                // A negative priority resets the value to 0 and marks it unset, so reading it back
                // gives 0.
                if (value >= 0)
                {
                    _bDisplayPrioritySet = true;
                    _displayPriority = value;
                }
                else
                {
                    _bDisplayPrioritySet = false;
                    _displayPriority = 0;
                }
            }
        }

        /// <summary>
        ///   Gets or sets the visible flag.
        /// </summary>
        public bool visibility
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get => _visibility;
            [param: MarshalAs(UnmanagedType.U1)]
            set
            {
                // Any assignment, true or false, marks visibility as set.
                _bVisibilitySet = true;
                _visibility = value;
            }
        }
        public enum ColorTableType
        {
            ColorTable_DAY,
            ColorTable_NIGHT,
            ColorTable_DUSK,
            ColorTable_CUSTOM,
            ColorTable_None
        }
        public enum S52DataTag
        {
            SAFETY_DEPTH,
            SHALLOW_CONTOUR,
            SAFETY_CONTOUR,
            DEEP_CONTOUR,
            TWO_SHADES,
            SHALLOW_PATTERN ,
            SHIPS_OUTLINE ,
            DISTANCE_TAGS ,
            TIME_TAGS ,
            FULL_SECTORS ,
            SCALE_SECTORS ,
            PREFIX_VISIBILITY ,
            SIMPLIFIED_SYMBOL ,
            VISIBILITY_SHALLOW_SOUNDING ,
            VISIBILITY_DEEP_SOUNDING ,
            VISIBILITY_TEXT_INFORMATION ,
            END_OF_LIST    
        };
    }
}

using System;
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;


namespace SolviZa
{
	public partial class MapSet : BaseObject
	{

		#region Enumeration

//Copy Directive used to determine how a destination set handles overlapping sections
public enum CopyDirective {
 copyNewest, // The destination map set will only copy a map section over a newer overlapping map section.

 confirmCopy, // The user will be asked to determine whether to overwrite an overlapping map section with a newer copy of a map section.
                               
 overwrite // The source map section will overwrite an overlapping destination map section.
};
#endregion

        #region Public Events

        /// <summary>
        ///    The event handler for the copying process.
        /// </summary>
        /// <remarks>
        ///    This event handler is activated when a map section is copied
        ///    to a destination map.
        ///    When the copy process is started on either a tiled file source (local)
        ///    or on a remote map service these events allow the processing 
        ///    status to be monitored. When on a local machine, you will see them
        ///    execute often since they are quick and local.  When on a remote
        ///    machine the copying process will occur over network connections 
        ///    which will be slightly slower due to data transmission rates.
        /// </remarks>
        public unsafe InterMAPhics.NativeEventForwarder* eventForwarder = null;

        #endregion
        #region Private Members

        /// <summary>
        ///	Maps in this set.
        /// </summary>
        protected System.Collections.Generic.List<TiledMapSource> tiledMapReferences;

        /// <summary>
        ///	List of map names contained in this map set
        /// </summary>
        protected System.Collections.Generic.List<string> mapNameList;
        #endregion
        #region Public Methods

        /// Return Type: char*
        public string MapsPath
        {
            get
            {
                unsafe
                {
                    string retVal = new string(this.getNativeObject()->getMapPath());
                    GC.KeepAlive(this);
                    return retVal;
                }
            }
            set
            {
                unsafe
                {
                    // The ANSI buffer is freed before the result is checked, so it is released
                    // even when the exception below is thrown.
                    sbyte* _param0 = (sbyte*)Marshal.StringToHGlobalAnsi(value);
                    
                    bool val = this.getNativeObject()->setMapPath(_param0);
                    IntPtr nativePtr0 =(System.IntPtr)_param0;
                    Marshal.FreeHGlobal(nativePtr0);

                    // A rejected path throws InvalidInputParameters and leaves the cached map list
                    // as it was.
                    if (val == false)
                    {
                        AdvancedMappingException ex = new AdvancedMappingException();
                        ex.ErrorValue = AdvancedMappingReturnCode.InvalidInputParameters;
                        throw (ex);
                    }
                    // The cache is refreshed because the native set now holds the maps found under
                    // the new path.
                    this.updateTiledMapReferences();
                }
            }
        }

        /// <summary>
        ///	This function adds a pointer to a tiled map source to the end of the MapSet hierarchy list.
        /// </summary>
        ///
        ///    <param name="map">
        ///      The TiledMapSource to add to the MapSet.
        ///    </param>
        ///    
        ///    <param name="mapName">
        ///      The name of the map to be added to the MapSet
        ///    </param>
        ///    
        ///    <returns>
        ///      This function does not return any value.
        ///    </returns>
        public void addMap(TiledMapSource map, string mapName)
        {
            unsafe
            {
                // A null name reaches the native call as a null pointer. FreeHGlobal ignores a
                // zero pointer, so the free below still works.
                sbyte* mapName_nativeUTF8CcStr = null;
                if (mapName != null)
                    mapName_nativeUTF8CcStr = (sbyte*)Marshal.StringToHGlobalAnsi(mapName);

                // map must not be null, because its native object is read here.
                InterMAPhics.TiledMapSource* mapNative = map.getNativeObject();
                this.getNativeObject()->addMap(mapNative, mapName_nativeUTF8CcStr);
                IntPtr _nativePtr0 = (System.IntPtr)mapName_nativeUTF8CcStr;
                Marshal.FreeHGlobal(_nativePtr0);
                
                // Refreshing here lets getMap and getListOfMaps see the new entry.
                this.updateTiledMapReferences();
            }
        }

        /// <summary>
        ///	This function adds a pointer to a tiled map source to the end of the MapSet hierarchy list.
        /// </summary>
        /// 
        ///    <param name="map">
        ///      The TiledMapSource to add to the MapSet.
        ///    </param>
        ///
        ///    <returns>
        ///      This function does not return any value.
        ///    </returns>
        public void addMap(TiledMapSource map)
        {
            unsafe
            {
                InterMAPhics.TiledMapSource* mapNative = map.getNativeObject();
                this.getNativeObject()->addMap(mapNative);

                this.updateTiledMapReferences();
            }
        }

        /// <summary>
        ///	This function adds a maps in a MapSet hierarchy list with specified type to the end of a List.
        /// </summary>
        /// 
        ///    <param name="mapType">
        ///     The map type specified by the user.
        ///    </param>
        ///
        ///    <returns>
        ///      A List of of map sources.
        ///    </returns>
        public System.Collections.Generic.List<TiledMapSource> getListOfMaps(TiledMapSource.MapType mapType)
        {
            // The cache is refreshed first so the filter runs on the current native list.
            this.updateTiledMapReferences();
            System.Collections.Generic.List<TiledMapSource> mapList = new System.Collections.Generic.List<TiledMapSource>();

            TiledMapSource currMap = null;

            // Builds a new list each call. A type with no matching maps gives an empty list.
            foreach (TiledMapSource mapItr in tiledMapReferences)
            {
                currMap = mapItr;
                if (currMap.TypeOfMap == mapType)
                    mapList.Add(currMap);
            }

            GC.KeepAlive(this);

            return mapList;
        }

        /// <summary>
        ///	This function adds a maps in a MapSet hierarchy list to the end of a List.
        /// </summary>
        /// 
        ///    <returns>
        ///      A List of of map sources.
        ///    </returns>
        public System.Collections.Generic.List<TiledMapSource> getListOfMaps()
        {
            this.updateTiledMapReferences();
            // Returns the cached list itself, so changes a caller makes to it affect this set's
            // mirror until the next refresh.
            return tiledMapReferences;
        }

        /// <summary>
        ///	This function returns a pointer to the specific map in a map set.  If the map was not in the map set it
        ///	returns a null pointer.
        /// </summary>
        ///
        ///    <param name="name">
        ///      The tiled source map name.
        ///    </param>
        ///
        ///    <returns>
        ///    	A pointer to the map source having the specified name, 
        ///    	or a null pointer if the map is not in the map set.  
        ///    </returns>
        public TiledMapSource getMap(string name)
        {
            this.updateTiledMapReferences();
            TiledMapSource  currMap;
            // The first map whose name matches is returned, so with duplicate names the later maps
            // are never found. The comparison is ordinal and case-sensitive.
            foreach (TiledMapSource mapItr in tiledMapReferences)
            {
                currMap = mapItr;
                if (currMap.MapName == name)
                {
                    GC.KeepAlive(this);
                    return currMap;
                }
            }
            // Returned when no map has this name.
            return null;
        }

        /// Return Type: void
        /// sourceMap: IL_SDK::TiledMapSource*
        /// targetDir: IL_SDK::MapSet::CopyDirective
        public void copy(TiledMapSource sourceMap, CopyDirective copyDirective)
        {
            unsafe
            {
                InterMAPhics.CopyDirective copyDirectiveNative;
                switch (copyDirective)
                {
                    case CopyDirective.copyNewest: copyDirectiveNative = InterMAPhics.CopyDirective.copyNewest; break;
                    case CopyDirective.confirmCopy: copyDirectiveNative = InterMAPhics.CopyDirective.confirmCopy; break;
                    case CopyDirective.overwrite: copyDirectiveNative = InterMAPhics.CopyDirective.overwrite; break;
                    // Values outside the enum fall back to copyNewest.
                    default: copyDirectiveNative = InterMAPhics.CopyDirective.copyNewest; break;
                }
                InterMAPhics.MappingErrorCode nativeErrorCode = this.getNativeObject()->copy(sourceMap.getNativeObject(), copyDirectiveNative);
                
                // Any code other than MM_COPY_SUCCESSFUL is thrown as an AdvancedMappingException
                // carrying the translated value. This includes in-progress codes.
                if (nativeErrorCode != InterMAPhics.MappingErrorCode.MM_COPY_SUCCESSFUL)
                {
                    AdvancedMappingException ex = new AdvancedMappingException();
                    ex.ErrorValue = getReturnCode(nativeErrorCode);
                    throw (ex);
                }
                GC.KeepAlive(this);
            }
        }

        /// Return Type: void
        /// sourceMap: IL_SDK::MapSet*
        /// targetDir: IL_SDK::MapSet::CopyDirective
        public void copy(TiledMapSource destinationMap, MapSet sourceMapSet)
        {
            unsafe
            {
                // Copies from sourceMapSet into destinationMap through this set's native object.
                // Neither argument may be null.
                InterMAPhics.MappingErrorCode nativeErrorCode = this.getNativeObject()->copy(destinationMap.getNativeObject(), sourceMapSet.getNativeObject());
                if (nativeErrorCode != InterMAPhics.MappingErrorCode.MM_COPY_SUCCESSFUL)
                {
                    AdvancedMappingException ex = new AdvancedMappingException();
                    ex.ErrorValue = getReturnCode(nativeErrorCode);
                    throw (ex);
                }
                GC.KeepAlive(this);
            }
        }

        /// Return Type: void
        /// sourceMap: IL_SDK::TiledMapSource*
        /// targetDir: IL_SDK::MapSet::CopyDirective
        public void startCopy(TiledMapSource sourceMap, CopyDirective copyDirective)
        {
            unsafe
            {
                InterMAPhics.CopyDirective copyDirectiveNative;
                switch (copyDirective)
                {
                    case CopyDirective.copyNewest: copyDirectiveNative = InterMAPhics.CopyDirective.copyNewest; break;
                    case CopyDirective.confirmCopy: copyDirectiveNative = InterMAPhics.CopyDirective.confirmCopy; break;
                    case CopyDirective.overwrite: copyDirectiveNative = InterMAPhics.CopyDirective.overwrite; break;
                    default: copyDirectiveNative = InterMAPhics.CopyDirective.copyNewest; break;
                }
                // As with copy, any result other than MM_COPY_SUCCESSFUL throws.
                InterMAPhics.MappingErrorCode nativeErrorCode = this.getNativeObject()->startCopy(sourceMap.getNativeObject(), copyDirectiveNative);
                if (nativeErrorCode != InterMAPhics.MappingErrorCode.MM_COPY_SUCCESSFUL)
                {
                    AdvancedMappingException ex = new AdvancedMappingException();
                    ex.ErrorValue = getReturnCode(nativeErrorCode);
                    throw (ex);
                }
                GC.KeepAlive(this);
            }
        }

        /// Return Type: IL_SDK::MappingErrorCode
        /// mapName: char*
        public AdvancedMappingReturnCode getMapCopyStatus(string mapName)
        {
            unsafe
            {
                sbyte* _param0 = (sbyte*)Marshal.StringToHGlobalAnsi(mapName);
                InterMAPhics.MappingErrorCode nativeRetVal = this.getNativeObject()->getMapCopyStatus(_param0);
                IntPtr nativePtr0 =(System.IntPtr)_param0;
                Marshal.FreeHGlobal(nativePtr0);
                // The status is returned, not thrown, so in-progress and failure codes reach the
                // caller as plain values.
                AdvancedMappingReturnCode retVal = getReturnCode(nativeRetVal);
                GC.KeepAlive(this);
                return (retVal);
            }
        }

        /// Return Type: double
        /// mapName: char*
        public double getMapCopyPercentComplete(string mapName)
        {
            unsafe
            {
                sbyte* _param0 = (sbyte*)Marshal.StringToHGlobalAnsi(mapName);
                System.Double retVal = this.getNativeObject()->getMapCopyPercentComplete(_param0);
                IntPtr nativePtr0 =(System.IntPtr)_param0;
                Marshal.FreeHGlobal(nativePtr0);
                GC.KeepAlive(this);
                return retVal;
            }
        }

        /// Return Type: bool
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public bool isEmpty()
        {
            unsafe
            {
                System.Boolean retVal = this.getNativeObject()->isEmpty();
                GC.KeepAlive(this);
                return retVal;
            }
        }

        /// <summary>
        /// The cached map list is not refreshed here. It is rebuilt on the next call that refreshes
        /// it.
        /// </summary>
        public void clear()
        {
            unsafe
            {
                this.getNativeObject()->clear();
            }
        }


        /// <summary>
        ///	Default call back function to update the copy progress.
        ///    This will need to be over written by the more advanced map viewer
        ///    application to handle the update of the percentage.
        /// </summary>
        /// 
        ///    <param name="percentage">
        ///      The percentage of copy completed
        ///    </param>
        /// 
        ///    <param name="mapName">
        ///      The map name of map being copied
        ///    </param>
        ///    
        ///    <returns>
        ///      Code value that determines whether to continue or abort the copy,
        ///  	zero to continue, and non-zero to stop the copying process
        ///    </returns>
        ///     
        public virtual int copyProgressCallback(double percentage, string mapName)
        {
            // The default returns 0, which under the contract above lets the copy continue.
            // Subclasses override it to show the percentage or to stop a copy.
            return 0;
        }

        /// <summary>
        ///	Default call back function to provide visual result of the copy of overlapping sections
        ///    This will need to be over written by the more advanced map viewer
        ///    application to handle the user's response.
        ///    The default response is true which is similar to passing confirm copy in MapCopyOptions
        /// </summary>
        ///
        /// 
        ///    <param name="srcMap">
        ///		    The source map.
        /// 
        ///    </param>
        ///    
        ///    <param name="srcMapSection">
        ///		    First overlapping source map section.
        /// 
        ///    </param>
        ///    
        ///    <param name="destMap">
        ///		    Destination tiled map
        /// 
        ///    </param>
        ///    
        ///    <param name="overlappingSections">
        ///		    The destination map's overlapping sections that overlap with a single source map section.
        /// 
        ///    </param>
        ///    
        ///  <returns> 
        ///		True if the source map section should overwrite the overlapping destination map sections.
        ///		False otherwise.
        ///  </returns>
        ///      
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public virtual bool copyConfirmCallback(TiledMapSource srcMap, MapSection srcMapSection, TiledMapSource destMap, System.Collections.Generic.List<MapSection> overlappingSections)
        {
            // The default always approves overwriting the overlapping sections.
            return true;
        }
        #endregion

        #region Private Methods
		
		#region Getter
        /// Return Type: wchar_t*
        public string CurrentUser
        {
            set
            {
                unsafe
                {
                    sbyte* _param0 = (sbyte*)Marshal.StringToHGlobalAnsi(value);
		            this.getNativeObject()->setCurrentUser(_param0);
		            IntPtr nativePtr0 =(System.IntPtr)_param0;
		            Marshal.FreeHGlobal(nativePtr0);
                    GC.KeepAlive(this);
                }
            }
            get
            {
                unsafe
                {
                    string retVal = new string(this.getNativeObject()->getCurrentUser());
                    GC.KeepAlive(this);
                    return retVal;
                }
            }
        }
        
        
        /// <summary>
        ///	Reloads the named map from disk.
        /// </summary>
        ///
        /// 
        ///    <param name="mapName">
        ///		    Name of the map that you desire to reload from disk
        /// 
        ///    </param>
        ///
        public void reloadMap(string mapName)
        {
                unsafe
                {
                    sbyte* _param0 = (sbyte*)Marshal.StringToHGlobalAnsi(mapName);
                    
                    // A false result is reported as CopyFailed.
                    bool val = this.getNativeObject()->reloadMap(_param0);
                    IntPtr nativePtr0 =(System.IntPtr)_param0;
                    Marshal.FreeHGlobal(nativePtr0);

                    if (val == false)
                    {
                        AdvancedMappingException ex = new AdvancedMappingException();
                        ex.ErrorValue = AdvancedMappingReturnCode.CopyFailed;
                        throw (ex);
                    }
					GC.KeepAlive(this);
                }
        }


        #endregion Getter
        #region Callback
        /// <summary>
        ///	Translates a native mapping error code into an AdvancedMappingReturnCode.
        /// </summary>
        public static AdvancedMappingReturnCode getReturnCode(InterMAPhics.MappingErrorCode nativeErrorCode)
        {
            // Native codes not listed below keep this NoError value.
            AdvancedMappingReturnCode retVal = AdvancedMappingReturnCode.NoError;
            // The switch runs on the int value, so codes outside the enum still reach the NoError
            // default.
            switch ((int)nativeErrorCode)
            {
                case (int)InterMAPhics.MappingErrorCode.MM_DEST_ARG: retVal = AdvancedMappingReturnCode.InvalidInputParameters; break;
                case (int)InterMAPhics.MappingErrorCode.MM_CONNECT_ERR: retVal = AdvancedMappingReturnCode.UnableToConnectToServer; break;
                case (int)InterMAPhics.MappingErrorCode.MM_SERVERCOPY_NOINIT: retVal = AdvancedMappingReturnCode.NoServerAccessInitiated; break;
                case (int)InterMAPhics.MappingErrorCode.MM_SERVERCOPY_INPROG: retVal = AdvancedMappingReturnCode.ServerAccessInProgress; break;
                case (int)InterMAPhics.MappingErrorCode.MM_SERVERCOPY_FAIL: retVal = AdvancedMappingReturnCode.ServerAccessFailed; break;
                case (int)InterMAPhics.MappingErrorCode.MM_SERVERCOPY_SUCCESS: retVal = AdvancedMappingReturnCode.ServerAccessSuccessful; break;
                case (int)InterMAPhics.MappingErrorCode.MM_NATIVECOPY_INPROG: retVal = AdvancedMappingReturnCode.NativeDataAccessInProgress; break;
                case (int)InterMAPhics.MappingErrorCode.MM_NATIVECOPY_FAIL: retVal = AdvancedMappingReturnCode.NativeDataAccessFailed; break;
                case (int)InterMAPhics.MappingErrorCode.MM_NATIVECOPY_SUCCESS: retVal = AdvancedMappingReturnCode.NativeDataAccessSuccessful; break;
                case (int)InterMAPhics.MappingErrorCode.MM_COPY_NOINIT: retVal = AdvancedMappingReturnCode.NoCopyInitiated; break;
                case (int)InterMAPhics.MappingErrorCode.MM_COPY_SUCCESSFUL: retVal = AdvancedMappingReturnCode.CopySuccessful; break;
                case (int)InterMAPhics.MappingErrorCode.MM_COPY_FAIL: retVal = AdvancedMappingReturnCode.CopyFailed; break;
                case (int)InterMAPhics.MappingErrorCode.MM_COPY_INPROG: retVal = AdvancedMappingReturnCode.CopyInProgress; break;
                case (int)InterMAPhics.MappingErrorCode.MM_COPY_NOTALLOWED: retVal = AdvancedMappingReturnCode.CopyNotAllowed; break;
                case (int)InterMAPhics.MappingErrorCode.MM_COPY_STOPPED: retVal = AdvancedMappingReturnCode.CopyStopped; break;
                case (int)InterMAPhics.MappingErrorCode.MM_COPY_OUTOFMEM: retVal = AdvancedMappingReturnCode.CopyOutOfMemory; break;
             }
            return retVal;
        }

        #endregion Callback
        #endregion Private Methods
        unsafe public new InterMAPhics.MapSet* getNativeObject()
        {
            return (InterMAPhics.MapSet*)base.getNativeObject();
        }

		#region Constructors

		/// <summary>Constructor</summary>
		protected MapSet()
		{
            // If allocating the list throws, the base is disposed so a partly built wrapper does
            // not hold native resources.
            bool returnNormally = false;
            try
            {
                this.tiledMapReferences = new System.Collections.Generic.List<TiledMapSource>();
                returnNormally = true;
            }
            finally
            {
                if (!returnNormally)
                {
                    base.Dispose(true);
                }
            }
		}
  
        #endregion Constructors

        #region FromNativeCallback

		/// <summary>
		/// Same mapping as in copy and startCopy. Unknown values become copyNewest.
		/// </summary>
		public InterMAPhics.CopyDirective copyDirectiveToNative(CopyDirective copyDirective)
		{ 
			switch (copyDirective)
			{
				case CopyDirective.copyNewest: return InterMAPhics.CopyDirective.copyNewest;
				case CopyDirective.confirmCopy: return InterMAPhics.CopyDirective.confirmCopy;
				case CopyDirective.overwrite: return InterMAPhics.CopyDirective.overwrite;
				default: return InterMAPhics.CopyDirective.copyNewest;
			}
        }

		#region MapCopyCallback Methods

		unsafe public int HandleCopyProgressEvent(double percentage, void* constCharPtrParam)
		{
			// The native map name is read as a null-terminated 8-bit string. The callback's result
			// goes straight back to native code: zero continues the copy and non-zero stops it.
			string mapName = new string((sbyte*)constCharPtrParam);
			return copyProgressCallback(percentage, mapName);
		}

		#endregion

        #endregion

    }
}

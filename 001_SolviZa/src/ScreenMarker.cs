/*
 * Wraps native screen markers, fill and line styles built from a marker, and the container
 * hierarchy that orders display objects. Container keeps a managed list, references, that mirrors
 * the native child list. The add methods append to that list and set m_bIsDirty. Readers such as
 * enumerator, getFront and getBack compare its length with the native count and call refreshList
 * when the two differ or the list is dirty. Group add overloads first register the child through
 * addDisplayObject and then hand its native pointer to the native group. Removal and clear detach
 * children by resetting their parent and viewport.
 */
using System;
using System.Collections.Generic;


namespace SolviZa
{
    /// <summary>
    /// A marker positioned in the viewer that displays its assigned symbol.
    /// </summary>
    public class ScreenMarker : ScreenPrimitive
    {
        #region Platform generated
        /// <summary>
        /// Setting null changes nothing: neither the cached symbol nor the native marker is
        /// touched. A non-null symbol is cached in _symbol, and its native pointer is handed to the
        /// marker.
        /// </summary>
        public unsafe Symbol MarkerSymbol
        {
            set
            {
                if (value != null)
                {
                    this._symbol = value;
                    // InterMAPhics.Symbol*
                    InterMAPhics.Symbol* __arg0 = value.getNativeObject();
                    Module1.fox((InterMAPhics.ScreenMarker*)(((DisplayObject)(this)).getNativeObject()), __arg0);
                }
                GC.KeepAlive(this);
            }
            get
            {
                // InterMAPhics.Symbol*
                InterMAPhics.Symbol* _tmp_ret = Module1.foy((InterMAPhics.ScreenMarker*)(((DisplayObject)(this)).getNativeObject()));
                if (_tmp_ret != null)
                {
                    this._symbol = Symbol.getSymbol(_tmp_ret);
                }
                else
                {
                    this._symbol = null;
                }
                return (Symbol)(object)this._symbol;
            }
        }

        public unsafe uint SymbolSize
        {
            set
            {
                // System.UInt32
                uint __arg0 = value;
                Module1.foz((InterMAPhics.ScreenMarker*)(((DisplayObject)(this)).getNativeObject()), __arg0);
                GC.KeepAlive(this);
            }
            get
            {
                uint __ret;
                // A reading of uint.MaxValue is handled apart from all other values. Any other
                // reading is returned as is, so 24 returns 24. On uint.MaxValue the marker's
                // symbol pointer decides the result. With a symbol, the size is read from native
                // code a second time and that second reading is returned. With no symbol, the
                // result is 0.
                if (Module1.fpa((InterMAPhics.ScreenMarker*)(((DisplayObject)(this)).getNativeObject())) != uint.MaxValue)
                {
                    // System.UInt32
                    uint __result0 = Module1.fpa((InterMAPhics.ScreenMarker*)(((DisplayObject)(this)).getNativeObject()));
                    __ret = __result0;
                    GC.KeepAlive(this);
                    return __ret;
                }
                else
                {
                    if (Module1.foy((InterMAPhics.ScreenMarker*)(((DisplayObject)(this)).getNativeObject())) != null)
                    {
                        // System.UInt32
                        uint __result0 = Module1.fpa((InterMAPhics.ScreenMarker*)(((DisplayObject)(this)).getNativeObject()));
                        __ret = __result0;
                        GC.KeepAlive(this);
                        return __ret;
                    }
                    else
                    {
                        GC.KeepAlive(this);
                        // new UInt32() is 0, the size reported for a marker whose size reads as
                        // uint.MaxValue and which has no symbol.
                        return new UInt32();
                    }
                }
            }
        }

        /// <summary>
        /// Reaches DisplayObject's accessor through a cast. Calling this.getNativeObject() here
        /// would select this same method and recurse.
        /// </summary>
        public unsafe InterMAPhics.ScreenMarker* getNativeObject()
        {
            return (InterMAPhics.ScreenMarker*)(((DisplayObject)(this)).getNativeObject());
        }
        #endregion

        #region Platform generated
        /// <summary>
        /// Holds the last symbol set or read through MarkerSymbol; each getter call replaces it.
        /// </summary>
        private Symbol _symbol;
        #endregion
    }

    /// <summary>
    /// Fill drawn using the specified Marker.
    /// </summary>
    public class MarkerFill : FillStyle
    {
        #region Platform generated
        /// <summary>
        /// The constructor only stores the marker in the managed field and passes nothing to native
        /// code; a null marker is accepted. The flag stays true unless the body completes, so a
        /// throw inside the body runs Dispose(true) in the finally block before the exception
        /// leaves the constructor.
        /// </summary>
        public MarkerFill(ScreenMarker marker) : base(FillStyleType.Marker)
        {
            bool rf_HasCLIException = true; try
            {
                this._ScreenMarker = marker;
                rf_HasCLIException = false;
            }
            finally
            {
                if (rf_HasCLIException)
                {
                    Dispose(true);
                }
            }
        }

        /// <summary>
        /// Returns the Marker value for the Fill
        /// </summary>
        public ScreenMarker Marker
        {
            // Returns the reference given to the constructor, which may be null.
            get { return (ScreenMarker)(object)this._ScreenMarker; }
        }

        /// <summary>
        /// Compare two MarkerFills for equality. 
        /// </summary>
        /// <param name="first">The first MarkerFill</param>
        /// <param name="second">The second MarkerFill</param>
        /// <returns>True if they are equal</returns>
        public static unsafe bool operator ==(MarkerFill first, MarkerFill second)
        {
            // Two null references are equal, and one null against one non-null is not. For two
            // non-null fills, the result comes from Module1.dhs applied to their native pointers,
            // not from reference identity of the wrappers.
            if ((object)first == null)
            {
                if ((object)second == null)
                {
                    return true;
                };
            }
            else
            {
                if ((object)second != null)
                {
                    InterMAPhics.MarkerFill* __arg0 = (InterMAPhics.MarkerFill*)(first.getNativeObject());
                    InterMAPhics.MarkerFill* __arg1 = (InterMAPhics.MarkerFill*)(second.getNativeObject());
                    return Module1.dhs(__arg0, __arg1);
                };
            };
            return false;
        }
        /// <summary>
        /// Compare two MarkerFills for equality. 
        /// </summary>
        /// <param name="first">The first MarkerFill</param>
        /// <param name="second">The second MarkerFill</param>
        /// <returns>True if they are NOT equal</returns>
        public static bool operator !=(MarkerFill first, MarkerFill second)
        {
            // Defined through ==, so the two operators always give opposite results.
            return !(first == second);
        }

        /// <summary>
        /// Casts through BaseObject so that the base accessor runs instead of this method calling
        /// itself.
        /// </summary>
        public unsafe InterMAPhics.MarkerFill* getNativeObject()
        {
            return (InterMAPhics.MarkerFill*)(((BaseObject)(this)).getNativeObject());
        }
        #endregion

        #region Platform generated
        /// <summary>
        /// Holds the marker given to the constructor; the Marker property only reads it.
        /// </summary>
        internal ScreenMarker _ScreenMarker;
        #endregion
    }

    /// <summary>
    /// Line drawn using the specified Marker.
    /// </summary>
    public class MarkerLine : LineStyle
    {
        #region Platform generated
        /// <summary>
        /// Same pattern as MarkerFill: the marker is kept only on the managed side, null is
        /// accepted, and a throw in the body runs Dispose(true) before propagating.
        /// </summary>
        public MarkerLine(ScreenMarker marker)
            : base(LineStyleType.Marker)
        {
            bool rf_HasCLIException = true; try
            {
                this._ScreenMarker = marker;
                rf_HasCLIException = false;
            }
            finally
            {
                if (rf_HasCLIException)
                {
                    Dispose(true);
                }
            }
        }

        /// <summary>
        /// Returns the Marker value for the line.
        /// </summary>
        public ScreenMarker Marker
        {
            get { return (ScreenMarker)(object)this._ScreenMarker; }
        }

        /// <summary>
        /// Compare two MarkerLine for equality. 
        /// </summary>
        /// <param name="first">The first MarkerLine</param>
        /// <param name="second">The second MarkerLine</param>
        /// <returns>True if they are equal</returns>
        public static unsafe bool operator ==(MarkerLine first, MarkerLine second)
        {
            // Null handling matches MarkerFill. For two non-null lines, equality is decided by
            // Module1.dhu on the two native pointers.
            if ((object)first == null)
            {
                if ((object)second == null)
                {
                    return true;
                };
            }
            else
            {
                if ((object)second != null)
                {
                    InterMAPhics.MarkerLine* __arg0 = (InterMAPhics.MarkerLine*)(first.getNativeObject());
                    InterMAPhics.MarkerLine* __arg1 = (InterMAPhics.MarkerLine*)(second.getNativeObject());
                    return Module1.dhu(__arg0, __arg1);
                };
            };
            return false;
        }
        /// <summary>
        /// Compare two MarkerLines for equality. 
        /// </summary>
        /// <param name="first">The first MarkerLine</param>
        /// <param name="second">The second MarkerLine</param>
        /// <returns>True if they are NOT equal</returns>
        public static bool operator !=(MarkerLine first, MarkerLine second)
        {
            // Defined through ==, so the two operators always give opposite results.
            return !(first == second);
        }

        /// <summary>
        /// The cast through BaseObject avoids this method calling itself.
        /// </summary>
        public unsafe InterMAPhics.MarkerLine* getNativeObject()
        {
            return (InterMAPhics.MarkerLine*)(((BaseObject)(this)).getNativeObject());
        }
        #endregion

        #region Platform generated
        /// <summary>
        /// Holds the marker given to the constructor; the Marker property only reads it.
        /// </summary>
        internal ScreenMarker _ScreenMarker;
        #endregion
    }

    #region Container
    /// <summary>
    /// Grouping of PrimitiveGroups and Symbols.
    /// </summary>
    public abstract partial class Container : DisplayObject
    {
        /// <summary>
        /// Insert source object just in front of destination.
        /// </summary>
        /// <param name="destination">the reference object</param>
        /// <param name="source">the item to be moved</param>
        public unsafe void moveAhead(DisplayObject destination, DisplayObject source)
        {
            // Nothing happens, and the dirty flag is left as it is, when either argument is null.
            // The native call receives the container, then destination, then source, which matches
            // the parameter order even though the locals are numbered the other way round.
            if (destination != null && source != null)
            {
                // InterMAPhics.Object*
                InterMAPhics.Object* __arg0 = ((BaseObject)this).getNativeObject();
                // InterMAPhics.DisplayObject*
                InterMAPhics.DisplayObject* __arg1 = source.getNativeObject();
                // InterMAPhics.DisplayObject*
                InterMAPhics.DisplayObject* __arg2 = destination.getNativeObject();
                Module1.djl((InterMAPhics.Container*)(__arg0), (InterMAPhics.DisplayObject*)(__arg2), (InterMAPhics.DisplayObject*)(__arg1));
                // Marks the managed list as stale, so the next call to enumerator rebuilds it from
                // the native order with refreshList.
                this.m_bIsDirty = true;
            }
        }

        /// <summary>
        /// Insert source object just behind destination.
        /// </summary>
        /// <param name="destination">the reference object</param>
        /// <param name="source">the item to be moved</param>
        public unsafe void moveBehind(DisplayObject destination, DisplayObject source)
        {
            // Same argument order and null rule as moveAhead; only the native call differs.
            if (destination != null && source != null)
            {
                // InterMAPhics.Object*
                InterMAPhics.Object* __arg0 = ((BaseObject)this).getNativeObject();
                // InterMAPhics.DisplayObject*
                InterMAPhics.DisplayObject* __arg1 = source.getNativeObject();
                // InterMAPhics.DisplayObject*
                InterMAPhics.DisplayObject* __arg2 = destination.getNativeObject();
                Module1.djm((InterMAPhics.Container*)(__arg0), (InterMAPhics.DisplayObject*)(__arg2), (InterMAPhics.DisplayObject*)(__arg1));
                // The order has changed natively, so the managed mirror is marked for a rebuild.
                this.m_bIsDirty = true;
            }
        }

        /// <summary>
        /// Bring an item forward so that it appears ahead of all other items in the
        /// parent container.
        /// </summary>
        /// <param name="displayObject">the item to be moved to the front of the parent container</param>
        public unsafe void bringToFront(DisplayObject displayObject)
        {
            // A null argument makes the call a no-op. Otherwise the container and child pointers
            // go to native code, and the managed list is marked dirty.
            if (displayObject != null)
            {
                // InterMAPhics.Object*
                InterMAPhics.Object* __arg0 = ((BaseObject)this).getNativeObject();
                // InterMAPhics.DisplayObject*
                InterMAPhics.DisplayObject* __arg1 = displayObject.getNativeObject();
                Module1.djn((InterMAPhics.Container*)(__arg0), (InterMAPhics.DisplayObject*)(__arg1));
                this.m_bIsDirty = true;
            }
        }

        /// <summary>
        /// Send an item to the back so that it is behind every other item in the list.
        /// </summary>
        /// <param name="displayObject">the item to be sent to the back</param>
        public unsafe void sendToBack(DisplayObject displayObject)
        {
            // Same shape as bringToFront: null is ignored, and success marks the list dirty.
            if (displayObject != null)
            {
                // InterMAPhics.Object*
                InterMAPhics.Object* __arg0 = ((BaseObject)this).getNativeObject();
                // InterMAPhics.DisplayObject*
                InterMAPhics.DisplayObject* __arg1 = displayObject.getNativeObject();
                Module1.djo((InterMAPhics.Container*)(__arg0), (InterMAPhics.DisplayObject*)(__arg1));
                this.m_bIsDirty = true;
            }
        }

        /// <summary>
        /// Raise displayObject toward the front of the list of objects.
        /// </summary>
        /// <param name="displayObject">the item to be move to the front</param>
        public unsafe void raise(DisplayObject displayObject)
        {
            // Null is ignored. After the native reorder, the managed list is marked dirty so that
            // enumerator resyncs it.
            if (displayObject != null)
            {
                // InterMAPhics.Object*
                InterMAPhics.Object* __arg0 = ((BaseObject)this).getNativeObject();
                // InterMAPhics.DisplayObject*
                InterMAPhics.DisplayObject* __arg1 = displayObject.getNativeObject();
                Module1.djp((InterMAPhics.Container*)(__arg0), (InterMAPhics.DisplayObject*)(__arg1));
                this.m_bIsDirty = true;
            }
        }

        /// <summary>
        /// Lower displayObject toward the back of the list of objects.
        /// </summary>        
        /// <param name="displayObject">the item to be move behind</param>
        public unsafe void lower(DisplayObject displayObject)
        {
            // Null is ignored. After the native reorder, the managed list is marked dirty so that
            // enumerator resyncs it.
            if (displayObject != null)
            {
                // InterMAPhics.Object*
                InterMAPhics.Object* __arg0 = ((BaseObject)this).getNativeObject();
                // InterMAPhics.DisplayObject*
                InterMAPhics.DisplayObject* __arg1 = displayObject.getNativeObject();
                Module1.djq((InterMAPhics.Container*)(__arg0), (InterMAPhics.DisplayObject*)(__arg1));
                this.m_bIsDirty = true;
            }
        }

        /// <summary>
        /// Remove object from the list of objects.
        /// </summary>
        /// <param name="displayObject">the item to remove from the parent container's ordered list</param>
        public unsafe void remove(DisplayObject displayObject)
        {
            // Unlike the move methods, remove does not set m_bIsDirty, because the managed list is
            // edited alongside the native one. The child is detached by clearing its parent and
            // viewport. List.Remove returns false rather than throwing when the child is not in
            // references.
            if (displayObject != null)
            {
                // InterMAPhics.Object*
                InterMAPhics.Object* __arg0 = ((BaseObject)this).getNativeObject();
                // InterMAPhics.DisplayObject*
                InterMAPhics.DisplayObject* __arg1 = displayObject.getNativeObject();
                Module1.djr((InterMAPhics.Container*)(__arg0), (InterMAPhics.DisplayObject*)(__arg1));
                this.references.Remove(displayObject);
                displayObject._parent = null;
                displayObject._viewport = null;
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Returns the object at the top of the list.
        /// </summary>
        /// <returns>object at the top of the list; if there are no objects in the list, NULL is returned.</returns>
        public unsafe DisplayObject getFront()
        {
            DisplayObject handle;
            // Only the counts are compared. A managed list of the same length as the native one is
            // scanned as it is, without refreshList, even if its members differ.
            int __ret = Module1.djx((InterMAPhics.Container*)(this.getNativeObject()));
            GC.KeepAlive(this);

            if (this.references.Count != __ret)
            {
                this.refreshList();
            }

            InterMAPhics.Container* reaObj;
            System.Collections.Generic.List<DisplayObject>.Enumerator __enum = this.references.GetEnumerator();
            // Linear scan for the wrapper whose native pointer equals the native front object. The
            // native front pointer is fetched again for each entry, so three children can mean
            // three native calls before a match. The method returns null for an empty container or
            // when no wrapper matches.
            while (__enum.MoveNext())
            {
                handle = __enum.Current;
                if (handle != null)
                {
                    reaObj = (InterMAPhics.Container*)(this.getNativeObject());
                    if ((nint)handle.getNativeObject() == (nint)Module1.djs(reaObj))
                    {
                        GC.KeepAlive(this);
                        return handle;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the object at the bottom of the list.
        /// </summary>
        /// <returns>object at the bottom of the list; if there are no objects in the list, NULL is returned.</returns>
        public unsafe DisplayObject getBack()
        {
            DisplayObject handle;
            // Same count check and refresh as getFront.
            int __ret = Module1.djx((InterMAPhics.Container*)(this.getNativeObject()));
            GC.KeepAlive(this);

            if (this.references.Count != __ret)
            {
                this.refreshList();
            }

            InterMAPhics.Container* reaObj;
            System.Collections.Generic.List<DisplayObject>.Enumerator __enum = this.references.GetEnumerator();
            // Same scan as getFront, but it matches against the pointer from Module1.dju and
            // returns null when nothing matches.
            while (__enum.MoveNext())
            {
                handle = __enum.Current;
                if (handle != null)
                {
                    reaObj = (InterMAPhics.Container*)(this.getNativeObject());
                    if ((nint)handle.getNativeObject() == (nint)Module1.dju(reaObj))
                    {
                        GC.KeepAlive(this);
                        return handle;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Removes all objects from the list. 
        /// </summary>
        public unsafe void clear()
        {
            // Native children are cleared first. Then each managed wrapper is detached, the list
            // is emptied and the dirty flag is reset. refreshList runs last so that the empty
            // mirror is resynced with native state.
            Module1.djw((InterMAPhics.Container*)(this.getNativeObject()));

            DisplayObject tmp;
            System.Collections.Generic.List<DisplayObject>.Enumerator __enum = this.references.GetEnumerator();
            while (__enum.MoveNext())
            {
                tmp = __enum.Current;
                if (tmp != null)
                {
                    tmp._parent = null;
                    tmp._viewport = null;
                };
            };

            // System.Collections.Generic.List<SolviZa.DisplayObject> 
            this.references.Clear();
            this.m_bIsDirty = false;
            this.refreshList();
        }

        /// <summary>
        /// Returns the number of objects contained in the list.
        /// </summary>
        /// <returns>number of items in the parent container's ordered list</returns>
        public unsafe int getNumberOfObjects()
        {
            // Reads the native count, not references.Count, so it can differ from the managed list
            // until a refresh.
            int __ret = Module1.djx((InterMAPhics.Container*)(this.getNativeObject()));
            GC.KeepAlive(this);
            return __ret;
        }

        /// <summary>
        /// Determine if the list is empty.
        /// </summary>
        /// <returns>true if list is empty; false if list is not empty</returns>
        public unsafe bool isEmpty()
        {
            // Asks native code directly and does not consult references.
            bool __ret = Module1.djy((InterMAPhics.Container*)(this.getNativeObject()));
            GC.KeepAlive(this);
            return __ret;
        }

        public override bool isContainer()
        {
            return true;
        }

        /// <summary>
        /// The Container.AutoControlType given below are deprecated. AutoControls are now handle internally.
        /// </summary>
        [Obsolete("AutoControls no longer used")]
        public unsafe uint AutoControls
        {
            get
            {
                // InterMAPhics.Container*
                InterMAPhics.Container* __handle = (InterMAPhics.Container*)(this.getNativeObject());
                // A null native handle makes the getter return 0 and turns the setter into a
                // no-op.
                if (__handle != null)
                {
                    // System.UInt32
                    uint __ret = Module1.dka(__handle);
                    GC.KeepAlive(this);
                    return __ret;
                }
                else
                {
                    GC.KeepAlive(this);
                    return new UInt32();
                }
            }
            set
            {
                // InterMAPhics.Container*
                InterMAPhics.Container* __handle = (InterMAPhics.Container*)(this.getNativeObject());
                if (__handle != null)
                {
                    // System.UInt32
                    uint __arg0 = value;
                    Module1.djz(__handle, __arg0);
                }
                GC.KeepAlive(this);
            }
        }

        /// <summary>
        /// Populate the enumerator with the underlying list.
        /// </summary>
        /// <returns>an enumerator which enumerates the parent container's ordered list</returns>
        public unsafe IEnumerator<DisplayObject> enumerator()
        {
            IEnumerator<DisplayObject> __ret;
            // A dirty list is always rebuilt. A clean list is rebuilt only when its length differs
            // from the native count. The result is the boxed List enumerator over references, so
            // adding or removing children during enumeration makes its next MoveNext throw
            // InvalidOperationException.
            if (!this.m_bIsDirty)
            {
                int __childrenCount = Module1.djx((InterMAPhics.Container*)(this.getNativeObject()));
                GC.KeepAlive(this);
                if (this.references.Count != __childrenCount)
                {
                    this.refreshList();
                }
            }
            else
            {
                this.refreshList();
            }

            __ret = (IEnumerator<DisplayObject>)((object)(this.references.GetEnumerator()));
            GC.KeepAlive(this);
            return __ret;
        }

        public unsafe InterMAPhics.Container* getNativeObject()
        {
            return (InterMAPhics.Container*)(base.getNativeObject());
        }

        /// <summary>
        /// Managed half of every add. A null child is skipped. Otherwise the child is appended, the
        /// list is marked dirty, the child's parent is set to this container and its viewport is
        /// copied from this container's. Callers then insert the native pointer themselves.
        /// </summary>
        protected virtual void addDisplayObject(DisplayObject displayObject)
        {
            if (displayObject != null)
            {
                references.Add(displayObject);
                this.m_bIsDirty = true;
                displayObject._parent = this;
                displayObject._viewport = this._viewport;
            }
        }
        /// <summary>
        /// Clears this container before the base cleanup runs, which detaches every child and
        /// empties the native list.
        /// </summary>
        protected override void cleanUp()
        {
            this.clear();
            base.cleanUp();
        }

        /// <summary>
        /// Defaults to false. ParentPresentation walks up through parents until an override returns
        /// true.
        /// </summary>
        internal virtual bool isPresentation()
        {
            return false;
        }

        #region Platform generated
        /// <summary>
        /// Managed mirror of the native child list, in the order that refreshList or the add
        /// methods leave it. getFront and getBack search it by native pointer.
        /// </summary>
        private protected System.Collections.Generic.List<DisplayObject> references;

        /// <summary>
        /// Set by the add and move operations and reset by clear. While it is set, enumerator
        /// rebuilds references on every call.
        /// </summary>
        private protected bool m_bIsDirty;

        #endregion

        public enum AutoControlType
        {
            AutoControl_None,
            CleanAllChildren
        }

    }
    #endregion

    /// <summary>
    /// Abstract PrimitiveGroup class.
    /// </summary>
    public abstract class PrimitiveGroup : Container
    {
        #region Platform generated
        protected PrimitiveGroup() : base()
        {
        }

        /// <summary>
        /// Managed registration comes before native insertion. A null primitive is skipped by
        /// addDisplayObject but then raises NullReferenceException at primitive.getNativeObject().
        /// </summary>
        public unsafe void add(ScreenPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            // InterMAPhics.ScreenPrimitive*
            InterMAPhics.ScreenPrimitive* __arg0 = primitive.getNativeObject();
            Module1.dmd((InterMAPhics.PrimitiveGroup*)(((DisplayObject)(this)).getNativeObject()), __arg0);
            GC.KeepAlive(this);
        }
        #endregion

        #region Platform generated
        /// <summary>
        /// Same two steps for a nested ScreenGroup: its native pointer goes to the same
        /// Module1.dmd.
        /// </summary>
        public unsafe void add(ScreenGroup container)
        {
            base.addDisplayObject(container);
            // InterMAPhics.ScreenGroup*
            InterMAPhics.ScreenGroup* __arg0 = container.getNativeObject();
            Module1.dmd((InterMAPhics.PrimitiveGroup*)(((DisplayObject)(this)).getNativeObject()), __arg0);
            GC.KeepAlive(this);
        }
        #endregion

        public Presentation ParentPresentation
        {
            get
            {
                // The walk starts at the direct parent, not at this group. It returns the nearest
                // ancestor whose isPresentation is true, cast to Presentation, and returns null
                // when the chain ends without one.
                Container current = Parent;
                while (current != null)
                {
                    if (current.isPresentation())
                    {
                        GC.KeepAlive(this);
                        return (Presentation)current;
                    }
                    current = current.Parent;
                }
                GC.KeepAlive(this);
                return null;
            }
        }

        #region Platform generated
        public unsafe double Scale
        {
            get
            {
                // System.Double
                double __ret = Module1.dme((InterMAPhics.PrimitiveGroup*)(((DisplayObject)(this)).getNativeObject()));
                GC.KeepAlive(this);
                return __ret;
            }
        }

        public unsafe Angle Orientation
        {
            set
            {
                // System.Single
                float __arg0 = (float)(value.Radians);
                Module1.dmf((InterMAPhics.PrimitiveGroup*)(((DisplayObject)(this)).getNativeObject()), __arg0);
                GC.KeepAlive(this);
            }
            get
            {
                // System.Single
                float __ret = Module1.dmg((InterMAPhics.PrimitiveGroup*)(((DisplayObject)(this)).getNativeObject()));
                // The float is widened back to double before the Angle is built.
                Angle __fwdresult = new Angle(System.Convert.ToDouble(__ret));
                GC.KeepAlive(this);
                return __fwdresult;
            }
        }
        #endregion

        #region Platform generated
        public unsafe InterMAPhics.PrimitiveGroup* getNativeObject()
        {
            return (InterMAPhics.PrimitiveGroup*)(((DisplayObject)(this)).getNativeObject());
        }
        #endregion
    }

    /// <summary>
    /// ScreenGroup class.
    /// </summary>
    public class ScreenGroup : PrimitiveGroup
    {
        #region Platform generated
        /// <summary>
        /// Goes through PrimitiveGroup's accessor and then narrows the pointer again.
        /// </summary>
        public unsafe InterMAPhics.ScreenGroup* getNativeObject()
        {
            return (InterMAPhics.ScreenGroup*)(((PrimitiveGroup)(this)).getNativeObject());
        }
        #endregion

        #region Platform generated
        /// <summary>
        /// Stores the pointer through the base as a plain native object.
        /// </summary>
        public unsafe void setNativeObject(InterMAPhics.ScreenGroup* screenGroup)
        {
            base.setNativeObject((InterMAPhics.Object*)(screenGroup));
        }
        #endregion

        #region Platform generated
        /// <summary>
        /// Makes the base refreshList public, so callers can force the managed child list to resync
        /// with native order.
        /// </summary>
        public new void refreshList()
        {
            base.refreshList();
        }
        #endregion
    }

    /// <summary>
    /// ScreenGroupSymbol class.
    /// </summary>
    public class ScreenGroupSymbol : Symbol
    {
        #region Platform generated
        internal unsafe ScreenGroupSymbol(InterMAPhics.ScreenGroupSymbol* screenGroupSymbol) : base(SymbolType.SymbolScreenGroup)
        {
            // Same construction guard as the other wrappers: a failure in setNativeObject runs
            // Dispose(true) before the exception propagates.
            bool rf_HasCLIException = true; try
            {
                this.setNativeObject((InterMAPhics.Object*)(screenGroupSymbol));
                rf_HasCLIException = false;
            }
            finally
            {
                if (rf_HasCLIException)
                {
                    Dispose(true);
                }
            }
        }

        /// <summary>
        /// Assign the ScreenGroup shown by this symbol.
        /// </summary>
        public unsafe void setScreenGroup(ScreenGroup screenGroup)
        {
            // InterMAPhics.ScreenGroup*
            InterMAPhics.ScreenGroup* __arg0 = screenGroup.getNativeObject();
            // screenGroup must not be null, because its getNativeObject is called before this
            // native call.
            Module1.dih((InterMAPhics.ScreenGroupSymbol*)(((BaseObject)(this)).getNativeObject()), __arg0);
            GC.KeepAlive(this);
        }

        public unsafe string SymbolID
        {
            set
            {
                // System.Char*
                sbyte* __arg0 = (sbyte*)(void*)System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(value);
                // The string is copied into an unmanaged ANSI buffer, passed to Module1.dii and
                // freed as soon as dii returns. Native code therefore has to copy the text if it
                // keeps it. Characters outside the ANSI code page do not survive the conversion.
                Module1.dii((InterMAPhics.ScreenGroupSymbol*)(((BaseObject)(this)).getNativeObject()), __arg0);
                IntPtr __arg0_ptr = new System.IntPtr(__arg0);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(__arg0_ptr);
                GC.KeepAlive(this);
            }
            get
            {
                string __ret;
                // System.Char*
                sbyte* _tmp_ret = Module1.dij((InterMAPhics.ScreenGroupSymbol*)(((BaseObject)(this)).getNativeObject()));
                // Copies the native bytes, up to the first zero byte, into a managed string.
                __ret = new string(_tmp_ret);
                GC.KeepAlive(this);
                return __ret;
            }
        }

        public unsafe uint SymbolSize
        {
            get
            {
                // System.UInt32
                uint __ret = Module1.dil((InterMAPhics.ScreenGroupSymbol*)(((BaseObject)(this)).getNativeObject()));
                // Read-only size taken from native code on each access.
                GC.KeepAlive(this);
                return __ret;
            }
        }

        public unsafe InterMAPhics.ScreenGroupSymbol* getNativeObject()
        {
            return (InterMAPhics.ScreenGroupSymbol*)(((BaseObject)(this)).getNativeObject());
        }

        /// <summary>
        /// Stores the pointer through the base as a plain native object.
        /// </summary>
        public unsafe void setNativeObject(InterMAPhics.ScreenGroupSymbol* screenGroupSymbol)
        {
            base.setNativeObject((InterMAPhics.Object*)(screenGroupSymbol));
        }
        #endregion
    }

    /// <summary>
    /// BasicGroup class.
    /// </summary>
    public class BasicGroup : PrimitiveGroup
    {
        #region Platform generated
        /// <summary>
        /// Each add overload of BasicGroup registers the child through addDisplayObject and then
        /// passes the child's native pointer to Module1.dje, which is called here with world, geo
        /// and basic group or primitive pointers.
        /// </summary>
        public unsafe void add(WorldGroup container)
        {
            base.addDisplayObject(container);
            // InterMAPhics.WorldGroup*
            InterMAPhics.WorldGroup* __arg0 = container.getNativeObject();
            Module1.dje((InterMAPhics.BasicGroup*)(((DisplayObject)(this)).getNativeObject()), __arg0);
            GC.KeepAlive(this);
        }
        #endregion

        #region Platform generated
        public unsafe void add(WorldPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            // InterMAPhics.WorldPrimitive*
            InterMAPhics.WorldPrimitive* __arg0 = primitive.getNativeObject();
            Module1.dje((InterMAPhics.BasicGroup*)(((DisplayObject)(this)).getNativeObject()), __arg0);
            GC.KeepAlive(this);
        }
        #endregion

        #region Platform generated
        public unsafe void add(GeoGroup container)
        {
            base.addDisplayObject(container);
            // InterMAPhics.GeoGroup*
            InterMAPhics.GeoGroup* __arg0 = container.getNativeObject();
            Module1.dje((InterMAPhics.BasicGroup*)(((DisplayObject)(this)).getNativeObject()), __arg0);
            GC.KeepAlive(this);
        }
        #endregion

        #region Platform generated
        public unsafe void add(GeoPrimitive primitive)
        {
            base.addDisplayObject(primitive);
            // InterMAPhics.GeoPrimitive*
            InterMAPhics.GeoPrimitive* __arg0 = primitive.getNativeObject();
            Module1.dje((InterMAPhics.BasicGroup*)(((DisplayObject)(this)).getNativeObject()), __arg0);
            GC.KeepAlive(this);
        }
        #endregion

        #region Platform generated
        public unsafe void add(BasicGroup container)
        {
            base.addDisplayObject(container);
            // InterMAPhics.BasicGroup*
            InterMAPhics.BasicGroup* __arg0 = (InterMAPhics.BasicGroup*)(((DisplayObject)(container)).getNativeObject());
            // Reads the child's pointer through DisplayObject's accessor and narrows it to the
            // basic group type.
            Module1.dje((InterMAPhics.BasicGroup*)(((DisplayObject)(this)).getNativeObject()), __arg0);
            GC.KeepAlive(this);
        }
        #endregion

        #region Platform generated
        /// <summary>
        /// The cast to DisplayObject selects the base accessor and avoids recursion into this
        /// method.
        /// </summary>
        public unsafe InterMAPhics.BasicGroup* getNativeObject()
        {
            return (InterMAPhics.BasicGroup*)(((DisplayObject)(this)).getNativeObject());
        }
        #endregion
    }
}

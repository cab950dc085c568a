using System;
namespace SolviZa
{
    /// <summary>
    /// Virtual class defining the properties allows to configure a MapSource.
    /// </summary>
    public abstract class MapSourceConfig : BaseObject
    {
		public MapSourceConfig()
        {
        }

        /// <summary>
        /// Holds the registered monitor so it stays referenced while the engine uses it.
        /// </summary>
        private MapSourceMonitor m_Monitor;

        /// <summary>
        /// Webrequest monitor class. See
        /// <!--xref MapSourceMonitor-->
        /// </summary>
        public MapSourceMonitor Monitor
        {
            set
            {
                unsafe
                {
                    InterMAPhics.Object* _this = base.getNativeObject();
                    InterMAPhics.MapSourceMonitor* _monitor;

                    // Null unregisters the monitor by passing a null pointer to the engine.
                    if (value != null)
                        _monitor = (InterMAPhics.MapSourceMonitor*)value.getNativeObject();
                    else
                        _monitor = null;

                    // The engine receives only the raw native pointer, so the field keeps the
                    // managed monitor alive while it is registered.
                    Module1.eeh((InterMAPhics.MapSourceConfig*)_this, _monitor);
                    m_Monitor = value;
                    GC.KeepAlive(this);
                }
            }
        }

        internal unsafe InterMAPhics.MapSourceConfig* getNativeObject()
        {
            return (InterMAPhics.MapSourceConfig*)base.getNativeObject();
        }
    }
}

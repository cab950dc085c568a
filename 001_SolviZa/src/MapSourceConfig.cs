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
        /// Webrequest monitor class. See
        /// <!--xref MapSourceMonitor-->
        /// </summary>
        public MapSourceMonitor Monitor
        {
            set
            {
                unsafe
                {
                    NorraRia.Object* _this = base.getNativeObject();
                    NorraRia.MapSourceMonitor* _monitor;

                    // Null unregisters the monitor by passing a null pointer to the engine.
                    if (value != null)
                        _monitor = (NorraRia.MapSourceMonitor*)value.getNativeObject();
                    else
                        _monitor = null;

                    // The engine receives only the raw native pointer, so the caller must keep the
                    // managed monitor alive while it is registered; otherwise it could be
                    // collected.
                    Module1.eeh((NorraRia.MapSourceConfig*)_this, _monitor);
                    GC.KeepAlive(this);
                }
            }
        }

        internal unsafe NorraRia.MapSourceConfig* getNativeObject()
        {
            return (NorraRia.MapSourceConfig*)base.getNativeObject();
        }
    }
}

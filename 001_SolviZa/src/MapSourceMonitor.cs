namespace SolviZa
{
    /// <summary>
    /// Abstract class used to monitor web request and any other conditions tied
    /// to a MapSource.
    /// 
    /// Override to perform desired tasks when a webrequest is completed.
    /// </summary>
    public abstract class MapSourceMonitor : BaseObject
    {
        /// <summary>
        /// On web request complete.
        /// </summary>
        /// <param name="e"></param>
        public virtual void onWebRequestComplete(MapSourceMonitor.WebRequestComplete e)
        {
        }
        /// <summary>
        /// On Web Request Complete EventArgs.
        /// </summary>
        /// <seealso cref="SolviZa.MapSourceMonitor.WebRequestComplete"/>
        public class WebRequestComplete
        {
            /// <summary>
            /// Map source object causing web request.
            /// </summary>
            public MapSource source;
            /// <summary>
            /// URL used for web request.
            /// </summary>
            public string url;
            /// <summary>
            /// HTTP status returned by web request.
            /// </summary>
            public int httpStatus;
        }
        /// <summary>
        /// Gives MapSourceConfig.Monitor the native monitor pointer to register.
        /// </summary>
        internal unsafe InterMAPhics.MapSourceMonitor* getNativeObject()
        {
            return (InterMAPhics.MapSourceMonitor*)base.getNativeObject();
        }
    }
}

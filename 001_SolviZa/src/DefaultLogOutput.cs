/*
 * Log output that writes each incoming message's text to the console without adding a line break;
 * null messages are skipped.
 */
using System;

namespace SolviZa{
    public class DefaultLogOutput : LogOutput
    {
        public DefaultLogOutput(){ }

        public override void onMessage( Log.Message msg){
            if( msg != null)
            {
                Console.Write( msg.toString());
            }
            GC.KeepAlive( this);
        }

        /// <summary>
        /// The finally block runs as the return leaves the try, so base.Dispose(true) still
        /// executes.
        /// </summary>
        protected override void Dispose(bool disposing){
            if (disposing)
            {
                try
                {
                    return;
                }
                finally
                {
                    base.Dispose( true);
                }
            }
            else
                base.Dispose(false);
        }
    }
} // SolviZa

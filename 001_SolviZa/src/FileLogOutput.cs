/*
 * Log output subclass holding a file name, two flags and a StreamWriter. Its Dispose passes
 * through to LogOutput.Dispose, which calls Log.remove with its delegate.
 */
using System.IO;

namespace SolviZa{
    public class FileLogOutput : LogOutput
    {
        protected string m_strFileName;
        protected bool m_bAppend, m_bBuffferOutput;

        protected StreamWriter m_writer;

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

/*
 * Holds a column-name-to-index map and a flag for reading column positions from the header line.
 * The constructor copies any given map, so later changes to the caller's dictionary do not reach
 * it, and null gives an empty map.
 */
using System.Collections.Generic;

namespace ObvoNo.Model
{
    public class ImageLogFormat
    {
        #region CTors
        public ImageLogFormat(Dictionary<string,int>? columns = null, bool readFromHeadLine = true)
        {
            if (columns is not null)
            {
                Columns = new Dictionary<string, int>(columns);
            }
            else
            {
                Columns = new Dictionary<string, int>();
            }
            ReadFromHeadLine = readFromHeadLine;
        }
        #endregion

        public bool ReadFromHeadLine { get; }
        public Dictionary<string, int> Columns { get; }
    }
}

/*
 * Treats overlaps as equal when their UniqueId values match, so copies match their source, and two
 * nulls count as equal.
 */
using iXProcess.EventGroups;
using iXProcess.JsonConverters;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace iXProcess.Project
{
    internal class OverlapComparer : IEqualityComparer<Overlap?>
    {
        public bool Equals(Overlap? x, Overlap? y)
        {
            return x?.UniqueId == y?.UniqueId;
        }

        public int GetHashCode([DisallowNull] Overlap obj)
        {
            return obj.UniqueId.GetHashCode();
        }
    }
}

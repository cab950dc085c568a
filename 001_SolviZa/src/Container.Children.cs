using System.Collections.Generic;

namespace SolviZa
{
    /// <summary>
    /// Bringing the cached children of a container up to date.
    /// </summary>
    public abstract partial class Container
    {
        protected Container()
        {
            references = new List<DisplayObject>();
        }

        /// <summary>
        /// Drops the cached children whose native object has been released or that were moved to
        /// another container; the rest stay in their order.
        /// </summary>
        protected internal void refreshList()
        {
            references.RemoveAll(child => child == null || child._parent != this);
            m_bIsDirty = false;
        }
    }
}

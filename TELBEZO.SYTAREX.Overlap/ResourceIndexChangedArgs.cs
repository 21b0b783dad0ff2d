using System;

namespace TELBEZO.SYTAREX.Overlap
{
    /// <summary>
    /// EventArgs as param for ResourceIndexChanged event
    /// </summary>
    internal class ResourceIndexChangedArgs : EventArgs
    {
        #region Ctor
        /// <summary>
        /// Holds the new index value passed to ResourceIndexChanged. It is immutable after
        /// construction.
        /// </summary>
        public ResourceIndexChangedArgs(int index)
        {
            this.index = index;
        }
        #endregion

        #region Fields
        /// <summary>
        /// Resource index
        /// </summary>
        private int index;
        #endregion

        #region Accessor
        /// <summary>
        /// Gets the resource index
        /// </summary>
        public int Index
        {
            get
            {
                return index;
            }
        }
        #endregion
    }
}

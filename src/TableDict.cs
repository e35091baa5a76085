using System;
using System.Collections.Generic;

namespace VelneDex
{
    /// <summary>
    /// A dictionary of tables keyed to the marker.
    /// </summary>
    class TableDict: Dictionary<String, TableObj>
    {
        /// <summary>
        /// Default comparer, so marker keys are case-sensitive; duplicate Add throws.
        /// </summary>
        internal TableDict()
        {}
    }
}

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Ixvotor.Core.Model.DF
{
    /// <summary>
    /// The columns of a data frame, in the order they were built, also reachable by column name.
    /// </summary>
    public class DataFrameColumnCollection : Collection<DataFrameColumn>
    {
        public DataFrameColumnCollection(IEnumerable<DataFrameColumn> columns) : base(columns.ToList())
        {
        }

        /// <summary>
        /// Names match case-insensitively, like the column building in SiteDataFrame. An unknown
        /// name gives null.
        /// </summary>
        public DataFrameColumn this[string columnName]
        {
            get
            {
                return this.FirstOrDefault(t => string.Equals(t.Name, columnName, StringComparison.OrdinalIgnoreCase));
            }
        }
    }
}

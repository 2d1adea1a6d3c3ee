/*
 * Arranges channel results from many sites as named columns, one per signal name, each gathering
 * that signal's ChannelInfo items from every site. The columns are built once at construction and
 * hold the sites' own ChannelInfo objects, so changes made through them reach those sites.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Ixvotor.Core.Model.ChannelMap;

namespace Ixvotor.Core.Model.DF
{
    public class SiteDataFrame
    {
        private readonly IEnumerable<SiteInfo> _sites;
        private readonly DataFrameColumnCollection _columns;

        public ChannelDataFrameColumn this[string signal]
        {
            get
            {
                // The as cast yields null when the stored column isn't a ChannelDataFrameColumn.
                return _columns[signal] as ChannelDataFrameColumn;
            }
        }

        public DataFrameColumnCollection Columns
        {
            get
            {
                return _columns;
            }
        }

        public List<SiteInfo> Sites
        {
            get
            {
                // Makes a new list on every access, enumerating the given sequence again each
                // time.
                return _sites.ToList();
            }
        }

        public SiteDataFrame(IEnumerable<SiteInfo> sites, IEnumerable<string> columnNames)
        {
            this._sites = sites;
            this._columns = BuildColumns(sites, columnNames);
        }

        /// <summary>
        /// Takes column names from the first site's channels; an empty sites sequence fails in
        /// First before BuildColumns checks its arguments.
        /// </summary>
        public SiteDataFrame(IEnumerable<SiteInfo> sites) : this(sites, sites.First().Channels.Select(t => t.Name))
        {

        }

        private DataFrameColumnCollection BuildColumns(IEnumerable<SiteInfo> sites, IEnumerable<string> columnNames)
        {
            if (sites == null)
            {
                throw new ArgumentNullException(nameof(sites));
            }
            if (columnNames == null)
            {
                throw new ArgumentNullException(nameof(columnNames));
            }
            List<ChannelDataFrameColumn> columns = new List<ChannelDataFrameColumn>();
            foreach (var column in columnNames)
            {
                // Matches names ignoring case and keeps the caller's spelling as the column name;
                // with sites 1 and 2 each holding channel "VDD", column "vdd" gets two items in
                // site order, and a name no site has yields an empty column.
                var i = sites.SelectMany(t => t.Channels.Where(x => string.Equals(x.Name, column, StringComparison.OrdinalIgnoreCase))).ToList();
                columns.Add(new ChannelDataFrameColumn(column, i));
            }
            return new DataFrameColumnCollection(columns);
        }

        public SiteDataFrame Apply(double value)
        {

            foreach (var item in _columns)
            {
                item.ApplyImplementation(value);
            }
            // Returns the same frame so calls can be chained.
            return this;
        }

        public SiteDataFrame Apply(Func<double, double> func)
        {
            foreach (var item in _columns)
            {
                item.ApplyImplementation(func);
            }
            return this;
        }
    }
}

/*
 * Exposes a sqlite-net TableQuery as a plain IEnumerable. Enumerating it runs the query, so each
 * enumeration reads the table again.
 */
using SQLite;
using System.Collections;
using System.Collections.Generic;
using Torritix.Remediation.SQLiteWrapper.Interfaces;

namespace Torritix.Remediation.SQLiteWrapper.Implementations
{
    public class TableQueryWrapper<T> : ITableQueryWrapper<T>
    {
        private readonly TableQuery<T> _query;

        public TableQueryWrapper(TableQuery<T> query)
        {
            _query = query;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _query.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // The non-generic form returns the same query enumerator.
            return GetEnumerator();
        }
    }
}

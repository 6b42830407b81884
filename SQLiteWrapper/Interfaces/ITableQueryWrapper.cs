/*
 * A table query that callers can only enumerate, implemented by TableQueryWrapper.
 */
using System.Collections.Generic;

namespace Torritix.Remediation.SQLiteWrapper.Interfaces
{
    public interface ITableQueryWrapper<T> : IEnumerable<T>
    {
    }
}

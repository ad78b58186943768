/*
 * Prefetches attributes for a table column and a list of long values, with an optional date.
 */
using System;
using System.Collections.Generic;

namespace ZenlaVo.Common.Types.Providers
{
    public interface IPrefetchAttributes
    {
        void PrefetchAttributes(string tableName, string columnName, List<long> values, DateTime? date);
    }
}

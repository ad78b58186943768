using System;
using System.Data;

namespace Bratetia.Data
{
    /// <summary>Receives each row extracted from a data source, with the caller's parameters.</summary>
    public delegate void DataCallBack(object parameters, DataRow row);

    /// <summary>Receives each extracted set (a row or a parent with its children), with the caller's parameters.</summary>
    public delegate void DataSetCallBack(object parameters, DataSet ds);

    /// <summary>Extraction of layers by box, as ManCache.Data does it.</summary>
    public delegate DataSet BoxExtractionHandler(long[] layers, int[] box, DateTime date, DataCallBack callBack, object parameters);

    /// <summary>Extraction of layers by attribute values, as ManCache.DataByAttributes does it.</summary>
    public delegate DataSet AttributesExtractionHandler(long[] layers, string[] keys, string[] values, DateTime date, DataCallBack callBack, object parameters);

    /// <summary>Told each time communication with a data server fails and is retried.</summary>
    public delegate void AspCommErrorRecoveryHandler(object sender, AspCommErrorRecoveryArgs args);

    /// <summary>Told the progress of a cache extraction.</summary>
    public delegate void ExtractProgress(string message);
}

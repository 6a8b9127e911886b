// Stand-in for Microsoft.Office.Server.Search.Query: FullTextSqlQuery run by SearchExecutor, its results as ResultTables.
using System;
using System.Data;
using System.Globalization;
using Microsoft.SharePoint;

namespace Microsoft.Office.Server.Search.Query
{
    public class FullTextSqlQuery
    {
        internal readonly SPSite Site;

        public FullTextSqlQuery(SPSite site)
        {
            Site = site;
            RowLimit = 50;
        }

        public string QueryText { get; set; }
        public int RowLimit { get; set; }
        public bool EnableStemming { get; set; }
        public bool TrimDuplicates { get; set; }
        public CultureInfo Culture { get; set; }
    }

    public class SearchExecutor
    {
        public ResultTableCollection ExecuteQuery(FullTextSqlQuery query)
        {
            return new ResultTableCollection(new ResultTable(FullTextSql.Execute(query)));
        }
    }

    public enum ResultType
    {
        /// <summary>
        /// SharePoint's ResultType also has other kinds of results, such as SpecialTermResults, but
        /// this stub defines only RelevantResults, so the indexer below can return a table for that
        /// kind alone.
        /// </summary>
        RelevantResults = 1,
    }

    public class ResultTableCollection
    {
        private readonly ResultTable relevantResults;

        internal ResultTableCollection(ResultTable relevantResults)
        {
            this.relevantResults = relevantResults;
        }

        public ResultTable this[ResultType type]
        {
            get { return type == ResultType.RelevantResults ? relevantResults : null; }
        }
    }

    /// <summary>The rows of one result type, read forward as a data reader.</summary>
    public class ResultTable : IDataReader
    {
        private readonly DataTableReader reader;

        internal ResultTable(DataTable table)
        {
            reader = table.CreateDataReader();
        }

        public object this[int i] { get { return reader[i]; } }
        public object this[string name] { get { return reader[name]; } }
        public int Depth { get { return reader.Depth; } }
        public bool IsClosed { get { return reader.IsClosed; } }
        public int RecordsAffected { get { return reader.RecordsAffected; } }
        public int FieldCount { get { return reader.FieldCount; } }
        public void Close() { reader.Close(); }
        public void Dispose() { reader.Dispose(); }
        public DataTable GetSchemaTable() { return reader.GetSchemaTable(); }
        public bool NextResult() { return reader.NextResult(); }
        public bool Read() { return reader.Read(); }
        public bool GetBoolean(int i) { return reader.GetBoolean(i); }
        public byte GetByte(int i) { return reader.GetByte(i); }
        public long GetBytes(int i, long fieldOffset, byte[] buffer, int bufferoffset, int length) { return reader.GetBytes(i, fieldOffset, buffer, bufferoffset, length); }
        public char GetChar(int i) { return reader.GetChar(i); }
        public long GetChars(int i, long fieldoffset, char[] buffer, int bufferoffset, int length) { return reader.GetChars(i, fieldoffset, buffer, bufferoffset, length); }
        public IDataReader GetData(int i) { return reader.GetData(i); }
        public string GetDataTypeName(int i) { return reader.GetDataTypeName(i); }
        public DateTime GetDateTime(int i) { return reader.GetDateTime(i); }
        public decimal GetDecimal(int i) { return reader.GetDecimal(i); }
        public double GetDouble(int i) { return reader.GetDouble(i); }
        public Type GetFieldType(int i) { return reader.GetFieldType(i); }
        public float GetFloat(int i) { return reader.GetFloat(i); }
        public Guid GetGuid(int i) { return reader.GetGuid(i); }
        public short GetInt16(int i) { return reader.GetInt16(i); }
        public int GetInt32(int i) { return reader.GetInt32(i); }
        public long GetInt64(int i) { return reader.GetInt64(i); }
        public string GetName(int i) { return reader.GetName(i); }
        public int GetOrdinal(string name) { return reader.GetOrdinal(name); }
        public string GetString(int i) { return reader.GetString(i); }
        public object GetValue(int i) { return reader.GetValue(i); }
        public int GetValues(object[] values) { return reader.GetValues(values); }
        public bool IsDBNull(int i) { return reader.IsDBNull(i); }
    }
}

/*
 * Checks the log parser and the duration text without a farm. Each test writes tab-separated logs
 * to temporary files through Log, which records every path so Dispose can delete them once the
 * test ends. Line fills the columns a test doesn't vary, so each row matches Header's nine
 * columns. Parsing runs inside ExplorerFixture.Modal, which answers any message box the parser
 * raises and returns its text, so an empty result means none appeared.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Xunit;

namespace MOSSControls.Tests
{
    public class ExplorerSupportTests : IDisposable
    {
        /// <summary>
        /// Paths of the temporary logs this test instance wrote; xUnit builds a new instance per
        /// test, so Dispose deletes only that test's files.
        /// </summary>
        private readonly List<string> files = new List<string>();

        private string Log(params string[] lines)
        {
            string path = Path.GetTempFileName();
            File.WriteAllLines(path, lines);
            files.Add(path);
            return path;
        }

        public void Dispose()
        {
            files.ForEach(File.Delete);
        }

        /// <summary>
        /// The first line of every well-formed log; the tests rely on FillDataTable and ParseFiles
        /// reading rows after it.
        /// </summary>
        private const string Header = "Timestamp\tProcess\tTID\tArea\tCategory\tEventID\tLevel\tMessage\tCorrelation";

        private static string Line(string time, string process, string area, string level, string message)
        {
            return string.Join("\t", time, process, "0x0A10", area, "General", "8nca", level, message, "c0ffee");
        }

        [Fact]
        public void FillDataTable_ReadsRowsJoinsCarriedLinesAndDropsUndatedLines()
        {
            // Four rows: a row, its continuation (timestamp ending in an asterisk), a row with an
            // unparseable time and a second dated row.
            string log = Log(Header,
                Line("05/01/2024 10:00:00.12", "w3wp.exe (0x1A2B)", "SharePoint Foundation", "Medium", "First part..."),
                Line("05/01/2024 10:00:00.12*", "w3wp.exe (0x1A2B)", "SharePoint Foundation", "Medium", "...continued"),
                Line("not a date", "w3wp.exe (0x1A2B)", "SharePoint Foundation", "High", "dropped"),
                Line("05/01/2024 10:00:01.00", "OWSTIMER.EXE (0x0B00)", "Search", "High", "Second"));

            DataTable table = null;
            Assert.Empty(ExplorerFixture.Modal(() => table = ULSParser.FillDataTable(log)));

            Assert.Equal(2, table.Rows.Count);
            // The continuation is joined to the row before it with the dots at the joint removed:
            // "First part..." plus "...continued" gives "First partcontinued".
            Assert.Equal("First partcontinued", table.Rows[0]["Message"]);
            Assert.Equal(new DateTime(2024, 5, 1, 10, 0, 1), table.Rows[1]["Timestamp"]);
            Assert.Equal("OWSTIMER.EXE (0x0B00)", table.Rows[1]["Process"]);
            // A log with no lines at all, not even the header, makes FillDataTable throw.
            Assert.ThrowsAny<Exception>(() => ULSParser.FillDataTable(Log()));
        }

        [Fact]
        public void ParseFiles_MergesFilesIntoSortedFilterLists()
        {
            string a = Log(Header, Line("05/01/2024 10:00:00", "w3wp.exe (0x1A2B)", "SharePoint Foundation", "Medium", "a"));
            string b = Log(Header, Line("05/01/2024 11:00:00", "OWSTIMER.EXE (0x0B00)", "Search", "High", "b"),
                Line("05/01/2024 11:00:01", "w3wp.exe (0x1A2B)", "Search", "Medium", "c"));

            ULSParser.ULSData data = null;
            Assert.Empty(ExplorerFixture.Modal(() => data = ULSParser.ParseFiles(new[] { a, b })));

            Assert.Equal(3, data.Entries.Rows.Count);
            // The lists are merged across both files, sorted, de-duplicated and start with an
            // empty entry; each process gets its hex id in decimal appended, as 0x1A2B gives 6699.
            Assert.Equal(new[] { "", "OWSTIMER.EXE (0x0B00) - 2816", "w3wp.exe (0x1A2B) - 6699" }, data.Processes);
            Assert.Equal(new[] { "", "Search", "SharePoint Foundation" }, data.Areas);
            Assert.Equal(new[] { "", "High", "Medium" }, data.Levels);

            string empty = Log();
            // One bad file fails the whole parse, and the wrapping exception names that file and
            // keeps the cause as its inner exception.
            Exception ex = Assert.ThrowsAny<Exception>(() => ULSParser.ParseFiles(new[] { a, empty }));
            Assert.Equal(string.Format("Invalid log file '{0}'.", empty), ex.Message);
            Assert.NotNull(ex.InnerException);
        }

        [Fact]
        public void DurationString_PicksUnitByLength()
        {
            DateTime start = new DateTime(2024, 5, 1, 10, 0, 0);
            // The unit depends on the length: 500 ms stays in msecs, 90.5 and 600 seconds are in
            // secs, and 690 seconds becomes 11.5 mins.
            Assert.Equal("500 msecs", new ExecutionData(start, start.AddMilliseconds(500)).DurationString);
            Assert.Equal("90.5 secs", new ExecutionData(start, start.AddSeconds(90.5)).DurationString);
            Assert.Equal("600 secs", new ExecutionData(start, start.AddSeconds(600)).DurationString);
            Assert.Equal("11.5 mins", new ExecutionData(start, start.AddSeconds(690)).DurationString);
        }
    }
}

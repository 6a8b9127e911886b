/*
 * Reads tab-separated SharePoint ULS log files into a DataTable and gathers the distinct values of
 * several columns. ParseFiles calls FillDataTable for each file and merges the resulting tables
 * into the first one. It then builds trimmed, sorted lists of the distinct Process, Area,
 * Category, Level and EventID values, each starting with an empty string. FillDataTable skips the
 * header line and any line whose first field is not an en-US timestamp. A line whose timestamp
 * ends in '*' is joined onto the previous row's message. Both methods run on the UI thread,
 * pumping messages after each line and showing message boxes for lines that fail.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Windows.Forms;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Administration.Health;
using Microsoft.SharePoint.Utilities;

using MOSSControls;

namespace MOSSControls
{
  public static class ULSParser
  {
    /// <summary>
    /// The constructor creates the five lists empty but leaves Entries null until ParseFiles
    /// assigns it.
    /// </summary>
    public class ULSData
    {
      private DataTable _entries;
      private List<string> _processes;
      private List<string> _areas;
      private List<string> _categories;
      private List<string> _levels;
      private List<string> _eventIds;

      public DataTable Entries
      {
        get { return _entries; }
        set { _entries = value; }
      }

      public List<string> Processes
      {
        get { return _processes; }
        set { _processes = value; }
      }

      public List<string> Areas
      {
        get { return _areas; }
        set { _areas = value; }
      }

      public List<string> Categories
      {
        get { return _categories; }
        set { _categories = value; }
      }

      public List<string> Levels
      {
        get { return _levels; }
        set { _levels = value; }
      }

      public List<string> EventIds
      {
        get { return _eventIds; }
        set { _eventIds = value; }
      }

      public ULSData()
      {
        _processes = new List<string>();
        _areas = new List<string>();
        _categories = new List<string>();
        _levels = new List<string>();
        _eventIds = new List<string>();
      }
    }

    public static DataTable FillDataTable(string fileName)
    {
      StreamReader sr = null;
      try
      {
        DataTable entries = new DataTable("Entries");
        // Rows.Add fills these nine columns by position from the split fields. A record with more
        // than nine fields throws, and a shorter record leaves the remaining columns empty.
        entries.Columns.Add("Timestamp", typeof(DateTime));
        entries.Columns.Add("Process");
        entries.Columns.Add("TID");
        entries.Columns.Add("Area");
        entries.Columns.Add("Category");
        entries.Columns.Add("EventID");
        entries.Columns.Add("Level");
        entries.Columns.Add("Message");
        entries.Columns.Add("Correlation");

        // FileShare.ReadWrite lets the method open a log that another process still has open for
        // writing.
        FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        sr = new StreamReader(fs);
        // Reads and discards the header line. On an empty file ReadLine returns null, so Split
        // throws, and the outer catch rethrows that error to the caller.
        sr.ReadLine().Split('\t');
        string line;
        String[] record;

        // Timestamps are parsed with en-US rules, month before day, whatever the machine's culture
        // is.
        CultureInfo usCulture = CultureInfo.CreateSpecificCulture("en-US");
        while (!sr.EndOfStream)
        {
          line = sr.ReadLine();

          try
          {
            record = line.Split('\t');
            if (record != null && record.Length > 0)
            {
              DateTime timestamp = new DateTime();

              bool isLineCarried = false;
              if (record[0].EndsWith("*"))    // Carried lines
              {
                record[0] = record[0].Substring(0, record[0].Length - 1);
                isLineCarried = true;
              }

              // A line whose first field does not parse as a date, including a blank line, is
              // skipped without a message.
              if (DateTime.TryParse(record[0], usCulture, DateTimeStyles.None, out timestamp))
              {
                record[0] = timestamp.ToString();
                if (isLineCarried)
                {
                  try
                  {
                    // Joins the continuation onto the last row's message. Dots are trimmed from
                    // both ends of the existing text, and the first three characters of this
                    // line's message are dropped. For example, "Loading data..." and "...rest"
                    // give "Loading datarest", with no space added.
                    entries.Rows[entries.Rows.Count - 1]["Message"] = entries.Rows[entries.Rows.Count - 1]["Message"].ToString().Trim('.') + record[7].Substring(3);
                  }
                  catch (Exception)
                  {
                    // This path runs when no previous row exists or when the record has fewer than
                    // eight fields or a message shorter than three characters. In those cases the
                    // line is added as a new row instead.
                    entries.Rows.Add(record);
                  }
                }
                else
                {
                  entries.Rows.Add(record);
                }
              }
            }
          }
          catch (Exception ex)
          {
            // A line that cannot be added is shown in two blocking message boxes, and reading then
            // continues with the next line.
            MessageBox.Show(line);
            MessageBox.Show(ex.ToString());
          }
          // Lets the UI process pending messages between lines, so other UI events can also run in
          // the middle of the read.
          Application.DoEvents();
        }

        return entries;
      }
      catch (Exception ex)
      {
        throw ex;
      }
      finally
      {
        // Closes the file also when reading it throws.
        if (sr != null)
          sr.Dispose();
      }
    }

    /// <summary>
    /// If any file fails, the loop stops and the error is rethrown wrapped with that file's name.
    /// An empty array leaves entries null, so the Rows access below throws.
    /// </summary>
    public static ULSData ParseFiles(string[] fileNames)
    {
      ULSData result = new ULSData();

      DataTable entries = null;
      foreach (string fileName in fileNames)
      {
        try
        {
          DataTable dt = ULSParser.FillDataTable(fileName);
          // The first file's table becomes the result. Later tables are merged into it, and since
          // the tables have no primary key, their rows are appended.
          if (entries == null)
            entries = dt;
          else
            entries.Merge(dt);
        }
        catch (Exception ex)
        {
          throw new Exception(String.Format("Invalid log file '{0}'.", fileName), ex);
        }
      }

      result.Entries = entries;
      // Each list is seeded with an empty string, so an empty field value is not added a second
      // time, and the empty string sorts to the front.
      result.Processes.Add(string.Empty);
      result.Areas.Add(string.Empty);
      result.Categories.Add(string.Empty);
      result.Levels.Add(string.Empty);
      result.EventIds.Add(string.Empty);
      string s = null;
      for (int i = 0; i < entries.Rows.Count; i++)
      {
        s = entries.Rows[i]["Process"].ToString().Trim();
        if (!result.Processes.Contains(s))
        {
          result.Processes.Add(s);
        }
        s = entries.Rows[i]["Area"].ToString().Trim();
        if (!result.Areas.Contains(s))
        {
          result.Areas.Add(s);
        }
        s = entries.Rows[i]["Category"].ToString().Trim();
        if (!result.Categories.Contains(s))
        {
          result.Categories.Add(s);
        }
        s = entries.Rows[i]["Level"].ToString().Trim();
        if (!result.Levels.Contains(s))
        {
          result.Levels.Add(s);
        }
        s = entries.Rows[i]["EventID"].ToString().Trim();
        if (!result.EventIds.Contains(s))
        {
          result.EventIds.Add(s);
        }
      }
      int startIndex;
      string hex;
      for (int i = 0; i < result.Processes.Count; i++)
      {
        try
        {
          // For a process value such as "proc.exe (0x1A2C)", the text after "(0x" is "1A2C)".
          // Removing the parentheses leaves "1A2C", which parses as hex 6700 and gives "proc.exe
          // (0x1A2C) - 6700". A value that fails to parse is left unchanged by the empty catch.
          startIndex = result.Processes[i].IndexOf("(0x");
          if (startIndex > -1)
          {
            hex = result.Processes[i].Trim().Substring(startIndex + 3);
            if (!string.IsNullOrEmpty(hex))
            {
              hex = hex.Replace("(", "").Replace(")", "");
              result.Processes[i] += " - " + Int32.Parse(hex, NumberStyles.HexNumber);
            }
          }
        }
        catch (Exception)
        { }
      }

      // Sorting happens after the decimal suffix is added, and the lists are ordered by the
      // current culture's string comparison.
      result.Processes.Sort();
      result.Areas.Sort();
      result.Categories.Sort();
      result.Levels.Sort();
      result.EventIds.Sort();

      return result;
    }

  }
}

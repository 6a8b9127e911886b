/*
 * Records a start and an end time and reports the time between them, both as a TimeSpan and as
 * text whose unit is chosen by its size.
 */
using System;

namespace MOSSControls
{
  public class ExecutionData
  {
    private DateTime _startTime;
    private DateTime _endTime;

    public DateTime StartTime
    {
      get { return _startTime; }
      set { _startTime = value; }
    }

    public DateTime EndTime
    {
      get { return _endTime; }
      set { _endTime = value; }
    }

    /// <summary>
    /// Computed as EndTime minus StartTime each time it is read. If EndTime was never set it is
    /// still DateTime.MinValue, so the result is negative and DurationString falls into the msecs
    /// branch.
    /// </summary>
    public TimeSpan Duration
    {
      get { return _endTime.Subtract(_startTime); }
    }

    public string DurationString
    {
      get
      {
        TimeSpan duration = Duration;
        string text = "";
        // Over ten minutes shows minutes, under one second shows milliseconds; "#.####" gives at
        // most four decimals, e.g. 90.5 s gives "90.5 secs", and "0.####" keeps zero as "0 msecs".
        if (duration.TotalSeconds > 600)
          text = string.Format("{0} mins", duration.TotalMinutes.ToString("#.####"));
        else if (duration.TotalSeconds < 1)
          text = string.Format("{0} msecs", duration.TotalMilliseconds.ToString("0.####"));
        else
          text = string.Format("{0} secs", duration.TotalSeconds.ToString("#.####"));
        return text;
      }
    }

    /// <summary>
    /// Leaves both times at DateTime.MinValue until they are assigned.
    /// </summary>
    public ExecutionData()
    {
    }

    public ExecutionData(DateTime StartTime, DateTime EndTime)
    {
      _startTime = StartTime;
      _endTime = EndTime;
    }
  }
}

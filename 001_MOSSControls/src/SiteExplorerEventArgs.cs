/*
 * Base event data that carries a site URL and an ExecutionData timing record. The URL-only
 * constructor starts the timing record at the current local time.
 */
using System;

namespace MOSSControls
{
  public class SiteExplorerEventArgs : EventArgs
  {
    private string _siteUrl;
    private ExecutionData _executionData;

    public string SiteUrl
    {
      get { return _siteUrl; }
      set { _siteUrl = value; }
    }

    public ExecutionData ExecutionData
    {
      get { return _executionData; }
      set { _executionData = value; }
    }

    /// <summary>
    /// Leaves both fields null. Derived classes that chain here, including ContentTypeEventArgs and
    /// WebEventArgs, therefore get no ExecutionData.
    /// </summary>
    protected SiteExplorerEventArgs()
    {
    }

    public SiteExplorerEventArgs(string SiteUrl)
    {
      _siteUrl = SiteUrl;
      // Only StartTime is set here, so EndTime must be assigned before Duration or DurationString
      // give a meaningful value.
      _executionData = new ExecutionData();
      _executionData.StartTime = DateTime.Now;
    }

    public SiteExplorerEventArgs(string SiteUrl, ExecutionData Data)
    {
      _siteUrl = SiteUrl;
      _executionData = Data;
    }
  }
}

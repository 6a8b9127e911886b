/*
 * Carries a status message for a site, together with a flag named EnableApplicationDoEvents.
 */
namespace MOSSControls
{
  public class StatusChangedEventArgs : SiteExplorerEventArgs
  {
    private string _status;
    private bool _enableApplicationDoEvents;

    public string Status
    {
      get { return _status; }
      set { _status = value; }
    }

    public bool EnableApplicationDoEvents
    {
      get { return _enableApplicationDoEvents; }
      set { _enableApplicationDoEvents = value; }
    }

    /// <summary>
    /// Each constructor sets the flag to true. Without that it would hold the bool default, false.
    /// </summary>
    protected StatusChangedEventArgs()
    {
      _enableApplicationDoEvents = true;
    }

    public StatusChangedEventArgs(string SiteUrl, string Status)
      : base(SiteUrl)
    {
      _status = Status;
      _enableApplicationDoEvents = true;
    }

    /// <summary>
    /// The two-argument constructor has already set the status and started a fresh ExecutionData.
    /// This constructor then replaces that timing record with Data, which may be null.
    /// </summary>
    public StatusChangedEventArgs(string SiteUrl, string Status, ExecutionData Data)
      : this(SiteUrl, Status)
    {
      _status = Status;
      ExecutionData = Data;
    }
  }
}

/*
 * Holds a site URL and a content type name as event data.
 */
namespace MOSSControls
{
  public class ContentTypeEventArgs : SiteExplorerEventArgs
  {
    private string _contentType;

    public string ContentType
    {
      get { return _contentType; }
      set { _contentType = value; }
    }

    protected ContentTypeEventArgs()
    {
    }

    /// <summary>
    /// Chains to the protected parameterless base constructor, so ExecutionData stays null and no
    /// start time is recorded.
    /// </summary>
    public ContentTypeEventArgs(string SiteUrl, string ContentType)
    {
      this.SiteUrl = SiteUrl;
      _contentType = ContentType;
    }
  }
}

/*
 * Holds a site URL together with a web's URL and title as event data.
 */
namespace MOSSControls
{
  public class WebEventArgs : SiteExplorerEventArgs
  {
    private string _webUrl;
    private string _webTitle;

    public string WebUrl
    {
      get { return _webUrl; }
      set { _webUrl = value; }
    }

    public string WebTitle
    {
      get { return _webTitle; }
      set { _webTitle = value; }
    }

    protected WebEventArgs()
    {
    }

    /// <summary>
    /// Chains to the protected parameterless base constructor, so ExecutionData is null and no
    /// start time is recorded.
    /// </summary>
    public WebEventArgs(string SiteUrl, string WebUrl, string WebTitle)
    {
      this.SiteUrl = SiteUrl;
      _webUrl = WebUrl;
      _webTitle = WebTitle;
    }
  }
}

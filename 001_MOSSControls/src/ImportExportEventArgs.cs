/*
 * Pairs a site URL with an XML document for import or export, and can carry timing data.
 */
namespace MOSSControls
{
  public class ImportExportEventArgs : SiteExplorerEventArgs
  {
    private System.Xml.XmlDocument _doc;

    public System.Xml.XmlDocument Doc
    {
      get { return _doc; }
      set { _doc = value; }
    }

    protected ImportExportEventArgs()
    {
    }

    public ImportExportEventArgs(string SiteUrl, System.Xml.XmlDocument Doc)
      : base(SiteUrl)
    {
      _doc = Doc;
    }

    /// <summary>
    /// Replaces the ExecutionData that the base constructor started with the caller's value, which
    /// may be null.
    /// </summary>
    public ImportExportEventArgs(string SiteUrl, System.Xml.XmlDocument Doc, ExecutionData Data)
      : this(SiteUrl, Doc)
    {
      ExecutionData = Data;
    }
  }
}

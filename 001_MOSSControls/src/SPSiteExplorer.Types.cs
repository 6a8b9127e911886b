/*
 * Declares helper types nested inside the SPSiteExplorer user control. They include a named group
 * of sorted string pairs for content types and a set of export and retrieval options whose
 * defaults are declared for the designer. There is also a wrapper that prints a reflected
 * constructor's parameters, and a flags enumeration of SharePoint object kinds that combine into
 * one value. These types share no state.
 */
using System;
using System.Web;
using System.Text;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.ComponentModel;
using System.ComponentModel.Design;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Utilities;
using Microsoft.SharePoint.Navigation;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.WebPartPages;
using Microsoft.SharePoint.Taxonomy;
using Microsoft.SharePoint.Publishing;

namespace MOSSControls
{
  public partial class SPSiteExplorer : UserControl
  {
    #region Class
    /// <summary>
    /// ToString returns the group name, and WinForms list and tree controls display that text for
    /// an object item.
    /// </summary>
    protected class ContentTypeGroup
    {
      private string groupName;
      /// <summary>
      /// SortedList keeps its keys ordered by Comparer&lt;string&gt;.Default and throws
      /// ArgumentException when Add is given a key it already holds.
      /// </summary>
      private SortedList<string, string> contentTypes;

      public ContentTypeGroup(string GroupName)
      {
        groupName = GroupName;
        // Assigns through the property. Because the setter accepts any value, callers can later
        // replace this list or set it to null.
        ContentTypes = new SortedList<string, string>();
      }

      public string GroupName
      {
        get
        {
          return groupName;
        }
        set
        {
          groupName = value;
        }
      }

      public SortedList<string, string> ContentTypes
      {
        get
        {
          return contentTypes;
        }
        set
        {
          contentTypes = value;
        }
      }

      public override string ToString()
      {
        return groupName;
      }
    }

    /// <summary>
    /// Each field initializer must match its DefaultValue attribute. The designer and the
    /// PropertyGrid treat a value equal to DefaultValue as unchanged and do not serialize it.
    /// ExportColumnsUseSchemaXML, which starts true, and MaxSubSiteLevelAutoRetrieve, which starts
    /// at 1, are the two non-false defaults.
    /// </summary>
    public class SPSiteExplorerProperties
    {
      private bool _exportColumnsUseSchemaXML = true;
      private bool _exportContentTypesUseSchemaXML = false;
      private bool _exportListUseSchemaXML = false;
      private bool _exportContentTypesUseSimpleXML = false;
      private int _maxSubSiteLevelAutoRetrieve = 1;
      private bool _useWebServices = false;
      private bool _allowUpdateProperties = false;
      private bool _useElevatedPrivileges = false;

      [DefaultValue(true)]
      public bool ExportColumnsUseSchemaXML
      {
        get { return _exportColumnsUseSchemaXML; }
        set { _exportColumnsUseSchemaXML = value; }
      }

      [DefaultValue(false)]
      public bool ExportContentTypesUseSchemaXML
      {
        get { return _exportContentTypesUseSchemaXML; }
        set { _exportContentTypesUseSchemaXML = value; }
      }

      [Description("If true, the exported file cannot be used as import file later.")]
      [DefaultValue(false)]
      public bool ExportListUseSchemaXML
      {
        get { return _exportListUseSchemaXML; }
        set { _exportListUseSchemaXML = value; }
      }

      [DefaultValue(false)]
      [Description("If true, create simple XML file for use in MOSS feature.\n Else create XML file to use in MOSSTools import feature.")]
      public bool ExportContentTypesUseSimpleXML
      {
        get { return _exportContentTypesUseSimpleXML; }
        set { _exportContentTypesUseSimpleXML = value; }
      }

      /// <summary>
      /// No range check is made, so zero or a negative number is stored as given.
      /// </summary>
      [DefaultValue(1)]
      public int MaxSubSiteLevelAutoRetrieve
      {
        get { return _maxSubSiteLevelAutoRetrieve; }
        set { _maxSubSiteLevelAutoRetrieve = value; }
      }

      [DefaultValue(false)]
      public bool UseWebServices
      {
        get { return _useWebServices; }
        set { _useWebServices = value; }
      }

      [DefaultValue(false)]
      public bool AllowUpdateProperties
      {
        get { return _allowUpdateProperties; }
        set { _allowUpdateProperties = value; }
      }

      [DefaultValue(false)]
      public bool UseElevatedPrivileges
      {
        get { return _useElevatedPrivileges; }
        set { _useElevatedPrivileges = value; }
      }


      public SPSiteExplorerProperties()
      {
      }
    }

    /// <summary>
    /// This class has the same name as System.Reflection.ConstructorInfo. Inside SPSiteExplorer the
    /// short name refers to this class, so the reflection type must be written fully qualified, as
    /// the field, property and constructor do.
    /// </summary>
    public class ConstructorInfo
    {
      private System.Reflection.ConstructorInfo _ci;

      public System.Reflection.ConstructorInfo CI
      {
        get { return _ci; }
        set { _ci = value; }
      }

      public ConstructorInfo(System.Reflection.ConstructorInfo ci)
      {
        _ci = ci;
      }

      /// <summary>
      /// Appends "name: type - " for each parameter, using the type's full name. For example,
      /// parameters (string url, int depth) give "url: System.String - depth: System.Int32 - ",
      /// which ends with a trailing separator. A null wrapped value or a constructor with no
      /// parameters gives an empty string.
      /// </summary>
      public override string ToString()
      {
        string result = "";
        if (_ci != null)
        {
          StringBuilder sb = new StringBuilder();
          ParameterInfo[] pis = _ci.GetParameters();
          foreach (ParameterInfo pi in pis)
          {
            sb.AppendFormat("{0}: {1} - ", pi.Name, pi.ParameterType);
          }
          result = sb.ToString();
        }
        return result;
      }
    }

    /// <summary>
    /// Each kind is a distinct bit from 1 up to 1 &lt;&lt; 19, so kinds combine with | and are
    /// tested with &amp;.
    /// </summary>
    [Flags]
    public enum MOSSObjectsEnum
    {
      Webs = 1,
      ContentTypes = 1 << 1,
      Columns = 1 << 2,
      SiteCollections = 1 << 3,
      Users = 1 << 4,
      Groups = 1 << 5,
      EventHandlers = 1 << 6,
      SubSites = 1 << 7,
      WorkflowAssociations = 1 << 8,
      Items = 1 << 9,
      Folders = 1 << 10,
      Files = 1 << 11,
      Lists = 1 << 12,
      Libraries = 1 << 13,
      HiddenLists = 1 << 14,
      Forms = 1 << 15,
      Features = 1 << 16,
      Properties = 1 << 17,
      Alerts = 1 << 18,
      Taxonomy = 1 << 19,
      /// <summary>
      /// Sets all twenty bits, which is 0xFFFFF. A new kind needs the next free shift, 1 &lt;&lt;
      /// 20, and must also be added here, or All no longer covers every kind.
      /// </summary>
      All = Webs | ContentTypes | Columns | SiteCollections | Users | Groups | EventHandlers | SubSites | WorkflowAssociations | Items | Folders | Files | Lists | Libraries | HiddenLists | Forms | Features | Properties | Alerts | Taxonomy
    }
    #endregion
  }
}

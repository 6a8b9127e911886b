/*
 * Holds small data classes used while building and editing the tree. FolderData wraps a subfolder
 * so that a list of them can be sorted with its nested comparer before nodes are made.
 * NavigationNodeWrapperClass carries the editable fields of a navigation node as plain get/set
 * properties.
 */
using System;
using System.Collections.Generic;
using Microsoft.SharePoint;

namespace MOSSControls.WrapperClasses
{
    /// <summary>
    /// A subfolder to be sorted before it is shown in the tree.
    /// </summary>
    public class FolderData
    {
        private SPFolder _folder;

        public FolderData(SPFolder folder)
        {
            _folder = folder;
        }

        public SPFolder Folder
        {
            get { return _folder; }
        }

        /// <summary>
        /// Orders folders by name, ignoring case.
        /// </summary>
        public class FolderDataComparer : IComparer<FolderData>
        {
            public int Compare(FolderData x, FolderData y)
            {
                // Ordinal comparison after case folding, not culture-aware, so 'archive' sorts
                // before 'Budget'. A null argument or a null Folder throws.
                return string.Compare(x.Folder.Name, y.Folder.Name, StringComparison.OrdinalIgnoreCase);
            }
        }
    }

    /// <summary>
    /// The fields of a navigation node, edited in the input dialog.
    /// </summary>
    public class NavigationNodeWrapperClass
    {
        private string _title;
        private string _url;
        private bool _isExternal;
        private string _targetAudience;
        private string _target;
        private bool _isHeading;

        /// <summary>
        /// Values are stored exactly as given, with no validation or defaults, so null strings pass
        /// through to the properties.
        /// </summary>
        public NavigationNodeWrapperClass(string title, string url, bool isExternal, string targetAudience, string target, bool isHeading)
        {
            _title = title;
            _url = url;
            _isExternal = isExternal;
            _targetAudience = targetAudience;
            _target = target;
            _isHeading = isHeading;
        }

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        public bool IsExternal
        {
            get { return _isExternal; }
            set { _isExternal = value; }
        }

        public string TargetAudience
        {
            get { return _targetAudience; }
            set { _targetAudience = value; }
        }

        public string Target
        {
            get { return _target; }
            set { _target = value; }
        }

        public bool IsHeading
        {
            get { return _isHeading; }
            set { _isHeading = value; }
        }
    }
}

/*
 * Stores one principal name with four true/false scan flags, for subsites, folders, items and item
 * membership groups, behind plain get/set properties with no logic.
 */
namespace MOSSControls
{
	public class HelperContainerPrincipalScan
	{
		private string _principal;
		private bool _allowSubsiteScan;
		private bool _allowFolderScan; 
		private bool _allowItemScan;
		private bool _allowItemScanMemebrshipGroup;

		public string Principal
		{
			get { return _principal; }
			set { _principal = value; }
		}

		public bool AllowSubsiteScan
		{
			get { return _allowSubsiteScan; }
			set { _allowSubsiteScan = value; }
		}

		public bool AllowFolderScan
		{
			get { return _allowFolderScan; }
			set { _allowFolderScan = value; }
		}

		public bool AllowItemScan
		{
			get { return _allowItemScan; }
			set { _allowItemScan = value; }
		}

		public bool AllowItemScanMemebrshipGroup
		{
			get { return _allowItemScanMemebrshipGroup; }
			set { _allowItemScanMemebrshipGroup = value; }
		}

		/// <summary>
		/// Copies the four flags in order; after this constructor alone Principal reads back null,
		/// since no principal is passed in.
		/// </summary>
		public HelperContainerPrincipalScan( bool AllowSubsiteScan, bool AllowFolderScan, bool AllowItemScan, bool AllowItemScanMemebrshipGroup)
		{
			_allowSubsiteScan = AllowSubsiteScan;
			_allowFolderScan = AllowFolderScan; 
			_allowItemScan = AllowItemScan;
			_allowItemScanMemebrshipGroup = AllowItemScanMemebrshipGroup;
			_principal = Principal;
		}

		/// <summary>
		/// Runs the four-flag constructor first, then sets the principal, so all five values come
		/// from the arguments.
		/// </summary>
		public HelperContainerPrincipalScan( bool AllowSubsiteScan, bool AllowFolderScan, bool AllowItemScan, bool AllowItemScanMemebrshipGroup, string Principal)
			: this( AllowSubsiteScan,  AllowFolderScan, AllowItemScan, AllowItemScanMemebrshipGroup)
		{
			_principal = Principal;
		}
	}
}

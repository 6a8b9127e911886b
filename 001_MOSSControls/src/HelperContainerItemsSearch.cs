using System.ComponentModel;

namespace MOSSControls
{
    /// <summary>
    /// Item ids for a property grid, comma or new line delimited.
    /// </summary>
    public class HelperContainerItemsSearch
    {
        private string _ids;

        [Editor(typeof(System.ComponentModel.Design.MultilineStringEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public string Ids
        {
            get { return _ids; }
            set { _ids = value; }
        }

        public HelperContainerItemsSearch()
        {
        }

        public HelperContainerItemsSearch(string ids)
        {
            _ids = ids;
        }
    }
}

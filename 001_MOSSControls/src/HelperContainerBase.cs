using System;

namespace MOSSControls
{
    /// <summary>
    /// Title / Id / UniqueId input for a property grid; callers read the one they need.
    /// </summary>
    public class HelperContainerBase
    {
        private string _title;
        private int _id;
        private Guid _uniqueId = Guid.Empty;

        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        public int Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public Guid UniqueId
        {
            get { return _uniqueId; }
            set { _uniqueId = value; }
        }

        public HelperContainerBase()
        {
        }

        public HelperContainerBase(string title, int id)
        {
            _title = title;
            _id = id;
        }
    }
}

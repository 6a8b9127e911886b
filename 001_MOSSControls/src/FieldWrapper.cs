using Microsoft.SharePoint;

namespace MOSSControls.WrapperClasses
{
    /// <summary>
    /// A web column offered by the CAML dialog; Nullable adds Nullable='TRUE' to its view field,
    /// so a web-wide query also returns lists that lack the column.
    /// </summary>
    public class FieldWrapper
    {
        private SPField _field;
        private bool _nullable;

        public string ViewField
        {
            get { return string.Format("<FieldRef Name='{0}'{1}/>", _field.InternalName, _nullable ? " Nullable='TRUE'" : ""); }
        }

        public FieldWrapper(SPField field, bool nullable)
        {
            _field = field;
            _nullable = nullable;
        }

        public override string ToString()
        {
            return string.Format("{0} [{1}]", _field.Title, _field.StaticName);
        }
    }
}

namespace MOSSControls
{
    public static class XMLHelper
    {
        /// <summary>
        /// Wraps a Guid string in braces, e.g. "{1c2d…}", as element manifests write ids.
        /// </summary>
        public static string AddBrackets(string value)
        {
            return "{" + value + "}";
        }
    }
}

/// <summary>
/// Chooses the path filter that SearchHelper.ToString adds: none, exact WebUrl match, or WebUrl
/// prefix match.
/// </summary>
public enum WebScopeEnum
{
    AllSites = 0,
    SelectedWeb = 1,
    SelectedWebSubSites = 2,
}

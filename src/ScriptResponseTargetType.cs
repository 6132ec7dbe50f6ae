/// <summary>
/// Says whether a script response targets objects by tag name, the source or the target.
/// </summary>
public enum ScriptResponseTargetType
{
	TagName,
	Source,
	Target
}

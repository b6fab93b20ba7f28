/// <summary>
/// Declares a public class whose only member is an empty parameterless constructor.
/// </summary>
public class EmptyHost
{
	public EmptyHost()
	{
	}
}

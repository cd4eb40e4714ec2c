namespace Garveno.Translate;

/// <summary>
/// Marks an error raised when a project is asked to do a step it has already done.
/// </summary>
public interface IDoThingTwiceException
{
}

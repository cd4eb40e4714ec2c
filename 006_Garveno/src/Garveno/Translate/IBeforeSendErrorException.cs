namespace Garveno.Translate;

/// <summary>
/// Marks an error found before a project is sent.
/// </summary>
public interface IBeforeSendErrorException
{
}

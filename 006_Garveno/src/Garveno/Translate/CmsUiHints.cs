/*
 * Holds the ExactTime string constant as a UI hint name.
 */
namespace Garveno.Translate;

public static class CmsUiHints
{
    public const string ExactTime = "ExactTime";
}

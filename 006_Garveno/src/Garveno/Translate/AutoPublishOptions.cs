/*
 * Holds the two auto-publish choices as fixed display strings.
 */
namespace Garveno.Translate;

public static class AutoPublishOptions
{
    public const string AnyLang = "When any language is imported";
    public const string AllLang = "When all languages are imported";
}

namespace Garveno.Translate;

/// <summary>
/// This enum is a translation from https://world.episerver.com/documentation/developer-guides/Azure-services/environments/#environment-types 
/// </summary>
public enum VeltatiaEnvironment
{
    /// <summary>
    /// Values follow the DXP environment types; keep the order and numbers, as IsSameEnvironment
    /// compares against these.
    /// </summary>
    Development = 0,
    Integration = 1,
    Preproduction = 2,
    Production = 3
}

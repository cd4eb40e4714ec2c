/*
 * Reports the current environment and compares it with a given environment name.
 */
namespace Garveno.Translate;

public interface IDxpApplicationContextService
{
    VeltatiaEnvironment GetCurrentEnvironment();
    bool IsSameEnvironment(string env);
}

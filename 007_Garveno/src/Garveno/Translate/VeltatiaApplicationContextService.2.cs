/*
 * Reads ASPNETCORE_ENVIRONMENT once, at construction, and matches it case-insensitively to a
 * VeltatiaEnvironment name. It falls back to Development when the variable is unset or
 * unrecognised, and all later answers use that cached value.
 */
using System;

namespace Garveno.Translate
{
    public class VeltatiaApplicationContextService : IDxpApplicationContextService
    {
        private readonly VeltatiaEnvironment _environment;

        public VeltatiaApplicationContextService()
        {
            if (!Enum.TryParse<VeltatiaEnvironment>(Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT"), true, out _environment))
            {
                _environment = VeltatiaEnvironment.Development;
            }
        }

        public VeltatiaEnvironment GetCurrentEnvironment()
        {
            return _environment;
        }

        public bool IsSameEnvironment(string env)
        {
            // A null or empty env matches any environment.
            if (string.IsNullOrEmpty(env))
            {
                return true;
            }
            // The comparison is by enum name ignoring case, so "development" matches Development.
            return _environment.ToString().Equals(env, StringComparison.OrdinalIgnoreCase);
        }
    }

}

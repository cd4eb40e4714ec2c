/*
 * Reads the hosting environment once, at construction, from ASPNETCORE_ENVIRONMENT and answers
 * environment checks against it.
 */
using System;

namespace Garveno.Translate
{
    public class VeltatiaApplicationContextService : IDxpApplicationContextService
    {
        private readonly VeltatiaEnvironment _environment;

        public VeltatiaApplicationContextService()
        {
            // Parsing ignores case. An unset or unrecognized value falls back to Development.
            if (!Enum.TryParse(Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT"), true, out _environment))
            {
                _environment = VeltatiaEnvironment.Development;
            }
        }

        public VeltatiaEnvironment GetCurrentEnvironment() => _environment;

        /// <summary>
        /// A null or empty env matches any environment. Otherwise the check is a case-sensitive
        /// comparison with the enum name, so "development" does not match Development.
        /// </summary>
        public bool IsSameEnvironment(string env)
        {
            if (string.IsNullOrEmpty(env))
            {
                return true;
            }

            return _environment.ToString().Equals(env);
        }
    }
}

/*
 * Reads ASPNETCORE_ENVIRONMENT once, at construction, and parses it case-insensitively into
 * VeltatiaEnvironment. It falls back to Development when the variable is missing or its value is not
 * recognised.
 */
using System;

namespace Garveno.Translate
{
    public class VeltatiaApplicationContextService : IDxpApplicationContextService
    {
        private readonly VeltatiaEnvironment _environment;
        public VeltatiaApplicationContextService()
        {
            if (!Enum.TryParse(Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT"), true, out _environment))
            {
                _environment = VeltatiaEnvironment.Development;
            }
        }
        public VeltatiaEnvironment GetCurrentEnvironment()
        {
            return _environment;
        }
        /// <summary>
        /// A null or empty name matches any environment. Otherwise the comparison with the enum
        /// name is case-sensitive, so "development" does not match Development.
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

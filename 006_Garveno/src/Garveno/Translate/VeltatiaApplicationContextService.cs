/*
 * Maps the hosting environment variable to a VeltatiaEnvironment value once, at construction, and
 * answers questions about it for the rest of the instance's life.
 */
using System;
using System.Text.Json.Serialization;

namespace Garveno.Translate
{
    public class VeltatiaApplicationContextService : IDxpApplicationContextService
    {
        private readonly VeltatiaEnvironment _environment;

        //using ASPNETCORE_ENVIRON "DEV|INT|PROD..." to map to IDxpApplicationContext.CurrentEnvironment
        public VeltatiaApplicationContextService()
        {
            // Dev as default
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
        /// Gets whether the application is defined to be in the environment provided.
        /// </summary>
        /// <param name="env">The environment to check for e.g. 'Dev', 'Stage', 'Prod' etc.</param>
        /// <returns>True if the application is in the specified environment</returns>
        public bool IsSameEnvironment(string env)
        {
            // A null or empty name counts as a match for any environment.
            if (string.IsNullOrEmpty(env))
            {
                return true;
            }            
            // Unlike the parse in the constructor, this comparison is case-sensitive, so
            // development does not match Development.
            return _environment.ToString().Equals(env);
        }
    }
}

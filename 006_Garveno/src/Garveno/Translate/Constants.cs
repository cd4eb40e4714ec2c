namespace Garveno.Translate
{
    public static class Constants
    {
        /// <summary>
        /// The site's configuration section that gives the connection settings a workspace leaves
        /// empty, e.g. "WorkspaceSetting:RestUrl".
        /// </summary>
        public static class WorkspaceSetting
        {
            public const string Name = "WorkspaceSetting";
            public const string ClientId = "ClientId";
            public const string ClientSecret = "ClientSecret";
            public const string RestUrl = "RestUrl";
            public const string OAuthUrl = "OAuthRestUrl";
        }
    }
}

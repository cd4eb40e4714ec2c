/*
 * The platform account a connector logs in with (read from the workspace's source or target
 * account XML), the language codes the platform uses, and the enums an asset is described with.
 */
using System;

namespace com.garnonex.model
{
    public class Account
    {
        private string id;
        private string publicKey;
        private string privateKey;
        private string storageBucket;
        private string queueEndpoint;

        public string getId() { return id; }
        public string getPublicKey() { return publicKey; }
        public string getPrivateKey() { return privateKey; }
        public string getStorageBucket() { return storageBucket; }
        public string getQueueEndpoint() { return queueEndpoint; }
    }

    public class File
    {
    }

    /// <summary>
    /// Language codes as the platform names them.
    /// </summary>
    public static class Language
    {
        public const string Danish = "da-dk";
        public const string Dutch = "nl-nl";
        public const string English_US = "en-us";
        public const string Finnish = "fi-fi";
        public const string French = "fr-fr";
        public const string German = "de-de";
        public const string Italian = "it-it";
        public const string Norwegian = "no-no";
        public const string Polish = "pl-pl";
        public const string Spanish = "es-es";
        public const string Swedish = "sv-se";
    }
}

namespace com.garnonex.model.enm
{
    public enum ContentType { text }

    public enum FileType { x_ASCII }
}

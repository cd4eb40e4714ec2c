/*
 * Account provider whose credentials file path comes from the StorageTargetAccountFile application
 * setting; the base class reads and caches the account.
 */
using System;
using System.Configuration;
using com.garnonex.storage.service;

namespace com.garnonex.storage.provider
{
    /// <summary>
    /// Cloud Storage Account provider to retrieve cloud storage type
    /// information from a project Settings file.
    /// </summary>
    public class StorageAccountProviderTarget : AbsStorageAccountProvider
    {
        /// <summary>
        /// The method to retrieve cloud storage account credentials file location
        /// defined by a project Settings file variable.
        /// </summary>
        /// <returns></returns>
        protected override String getPath()
        {
            // The key must be present: an absent key gives null, and ToString on null throws.
            return ConfigurationManager.AppSettings["StorageTargetAccountFile"].ToString();
        }
    }
}

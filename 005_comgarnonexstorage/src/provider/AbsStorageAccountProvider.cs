/*
 * Loads one storage account from an XML file and caches it. get calls refresh only while nothing
 * is cached. refresh reads the file at the subclass's getPath and replaces the cache with the
 * account built from its XML. Later calls to get return that cached object until refresh runs
 * again.
 */
using System;
using System.IO;
using com.garnonex.storage.service;

namespace com.garnonex.storage.provider
{
    /// <summary>
    /// Abstract class to hold common methods of storage account
    /// All account account providers should inherit from
    /// this class.
    /// </summary>
    public abstract class AbsStorageAccountProvider
    {
        /// <summary>
        /// IStorageAccount to hold all the cloud storage account credentials for the particular
        /// cloud storage type.
        /// </summary>
        private model.IStorageAccount account;

        /// <summary>
        /// Subclasses return the XML file path; it is called outside refresh's try block, so its
        /// exceptions reach the caller of get or refresh.
        /// </summary>
        protected abstract String getPath();

        /// <summary>
        /// The method to fetch cloud storage account credentials from
        /// defined value in the account file xml.
        /// </summary>
        /// <returns></returns>
        public model.IStorageAccount get()
        {
            // refresh account credentials in cache if not defined
            if (account == null)
            {
                refresh();
            }
            return account;
        }
        /// <summary>
        /// Method to refresh cloud storage accounts credentials in cache
        /// </summary>
        public void refresh()
        {
            String path = getPath();
            // A missing file or folder raises an IOException subclass, which leaves the cache
            // unchanged, so get can return null; errors raised while building the account still
            // propagate.
            try
            {
                StreamReader reader = File.OpenText(path);
                String xml = reader.ReadToEnd();
                reader.Close();
                account = new model.StorageAccountS3().fromXml(xml);
            }
            catch (IOException)
            {
               // ignore
            }
        }
    }
}

/*
 * Holds the account fields shared by every storage account type and leaves all bucket and object
 * operations abstract for subclasses. Getters and setters give plain access to the fields. The
 * password can be set from outside but read only by subclasses. toXml and fromXml turn a whole
 * account into XML and back with a new XStream per call. The account providers use fromXml to read
 * accounts from their files.
 */
using System;
using Xstream.Core;

namespace com.garnonex.storage.model
{
    /// <summary>
    /// This is a base class to store information about cloud storage account
    /// credentials to be consumed be two main services, Storage Client and Storage Admin.
    /// </summary>
    public abstract class AbsStorageAccount : IStorageAccount
    {
        /// <summary>
        /// testGrant passes getEmail of the second account as the grantee when the owner account
        /// adds a grant.
        /// </summary>
        protected String email;
        /// <summary>
        /// The tests put the access key id in username and the secret key in password.
        /// </summary>
        protected String username;
        protected String password;
        /// <summary>
        /// createBucket and deleteBucket take no bucket name, so the bucket they act on has to come
        /// from instance state such as this field.
        /// </summary>
        protected String bucketName;
        /// <summary>
        /// Local folders for upload sources and downloads; the tests create them when missing and
        /// append a file name directly, so values are expected to end with a slash.
        /// </summary>
        protected String localSourceDirectory;
        protected String localTargetDirectory;

        /// <summary>
        /// Base method to retrieve all of the cloud storage buckets.
        /// </summary>
        /// <returns></returns>
        abstract public string[] listBuckets();

        /// <summary>
        /// Abstract method to check if a cloud storage bucket exists.
        /// </summary>
        /// <param name="bucketName"></param>
        /// <returns></returns>
        abstract public bool bucketExists(string bucketName);

        /// <summary>
        /// Base method to do the first setup in creation cloud storage bucket.
        /// </summary>
        abstract public void createBucket();

        /// <summary>
        /// Base method to inherit setup in deleting a cloud storage bucket.
        /// </summary>
        /// <param name="force"></param>
        abstract public void deleteBucket(bool force);

        /// <summary>
        /// Base method to setup  permissions associated with a cloud storage bucket.
        /// </summary>
        /// <param name="email"></param>
        /// <param name="permission"></param>
        abstract public void addGrant(string email, enm.StoragePermission permission);

        /// <summary>
        /// Base method to setup permissions associated with a cloud storage object.
        /// </summary>
        /// <param name="objectName"></param>
        /// <param name="email"></param>
        /// <param name="permission"></param>
        abstract public void addObjectGrant(string objectName, string email, enm.StoragePermission permission);

        /// <summary>
        /// Base method to check if a cloud storage object exists.
        /// </summary>
        /// <param name="objectName"></param>
        /// <returns></returns>
        abstract public bool objectExists(string objectName);

        /// <summary>
        /// Base method to download a cloud storage object from a particular cloud storage type.
        /// </summary>
        /// <param name="objectName"></param>
        /// <param name="targetDirectoryPath"></param>
        /// <returns></returns>
        abstract public string downloadObject(string objectName, string targetDirectoryPath);

        /// <summary>
        /// Base method to upload a cloud storage object to a particular cloud storage type.
        /// </summary>
        /// <param name="objectName"></param>
        /// <param name="sourceFilePath"></param>
        /// <returns></returns>
        abstract public string uploadObject(string objectName, string sourceFilePath);

        /// <summary>
        /// Base method to delete a cloud storage object from a particular cloud storage type.
        /// </summary>
        /// <param name="objectName"></param>
        abstract public void deleteObject(string objectName);

        /// <summary>
        /// Base method to do a copy operation of a cloud storage object from its particular storage type.
        /// </summary>
        /// <param name="sourceObjectName"></param>
        /// <param name="targetObjectName"></param>
        abstract public void copyObject(string sourceObjectName, string targetObjectName);

        /// <summary>
        /// The tests call it with a null prefix; how a null prefix is treated is left to each
        /// subclass.
        /// </summary>
        abstract public string[] listObjects(string prefix);

        #region Getter/Setter
        public string getEmail()
        {
            return email;
        }

        public void setEmail(String email)
        {
            this.email = email;
        }

        public string getUsername()
        {
            return username;
        }

        public void setUsername(String username)
        {
            this.username = username;
        }

        /// <summary>
        /// No matching getter exists, so outside code can write the password but never read it back
        /// through this class.
        /// </summary>
        public void setPassword(String password)
        {
            this.password = password;
        }

        public string getBucketName()
        {
            return bucketName;
        }

        public void setBucketName(String bucketName)
        {
            this.bucketName = bucketName;
        }

        public string getLocalSourceDirectory()
        {
            return localSourceDirectory;
        }

        public void setLocalSourceDirectory(String localSourceDirectory)
        {
            this.localSourceDirectory = localSourceDirectory;
        }

        public string getLocalTargetDirectory()
        {
            return localTargetDirectory;
        }

        public void setLocalTargetDirectory(String localTargetDirectory)
        {
            this.localTargetDirectory = localTargetDirectory;
        }
        #endregion

        /// <summary>
        /// The method to build Storage account credentials file xml
        /// using XStream.
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public string toXml(IStorageAccount account)
        {
            // Serializes the argument, not this instance: a.toXml(b) gives the XML of b.
            return new XStream().ToXml(account);
        }

        /// <summary>
        /// The method to retrieve cloud storage account credentials file xml
        /// using XStream.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public IStorageAccount fromXml(string xml)
        {
            // Returns a new account built from the XML and leaves this instance unchanged; the
            // cast throws InvalidCastException when the XML describes an object that does not
            // implement IStorageAccount.
            return (IStorageAccount) new XStream().FromXml(xml);
        }
    }
}

/*
 * Contract for a storage account: field accessors, XML conversion, and bucket and object
 * operations. AbsStorageAccount implements the accessors and the XML methods, and subclasses
 * supply the operations. The account providers build accounts of this type from their XML files.
 */
using System;

namespace com.garnonex.storage.model
{
    /// <summary>
    /// This is a interface to store cloud storage account credentials to be
    /// consumed be two main services, Storage Client and Storage Admin.
    /// </summary>
    public interface IStorageAccount
    {
        String getEmail();
        void setEmail(String email);
        String getUsername();
        void setUsername(String username);
        /// <summary>
        /// Write-only, since no getPassword is declared.
        /// </summary>
        void setPassword(String password);
        void setBucketName(String bucketName);
        String getBucketName();
        void setLocalSourceDirectory(String localSourceDirectory);
        String getLocalSourceDirectory();
        void setLocalTargetDirectory(String localTargetDirectory);
        String getLocalTargetDirectory();
        /// <summary>
        /// Takes the account to serialize as an argument, so the receiver only supplies the method.
        /// </summary>
        String toXml(IStorageAccount account);
        /// <summary>
        /// Returns a new account rather than filling the receiver, so callers must keep the
        /// returned value.
        /// </summary>
        IStorageAccount fromXml(String xml);

        String[] listBuckets();
        bool bucketExists(String bucketName);
        void createBucket();
        void deleteBucket(bool force);
        void addGrant(String email, enm.StoragePermission permission);
        void addObjectGrant(String objectName, String email, enm.StoragePermission permission);
        bool objectExists(String objectName);
        String downloadObject(String objectName, String targetDirectoryPath);
        String uploadObject(String objectName, String sourceFilePath);
        void deleteObject(String objectName);
        void copyObject(String sourceObjectName, String targetObjectName);
        String[] listObjects(String prefix);
    }
}

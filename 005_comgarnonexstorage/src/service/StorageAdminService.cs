using System;

namespace com.garnonex.storage.service
{
    /// <summary>
    /// This is an interface to provide all available methods to an admin type of user
    /// to perform administrative task specific to a cloud storage type.
    /// </summary>
    public interface StorageAdminService : StorageGenericService
    {

        /// <summary>
        /// The method to do setup in creating a cloud storage bucket.
        /// </summary>
        /// <param name="storageBucket"></param>
        void createStorageBucket(String storageBucket);

        /// <summary>
        /// The method to do setup in deleting a cloud storage bucket.
        /// </summary>
        /// <param name="storageBucket"></param>
        void deleteStorageBucket(String storageBucket);

        /// <summary>
        /// The method to permanently remove all the objects inside a cloud storage bucket and the
        /// cloud storage bucket itself.
        /// </summary>
        /// <param name="storageBucket"></param>
        void forceDeleteStorageBucket(String storageBucket);

        /// <summary>
        /// The method to assign permissions to a cloud storage bucket.
        /// </summary>
        /// <param name="storageBucket"></param>
        /// <param name="email"></param>
        /// <param name="storagePermission"></param>
        void addGrant(String storageBucket, String email, model.enm.StoragePermission storagePermission);

        /// <summary>
        /// The method to remove a cloud storage object from a cloud storage bucket.
        /// </summary>
        /// <param name="storageBucket"></param>
        /// <param name="storageObject"></param>
        void deleteStorageObject(String storageBucket, String storageObject);

        /// <summary>
        /// The method to copy  a cloud storage object to another cloud storage bucket.
        /// </summary>
        /// <param name="storageBucket"></param>
        /// <param name="sourceStorageObject"></param>
        /// <param name="targetStorageObject"></param>
        void copyStorageObject(String storageBucket, String sourceStorageObject, String targetStorageObject);

        /// <summary>
        /// The method to retrieve all cloud storage buckets with a cloud storage 
        /// type provider.
        /// </summary>
        /// <returns></returns>
        String[] listStorageBuckets();

        /// <summary>
        /// The method to retrieve all the cloud storage objects inside a cloud storage bucket.
        /// </summary>
        /// <param name="storageBucket"></param>
        /// <returns></returns>
        String[] listStorageObjects(String storageBucket);

        /// <summary>
        /// The method to retrieve all the cloud storage objects inside a cloud storage bucket by a pre-defined prefix.
        /// </summary>
        /// <param name="storageBucket"></param>
        /// <param name="prefix"></param>
        /// <returns></returns>
        String[] listStorageObjectsByPrefix(String storageBucket, String prefix);
    }
}

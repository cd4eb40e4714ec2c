using System;

namespace com.garnonex.storage.service
{
    /// <summary>
    /// This is an interface to provide all available methods to a client type of user.
    /// </summary>
    public interface StorageClientService : StorageGenericService
    {

        /// <summary>
        /// This method is to delete Asset that created N number of days ago.
        /// </summary>
        /// <param name="days"></param>
        void deleteObjectsOlderThanDays(int days);

        /// <summary>
        /// This method is to check if an Asset exists in the cloud storage.
        /// </summary>
        /// <param name="assetId"></param>
        /// <param name="fileExt"></param>
        /// <returns></returns>
        Boolean assetExists(String assetId, String fileExt);

        /// <summary>
        /// This is to check if Asset task exist.
        /// </summary>
        /// <param name="assetTaskId"></param>
        /// <returns></returns>
        Boolean assetTaskVersionExists(String assetTaskId);
 
        /// <summary>
        /// This is to download all revisions of an Asset task.
        /// </summary>
        /// <param name="assetTaskId"></param>
        /// <param name="targetDirectoryPath"></param>
        /// <returns></returns>
        String[] downloadAllAssetTaskVersions(String assetTaskId, String targetDirectoryPath);

        /// <summary>
        /// This is to download all revisions of an updated Asset task.
        /// </summary>
        /// <param name="assetTaskId"></param>
        /// <param name="targetDirectoryPath"></param>
        /// <returns></returns>
        String[] downloadAllUpdatedAssetTaskVersions(String assetTaskId, String targetDirectoryPath);

        /// <summary>
        /// This is to download an Asset which has the highest version.
        /// </summary>
        /// <param name="assetId"></param>
        /// <param name="fileExt"></param>
        /// <param name="targetDirectoryPath"></param>
        /// <returns></returns>
        String downloadAsset(String assetId, String fileExt, String targetDirectoryPath);

        /// <summary>
        /// This is to download an Asset which has the highest version.
        /// </summary>
        /// <param name="assetId"></param>
        /// <param name="fileExt"></param>
        /// <returns></returns>
        byte[] downloadAsset_Bytes(String assetId, String fileExt);

        /// <summary>
        /// This is to download the Updated Asset from server.
        /// </summary>
        /// <param name="assetId"></param>
        /// <param name="fileExt"></param>
        /// <param name="targetDirectoryPath"></param>
        /// <returns></returns>
        String downloadUpdateTMAsset(String assetId, String fileExt, String targetDirectoryPath);

        /// <summary>
        /// This is to download the Updated Asset from server.
        /// </summary>
        /// <param name="assetId"></param>
        /// <param name="fileExt"></param>
        /// <returns></returns>
        byte[] downloadUpdateTMAsset_Bytes(String assetId, String fileExt);

        /// <summary>
        /// To download multiple Assets from server.
        /// </summary>
        /// <param name="storageObjects"></param>
        /// <param name="targetDirectoryPath"></param>
        /// <returns></returns>
        String[] downloadBatch(String[] storageObjects, String targetDirectoryPath);

        /// <summary>
        /// To download a specified Asset task version from server.
        /// </summary>
        /// <param name="assetTaskId"></param>
        /// <param name="targetDirectoryPath"></param>
        /// <returns></returns>
        String downloadLatestAssetTaskVersion(String assetTaskId, String targetDirectoryPath);

        /// <summary>
        /// To download a specified Asset task version from server.
        /// </summary>
        /// <param name="assetTaskId"></param>
        /// <returns></returns>
        byte[] downloadLatestAssetTaskVersion_Bytes(String assetTaskId);

        /// <summary>
        /// To download a specified updated Asset task version from server.
        /// </summary>
        /// <param name="assetTaskId"></param>
        /// <param name="targetDirectoryPath"></param>
        /// <returns></returns>
        String downloadLatestUpdatedAssetTaskVersion(String assetTaskId, String targetDirectoryPath);

        /// <summary>
        /// To download a specified updated Asset task version from server.
        /// </summary>
        /// <param name="assetTaskId"></param>
        /// <returns></returns>
        byte[] downloadLatestUpdatedAssetTaskVersion_Bytes(String assetTaskId);

        /// <summary>
        /// This is to download a MBV and UPSC-Exchange from server.
        /// If supportAssetId is not null and is an MBV, this is for MBV,
        /// If supportAssetId is not null and not an MBV, this is for UPSC-Exchange.
        /// </summary>
        /// <param name="supportAssetId"></param>
        /// <param name="fileExt"></param>
        /// <param name="targetDirectoryPath"></param>
        /// <returns></returns>
        String downloadSupportAsset(String supportAssetId, String fileExt, String targetDirectoryPath);

        /// <summary>
        /// This is to download a MBV and UPSC-Exchange from server.
        /// If supportAssetId is not null and is an MBV, this is for MBV,
        /// If supportAssetId is not null and not an MBV, this is for UPSC-Exchange.
        /// </summary>
        /// <param name="supportAssetId"></param>
        /// <param name="fileExt"></param>
        /// <returns></returns>
        byte[] downloadSupportAsset_Bytes(String supportAssetId, String fileExt);

        /// <summary>
        /// This is to check if there is a document inside a certain storage bucket.
        /// </summary>
        /// <param name="objectName"></param>
        /// <returns></returns>
        Boolean objectExists(String objectName);

        /// <summary>
        /// This is to download an object.
        /// </summary>
        /// <param name="objectName"></param>
        /// <param name="targetDirectoryPath"></param>
        /// <returns></returns>
        String downloadObject(String objectName, String targetDirectoryPath);

        /// <summary>
        /// This is to download an object.
        /// </summary>
        /// <param name="objectName"></param>
        /// <returns></returns>
        byte[] downloadObjectBytes(String objectName);

        /// <summary>
        /// This is to upload an object to the cloud storage.
        /// </summary>
        /// <param name="objectName"></param>
        /// <param name="sourceFilePath"></param>
        /// <returns></returns>
        String uploadObject(String objectName, String sourceFilePath);

        /// <summary>
        /// This is to upload an object to the cloud storage.
        /// </summary>
        /// <param name="objectName"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        String uploadObject(String objectName, byte[] data);
        /// <summary>
        /// This is to delete an object.
        /// </summary>
        /// <param name="objectName"></param>
        void deleteObject(String objectName);

        /// <summary>
        /// This is to list all the object inside a cloud storage bucket.
        /// </summary>
        /// <returns></returns>
        String[] listStorageObjects();

        /// <summary>
        /// This is to list all the object inside a cloud storage  bucket by a predetermined prefix.
        /// </summary>
        /// <param name="prefix"></param>
        /// <returns></returns>
        String[] listStorageObjectsByPrefix(String prefix);

        /// <summary>
        /// The method is to delete an Asset from Asset Library.
        /// </summary>
        /// <param name="assetId"></param>
        /// <param name="fileExt"></param>
        void deleteAsset(String assetId, String fileExt);

        /// <summary>
        /// The method is to delete Updated Asset from server.
        /// </summary>
        /// <param name="assetId"></param>
        /// <param name="fileExt"></param>
        void deleteUpdateTMAsset(String assetId, String fileExt);

        /// <summary>
        /// The method is to delete Asset Task from server.
        /// </summary>
        /// <param name="assetTaskId"></param>
        void deleteAssetTaskVersions(String assetTaskId);

        /// <summary>
        /// The method is to delete Updated Task Asset from server.
        /// </summary>
        /// <param name="assetTaskId"></param>
        void deleteUpdatedAssetTaskVersions(String assetTaskId);

        /// <summary>
        /// The method is to delete a support Asset from server.
        /// </summary>
        /// <param name="supportAssetId"></param>
        /// <param name="fileExt"></param>
        void deleteSupportAsset(String supportAssetId, String fileExt);

        /// <summary>
        /// The method to default local source generated file directory.
        /// The current source is generated in Asset File Generator C# library.
        /// </summary>
        /// <param name="defaultLocalSourceDirectory"></param>
        void setDefaultLocalSourceDirectory(String defaultLocalSourceDirectory);

        /// <summary>
        /// The method to default local target directory for downloaded Asset.
        /// </summary>
        /// <param name="defaultLocalTargetDirectory"></param>
        void setDefaultLocalTargetDirectory(String defaultLocalTargetDirectory);

        /// <summary>
        /// The method to define specific cloud storage bucket.
        /// </summary>
        /// <param name="storageBucket"></param>
        void setStorageBucket(String storageBucket);

        /// <summary>
        /// This is to check if there is a MBV file and UPSC-Exchange inside a storage bucket.
        /// </summary>
        /// <param name="supportAssetId"></param>
        /// <param name="fileExt"></param>
        /// <returns></returns>
        Boolean supportAssetExists(String supportAssetId, String fileExt);

        /// <summary>
        /// This is to upload an Asset to the current cloud storage bucket.
        /// </summary>
        /// <param name="assetId"></param>
        /// <param name="fileExt"></param>
        /// <param name="sourceFilePath"></param>
        /// <returns></returns>
        String uploadAsset(String assetId, String fileExt, String sourceFilePath);

        /// <summary>
        /// This is to upload an Asset to the current cloud storage bucket.
        /// </summary>
        /// <param name="assetId"></param>
        /// <param name="fileExt"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        String uploadAsset(String assetId, String fileExt, byte[] data);

        /// <summary>
        /// This is to upload an updated Asset to the current cloud storage bucket.
        /// </summary>
        /// <param name="assetId"></param>
        /// <param name="fileExt"></param>
        /// <param name="sourceFilePath"></param>
        /// <returns></returns>
        String uploadUpdateTMAsset(String assetId, String fileExt, String sourceFilePath);

        /// <summary>
        /// This is to upload an updated Asset to the current cloud storage bucket.
        /// </summary>
        /// <param name="assetId"></param>
        /// <param name="fileExt"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        String uploadUpdateTMAsset(String assetId, String fileExt, byte[] data);

        /// <summary>
        /// This is to upload an Asset task version to the current the cloud storage bucket.
        /// </summary>
        /// <param name="assetTaskId"></param>
        /// <param name="fileExt"></param>
        /// <param name="sourceFilePath"></param>
        /// <returns></returns>
        String uploadAssetTaskVersion(String assetTaskId, String fileExt, String sourceFilePath);

        /// <summary>
        /// This is to upload an Asset task version to the current the cloud storage bucket.
        /// </summary>
        /// <param name="assetTaskId"></param>
        /// <param name="fileExt"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        String uploadAssetTaskVersion(String assetTaskId, String fileExt, byte[] data);

        /// <summary>
        /// This is to upload an updated Asset task version to the current the cloud storage bucket.
        /// </summary>
        /// <param name="assetTaskId"></param>
        /// <param name="fileExt"></param>
        /// <param name="sourceFilePath"></param>
        /// <returns></returns>
        String uploadUpdatedAssetTaskVersion(String assetTaskId, String fileExt, String sourceFilePath);

        /// <summary>
        /// This is to upload an updated Asset task version to the current the cloud storage bucket.
        /// </summary>
        /// <param name="assetTaskId"></param>
        /// <param name="fileExt"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        String uploadUpdatedAssetTaskVersion(String assetTaskId, String fileExt, byte[] data);

        /// <summary>
        /// The method to upload multiple asset to a cloud storage bucket.
        /// </summary>
        /// <param name="storageObjects"></param>
        /// <param name="sourceFilePaths"></param>
        /// <returns></returns>
        String[] uploadBatch(String[] storageObjects, String[] sourceFilePaths);

        /// <summary>
        /// This is to upload a MBV and a UPSC-Exchange to the cloud storage bucket.
        /// If supportAssetId is not null and is an MBV, this is for MBV,
        /// If supportAssetId is not null and not an MBV, this is for UPSC-Exchange.
        /// </summary>
        /// <param name="supportAssetId"></param>
        /// <param name="fileExt"></param>
        /// <param name="sourceFilePath"></param>
        /// <returns></returns>
        String uploadSupportAsset(String supportAssetId, String fileExt, String sourceFilePath);

        /// <summary>
        /// This is to upload a MBV and a UPSC-Exchange to the cloud storage bucket.
        /// If supportAssetId is not null and is an MBV, this is for MBV,
        /// If supportAssetId is not null and not an MBV, this is for UPSC-Exchange.
        /// </summary>
        /// <param name="supportAssetId"></param>
        /// <param name="fileExt"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        String uploadSupportAsset(String supportAssetId, String fileExt, byte[] data);
    }
}

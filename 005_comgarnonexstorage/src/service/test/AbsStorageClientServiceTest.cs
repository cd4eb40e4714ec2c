/*
 * Declares the test contract for the client storage service: SetUp and TearDown, plus a success
 * test and a failure test each for single and batch upload, single and batch download, existence
 * checks, and both listings. A concrete subclass implements each one.
 */
namespace com.garnonex.storage.service.test
{
    public abstract class AbsStorageClientServiceTest
    {
        public abstract void SetUp();
        public abstract void TearDown();

        public abstract void testSuccessUploadAsset();
        public abstract void testFailUploadAsset();
        public abstract void testSuccessBatchUpload();
        public abstract void testFailBatchUpload();
        public abstract void testSuccessDownloadAsset();
        public abstract void testFailDownloadAsset();
        public abstract void testSuccessDownloadBatch();
        public abstract void testFailDownloadBatch();
        public abstract void testSuccessAssetExists();
        public abstract void testFailStorageObjectExists();
        public abstract void testSuccessListStorageObjects();
        public abstract void testFailListStorageObjects();
        public abstract void testSuccessListStorageObjectsByPrefix();
        public abstract void testFailListStorageObjectsByPrefix();
    }
}

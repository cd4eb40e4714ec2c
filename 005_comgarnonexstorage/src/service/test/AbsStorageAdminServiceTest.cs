/*
 * Declares the test contract for the admin storage service: a SetUp and TearDown pair, plus one
 * success test and one failure test each for bucket create, delete and force delete, grants,
 * object delete, and both listings. A concrete test class must implement them.
 */
namespace com.garnonex.storage.service.test
{
    public abstract class AbsStorageAdminServiceTest
    {
        public abstract void SetUp();
        public abstract void TearDown();
        public abstract void testSuccessCreateStorageBucket();
        public abstract void testFailedCreateStorageBucket();
        public abstract void testSuccessDeleteStorageBucket();
        public abstract void testFailedDeleteStorageBucket();
        public abstract void testSuccessForceDeleteStorageBucket();
        public abstract void testFailForceDeleteStorageBucket();
        public abstract void testSuccessAddGrant();
        public abstract void testFailAddGrant();
        public abstract void testSuccessDeleteStorageObject();
        public abstract void testFailDeleteStorageObject();
        public abstract void testSuccessListStorageBuckets();
        public abstract void testFailListStorageBuckets();
        public abstract void testSuccessListStorageObjects();
        public abstract void testFailListStorageObjects();
    }
}

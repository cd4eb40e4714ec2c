/*
 * Drives two StorageAccountS3 instances through bucket, object and grant scenarios. The owner
 * account creates and deletes the bucket. The second account receives a grant and then uploads,
 * checks, lists and downloads objects in the owner's bucket. SetUp gives both accounts the same
 * bucket name and local folders, so files written for one account are read back through the other.
 * Against StorageAccountS3 as defined here, every bucket and object call throws
 * NotSupportedException, so the setters in SetUp are the only calls that complete.
 */
using System;
using System.IO;
using NUnit.Framework;
using com.garnonex.storage.model.enm;
using com.garnonex.storage.service.util;

namespace com.garnonex.storage.model.test
{
    [TestFixture]
    [Ignore("StorageAccountS3 refuses every call: not supported any more")]
    public class StorageAccountS3Test
    {
        private IStorageAccount account;
        private IStorageAccount accountGranted;

        [SetUp]
        public void SetUp()
        {
            Console.WriteLine("**** SETUP THE ACCOUNTS ****");
            // A new pair is built before each test, so local field changes made by one test do not
            // carry into the next.
            account = new StorageAccountS3();
            account.setEmail("platform@company.example");
            account.setUsername("ADMIN_ACCESS_KEY_ID");
            account.setPassword("ADMIN_SECRET_ACCESS_KEY");
            account.setBucketName("dalrinor-platform-test");
            account.setLocalSourceDirectory("./TEMP/source/");
            account.setLocalTargetDirectory("./TEMP/target/");
            accountGranted = new StorageAccountS3();
            accountGranted.setEmail("producer-cms1@company.example");
            accountGranted.setUsername("YOUR_ACCESS_KEY_ID");
            accountGranted.setPassword("YOUR_SECRET_ACCESS_KEY");
            accountGranted.setBucketName("dalrinor-platform-test");
            accountGranted.setLocalSourceDirectory("./TEMP/source/");
            accountGranted.setLocalTargetDirectory("./TEMP/target/");
        }

        [TearDown]
        public void TearDown()
        {
        }

        [Test]
        public void testBuckets()
        {
            account.createBucket();
            Assert.True(true);
            String[] allBuckets = account.listBuckets();
            // The listing result is not checked; only the absence of an exception matters here.
            if (allBuckets.Length != 0)
            {
                // pass
            }
            account.deleteBucket(true);
            Assert.True(true);
        }

        [Test]
        public void testObjects()
        {
            account.createBucket();
            Assert.True(true);
            //setup files
            if (!Directory.Exists(account.getLocalSourceDirectory()))
            {
                Directory.CreateDirectory(account.getLocalSourceDirectory());
            }
            if (!Directory.Exists(account.getLocalTargetDirectory()))
            {
                Directory.CreateDirectory(account.getLocalTargetDirectory());
            }
            // The file name is appended straight onto the folder value, which relies on the
            // trailing slash set in SetUp.
            Utils.WriteStringToFile(account.getLocalSourceDirectory() + "uploadTest.txt", "This is a test.");
            // upload
            Assert.NotNull(account.uploadObject("test.txt", account.getLocalSourceDirectory() + "uploadTest.txt"));
            // test
            Assert.True(account.objectExists("test.txt"));
            // Called with a null prefix; as in testBuckets, the returned array is not checked.
            String[] allObjects = account.listObjects(null);
            if (allObjects.Length != 0)
            {
                // pass
            }
            // download object
            String downloadTest = account.downloadObject("test.txt", account.getLocalTargetDirectory());
            // The returned string is treated as the local file path: it is read back, compared and
            // then deleted.
            Assert.NotNull(downloadTest);
            // CompareTo yields 0 when the downloaded text matches what was written.
            Assert.True(Utils.ReadStringFromFile(downloadTest).CompareTo("This is a test.") == 0);
            // tear down
            System.IO.File.Delete(downloadTest);
            account.deleteBucket(true);
            Assert.True(true);
        }

        [Test]
        public void testGrant()
        {
            account.createBucket();
            Assert.True(true);
            // The grantee is named by the second account's email; the checks that follow act
            // through that account.
            account.addGrant(accountGranted.getEmail(), StoragePermission.FULL_CONTROL);
            Assert.True(true);
            // to test: set bucket permission
            Assert.True(accountGranted.bucketExists(account.getBucketName()));
            //setup files
            if (!Directory.Exists(account.getLocalSourceDirectory()))
            {
                Directory.CreateDirectory(account.getLocalSourceDirectory());
            }
            if (!Directory.Exists(account.getLocalTargetDirectory()))
            {
                Directory.CreateDirectory(account.getLocalTargetDirectory());
            }
            // Reuses the shared source folder but writes different text, so this result cannot be
            // mistaken for the file from testObjects.
            Utils.WriteStringToFile(account.getLocalSourceDirectory() + "uploadTest.txt", "This is the second test.");
            // upload
            Assert.NotNull(accountGranted.uploadObject("test2.txt", account.getLocalSourceDirectory() + "uploadTest.txt"));
            // test
            Assert.True(accountGranted.objectExists("test2.txt"));
            String[] allObjects = accountGranted.listObjects(null);
            if (allObjects.Length != 0)
            {
                // pass
            }
            // download object
            String downloadTest = accountGranted.downloadObject("test2.txt", accountGranted.getLocalTargetDirectory());
            Assert.NotNull(downloadTest);
            Assert.True(Utils.ReadStringFromFile(downloadTest).CompareTo("This is the second test.") == 0);
            // tear down
            System.IO.File.Delete(downloadTest);
            // Cleanup goes through the owner account, which created the bucket.
            account.deleteBucket(true);
            Assert.True(true);
        }
    }
}

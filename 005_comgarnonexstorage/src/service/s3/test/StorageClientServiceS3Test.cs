/*
 * Exercises asset upload, download, existence checks and listing through one S3 client service
 * bound to a single bucket. That bucket is the third one the admin fixture makes. SetUp builds a
 * new service and writes two small local text files, and TearDown deletes them. Both swallow file
 * errors, so a missing file does not stop the run. The download, existence and listing cases rely
 * on objects put there by the upload tests earlier in the run.
 */
using System;
using System.IO;
using com.garnonex.storage.service.test;
using com.garnonex.storage.service.util;
using NUnit.Framework;

namespace com.garnonex.storage.service.s3.test
{
    [TestFixture]
    public class StorageClientServiceS3Test : AbsStorageClientServiceTest
    {
        protected StorageClientService storageClientService;
        /// <summary>
        /// Same name as the admin fixture's third test bucket; the fail-listing tests change the
        /// bucket and then set it back to this value.
        /// </summary>
        protected String testStorageBucket = "S3-bucket-producer-cms3";

        [SetUp]
        public override void SetUp()
        {
            storageClientService = new StorageClientServiceS3();
            storageClientService.setPublicKey("YOUR_ACCESS_KEY_ID");
            storageClientService.setPrivateKey("YOUR_SECRET_ACCESS_KEY");
            storageClientService.setStorageBucket(testStorageBucket);

            try
            {
                // These files are the upload sources; the fail cases point at the same paths with
                // _noexists appended, a file this fixture never writes.
                Utils.WriteStringToFile("./TestUpload1.txt", "Hello Test1");
                Utils.WriteStringToFile("./TestUpload2.txt", "Hello Test2");
            }
            catch (Exception)
            {
            }
        }

        [TearDown]
        public override void TearDown()
        {
            try
            {
                // Runs after every test, so each test gets freshly written upload files from
                // SetUp.
                File.Delete("./TestUpload1.txt");
                File.Delete("./TestUpload2.txt");
            }
            catch (Exception)
            {   
            }
        }
 
        [Test]
        public override void testSuccessUploadAsset()
        {
            try
            {
                // Uploads the first local file under this asset id and extension; the download and
                // exists tests later look up the same pair.
                storageClientService.uploadAsset("F306C37F-FA3F-4495-89F4-5E82594E49E1", "txt", "./TestUpload1.txt");
                Assert.True(true);
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        [Test]
        public override void testFailUploadAsset()
        {
            try
            {
                storageClientService.uploadAsset("F306C37F-FA3F-4495-89F4-5E82594E49E1", "txt", "./TestUpload1.txt_noexists");
            }
            catch (Exception)
            {
                Assert.True(true);
                return;
            }
            Assert.Fail("");
        }

        [Test]
        public override void testSuccessBatchUpload()
        {
            try
            {
                // Object names and source paths are built as parallel arrays, so index 0 of each
                // belongs together and index 1 of each belongs together.
                String[] storageObjects = new String[2];
                storageObjects[0] = "F306C37F-FA3F-4495-89F4-5E82594E49E1.txt";
                storageObjects[1] = "F306C37F-4F80-416A-A48B-50F7DD25BDAB.txt";
                String[] sourceFilePaths = new String[2];
                sourceFilePaths[0] = "./TestUpload1.txt";
                sourceFilePaths[1] = "./TestUpload2.txt";
                storageClientService.uploadBatch(storageObjects, sourceFilePaths);
                Assert.True(true);
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        [Test]
        public override void testFailBatchUpload()
        {
            try
            {
                String[] storageObjects = new String[2];
                storageObjects[0] = "F306C37F-FA3F-4495-89F4-5E82594E49E1.txt";
                storageObjects[1] = "F306C37F-4F80-416A-A48B-50F7DD25BDAB.txt";
                String[] sourceFilePaths = new String[2];
                sourceFilePaths[0] = "./TestUpload1.txt";
                // Only the second source path is missing, so the batch is expected to throw even
                // though the first file exists.
                sourceFilePaths[1] = "./TestUpload2.txt_noexists";
                storageClientService.uploadBatch(storageObjects, sourceFilePaths);
            }
            catch (Exception)
            {
                Assert.True(true);
                return;
            }
            Assert.Fail("");
        }
        
        [Test]
        public override void testSuccessDownloadAsset()
        {
            try
            {
                // pick a file in the bucket that exists
                storageClientService.downloadAsset("F306C37F-FA3F-4495-89F4-5E82594E49E1", "txt","./tmp/");
                Assert.True(true);
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        [Test]
        public override void testFailDownloadAsset()
        {
            try
            {
                // An id these tests never upload, so nothing should be found under it.
                storageClientService.downloadAsset("invalidid", "txt", "./tmp/");
            }
            catch (Exception)
            {
                Assert.True(true);
                return;
            }
            Assert.Fail("");
        }

        [Test]
        public override void testSuccessDownloadBatch()
        {
             try
             {
                 String[] storageObjects = new String[2];
                 storageObjects[0] = "F306C37F-FA3F-4495-89F4-5E82594E49E1.txt";
                 storageObjects[1] = "F306C37F-4F80-416A-A48B-50F7DD25BDAB.txt";
                 storageClientService.downloadBatch(storageObjects, "./tmp/");
                 Assert.True(true);
             }
             catch (Exception e)
             {
                 Assert.Fail(e.Message);
             }
        }

        [Test]
        public override void testFailDownloadBatch()
        {
             try
             {
                 String[] storageObjects = new String[2];
                 // Neither name was ever uploaded, so the batch download is expected to throw.
                 storageObjects[0] = "TestUpload1.txt_noexists";
                 storageObjects[1] = "TestUpload2.txt_noexists";
                 storageClientService.downloadBatch(storageObjects, "./tmp/");
             }
             catch (Exception)
             {
                 Assert.True(true);
                 return;
             }
             Assert.Fail("");
        }

        [Test]
        public override void testSuccessAssetExists()
        {
            try
            {
                // pick a file in the bucket that exists
                Assert.True(storageClientService.assetExists("F306C37F-FA3F-4495-89F4-5E82594E49E1", "txt"));
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        /// <summary>
        /// Has no body, so it passes without any service call.
        /// </summary>
        [Test]
        public override void testFailStorageObjectExists()
        {
        }

        [Test]
        public override void testSuccessListStorageObjects()
        {
            // Expects at least one object, which holds once the upload tests have run against this
            // bucket.
            try
            {
                // list all the files inside the bucket
                Assert.True(storageClientService.listStorageObjects().Length != 0);
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        [Test]
        [Ignore("moto_server does not check access keys, so the wrong key is accepted")]
        public override void testFailListStorageObjects()
        {
            //The private key is wrong so there is no access to the user's account and files.
            storageClientService.setPrivateKey("coQ9c+umore");
            // or specify an invalid directory path.
            storageClientService.setStorageBucket("./noexists");
            // Both the private key and the bucket are changed above; either change alone is meant
            // to make the listing throw.
            bool threw = false;
            try
            {
                storageClientService.listStorageObjects();
            }
            catch (Exception)
            {
                threw = true;
                Assert.True(true);
            }
            // Restores only the bucket; the changed key stays until SetUp builds a new service for
            // the next test.
            storageClientService.setStorageBucket(testStorageBucket);
            if (!threw)
                Assert.Fail("");
        }

        [Test]
        public override void testSuccessListStorageObjectsByPrefix()
        {
            try
            {
                storageClientService.setStorageBucket(testStorageBucket);
                // Both batch-upload object names begin with this prefix, so at least one match is
                // expected.
                Assert.True(storageClientService.listStorageObjectsByPrefix("F306C37F").Length != 0);
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        [Test]
        [Ignore("moto_server does not check access keys, so the wrong key is accepted")]
        public override void testFailListStorageObjectsByPrefix()
        {
            //The private key is wrong so there is no access to the user's account and files.
            storageClientService.setPrivateKey("coQ9c+umore");
            // or specify an invalid directory path.
            storageClientService.setStorageBucket("./noexists");
            bool threw = false;
            try
            {
                storageClientService.listStorageObjectsByPrefix("F306C37F");
            }
            catch (Exception)
            {
                threw = true;
                Assert.True(true);
            }
            storageClientService.setStorageBucket(testStorageBucket);
            if (!threw)
                Assert.Fail("");
        }
    }
}

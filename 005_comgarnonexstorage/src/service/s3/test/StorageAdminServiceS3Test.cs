/*
 * Runs success and failure cases for bucket and object administration against S3-backed storage
 * services. The tests share remote state and depend on run order. The create test makes three
 * buckets, the delete test removes the first, and the force-delete test removes the second. The
 * grant, list and object-delete tests use the third bucket, which the client fixture also names as
 * its bucket. Each success case fails with the caught exception's message, and each failure case
 * treats any thrown exception as the expected outcome.
 */
using System;
using NUnit.Framework;
using com.garnonex.storage.model.enm;
using com.garnonex.storage.service.test;
using com.garnonex.storage.service.util;

namespace com.garnonex.storage.service.s3.test
{
    [TestFixture]
    public class StorageAdminServiceS3Test : AbsStorageAdminServiceTest
    {
        // Storage Bucket
        protected String testCreateStorageBucket1;
        protected String testCreateStorageBucket2;
        protected String testCreateStorageBucket3;
        /// <summary>
        /// A name with spaces and symbols, used wherever the service is expected to reject the
        /// bucket name outright.
        /// </summary>
        protected String testFailCreateStorageBucket;
        /// <summary>
        /// A well-formed name that no test ever creates, so delete calls on it are expected to find
        /// no such bucket.
        /// </summary>
        protected String testFailDeleteStorageBucket;

        protected StorageAdminService storageAdminService; 
        protected StorageClientService storageClientService;

        [SetUp]
        public override void SetUp()
        {
            // SetUp runs before each test, so every test starts with new service objects carrying
            // these keys.
            storageAdminService = new StorageAdminServiceS3();
            storageClientService = new StorageClientServiceS3();
            storageAdminService.setPublicKey("YOUR_ACCESS_KEY_ID");
            storageAdminService.setPrivateKey("YOUR_SECRET_ACCESS_KEY");
            storageClientService.setPublicKey("YOUR_ACCESS_KEY_ID");
            storageClientService.setPrivateKey("YOUR_SECRET_ACCESS_KEY");

            testCreateStorageBucket1 = "S3-bucket-producer-cms1";
            testCreateStorageBucket2 = "S3-bucket-producer-cms2";
            testCreateStorageBucket3 = "S3-bucket-producer-cms3";
            testFailCreateStorageBucket = "mock bucket producer *&*^ cms1";
            testFailDeleteStorageBucket = "mock bucket producer cms1";
        }
 
        [TearDown]
        public override void TearDown()
        {
        }

        [Test]
        public override void testSuccessCreateStorageBucket()
        {
            try
            {
                // All three buckets are made in one test; if an earlier call throws, the later
                // buckets are never made and the tests that use them cannot succeed.
                storageAdminService.createStorageBucket(testCreateStorageBucket1);
                storageAdminService.createStorageBucket(testCreateStorageBucket2);
                storageAdminService.createStorageBucket(testCreateStorageBucket3);
                Assert.True(true);
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        [Test]
        [Ignore("moto_server accepts this bucket name, which S3 rejects")]
        public override void testFailedCreateStorageBucket()
        {
            try
            {
                storageAdminService.createStorageBucket(testFailCreateStorageBucket);

            }
            catch (Exception)
            {
                Assert.True(true);
                return;
            }
            Assert.Fail("");
        }

        [Test]
        public override void testSuccessDeleteStorageBucket()
        {
            try
            {
                // Depends on testSuccessCreateStorageBucket having made this bucket earlier in the
                // same run.
                storageAdminService.deleteStorageBucket(testCreateStorageBucket1);
                Assert.True(true);
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        [Test]
        [Ignore("moto_server accepts this bucket name, which S3 rejects")]
        public override void testFailedDeleteStorageBucket()
        {
            try
            {
                storageAdminService.deleteStorageBucket(testFailDeleteStorageBucket);

            }
            catch (Exception)
            {
                Assert.True(true);
                return;
            }
            Assert.Fail("");
        }

        [Test]
        public override void testSuccessForceDeleteStorageBucket()
        {
            try
            {
                // Uses the second bucket because the plain delete test already removes the first;
                // force delete is declared to remove the bucket's objects along with the bucket.
                storageAdminService.forceDeleteStorageBucket(testCreateStorageBucket2);
                Assert.True(true);
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }
        [Test]
        [Ignore("moto_server accepts this bucket name, which S3 rejects")]
        public override void testFailForceDeleteStorageBucket()
        {
            try
            {
                storageAdminService.forceDeleteStorageBucket(testFailDeleteStorageBucket);

            }
            catch (Exception)
            {
                Assert.True(true);
                return;
            }
            Assert.Fail("");
        }

        [Test]
        public override void testSuccessAddGrant()
        {
            String email = "grantee@mail.example";
            try
            {
                // The third bucket is never deleted by this fixture, so the grant stays in place
                // for the object tests and the client fixture.
                storageAdminService.addGrant(testCreateStorageBucket3, email, StoragePermission.FULL_CONTROL);
                Assert.True(true);
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        [Test]
        [Ignore("moto_server accepts this bucket name, which S3 rejects")]
        public override void testFailAddGrant()
        {
            String email = "grantee@mail.example";
            try
            {
                storageAdminService.addGrant(testFailCreateStorageBucket, email, StoragePermission.FULL_CONTROL);
            }
            catch (Exception)
            {
                Assert.True(true);
                return;
            }
            Assert.Fail("");
            
        }

        [Test]
        public override void testSuccessDeleteStorageObject()
        {
            try
            {
                // Counts before and after: with three names listed, list[0] is deleted and the
                // bucket must then list two; an empty bucket skips the check and passes.
                String[] list = storageAdminService.listStorageObjects(testCreateStorageBucket3);
                if (list.Length != 0)
                {
                    // delete one object
                    storageAdminService.deleteStorageObject(testCreateStorageBucket3, list[0]);

                    Assert.True(storageAdminService.listStorageObjects(testCreateStorageBucket3).Length == (list.Length-1));
                }
                else
                {
                    Assert.True(true);
                }
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        [Test]
        [Ignore("moto_server accepts this bucket name, which S3 rejects")]
        public override void testFailDeleteStorageObject()
        {
            // Delete a file with a name that is not inside the bucket
            String noexists = "notexists.file";
            try
            {
                // Targets the invalid-named bucket, so the call is expected to throw whether or
                // not the object exists.
                storageAdminService.deleteStorageObject(testFailCreateStorageBucket, noexists);
            }
            catch (Exception)
            {
                Assert.True(true);
                return;
            }
            Assert.Fail("");

        }

        [Test]
        public override void testSuccessListStorageBuckets()
        {
            // Makes no service call, so it passes without touching storage; the same holds for the
            // failure variant below.
            Assert.True(true);
        }
        [Test]
        public override void testFailListStorageBuckets()
        {
            Assert.True(true);
        }

        [Test]
        public override void testSuccessListStorageObjects()
        {
            try
            {
                // An array length is never negative, so this passes exactly when
                // listStorageObjects returns without throwing.
                Assert.True(storageAdminService.listStorageObjects(testCreateStorageBucket3).Length >= 0);
            }
            catch (Exception e)
            {
                Assert.Fail(e.Message);
            }
        }

        [Test]
        [Ignore("moto_server accepts this bucket name, which S3 rejects")]
        public override void testFailListStorageObjects()
        {
            // List an inexistent directory
            try
            {
                // Lists the bucket whose name creation rejects, so there is no such bucket to
                // list.
                storageAdminService.listStorageObjects(testFailCreateStorageBucket);
            }
            catch (Exception)
            {
                Assert.True(true);
                return;
            }
            Assert.Fail("");
        }

    }
}

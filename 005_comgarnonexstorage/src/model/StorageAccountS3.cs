/*
 * Implements the account operations for S3 by refusing them: every override and private helper
 * throws NotSupportedException with one shared message. Only the members inherited from the base
 * class still run normally. Those are the field getters and setters and the XML conversion, so an
 * instance can still be built, filled and turned into XML or back. Any bucket or object call made
 * through IStorageAccount fails at once, before any network work.
 */
using System;
using Amazon;
using Amazon.S3;
using Amazon.S3.Model;

namespace com.garnonex.storage.model
{
    public class StorageAccountS3 : AbsStorageAccount, IStorageAccount
    {
        /// <summary>
        /// Shared text for every NotSupportedException thrown here, so callers see the same message
        /// whatever operation they tried.
        /// </summary>
        private const String ERROR_MESSAGE = "StorageAccountS3 is not supported any more.";

        /// <summary>
        /// The private helpers throw too, so no path inside the class reaches a working connection.
        /// </summary>
        private void connect()
        {
            throw new NotSupportedException(ERROR_MESSAGE);
        }

        private object getS3Bucket()
        {
            throw new NotSupportedException(ERROR_MESSAGE);
        }

        private void validate()
        {
            throw new NotSupportedException(ERROR_MESSAGE);
        }

        public override string[] listBuckets()
        {
            throw new NotSupportedException(ERROR_MESSAGE);
        }

        public override bool bucketExists(String bucketName)
        {
            throw new NotSupportedException(ERROR_MESSAGE);
        }

        public override void createBucket()
        {
            throw new NotSupportedException(ERROR_MESSAGE);
        }


        public override void deleteBucket(bool force)
        {
            throw new NotSupportedException(ERROR_MESSAGE);
        }

        public override void addGrant(String email, enm.StoragePermission permission)
        {
            throw new NotSupportedException(ERROR_MESSAGE);
        }

        public override void addObjectGrant(String objectName, String email, enm.StoragePermission permission)
        {
            throw new NotSupportedException(ERROR_MESSAGE);
        }

        public override bool objectExists(String objectName)
        {
            throw new NotSupportedException(ERROR_MESSAGE);
        }


        public override String downloadObject(String objectName, String targetDirectoryPath)
        {
            throw new NotSupportedException(ERROR_MESSAGE);
        }

        public override String uploadObject(String objectName, String sourceFilePath)
        {
            throw new NotSupportedException(ERROR_MESSAGE);
        }

        public override void deleteObject(String objectName)
        {
            throw new NotSupportedException(ERROR_MESSAGE);
        }

        public override void copyObject(String sourceObjectName, String targetObjectName)
        {
            throw new NotSupportedException(ERROR_MESSAGE);
        }

        public override String[] listObjects(String prefix)
        {
            throw new NotSupportedException(ERROR_MESSAGE);
        }
    }
}

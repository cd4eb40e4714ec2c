/*
 * Serves as the base for the S3 storage services: it holds the credentials and one REST client
 * built from them on first use. setPublicKey and setPrivateKey must be called before the first
 * getS3Service call, because the client is created once and later key changes do not reach it.
 * afterPropertiesSet checks that both keys are set.
 */
using System;
using Amazon.S3;
using com.amazon.s3rest;

namespace com.garnonex.storage.service.s3
{
    public class StorageGenericServiceS3 : StorageGenericService
    {
		protected S3RESTService s3Service;
        private string publicKey = null;
        private string privateKey = null;
        
		public void setPublicKey(string publicKey)
		{
            this.publicKey = publicKey;
		}

		public void setPrivateKey(string privateKey)
		{
            this.privateKey = privateKey;
		}
        
		public void afterPropertiesSet()
		{
			if (publicKey == null)
			{
				throw new StorageServiceException("Dependency exception: Public key not set.");
			}
			if (privateKey == null)
			{
				throw new StorageServiceException("Dependency exception: Private key not set.");
			}
		}
        
		protected void connectToS3()
		{
			try
			{
                this.s3Service = new S3RESTService(publicKey, privateKey);
            } 
			catch (Exception e)
			{
				throw new StorageServiceException(e.Message);
			}
		}

		protected S3RESTService getS3Service()
		{
			if (s3Service == null)
			{
				connectToS3();
			}
            return s3Service;
		}

		/// <summary>
		/// Throws if the bucket is not accessible; the general handler catches that error and
		/// throws it again with the same message. The returned S3Bucket is built locally, with the
		/// current time as its date.
		/// </summary>
		protected S3Bucket getS3Bucket(string storageBucket)
		{
			if(s3Service == null)
			{
                connectToS3();
			}
			try
			{
                if (!s3Service.IsBucketAccessible(storageBucket))
                {
                    throw new StorageServiceException("Unable to access the S3 storage bucket: " + storageBucket);
                }
            }
			catch (Exception e)
			{
				throw new StorageServiceException(e.Message);
			}

			return new S3Bucket(storageBucket, System.DateTime.Now);
		}

		/// <summary>
		/// Requires a non-empty part before and after the last '.': "a.pdf" passes, while "abc",
		/// ".pdf" and "a." throw.
		/// </summary>
		public void validateStorageObject(string storageObject)
		{
			if(storageObject.LastIndexOf('.') == -1)
			{
				throw new StorageServiceException("The name of storageObject is not valid.");
			}
			string name = storageObject.Substring(0,storageObject.LastIndexOf('.'));
			string ex = storageObject.Substring(storageObject.LastIndexOf('.')+1);
			if(name.Length < 1 || ex.Length < 1)
			{
				throw new StorageServiceException("The name of storageObject is not valid.");
			}
		}
    }
}

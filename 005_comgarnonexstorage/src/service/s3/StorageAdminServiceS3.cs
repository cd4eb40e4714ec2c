/*
 * Administers S3 buckets and objects by bucket name: it creates, deletes and lists buckets, and it
 * deletes, lists and copies objects inside one bucket. Each method gets the lazily created REST
 * client from the base class through getS3Service and turns AmazonS3Exception into a
 * StorageServiceException that carries only the message. Names are used exactly as passed, with no
 * account-key path added, unlike the client service. forceDeleteStorageBucket chains
 * listStorageObjects, deleteStorageObject and deleteStorageBucket, so it empties the bucket one
 * object at a time before it removes the bucket.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.amazon.s3rest;
using Amazon.S3;

namespace com.garnonex.storage.service.s3
{
	public class StorageAdminServiceS3 : StorageGenericServiceS3, StorageAdminService
	{
        /// <summary>
        /// Copies an object to a new name in the same bucket, but only after one full listing shows
        /// that the source is present and the target is absent. Names match by exact ordinal
        /// comparison, so "A.pdf" and "a.pdf" count as different objects.
        /// </summary>
        public void copyStorageObject(string storageBucket, string sourceStorageObject, string targetStorageObject)
        {
            S3RESTService s3Service = getS3Service();

            bool sourceExists = false;
            bool targetExists = false;
            try
            {
                List<S3Object> s3ObjectList = s3Service.ListObjects(storageBucket);
                
                foreach (S3Object s3object in s3ObjectList)
                {
                    if (string.Equals(s3object.Name, sourceStorageObject, StringComparison.Ordinal))
                        sourceExists = true;
                    if (string.Equals(s3object.Name, targetStorageObject, StringComparison.Ordinal))
                        targetExists = true;
                }
                s3ObjectList.Clear();
                
                // The source is checked first, so when both checks fail, the missing-source error
                // is the one reported.
                if (!sourceExists) throw new StorageServiceException("Source Object:[" + sourceStorageObject + "] doesn't not exist.");
                if (targetExists) throw new StorageServiceException("Target Object:[" + targetStorageObject + "] exists already.");
                
                s3Service.CopyObject(storageBucket, sourceStorageObject, storageBucket, targetStorageObject);
            }
            catch (IOException e)
            {
                // IOException is wrapped the same way as S3 errors, and only its message is kept.
                throw new StorageServiceException(e.Message);
            }            
            catch (AmazonS3Exception e)
            {
                throw new StorageServiceException(e.Message);
            }
        }

        /// <summary>
        /// Creates the bucket only when IsBucketAccessible reports it unreachable. An accessible
        /// bucket is left as it is without error, so a second call with the same name does not
        /// fail.
        /// </summary>
        public void createStorageBucket(string storageBucket)
		{
			S3RESTService s3Service = getS3Service();
			try
			{
                if (!s3Service.IsBucketAccessible(storageBucket))
                {
                    s3Service.CreateBucket(storageBucket);
                    return;
                }
			}
			catch (AmazonS3Exception e)
			{
				throw new StorageServiceException(e.Message);
			}
        }

        /// <summary>
        /// Works like createStorageBucket in reverse: deletion is tried only for an accessible
        /// bucket, and an unreachable name returns without error.
        /// </summary>
        public void deleteStorageBucket(string storageBucket)
        {
            S3RESTService s3Service = getS3Service();

            try
            {
                if (s3Service.IsBucketAccessible(storageBucket))
                    s3Service.DeleteBucket(storageBucket);
            }
            catch (AmazonS3Exception e)
            {
                throw new StorageServiceException(e.Message);
            }
        }

        /// <summary>
        /// Force deletes the specified storage bucket.
        /// </summary>
        /// <param name="storageBucket">The name of the storage bucket to force delete.</param>
        public void forceDeleteStorageBucket(string storageBucket)
        {
            // The listed names are full keys, so each one goes straight to deleteStorageObject,
            // and an empty bucket skips the loop. A failure on any object throws before the bucket
            // delete is tried, and the remaining objects stay in place.
            string[] s3ObjectNames = listStorageObjects(storageBucket);
            for (int i = 0; i < s3ObjectNames.Length; i++)
            {
                deleteStorageObject(storageBucket, s3ObjectNames[i]);
            }
            deleteStorageBucket(storageBucket);
        }

        public void addGrant(string storageBucket, string email, com.garnonex.storage.model.enm.StoragePermission storagePermission)
        {
        }
        
		public void deleteStorageObject(string storageBucket, string storageObject)
		{
			S3RESTService s3Service = getS3Service();
			try 
			{
                s3Service.DeleteObject(storageBucket, storageObject);
			}
			catch (AmazonS3Exception e)
			{
                throw new StorageServiceException(e.Message);
			}
        }

		public string[] listStorageBuckets()
		{
			S3RESTService s3Service = getS3Service();

			string[] bucketNames;
			try 
			{
				List<S3Bucket> s3BucketList = s3Service.ListAllBuckets();
				// The array is sized from the list count and filled in enumeration order, so index
				// i holds the i-th bucket the client returned.
				bucketNames = new string[s3BucketList.Count];
				int count = 0;
				foreach (S3Bucket s3bucket in s3BucketList)
				{
					bucketNames[count] = s3bucket.Name;
					count++;
				}
                s3BucketList.Clear();
			} 
			catch (AmazonS3Exception e)
			{
                throw new StorageServiceException(e.Message);
            }
            return bucketNames;
		}
        
		public string[] listStorageObjects(string storageBucket)
		{
			S3RESTService s3Service = getS3Service();
			string[] storageBucketNames;
            try
            {
				List<S3Object> s3ObjectList = s3Service.ListObjects(storageBucket);
				storageBucketNames = new string[s3ObjectList.Count];
				int count = 0;
				foreach (S3Object s3object in s3ObjectList)
				{
					storageBucketNames[count] = s3object.Name;
					count++;
				}
                s3ObjectList.Clear();
            } 
			catch (AmazonS3Exception e)
			{
                throw new StorageServiceException(e.Message);
            }
            return storageBucketNames;
		}
        
		/// <summary>
		/// Behaves like listStorageObjects but keeps only keys that start with prefix. The prefix
		/// is passed through unchanged, because this service adds no account path.
		/// </summary>
		public string[] listStorageObjectsByPrefix(string storageBucket, string prefix)
		{
			S3RESTService s3Service = getS3Service();
			string[] storageBucketNames;
            try
            {
				List<S3Object> s3ObjectList = s3Service.ListObjectsByPrefix(storageBucket, prefix);
				storageBucketNames = new string[s3ObjectList.Count];
				int count = 0;
				foreach (S3Object s3object in s3ObjectList)
				{
					storageBucketNames[count] = s3object.Name;
					count++;
				}
                s3ObjectList.Clear();
            } 
			catch (AmazonS3Exception e)
			{
                throw new StorageServiceException(e.Message);
            }
            return storageBucketNames;
		}
	}
}

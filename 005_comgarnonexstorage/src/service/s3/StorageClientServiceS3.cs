/*
 * Stores and fetches application files in one S3 bucket, optionally confined to an account key
 * path. setStorageBucket takes a value such as "media/acct1/": it keeps "media" as the bucket and
 * "acct1/" as a path, and appendAccountKeyPrefix puts that path in front of every object name and
 * listing prefix. The asset, support-asset, UTM and task-version helpers only build object names.
 * They pass them to uploadObject, downloadObject, downloadObjectBytes, deleteObject and
 * listStorageObjectsByPrefix, which do the prefixing, the name checks and the S3 calls. Uploads
 * name task versions "{id}-{milliseconds}.{ext}", and on download Utils.parseLatestVersion picks
 * the version with the highest number. setStorageBucket must run before any object operation,
 * because every one of them reads the bucket and path it sets.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using com.amazon.s3rest;
using Amazon.S3;
using System.Text.RegularExpressions;
using com.garnonex.storage.service.util;

namespace com.garnonex.storage.service.s3
{
    public class StorageClientServiceS3 : StorageGenericServiceS3, StorageClientService
    {
        /// <summary>
        /// Holds only the bucket name; setStorageBucket has already moved any part after '/' into
        /// path.
        /// </summary>
        private string storageBucket;
        /// <summary>
        /// Holds the account key prefix, or null when the bucket value had no '/'. It is prepended
        /// verbatim, so "acct1/" gives keys like "acct1/a.pdf", while "acct1" would give
        /// "acct1a.pdf".
        /// </summary>
        private string path;
        /// <summary>
        /// Tried by plain string concatenation when an upload's source path does not exist, so it
        /// needs its own trailing separator.
        /// </summary>
        private string defaultLocalSourceDirectory;
        /// <summary>
        /// Used by the downloads whenever the target directory is null or whitespace.
        /// </summary>
        private string defaultLocalTargetDirectory;
       
        static StorageClientServiceS3()
        {
            var version = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        }

        /// <summary>
        /// Deletes every object in the bucket, or under path when one is set, whose LastModified is
        /// earlier than now minus days. For days = 30 the cutoff is 30 days before the call, and a
        /// negative value moves the cutoff into the future. Listed names are full keys and go to
        /// DeleteObject without prefixing again. Only the deletes are wrapped: the first failed
        /// delete throws and leaves the rest of the list unprocessed, while a listing error
        /// propagates as the client throws it.
        /// </summary>
        public void deleteObjectsOlderThanDays(int days)
        {
            DateTime deleteBefore = DateTime.Now.AddDays(0 - days);
            S3RESTService s3Service = getS3Service();

            List<S3Object> objectNames;
            if (String.IsNullOrEmpty(path))
                objectNames = s3Service.ListObjects(storageBucket);
            else
                objectNames = s3Service.ListObjectsByPrefix(storageBucket, path);
            
            foreach (S3Object o in objectNames)
            {
                try
                {
                    DateTime modified = o.LastModified;
                    if (DateTime.Compare(deleteBefore, modified) > 0)
                        s3Service.DeleteObject(storageBucket, o.Name);
                }
                catch (AmazonS3Exception e)
                {
                    throw new StorageServiceException(e.Message);
                }
            }

            objectNames.Clear();
        }
        
		/// <summary>
		/// Asset keys take the form "{assetId}.{fileExt}", for example "42.pdf". Support assets use
		/// the same form, so an asset and a support asset with the same id and extension share one
		/// key.
		/// </summary>
		public bool assetExists(string assetId, string fileExt)
		{
            return objectExists(assetId + "." + fileExt);
		}

        /// <summary>
        /// Looks for any key that starts with "{assetTaskId}-" under the account path. "task7"
        /// matches "task7-1700000000000.pdf" and also "task7-draft.pdf", but it does not see
        /// "updated-task7-..." versions.
        /// </summary>
        public bool assetTaskVersionExists(string assetTaskId)
		{
			string[] assetTaskVersionNames = listStorageObjectsByPrefix(assetTaskId + "-");
			if(assetTaskVersionNames != null && assetTaskVersionNames.Length > 0)
                return true;
            else
                return false;
		}

		public bool supportAssetExists(string supportAssetId, string fileExt)
		{
            return objectExists(supportAssetId + "." + fileExt);
		}

		public void deleteAsset(string assetId, string fileExt)
		{
            deleteObject(assetId + "." + fileExt);
		}

        /// <summary>
        /// UTM assets are stored under "UTM-{assetId}.{fileExt}", apart from the plain asset key.
        /// </summary>
        public void deleteUpdateTMAsset(string assetId, string fileExt)
		{
            deleteObject("UTM-" + assetId + "." + fileExt);
		}

		public void deleteAssetTaskVersions(string assetTaskId)
		{
			// The listed names already include the account path, and deleteObject's prefix step
			// skips such names, so no key gets the path twice.
			string[] assetTaskVersionNames = listStorageObjectsByPrefix(assetTaskId + "-");
			foreach(string assetTaskVersionName in assetTaskVersionNames)
			{
                deleteObject(assetTaskVersionName);
			}
		}

        public void deleteUpdatedAssetTaskVersions(string assetTaskId)
		{
			string[] assetTaskVersionNames = listStorageObjectsByPrefix("updated-" + assetTaskId + "-");
			foreach(string assetTaskVersionName in assetTaskVersionNames)
			{
                deleteObject(assetTaskVersionName);
			}
		}
        
		public void deleteSupportAsset(string supportAssetId, string fileExt)
		{
            deleteObject(supportAssetId + "." + fileExt);
		}
        
		/// <summary>
		/// All the delete helpers end here. The name is prefixed but not checked, so names without
		/// an extension can still be deleted.
		/// </summary>
		public void deleteObject(string objectName)
		{
			objectName = appendAccountKeyPrefix(objectName);
			S3RESTService s3Service = getS3Service();
			try 
			{
                s3Service.DeleteObject(storageBucket, objectName);
			}
			catch (AmazonS3Exception e)
			{
				throw new StorageServiceException(e.Message);
			}
		}

		/// <summary>
		/// Saves an object into a local directory and returns the path of the file written. The
		/// local file name is the part after the last '/', with every character other than letters,
		/// digits, '.' and '-' replaced by '_'. For example, "reports/Q1 plan(v2).pdf" becomes
		/// "Q1_plan_v2_.pdf". The local name is worked out before the account prefix is added, so
		/// the prefix never reaches the local path. Any exception, not just an S3 error, is wrapped
		/// by its message.
		/// </summary>
		public string downloadObject(string objectName, string targetDirectoryPath)
		{
			string targetFilePath = null;
			if (targetDirectoryPath == null || targetDirectoryPath.Trim().Length == 0) 
			{
				targetDirectoryPath = defaultLocalTargetDirectory;
			}
			// Adds the platform separator so the file name can be appended by plain concatenation.
			if (!targetDirectoryPath.EndsWith(System.IO.Path.DirectorySeparatorChar))
			{
				targetDirectoryPath += System.IO.Path.DirectorySeparatorChar;
			}
            int lastPathSeparatorIdx = objectName.LastIndexOf('/');
            string objectFileName = (lastPathSeparatorIdx >= 0) ? objectName.Substring(lastPathSeparatorIdx + 1) : objectName;
            targetFilePath = targetDirectoryPath + Regex.Replace(objectFileName, "[^a-zA-Z0-9.-]", "_");

            objectName = appendAccountKeyPrefix(objectName);
            validateStorageObject(objectName);

			S3RESTService s3Service = getS3Service();
			try 
			{
                s3Service.GetFileObject(storageBucket, objectName, targetFilePath);
			}
			catch (Exception e)
			{
				throw new StorageServiceException(e.Message);
			}
			return targetFilePath;
        }

        /// <summary>
        /// Returns the object's content as a byte array. Unlike downloadObject, it wraps the whole
        /// original exception, not just its message.
        /// </summary>
        public byte[] downloadObjectBytes(string objectName)
        {
            byte[] rtnBuffer = null;
            
            objectName = appendAccountKeyPrefix(objectName);
            validateStorageObject(objectName);
            
            S3RESTService s3Service = getS3Service();
            try
            {
                rtnBuffer = s3Service.GetFileObjectBytes(storageBucket, objectName);
            }
            catch (Exception e)
            {
                throw new StorageServiceException(e);
            }

            return rtnBuffer;
        }

		public string[] downloadAllAssetTaskVersions(string assetTaskId, string targetDirectoryPath)
		{
			string[] assetTaskVersionNames = listStorageObjectsByPrefix(assetTaskId + "-");
			if (targetDirectoryPath == null || targetDirectoryPath.Trim().Length == 0)
			{
				targetDirectoryPath = defaultLocalTargetDirectory;
			}
            return downloadBatch(assetTaskVersionNames, targetDirectoryPath);
		}

        public string[] downloadAllUpdatedAssetTaskVersions(string assetTaskId, string targetDirectoryPath)
		{
			string[] assetTaskVersionNames = listStorageObjectsByPrefix("updated-" + assetTaskId + "-");
			if (targetDirectoryPath == null || targetDirectoryPath.Trim().Length == 0)
			{
				targetDirectoryPath = defaultLocalTargetDirectory;
			}
			return downloadBatch(assetTaskVersionNames, targetDirectoryPath);
		}

		public string downloadAsset(string assetId, string fileExt, string targetDirectoryPath)
		{
			if (targetDirectoryPath == null || targetDirectoryPath.Trim().Length == 0)
			{
				targetDirectoryPath = defaultLocalTargetDirectory;
			}
			return downloadObject(assetId + "." + fileExt, targetDirectoryPath);
		}
        
		public byte[] downloadAsset_Bytes(string assetId, string fileExt)
		{
            return downloadObjectBytes(assetId + "." + fileExt);
		}

        public string downloadUpdateTMAsset(string assetId, string fileExt, string targetDirectoryPath)
        {
            if (targetDirectoryPath == null || targetDirectoryPath.Trim().Length == 0)
            {
                targetDirectoryPath = defaultLocalTargetDirectory;
            }
            return downloadObject("UTM-" + assetId + "." + fileExt, targetDirectoryPath);
        }

        public byte[] downloadUpdateTMAsset_Bytes(string assetId, string fileExt)
        {
            return downloadObjectBytes("UTM-" + assetId + "." + fileExt);
        }

		/// <summary>
		/// Downloads the names in order and returns the paths in the same order. The first failure
		/// throws, and files already written stay on disk. Names may already carry the account
		/// path, because downloadObject does not add it twice.
		/// </summary>
		public string[] downloadBatch(string[] objectNames, string targetDirectoryPath)
		{
			if (targetDirectoryPath == null || targetDirectoryPath.Trim().Length == 0) 
			{
				targetDirectoryPath = defaultLocalTargetDirectory;
			}
			string[] targetFilePaths = new string[objectNames.Length];
			for (int i = 0; i < objectNames.Length; i++)
			{
				targetFilePaths[i] = downloadObject(objectNames[i], targetDirectoryPath);
			}
            return targetFilePaths;
		}

		/// <summary>
		/// Lists the "{id}-" keys, lets parseLatestVersion choose the one with the largest
		/// millisecond number, and downloads it. With no versions, parseLatestVersion throws before
		/// any download starts.
		/// </summary>
		public string downloadLatestAssetTaskVersion(string assetTaskId, string targetDirectoryPath)
		{
			string[] assetTaskVersionNames = listStorageObjectsByPrefix(assetTaskId + "-");
			string latestAssetTaskVersionName = Utils.parseLatestVersion(assetTaskVersionNames);

			if (targetDirectoryPath == null || targetDirectoryPath.Trim().Length == 0) 
			{
				targetDirectoryPath = defaultLocalTargetDirectory;
			}

            return downloadObject(latestAssetTaskVersionName, targetDirectoryPath);
        }

        public byte[] downloadLatestAssetTaskVersion_Bytes(string assetTaskId)
        {
			string[] assetTaskVersionNames = listStorageObjectsByPrefix(assetTaskId + "-");
            string latestAssetTaskVersionName = Utils.parseLatestVersion(assetTaskVersionNames);

            return downloadObjectBytes(latestAssetTaskVersionName);
        }

        public string downloadLatestUpdatedAssetTaskVersion(string assetTaskId, string targetDirectoryPath)
		{
			string[] assetTaskVersionNames = listStorageObjectsByPrefix("updated-" + assetTaskId + "-");
			string latestAssetTaskVersionName = Utils.parseLatestVersion(assetTaskVersionNames);

			if (targetDirectoryPath == null || targetDirectoryPath.Trim().Length == 0) 
			{
				targetDirectoryPath = defaultLocalTargetDirectory;
			}

			return downloadObject(latestAssetTaskVersionName, targetDirectoryPath);
		}
        
        public byte[] downloadLatestUpdatedAssetTaskVersion_Bytes(string assetTaskId)
        {
			string[] assetTaskVersionNames = listStorageObjectsByPrefix("updated-" + assetTaskId + "-");
			string latestAssetTaskVersionName = Utils.parseLatestVersion(assetTaskVersionNames);
            
            return downloadObjectBytes(latestAssetTaskVersionName);
        }

		/// <summary>
		/// Passes the target directory through unchanged; downloadObject puts in the default itself
		/// when the directory is blank.
		/// </summary>
		public string downloadSupportAsset(string supportAssetId, string fileExt, string targetDirectoryPath)
		{
            return downloadObject(supportAssetId + "." + fileExt, targetDirectoryPath);
		}
        
		public byte[] downloadSupportAsset_Bytes(string supportAssetId, string fileExt)
		{
            return downloadObjectBytes(supportAssetId + "." + fileExt);
		}
        
		/// <summary>
		/// The empty prefix becomes the account path when one is set, so this lists only that path.
		/// With no path it lists the whole bucket.
		/// </summary>
		public string[] listStorageObjects()
		{
            return listStorageObjectsByPrefix("");
		}
        
		/// <summary>
		/// The returned names are full keys that include the account path, and the delete and
		/// download helpers pass them back in as they are.
		/// </summary>
		public string[] listStorageObjectsByPrefix(string prefix)
		{
			S3RESTService s3Service = getS3Service();
			string[] storageBucketNames;
            try
            {
				prefix = appendAccountKeyPrefix(prefix);
                
				List<S3Object> s3ObjectList;
				// An empty prefix is still empty after prefixing only when there is no account
				// path; in that case the bucket is listed without a filter.
				if (String.IsNullOrEmpty(prefix))
					s3ObjectList = s3Service.ListObjects(storageBucket);
				else
					s3ObjectList = s3Service.ListObjectsByPrefix(storageBucket, prefix);
                
				storageBucketNames = new string[s3ObjectList.Count];
				int count = 0;
				foreach (S3Object s3object in s3ObjectList)
				{
					storageBucketNames[count] = s3object.Name;
					count++;
				}
                s3ObjectList.Clear();
                
                return storageBucketNames;
            } 
			catch (AmazonS3Exception e)
			{
                throw new StorageServiceException(e.Message);
            }
        }

        public void setDefaultLocalSourceDirectory(string defaultLocalSourceDirectory)
        {
            this.defaultLocalSourceDirectory = defaultLocalSourceDirectory;
        }

        public void setDefaultLocalTargetDirectory(string defaultLocalTargetDirectory)
        {
            this.defaultLocalTargetDirectory = defaultLocalTargetDirectory;
        }

        /// <summary>
        /// Also splits off the account path: "media/acct1/" leaves storageBucket as "media" and
        /// path as "acct1/". Calling it again recomputes both, and a value with no '/' clears the
        /// path.
        /// </summary>
        public void setStorageBucket(string storageBucket)
        {
            this.storageBucket = storageBucket;
            this.path = parseAccountKeyPathFromBucket();
        }
        
		/// <summary>
		/// A prefix listing can return longer names, such as "a.pdf.bak" for "a.pdf", so each name
		/// is compared whole with the full prefixed name. The comparison ignores case.
		/// </summary>
		public bool objectExists(string objectName)
		{
			string[] objectNamesByPrefix = listStorageObjectsByPrefix(objectName);
			foreach (string s in objectNamesByPrefix)
			{
				if (String.Compare(s, appendAccountKeyPrefix(objectName), true) == 0)
				{
					return true;
				}
			}
            return false;
		}

        /// <summary>
        /// Uploads a local file and returns the path actually read, which differs from the argument
        /// when the fallback was used. If sourceFilePath does not exist, it tries
        /// defaultLocalSourceDirectory + sourceFilePath; with "/data/in/" and "a.pdf" that is
        /// "/data/in/a.pdf". If neither path exists, it throws before any upload.
        /// </summary>
        public string uploadObject(string objectName, string sourceFilePath)
        {
            objectName = appendAccountKeyPrefix(objectName);
            validateStorageObject(objectName);

            try
            {
                S3RESTService s3Service = getS3Service();
                if (!new System.IO.FileInfo(sourceFilePath).Exists)
                {
                    string alternateSourceFilePath = defaultLocalSourceDirectory + sourceFilePath;

                    if (!new System.IO.FileInfo(alternateSourceFilePath).Exists)
                    {
                        throw new StorageServiceException("Unable to read from file. Make sure the sourceFilePath is correct and the service has rights to read from the file. Passed: " + sourceFilePath + " - Alternate path attempted: " + alternateSourceFilePath);
                    }
                    else
                    {
                        sourceFilePath = alternateSourceFilePath;
                    }
                }
                s3Service.AddFileObject(storageBucket,objectName, sourceFilePath);
            }
            catch (AmazonS3Exception e)
            {
                throw new StorageServiceException(e.Message);
            }

            return sourceFilePath;
        }

        /// <summary>
        /// Scans from the end and collects characters until it reaches a dot: "scan.v2.pdf" gives
        /// "pdf", and "README" gives an empty string.
        /// </summary>
        private static string Getextension(string fileName)
        {
            string result = string.Empty;
            bool flag = false;
            int index = fileName.Length - 1;
            char[] chars = fileName.ToCharArray();
            for (; index > 0 & flag == false; index--)
            {
                if (chars[index] == '.')
                {
                    flag = true;
                }
                else
                {
                    result = chars[index].ToString() + result;
                }
            }
            return flag ? result : string.Empty;
        }

        /// <summary>
        /// Unlike the file overload, this returns the prefixed object key, not a path. The content
        /// type is looked up from the key's extension.
        /// </summary>
        public string uploadObject(string objectName, byte[] data)
        {
            objectName = appendAccountKeyPrefix(objectName);
            validateStorageObject(objectName);
            
            try
            {
                
                S3RESTService s3Service = getS3Service();
                var MIMEType = s3Service.GetContentTypeFromExtension(Getextension(objectName));
                s3Service.AddFileObjectFromBytes(this.storageBucket, objectName, data, MIMEType);
            } 
			catch (AmazonS3Exception e)
			{
                throw new StorageServiceException(e);
            }

            return objectName;
        }
        
		public string uploadAsset(string assetId, string fileExt, string sourceFilePath)
		{
            return uploadObject(assetId + "." + fileExt, sourceFilePath);
		}
        
		public string uploadAsset(string assetId, string fileExt, byte[] data)
		{
            return uploadObject(assetId + "." + fileExt, data);
		}

        public string uploadUpdateTMAsset(string assetId, string fileExt, string sourceFilePath)
		{
            return uploadObject("UTM-" + assetId + "." + fileExt, sourceFilePath);
		}

        public string uploadUpdateTMAsset(string assetId, string fileExt, byte[] data)
		{
            return uploadObject("UTM-" + assetId + "." + fileExt, data);
		}
        
        /// <summary>
        /// Names versions "updated-{id}-{ms}.{ext}", where ms is Utils.MilliTimeStamp of the
        /// current time, for example "updated-task7-1700000000000.pdf". parseLatestVersion reads
        /// the number between the last '-' and the last '.'.
        /// </summary>
        public string uploadUpdatedAssetTaskVersion(string assetTaskId, string fileExt, string sourceFilePath)
		{
            string objectName = "updated-" + assetTaskId + "-" + Utils.MilliTimeStamp(System.DateTime.Now).ToString() + "." + fileExt;
            return uploadObject(objectName, sourceFilePath);
		}

        public string uploadUpdatedAssetTaskVersion(string assetTaskId, string fileExt, byte[] data)
        {
            string objectName = "updated-" + assetTaskId + "-" + Utils.MilliTimeStamp(System.DateTime.Now).ToString() + "." + fileExt;
            return uploadObject(objectName, data);
        }

        /// <summary>
        /// Uses the same naming scheme without "updated-". Keys with that word start with
        /// "updated-", so the "{id}-" listings used for plain versions leave them out.
        /// </summary>
        public string uploadAssetTaskVersion(string assetTaskId, string fileExt, string sourceFilePath)
		{
            string objectName = assetTaskId + "-" + Utils.MilliTimeStamp(System.DateTime.Now).ToString() + "." + fileExt;
            return uploadObject(objectName, sourceFilePath);
		}
        
        public string uploadAssetTaskVersion(string assetTaskId, string fileExt, byte[] data)
        {
            string objectName = assetTaskId + "-" + Utils.MilliTimeStamp(System.DateTime.Now).ToString() + "." + fileExt;
            return uploadObject(objectName, data);
        }
		/// <summary>
		/// Uploads objectNames[i] from sourceFilePaths[i] in order, so sourceFilePaths needs at
		/// least as many entries. When the fallback directory is used, the caller's array is
		/// changed in place, and that same array is returned. The first failure throws, and earlier
		/// uploads remain.
		/// </summary>
		public string[] uploadBatch(string[] objectNames, string[] sourceFilePaths)
		{
			try
			{
				S3RESTService s3Service = getS3Service();
				for (int i = 0; i < objectNames.Length; i++)
				{
                    string objectName = objectNames[i];
                    string sourceFilePath = sourceFilePaths[i];

                    objectName = appendAccountKeyPrefix(objectName);
                    validateStorageObject(objectName);

                    if (!new System.IO.FileInfo(sourceFilePath).Exists)
                    {
                        string alternateSourceFilePath = defaultLocalSourceDirectory + sourceFilePath;

                        if (!new System.IO.FileInfo(alternateSourceFilePath).Exists)
                        {
                            throw new StorageServiceException("Unable to read from file. Make sure the sourceFilePath is correct and the service has rights to read from the file. Passed: " + sourceFilePath + " - Alternate path attempted: " + alternateSourceFilePath);
                        }
                        else
                        {
                            sourceFilePaths[i] = alternateSourceFilePath;
                        }
                    }
                    s3Service.AddFileObject(storageBucket, objectName, sourceFilePaths[i]);
				}
			} 
			catch (AmazonS3Exception e)
			{
                throw new StorageServiceException(e.Message);
            }
            return sourceFilePaths;
		}

		public string uploadSupportAsset(string supportAssetId, string fileExt, string sourceFilePath)
		{
            return uploadObject(supportAssetId + "." + fileExt, sourceFilePath);
		}
        
		public string uploadSupportAsset(string supportAssetId, string fileExt, byte[] data)
		{
            return uploadObject(supportAssetId + "." + fileExt, data);
		}
        
        /// <summary>
        /// Splits at the first '/', returns the rest as the path and shortens storageBucket as a
        /// side effect. A second call on the shortened name would return null, so it runs only
        /// inside setStorageBucket, right after the full value is assigned.
        /// </summary>
        private string parseAccountKeyPathFromBucket()
        {
            if (this.storageBucket.Contains("/"))
            {
                int idx = this.storageBucket.IndexOf("/");
                string path = storageBucket.Substring(idx + 1);
                this.storageBucket = this.storageBucket.Substring(0, idx);
                return path;
            }
            else
            {
                return null;
            }
        }
        
        /// <summary>
        /// Leaves the name alone when there is no path or when the name already starts with the
        /// path. For example, "a.pdf" with path "acct1/" becomes "acct1/a.pdf", while "acct1/a.pdf"
        /// stays as it is.
        /// </summary>
        private string appendAccountKeyPrefix(string objectName)
        {
            if (this.path != null && !objectName.StartsWith(this.path))
            {
                return this.path + objectName;
            }
            return objectName;
        }
	}
}

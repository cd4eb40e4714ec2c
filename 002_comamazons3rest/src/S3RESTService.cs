/*
 * Wraps one AmazonS3Client, built in the constructor from an access key pair and an app setting,
 * and exposes bucket and object operations as blocking calls that wait on each async SDK method
 * with GetAwaiter().GetResult(). Bucket existence is decided by listing every bucket the account
 * owns, so CreateBucket and IsBucketExists each issue ListBuckets requests. The listing methods
 * map SDK results to S3Bucket and S3Object values and return an empty list on any exception. The
 * create, delete, copy, download and upload methods let exceptions reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics; 
using System.IO; 
using System.Security.Cryptography; 
using System.Reflection;
using System.Configuration;

using Amazon;
using Amazon.S3;
using Amazon.S3.Util;
using Amazon.S3.Model;
using Amazon.Runtime;

namespace com.amazon.s3rest
{
    /// <summary>
    /// S3 Service for Buckets
    /// </summary>
    public class S3RESTService
    {
        static S3RESTService()
        {
            var asemblyInfo = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            string sdkVersionNumber = asemblyInfo.FileVersion;
        }

        public S3RESTService(String awsAccessKeyId,String awsSecretAccessKey)
        {
            credentials = new BasicAWSCredentials(awsAccessKeyId, awsSecretAccessKey);

            // The value feeds ForcePathStyle. Only the exact setting "SUBDOMAIN" turns path-style
            // addressing off, so a missing or other value keeps it on.
            bool bUseSubDomain = true;
            //set the subdomain calling format true/false according to the setting in the application config
            if(!string.IsNullOrEmpty(ConfigurationManager.AppSettings["S3_CallingFormat"]))
            {
                string SubdomainCallingFormat = ConfigurationManager.AppSettings["S3_CallingFormat"]; 
                if (SubdomainCallingFormat != null && SubdomainCallingFormat.Equals("SUBDOMAIN"))
                {
                    bUseSubDomain = false; 
                }
            }

            // The region is fixed to US East 1 whatever the setting.
            config = new AmazonS3Config() { RegionEndpoint = Amazon.RegionEndpoint.USEast1, ForcePathStyle = bUseSubDomain };

            service = new AmazonS3Client(credentials, config);
        }

        /// <summary>
        /// Lists buckets before and after the create call. An existing bucket is not created again.
        /// The returned creation date is the local time of this call, not the server's date, and
        /// null is returned when the second listing does not show the bucket. A failed listing also
        /// reads as a missing bucket.
        /// </summary>
        public S3Bucket CreateBucket(String bucketName)
        {
            if (!IsBucketExists(bucketName))
            {
                AddBucket(bucketName);
            }
            if (IsBucketExists(bucketName))
            {
                return new S3Bucket(bucketName, DateTime.Now);
            }
            return null;
        }

        void AddBucket(String bucketName)
        {
            service.PutBucketAsync(bucketName).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Used as follows:
        ///
        ///     List&lt;S3Bucket&gt; buckets = service.ListAllBuckets();
        ///     foreach (S3Bucket b in buckets)
        ///     {
        ///        Trace.WriteLine("Name: " + b.Name);
        ///        Trace.WriteLine("Creation Date: " + b.CreationDate);
        ///     }
        /// </summary>
        /// <returns></returns>
        public List<S3Bucket> ListAllBuckets()
        {
            List<S3Bucket> buckets = new List<S3Bucket>();
            try
            {
                // A missing CreationDate becomes DateTime.MinValue through GetValueOrDefault.
                buckets = service.ListBucketsAsync().GetAwaiter().GetResult().Buckets.Select(
                        bucket => new S3Bucket(bucket.BucketName, bucket.CreationDate.GetValueOrDefault())
                        ).ToList();
            }
            catch (Exception)
            {
                // Ignore exceptions while listing the output
            }          

            return buckets;
        }
        public void DeleteBucket(String bucketName)
        {
            service.DeleteBucketAsync(bucketName).GetAwaiter().GetResult();
        }
        /// <summary>
        /// Checks only that the name appears in the account's bucket list.
        /// </summary>
        public bool IsBucketAccessible(String bucketName)
        {
            return IsBucketExists(bucketName);
        } 
        public bool IsBucketExists(String bucketName)
        {
            bool exists = false;

            List<S3Bucket> buckets = ListAllBuckets();
            foreach (S3Bucket b in buckets)
            {
                // The ignoreCase flag makes "Photos" match "photos".
                if (String.Compare(b.Name, bucketName, true) == 0)
                {
                    exists = true;
                    break;
                }
            }
            buckets.Clear();

            return exists;
        }

        /// <summary>
        /// Returns only the keys from one ListObjectsV2 response, because no continuation token is
        /// followed. Any error gives an empty list.
        /// </summary>
        public List<S3Object> ListObjects(String bucketName)
        {
            List<S3Object> objects = new List<S3Object>();
            
            try
            {
                ListObjectsV2Request param = new ListObjectsV2Request();
                param.BucketName = bucketName;

                objects = service.ListObjectsV2Async(param).GetAwaiter().GetResult().S3Objects.Select(obj => new S3Object(obj.Key, (int)obj.Size, obj.LastModified.GetValueOrDefault())).ToList();
            }
            catch (Exception)
            {
                // Ignore exceptions while listing the output
            }
            return objects;
        }
        /// <summary>
        /// Get list of objects by prefix given bucket name
        /// </summary>
        /// <param name="bucketName">String</param>
        /// <param name="prefix">String</param>
        /// <returns>List of S3Object</returns>
        public List<S3Object> ListObjectsByPrefix(String bucketName, String prefix)
        {
            List<S3Object> objects = new List<S3Object>();
            try
            {
                ListObjectsV2Request param = new ListObjectsV2Request();
                param.BucketName = bucketName;
                // The server filters keys that start with this prefix. For example, "logs/"
                // returns "logs/a.txt" but not "img/logs.txt".
                param.Prefix = prefix;

                objects = service.ListObjectsV2Async(param).GetAwaiter().GetResult().S3Objects.Select(obj => new S3Object(obj.Key, (int)obj.Size, obj.LastModified.GetValueOrDefault())).ToList();
            }
            catch (Exception)
            {
                // Ignore exceptions while listing the output
            }
            return objects;
        }
        public void DeleteObject(String bucketName, String keyName)
        {
            service.DeleteObjectAsync(bucketName, keyName).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Copies from bucketName/keyName to bucketName2/keyName2.
        /// </summary>
        public void CopyObject(String bucketName, String keyName, String bucketName2, String keyName2)
        {
            service.CopyObjectAsync(bucketName, keyName, bucketName2, keyName2).GetAwaiter().GetResult();
        }
        public String GetUrl(String bucketName, String keyName)
        {
            var request = new GetPreSignedUrlRequest
            {                
                BucketName = bucketName,
                Key = keyName,
                Expires = DateTime.Now.AddMilliseconds(60000)
            };
            var url = service.GetPreSignedURL(request);
            
            return url;
        }


        
        public void GetFileObject(String bucketName, String keyName, String localfile)
        {
            using (GetObjectResponse response =  service.GetObjectAsync(bucketName, keyName).GetAwaiter().GetResult())
            {
                // Passing false as the append flag writes the file fresh rather than adding to it.
                response.WriteResponseStreamToFileAsync(localfile, false, default).GetAwaiter().GetResult();
            }
        }
        static byte[] ReadFully(Stream input)
        {
            // Copies in 16 KB chunks until Read returns 0. An empty stream yields an empty array.
            byte[] buffer = new byte[16 * 1024];
            using (MemoryStream ms = new MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        public byte[] GetFileObjectBytes(String bucketName, String keyName)
        {
            byte[] output = null;
            using (GetObjectResponse response = service.GetObjectAsync(bucketName, keyName).GetAwaiter().GetResult())
            {
                // The body must be read inside the using block, because disposing the response
                // also releases its stream.
                output = ReadFully(response.ResponseStream);
            }
            return output;
        }

        public Stream GetFileObjectStream(String bucketName, String keyName)
        {
            // The response is not disposed here, so the caller owns the returned stream and must
            // close it.
            return service.GetObjectAsync(bucketName, keyName).GetAwaiter().GetResult().ResponseStream;
        }

        public void AddFileObject(String bucketName, String keyName, string localfile)
        {                                                                               
            var putRequest = new PutObjectRequest
            {
                BucketName = bucketName,
                Key = keyName,
                FilePath = localfile
            };
            service.PutObjectAsync(putRequest).GetAwaiter().GetResult();
        }
        public String GetContentTypeFromExtension(String extension)
        {
            // Adding the dot makes "png" and ".png" look up the same type. A null extension
            // throws.
            if (!extension.StartsWith("."))
                extension = "." + extension;

            return AmazonS3Util.MimeTypeFromExtension(extension);
        }
        public void AddFileObjectFromBytes(String bucketName, String keyName, byte[] data, String contentType)
        {            
            var ms = new MemoryStream(data.Length);
            ms.Write(data, 0, data.Length);
            // Rewinding is needed because Write leaves the position at the end, and an upload from
            // there would send no bytes.
            ms.Position = 0;

            var putRequest = new PutObjectRequest
            {
                BucketName = bucketName,
                Key = keyName,
                ContentType = contentType,
                InputStream = ms
            };
            service.PutObjectAsync(putRequest).GetAwaiter().GetResult();
        }
        public void AddFileObjectFromStream(String bucketName, String keyName, Stream dataStream, String contentType)
        {
            // The caller's stream is passed as it is, so it should be positioned where the upload
            // is to start.
            var putRequest = new PutObjectRequest
            {
                BucketName = bucketName,
                Key = keyName,
                ContentType = contentType,
                InputStream = dataStream
            };
            service.PutObjectAsync(putRequest).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Set once in the constructor and shared by every method through service.
        /// </summary>
        private AWSCredentials credentials;
        private AmazonS3Config config;
        private AmazonS3Client service;
        
    }
}

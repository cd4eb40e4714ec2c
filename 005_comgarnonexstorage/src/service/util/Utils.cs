/*
 * Provides static helpers for the storage services: picking the newest timestamped version name,
 * producing the millisecond timestamps those names carry, and reading and writing whole files as
 * strings or byte arrays. Every reader loads the complete file into memory.
 */
using System;
using System.IO;
namespace com.garnonex.storage.service.util
{
    public class Utils
    {
        public static Permission convertPermission(com.garnonex.storage.model.enm.StoragePermission permission)
        {
            throw new NotSupportedException("This method is not supported");
        }
        /// <summary>
        /// Each candidate must have a '.' and a '-' past index 1. The text between the last '-' and
        /// the last '.' is read as a long, so "task7-1700000000000.pdf" yields 1700000000000.
        /// Entries that do not parse, or whose last '.' comes before the last '-', are passed over.
        /// Only numbers above 0 can win, and ties keep the first one seen. If no entry qualifies,
        /// the StorageServiceException lists all the inputs.
        /// </summary>
        public static string parseLatestVersion(string[] versions)
        {
            long latestVersionNumber = 0;
            string latestVersionString = null;

            if (versions == null || versions.Length == 0)
            {
                var error = "Versions array passed was null or empty.";
                throw new StorageServiceException(error);
            }

            foreach (var version in versions)
            {
                if (version.IndexOf(".") > 1 &&
                    version.LastIndexOf("-") > 1)
                {
                    try
                    {
                        var versionNumber = Convert.ToInt64(version.Substring(version.LastIndexOf("-") + 1,
                                                                              version.LastIndexOf(".") -
                                                                              version.LastIndexOf("-") - 1));

                        if (versionNumber > latestVersionNumber)
                        {

                            latestVersionNumber = versionNumber;
                            latestVersionString = version;
                        }
                    }
                    catch (Exception e)
                    { }
                }
            }

            if (latestVersionString == null || latestVersionString.Length == 0)
                throw new StorageServiceException("Unable to retrieve the latest version from: " + string.Join(", ", versions));

            return latestVersionString;
        }
        
		/**
		 * Reads the file pointed to by path into a Byte array in memory.  
		 *
		 * NOTE: The file contents are read into memory and shouldn't be used on large files
		 *
		 * @param filePath The path to read from
		 * @return The Bytes of data contained in the file, or null if the file doesn't exist
		 * @throws IOException Exception thrown if the file can't be read from
		 */
		public static byte[] ReadFileBytes(string filePath) 
		{
            if (!File.Exists(filePath)) return null;
            byte[] rtnBytes;
                
            // Copies the file in 32 KB chunks until Read returns 0, then takes the accumulated
            // bytes.
            using (FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read))
            {
                byte[] buffer = new byte[32768];
                using (var ms = new MemoryStream())
                {
                    while (true)
                    {
                        int read = fs.Read(buffer, 0, buffer.Length);
                        if (read <= 0)
                        {
                            rtnBytes = ms.ToArray();
                            break;
                        }
                        ms.Write(buffer, 0, read);
                    }
                }
            }

            return rtnBytes;
		}

        /// <summary>
        /// Returns the milliseconds between 1970-01-01 and the date converted to UTC; for example,
        /// 1970-01-01 00:00:01 UTC gives 1000. The cast drops any fraction.
        /// </summary>
        public static long MilliTimeStamp(DateTime TheDate)
        {
            DateTime d1 = new DateTime(1970, 1, 1);
            DateTime d2 = TheDate.ToUniversalTime();
            TimeSpan ts = new TimeSpan(d2.Ticks - d1.Ticks);
            return (long)ts.TotalMilliseconds;
        }

        /// <summary>
        /// Replaces any existing content with fileString, written in StreamWriter's default UTF-8
        /// encoding.
        /// </summary>
        public static void WriteStringToFile(string fileNamePath, string fileString)
        {
            using (StreamWriter oSW = new StreamWriter(fileNamePath))
            {
                oSW.Write(fileString);
                oSW.Close();
            }
        }

        public static string ReadStringFromFile(string fileNamePath)
        {
            using (StreamReader oSR = new StreamReader(fileNamePath))
            {
                string rtnString = oSR.ReadToEnd();
                oSR.Close();
                return rtnString;
            }
        }

        /// <summary>
        /// Creates or overwrites the file. Any exception is written to the console and reported as
        /// false instead of being thrown.
        /// </summary>
        public static bool WriteByteArrayToFile(Byte[] buff, string fileNamePath)
        {
            bool returnBool = false;
            try
            {
                using (BinaryWriter binFile = new BinaryWriter(new FileStream(fileNamePath, FileMode.Create, FileAccess.ReadWrite)))
                {
                    binFile.Write(buff);
                    binFile.Close();
                }

                returnBool = true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            return returnBool;
        }

        /// <summary>
        /// Reads into a buffer that starts at 32 KB and doubles whenever it fills and one more byte
        /// exists. For a 40000-byte file, the first reads fill 32768 bytes, the probe byte grows
        /// the buffer to 65536 with length 32769, and the rest is read up to 40000. The result is
        /// then cut down to exactly the bytes read.
        /// </summary>
        public static byte[] ReadByteArrayFromFile(string fileNamePath)
        {
            using (FileStream stream = File.OpenRead(fileNamePath))
            {

            byte[] block = new byte[0x8000];  // 32KB block
            int length = 0;
            int read;

            while ((read = stream.Read(block, length, block.Length - length)) > 0)
            {
                length += read;
                if (length == block.Length)  // need extra room...
                {
                    int b = stream.ReadByte();
                    if (b == -1)
                    {
                        stream.Close();
                        return block; // lucky us - two reads in one!
                    }

                    byte[] tmp = new byte[block.Length * 2];   // double
                    Array.Copy(block, tmp, block.Length);
                    tmp[length] = (byte)b;
                    block = tmp;

                     length++;
                }
            }
            byte[] result = new byte[length];
            Array.Copy(block, result, length);
            stream.Close();
            stream.Dispose();

            return result;
            }
        }
    }
    public class Permission
    {
    }
}

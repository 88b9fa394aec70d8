using System.Text;
using Ionic.Zip;
using System.IO;

namespace Ionic.Zip
{
    /// <summary>
    /// Как в DotNetZip 1.9.7
    /// Для поддержки расширений в методах API1
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Как в DotNetZip 1.9.7
        /// </summary>
        public static ZipEntry UpdateEntry(
            this ZipFile zipFile, string entryName, string content, Encoding encoding, UpdateAction updateAction)
        {
            return zipFile.UpdateEntry(entryName, content, encoding: encoding ?? Encoding.Default);
        }

        /// <summary>
        /// Как в DotNetZip 1.9.7
        /// </summary>
        public static ZipEntry UpdateEntry(
            this ZipFile zipFile, string entryName, byte[] byteContent, UpdateAction updateAction)
        {
            return zipFile.UpdateEntry(entryName, byteContent);
        }

        /// <summary>
        /// Как в DotNetZip 1.9.7
        /// </summary>
        public static ZipEntry UpdateEntry(
		    this ZipFile zipFile, string entryName, Stream stream, UpdateAction updateAction)
        {
            return zipFile.UpdateEntry(entryName, stream: stream);
	    }

        /// <summary>
        /// Как в DotNetZip 1.9.7
        /// </summary>
        public static ZipEntry UpdateEntry(
            this ZipFile zipFile, ZipEntry newEntry)
        {
            return zipFile.UpdateEntry(entryName:newEntry.FileName, stream:newEntry.InputStream);
        }
        
        /// <summary>
        /// Как в DotNetZip 1.9.7
        /// </summary>
        public static ZipEntry AddEntry(this ZipFile zipFile, ZipEntry entry) 
        {
            return zipFile.AddEntry(entry.FileName, entry.InputStream);		
        }

        /// <summary>
        /// Как в DotNetZip 1.9.7
        /// </summary>
        public static ZipEntry AddEntry(
            this ZipFile zipFile, FileInfo fileToAdd)
        {
		    return zipFile.AddFile(fileToAdd.FullName);
	    }

        /// <summary>
        /// Как в DotNetZip 1.9.7
        /// </summary>
        public static ZipEntry AddEntry(
            this ZipFile zipFile, string entryName, System.IO.Stream stream, CompressionMethod compressionMethod)
        {
            return zipFile.AddEntry(entryName, stream);
        }

        /// <summary>
        /// Как в DotNetZip 1.9.7
        /// </summary>
        public static ZipEntry AddEntry(
            this ZipFile zipFile, string entryName, byte[] byteContent,CompressionMethod compressionMethod)
        {
            return zipFile.AddEntry(entryName, byteContent);
        }

        /// <summary>
        /// Как в DotNetZip 1.9.7
        /// </summary>
        public static ZipEntry AddEntry(
            this ZipFile zipFile, string entryName, string content, CompressionMethod compressionMethod)
        {
            return zipFile.AddEntry(entryName, content, Encoding.Default);
        }

        /// <summary>
        /// Как в DotNetZip 1.9.7
        /// </summary>
        public static ZipEntry AddEntry(
            this ZipFile zipFile, string entryName, string content, Encoding encoding, CompressionMethod compressionMethod)
        {
            return zipFile.AddEntry(entryName, content, encoding);
        }
    }

    /// <summary>
    /// Как в DotNetZip 1.9.7
    /// </summary>
    public enum UpdateAction
    {
        Overwrite,
        AddBeforeExistingContent,
        AddAfterExistingContent,
    }
}

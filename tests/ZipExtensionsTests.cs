/*
 * Tests the extension overloads of AddEntry and UpdateEntry on ZipFile. Each test saves an archive
 * to memory, reads it back and compares every entry's decoded content with what was put in.
 */
using System.IO;
using System.Linq;
using System.Text;
using Ionic.Zip;
using Xunit;

namespace Tests.Zip
{
    public class ZipExtensionsTests
    {
        /// <summary>
        /// Rewinds because Save leaves the position at the end, and Read must start at the
        /// archive's first byte.
        /// </summary>
        private static ZipFile SaveAndRead(ZipFile zip)
        {
            var stream = new MemoryStream();
            zip.Save(stream);
            stream.Position = 0;
            return ZipFile.Read(stream);
        }

        /// <summary>
        /// Decodes with Encoding.Default unless an encoding is given; the ASCII texts here read the
        /// same either way.
        /// </summary>
        private static string Content(ZipFile zip, string entryName, Encoding encoding = null)
        {
            var stream = new MemoryStream();
            zip[entryName].Extract(stream);
            return (encoding ?? Encoding.Default).GetString(stream.ToArray());
        }

        private static MemoryStream Stream(string text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        [Fact]
        public void AddEntry_overloads_add_their_content()
        {
            var file = new FileInfo(Path.GetTempFileName());
            File.WriteAllText(file.FullName, "from file");
            var source = new ZipFile().AddEntry("entry.txt", Stream("from entry"));

            var zip = new ZipFile();
            zip.AddEntry("string.txt", "text", CompressionMethod.Deflate);
            // Stored uncompressed in Latin-1, so it must be read back with Latin-1 to give the
            // same text.
            zip.AddEntry("latin1.txt", "\u00e9t\u00e9", Encoding.Latin1, CompressionMethod.None);
            zip.AddEntry("bytes.bin", new byte[] { 1, 2, 3 }, CompressionMethod.Deflate);
            zip.AddEntry("stream.txt", Stream("streamed"), CompressionMethod.Deflate);
            zip.AddEntry(file);
            Extensions.AddEntry(zip, source);

            using (var read = SaveAndRead(zip))
            {
                Assert.Equal("text", Content(read, "string.txt"));
                Assert.Equal("\u00e9t\u00e9", Content(read, "latin1.txt", Encoding.Latin1));
                // Bytes below 128 decode to the same code points, so 1, 2, 3 come back as those
                // three characters.
                Assert.Equal("\u0001\u0002\u0003", Content(read, "bytes.bin"));
                Assert.Equal("streamed", Content(read, "stream.txt"));
                // The file entry is looked up by how its name ends rather than by its exact name.
                Assert.Equal("from file", Content(read, read.EntryFileNames.Single(n => n.EndsWith(file.Name))));
                Assert.Equal("from entry", Content(read, "entry.txt"));
            }
        }

        [Fact]
        public void UpdateEntry_overloads_add_or_replace_their_content()
        {
            var zip = new ZipFile();
            zip.AddEntry("a.txt", "old", CompressionMethod.Deflate);
            zip.AddEntry("b.txt", "old", CompressionMethod.Deflate);
            // A null encoding is passed here; the entry is read back with the default decoding.
            zip.UpdateEntry("a.txt", "new", null, UpdateAction.Overwrite);
            zip.UpdateEntry("b.txt", "\u00e9", Encoding.Latin1, UpdateAction.Overwrite);
            zip.UpdateEntry("c.bin", new byte[] { 65 }, UpdateAction.Overwrite);
            zip.UpdateEntry("d.txt", Stream("streamed"), UpdateAction.Overwrite);
            // Copies an entry from another archive; e.txt did not exist yet, so it is added.
            zip.UpdateEntry(new ZipFile().AddEntry("e.txt", Stream("from entry")));

            using (var read = SaveAndRead(zip))
            {
                // a.txt and b.txt are replaced and c, d and e are added, giving 2 + 3 = 5 entries,
                // not 7.
                Assert.Equal(5, read.Count);
                Assert.Equal("new", Content(read, "a.txt"));
                Assert.Equal("from entry", Content(read, "e.txt"));
                Assert.Equal("\u00e9", Content(read, "b.txt", Encoding.Latin1));
                // The single byte 65 reads back as A.
                Assert.Equal("A", Content(read, "c.bin"));
                Assert.Equal("streamed", Content(read, "d.txt"));
            }
        }
    }
}

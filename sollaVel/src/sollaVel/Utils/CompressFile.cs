/*
 * Holds standalone helpers for gzip and XML. Files are compressed or decompressed beside the
 * original, byte arrays are gzipped in memory, and objects are turned to and from XML strings with
 * XmlSerializer. The methods share no state and can be called in any order. The file helpers
 * return null on any failure. The byte and XML helpers let exceptions reach the caller.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace sollaVel.Utils
{
    public class CompressFile
    {
        /// <summary>
        /// Writes &lt;full path&gt;.gz beside the source, replacing any file already there, and
        /// returns the full path of the new file. For example, C:\d\a.xml gives C:\d\a.xml.gz.
        /// Hidden files and files that already end in .gz are skipped and give null.
        /// </summary>
        public static string Compress(FileInfo fi)
        {
            try
            {
                using (FileStream inFile = fi.OpenRead())
                {
                    if (!((File.GetAttributes(fi.FullName) & FileAttributes.Hidden) == FileAttributes.Hidden) & fi.Extension != ".gz")
                    {
                        using (FileStream outFile = File.Create(fi.FullName + ".gz"))
                        {
                            using (GZipStream comStream = new GZipStream(outFile, CompressionMode.Compress))
                            {
                                byte[] buffer = new byte[4096];
                                int count;
                                while ((count = inFile.Read(buffer, 0, buffer.Length)) != 0)
                                {
                                    comStream.Write(buffer, 0, count);
                                }
                                // The GZipStream is disposed only after this value is taken but
                                // before the method leaves, so the gzip trailer is still written
                                // to the file.
                                return outFile.Name;
                            }
                        }

                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Writes the output to the input path minus its last extension. For example, a.xml.gz
        /// gives a.xml, and any existing file there is replaced. The extension is not checked to be
        /// .gz. Any failure, including data that is not gzip, returns null.
        /// </summary>
        public static string Decompress(FileInfo fi)
        {
            try
            {
                using (FileStream inFile = fi.OpenRead())
                {
                    string curFile = fi.FullName;
                    string origName = curFile.Remove(curFile.Length - fi.Extension.Length);
                    using (FileStream outFile = File.Create(origName))
                    {
                        using (GZipStream decomStream = new GZipStream(inFile, CompressionMode.Decompress))
                        {
                            byte[] buffer = new byte[4096];
                            int count;
                            while ((count = decomStream.Read(buffer, 0, buffer.Length)) != 0)
                            {
                                outFile.Write(buffer, 0, count);
                            }
                            return outFile.Name;
                        }
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }
        }


        /// <summary>
        /// On any failure it returns Convert.ChangeType(null, T). For a reference type that is
        /// null. For a value type, ChangeType throws, and that exception reaches the caller.
        /// </summary>
        public static T Deserializer<T>(string inputString)
        {
            try
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(T));
                using (StringReader reader = new StringReader(inputString))
                {
                    var instanceData = (T)deserializer.Deserialize(reader);                   
                    return (T)Convert.ChangeType(instanceData, typeof(T));
                }
            }
            catch (Exception)
            {                
                return (T)Convert.ChangeType(null, typeof(T));
            }
        }

        public static byte[] Compressbyte(byte[] data)
        {
            using (var compressedStream = new MemoryStream())
            {
                using (var zipStream = new GZipStream(compressedStream, CompressionMode.Compress))
                {
                    zipStream.Write(data, 0, data.Length);
                    // The stream must be closed before ToArray, because the gzip trailer is
                    // written only on close. MemoryStream.ToArray still works after the stream is
                    // closed.
                    zipStream.Close();
                    return compressedStream.ToArray();
                }
            }
        }

        /// <summary>
        /// The input must be a complete gzip stream. Corrupt data throws from CopyTo, because this
        /// method has no catch.
        /// </summary>
        public static byte[] Decompressbyte(byte[] data)
        {
            using (var compressedStream = new MemoryStream(data))
            {
                using (var zipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
                {
                    using (var resultStream = new MemoryStream())
                    {
                        zipStream.CopyTo(resultStream);
                        return resultStream.ToArray();
                    }
                }
            }
        }

        /// <summary>
        /// Reports UTF-8 as its encoding so that XmlSerializer writes encoding="utf-8" in the XML
        /// declaration. The returned string is still an ordinary .NET string.
        /// </summary>
        public class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }

        /// <summary>
        /// Serializes using the runtime type of o. A null o throws at GetType. Errors are written
        /// to the console and rethrown unchanged.
        /// </summary>
        public static string GenerateXML(Object o)
        {
            StringWriter stringwriter = new System.IO.StringWriter();
            XmlTextWriter writer = null;
            string XML = "";
            try
            {
                XmlSerializer serializer = new XmlSerializer(o.GetType());
                using (var sww = new Utf8StringWriter())
                {
          
                    serializer.Serialize(sww, o);
                    XML = sww.ToString(); // Your XML

                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
                throw;
            }
            finally
            {
                stringwriter.Close();            
                if (writer != null)
                {
                    writer.Close();
                }
            }

            return XML;
        }
    }
}

/*
 * Writes an object of type T to an XML file with XmlSerializer and reads it back, so a read must
 * use the type the file was written with. Any failure reaches callers as a plain Exception
 * carrying only the original message.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using MelroBex;

namespace acad_bimtools
{
    public class XmlParser
    {
        public static void SerializeElement<T>(T obj, string file)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                // StreamWriter creates or overwrites the file, and using closes it even if
                // serialization throws.
                using (TextWriter writer = new StreamWriter(file))
                {
                    serializer.Serialize(writer, obj);
                }
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }

        public static T DeserializeElement<T>(string file)
        {
            try
            {
                if (System.IO.File.Exists(file))
                {
                    XmlSerializer deserializer = new XmlSerializer(typeof(T));
                    using (TextReader reader = new StreamReader(file))
                    {
                        return (T)deserializer.Deserialize(reader);
                    }
                }
                else
                {
                    // The localized format string gets the path as its argument; the catch below
                    // rewraps this too, keeping only its message.
                    throw new FileNotFoundException(String.Format(LocalizationManager.GetString("ErrFileNameNotFound"), file.ToString()));
                }
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }
    }
}

/*
 * Writes an object of any type to an XML file and reads one back with a new XmlSerializer built
 * for the requested type on each call. Both static methods replace any failure with a plain
 * Exception that keeps only the original message.
 */
using System;
using System.Text;

using System.IO;
using System.Xml.Serialization;
using MelroBex;

namespace acad_bimtools
{
    /// <summary>
    /// Trida slouzi ke zprostredkovani prace XmlSerializeru
    /// </summary>
    public class XmlParser
    {
        #region Serialize
        /// <summary>
        /// metoda pro serializaci do pozadovaneho XML souboru ... generika
        /// </summary>
        public static void SerializeElement<T>(T obj, string file)
        {
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                // StreamWriter creates or overwrites the file, and the using block closes it even
                // when serialization throws.
                using (StreamWriter fs = new StreamWriter(file))
                {
                    serializer.Serialize(fs, obj);
                }
            }
            catch (Exception exc)
            {
                throw new Exception(exc.Message);
            }
        }
        #endregion

        #region Deserialize
        /// <summary>
        /// metoda pro desearilizaci xml souboru da object/generika
        /// </summary>
        public static T DeserializeElement<T>(string file)
        {
            try
            {
                // A missing file is reported by the throw below instead of by the StreamReader
                // constructor.
                if (File.Exists(file))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(T));
                    using (StreamReader fs = new StreamReader(file))
                    {
                        return (T)serializer.Deserialize(fs);
                    }
                }
                throw new FileNotFoundException(string.Format(LocalizationManager.GetString("ErrFileNameNotFound", '\n'), file.ToString()));
            }
            catch (Exception exc)
            {
                // This also wraps the FileNotFoundException above, so callers receive only a plain
                // Exception carrying the formatted message.
                throw new Exception(exc.Message);
            }
        }
        #endregion


    }
}

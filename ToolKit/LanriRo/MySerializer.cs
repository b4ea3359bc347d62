/*
 * Reads an object of type T from an XML file, and writes any object to a file as UTF-8 XML using
 * XmlSerializer. Each using block closes the file even when serialization throws, and
 * SerializerToFile overwrites an existing file.
 */
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace LanriRo
{
    /// <summary>
    /// XML 序列化
    /// </summary>
    public class MySerializer
    {
        public static T DisSerializerFromFile<T>(string path)
        {
            using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
            }
        }
        public static void SerializerToFile(object obj, string path)
        {
            using (StreamWriter sw = new StreamWriter(path, false, Encoding.UTF8))
            {
                new XmlSerializer(obj.GetType()).Serialize(sw, obj);
            }
        }
    }
}

using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace Obdator.Genius.Winform.CommonMethod
{
    /// <summary>
    /// Binary files of [Serializable] objects (the gateway settings, the last connected reader). A
    /// relative file name is taken from the working directory, the folder in which MainWindow
    /// checks File.Exists(UserConfig.UpdateSettingsResultFileName).
    /// </summary>
    public class DataPersistence
    {
        public void SaveSerializeObject(string file, object obj)
        {
            using (FileStream stream = new FileStream(file, FileMode.Create))
            {
                new BinaryFormatter().Serialize(stream, obj);
            }
        }

        public object ReadSerializeObject(string file)
        {
            using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                return new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}

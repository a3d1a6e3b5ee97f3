// Stand-in for the maker's preferences store: one XML file per module, written with XmlSerializer.
using System.IO;
using System.Xml.Serialization;

namespace PluginCommon.Utils
{
    public interface IPreferencesManager<out T>
    {
        T Preferences { get; }
    }

    public sealed class PreferencesManager<T> : IPreferencesManager<T> where T : new()
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(T));
        private readonly string _xmlPath;

        public PreferencesManager(string xmlPath)
        {
            _xmlPath = xmlPath;
            if (File.Exists(xmlPath))
            {
                using (var stream = File.OpenRead(xmlPath))
                    Preferences = (T)Serializer.Deserialize(stream);
            }
            else
            {
                Preferences = new T();
            }
        }

        public T Preferences { get; private set; }

        public void Write()
        {
            using (var stream = File.Create(_xmlPath))
                Serializer.Serialize(stream, Preferences);
        }

        public void ResetPreferences()
        {
            Preferences = new T();
            Write();
        }
    }
}

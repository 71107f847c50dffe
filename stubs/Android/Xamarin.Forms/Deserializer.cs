// Stand-in for Xamarin.Forms' Android Deserializer: keeps Application.Properties in the file
// PropertyStore.forms in the app's private storage (Android.OS.Dispositivo.PastaDados), so they outlive
// the process.
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using System.Xml;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class Deserializer : IDeserializer
    {
        const string PropertyStoreFile = "PropertyStore.forms";

        static string Arquivo => Path.Combine(Dispositivo.PastaDados ?? ".", PropertyStoreFile);

        public Task<IDictionary<string, object>> DeserializePropertiesAsync()
        {
            if (!File.Exists(Arquivo))
                return Task.FromResult<IDictionary<string, object>>(null);
            try
            {
                using (var stream = File.OpenRead(Arquivo))
                using (var reader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max))
                {
                    var dcs = new DataContractSerializer(typeof(Dictionary<string, object>));
                    return Task.FromResult((IDictionary<string, object>)dcs.ReadObject(reader));
                }
            }
            catch (SerializationException)
            {
                return Task.FromResult<IDictionary<string, object>>(null);
            }
        }

        public Task SerializePropertiesAsync(IDictionary<string, object> properties)
        {
            properties = new Dictionary<string, object>(properties);
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Arquivo)));
            var temporario = Arquivo + ".tmp";
            using (var stream = File.Create(temporario))
            using (var writer = XmlDictionaryWriter.CreateBinaryWriter(stream))
            {
                var dcs = new DataContractSerializer(typeof(Dictionary<string, object>));
                dcs.WriteObject(writer, properties);
                writer.Flush();
            }
            if (File.Exists(Arquivo))
                File.Delete(Arquivo);
            File.Move(temporario, Arquivo);
            return Task.CompletedTask;
        }
    }
}

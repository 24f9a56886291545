using System.Text.Json;

namespace Garlebex.Common.Serialization
{
    /// <summary>
    /// Serializes values for storage, handed on to System.Text.Json.
    /// </summary>
    public class SerializeProvider
    {
        private static readonly SerializeProvider _current = new SerializeProvider();

        public static SerializeProvider Current
        {
            get { return _current; }
        }

        public string JsonSerialize<T>(T value)
        {
            return JsonSerializer.Serialize(value);
        }
    }
}

using Newtonsoft.Json;

namespace DualSenseResource
{
    public class Triggers
    {
        /// <summary>
        /// Decodes a datagram's JSON, such as {"instructions":[{"type":1,"parameters":[0,2,12]}]}.
        /// Malformed JSON throws.
        /// </summary>
        public static Packet JsonToPacket(string json)
        {
            return JsonConvert.DeserializeObject<Packet>(json);
        }
    }
}

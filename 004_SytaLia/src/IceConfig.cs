/*
 * Groups the ICE settings (custom servers, transport policy and which servers to include) into one
 * object whose properties stay writable after construction. ToString renders them as one line.
 */
using System.Collections.Generic;
using System.Text;

namespace SytaLia
{
    /// <summary>
    /// A model holding IceConfig information.
    /// </summary>
    public class IceConfig
    {
        public IceConfig(List<IceServer> customIceServers, ICETransport transportPolicy, ICEIncludeServers includeServers)
        {
            CustomIceServers = customIceServers;
            TransportPolicy = transportPolicy;
            IncludeServers = includeServers;
        }

        public List<IceServer> CustomIceServers { get; set; }
        public ICETransport TransportPolicy { get; set;}
        public ICEIncludeServers IncludeServers { get; set; }

        public override string ToString()
        {
            StringBuilder configString = new StringBuilder();
            // A null server list is skipped, leaving only the policy and include parts, just as an
            // empty list does.
            if (CustomIceServers != null)
            {
                foreach (IceServer iceServer in CustomIceServers)
                {
                    // Each server appears through its own ToString. Every part ends with a space,
                    // so the result keeps a trailing space.
                    configString.Append(string.Format("Ice server [{0}] ", iceServer));
                }
            }

            configString.Append(string.Format("Transport policy [{0}] ", TransportPolicy));
            configString.Append(string.Format("Include servers [{0}] ", IncludeServers));

            return configString.ToString();
        }
    }
}

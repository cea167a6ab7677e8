using System.Collections.Generic;
using System.Text;

namespace SytaLia
{
    /// <summary>
    ///  Contains an Ice configuration for a  session.
    /// </summary>
    public class IceConfig
    {
        /// <summary>
        /// Values are stored as given. A null server list is allowed and is skipped by ToString.
        /// </summary>
        public IceConfig(List<IceServer> customIceServers, ICETransport transportPolicy,
            ICEIncludeServers includeServers)
        {
            CustomIceServers = customIceServers;
            TransportPolicy = transportPolicy;
            IncludeServers = includeServers;
        }

        /// <summary>
        /// A list of custom ICE Servers
        /// </summary>
        public List<IceServer> CustomIceServers { get; set; }

        /// <summary>
        /// The transport policy allow or disallow the use of relay servers when attempting to connect to peers.
        /// </summary>
        public ICETransport TransportPolicy { get; set; }

        /// <summary>
        /// This options will determine whether or not the current servers specified in our API should be automatically included in our
        /// ICEServers configuration or not
        /// </summary>
        public ICEIncludeServers IncludeServers { get; set; }

        /// <summary>
        /// One-line log text: each custom server, then the policy and the include setting, each
        /// entry followed by a space. With no servers it starts at "Transport policy".
        /// </summary>
        public override string ToString()
        {
            var result = new StringBuilder();
            
            if (CustomIceServers != null)
            {
                foreach (IceServer iceServer in CustomIceServers)
                {
                    result.Append($"Ice server [{iceServer}] ");
                }
            }
            result.Append($"Transport policy [{TransportPolicy}] ");
            result.Append($"Include servers [{IncludeServers}] ");
            
            return result.ToString();
        }
    }
}

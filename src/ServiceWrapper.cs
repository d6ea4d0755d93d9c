using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel factory for the contract T on the server's net.tcp endpoint. valueA is the
    /// server's host and valueB its port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        ChannelFactory<T> factory;

        public ServiceWrapper(string valueA, string valueB)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/KNmFirreWCF"));
        }

        /// <summary>
        /// A new channel of the factory; the proxy also implements IClientChannel.
        /// </summary>
        public T Channel
        {
            get { return factory.CreateChannel(); }
        }
    }
}

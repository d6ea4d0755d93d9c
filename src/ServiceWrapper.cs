using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a channel factory for the contract T on the server's net.tcp endpoint at host:port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        ChannelFactory<T> factory;

        public ServiceWrapper(string host, string port)
        {
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/KNmFirreWCF"));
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

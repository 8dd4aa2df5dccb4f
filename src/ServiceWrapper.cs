using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the WCF channel for the contract T at net.tcp://serverAddress/serviceName: the
    /// application server's host:port, then the service's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string serverAddress, string serviceName)
        {
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + serverAddress + "/" + serviceName)).CreateChannel();
        }
    }
}

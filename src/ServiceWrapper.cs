using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the WCF channel for the contract T at net.tcp://valueA/valueB, where valueA is the
    /// application server's host:port and valueB the service's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; }

        public ServiceWrapper(string valueA, string valueB)
        {
            Channel = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None), new EndpointAddress("net.tcp://" + valueA + "/" + valueB)).CreateChannel();
        }
    }
}

using System.ServiceModel;

namespace KactusDiscovery
{
    public class ServiceWrapper<T>
    {
        private readonly T canal;

        /// <summary>Abre un canal WCF con seguridad de transporte hacia net.tcp://{server}/{service} (server = host:puerto).</summary>
        public ServiceWrapper(string server, string service)
        {
            // The server's endpoint must also use NetTcpBinding with transport security, or the
            // channel fails when first used.
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.Transport);
            ChannelFactory<T> fabrica = new ChannelFactory<T>(binding, new EndpointAddress("net.tcp://" + server + "/" + service));
            canal = fabrica.CreateChannel();
        }

        public T Channel
        {
            get { return canal; }
        }
    }
}

namespace KactusDiscovery
{
    /// <summary>
    /// Canal WCF net.tcp hacia el servicio valueB del servidor de aplicaciones valueA (host:puerto)
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }
        public ServiceWrapper(string valueA, string valueB)
        {
            System.ServiceModel.ChannelFactory<T> factory = new System.ServiceModel.ChannelFactory<T>(
                new System.ServiceModel.NetTcpBinding(System.ServiceModel.SecurityMode.None),
                new System.ServiceModel.EndpointAddress("net.tcp://" + valueA + "/" + valueB));
            Channel = factory.CreateChannel();
        }
    }
}

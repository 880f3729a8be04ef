using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Xml;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the WCF client channel for contract T on net.tcp://address/serviceName, where address
    /// is the application server's host:port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string address, string serviceName)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(CreateBinding(), new EndpointAddress("net.tcp://" + address + "/" + serviceName));
            KnownTypesSerializerBehavior.Apply(factory.Endpoint);
            Channel = factory.CreateChannel();
        }

        /// <summary>
        /// The contract needs a session, so the binding is net.tcp. The quotas are raised so that
        /// data packets larger than the default 8 KB strings and 16 KB arrays get through.
        /// </summary>
        public static NetTcpBinding CreateBinding()
        {
            NetTcpBinding binding = new NetTcpBinding(SecurityMode.None);
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.ReaderQuotas = XmlDictionaryReaderQuotas.Max;
            return binding;
        }
    }

    /// <summary>
    /// Mono's message formatter does not pass an operation's [ServiceKnownType] types to the
    /// serializer, so an object-typed part holding an object[] fails there. This behaviour passes
    /// the operation's own known types; on .NET Framework it changes nothing.
    /// </summary>
    public class KnownTypesSerializerBehavior : DataContractSerializerOperationBehavior
    {
        readonly IList<Type> operationKnownTypes;

        KnownTypesSerializerBehavior(OperationDescription operation)
            : base(operation)
        {
            operationKnownTypes = operation.KnownTypes;
        }

        /// <summary>
        /// Puts this behaviour in place of the serializer behaviour on each operation of the endpoint.
        /// </summary>
        public static void Apply(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownTypesSerializerBehavior(operation));
            }
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Union(operationKnownTypes).ToList());
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return base.CreateSerializer(type, name, ns, knownTypes.Union(operationKnownTypes).ToList());
        }
    }
}

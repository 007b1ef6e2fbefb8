using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Description;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a session channel to the service of contract T on the given host and port, at
    /// net.tcp://host:port/ followed by the contract's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string host, string port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                "net.tcp://" + host + ":" + port + "/" + typeof(T).Name);
            KnownTypesBehavior.AddTo(factory.Endpoint);
            Channel = factory.CreateChannel();
        }

        public T Channel { get; }
    }

    /// <summary>
    /// Mono builds the message serializers without the operations' known types (the contract's
    /// ServiceKnownType of object[]), so an object[] sent as object fails to serialize. This
    /// behaviour hands each operation's known types on to its serializers.
    /// </summary>
    public class KnownTypesBehavior : DataContractSerializerOperationBehavior
    {
        private readonly IList<Type> knownTypes;

        private KnownTypesBehavior(OperationDescription operation) : base(operation)
        {
            knownTypes = operation.KnownTypes;
        }

        public static void AddTo(ServiceEndpoint endpoint)
        {
            foreach (OperationDescription operation in endpoint.Contract.Operations)
                operation.Behaviors.Add(new KnownTypesBehavior(operation));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> unused)
        {
            return base.CreateSerializer(type, name, ns, knownTypes);
        }
    }
}

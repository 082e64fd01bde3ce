// Stand-in for Roman Kiss's "WS-Eventing for WCF" library (RKiss.WSEventing), which no package
// registry serves: the WS-Eventing subscription manager contract and its client, written from
// the calls that ReceivingServer makes, as WCF message contracts over basicHttpBinding.
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Threading;

namespace RKiss.WSEventing
{
    [ServiceContract]
    public interface ISubscriptionManager
    {
        [OperationContract] SubscribeResponse Subscribe(SubscribeRequest request);
        [OperationContract] UnsubscribeResponse Unsubscribe(UnsubscribeRequest request);
        [OperationContract] RenewResponse Renew(RenewRequest request);
        [OperationContract] GetStatusResponse GetStatus(GetStatusRequest request);
    }

    public class SubscriptionManagerClient : ClientBase<ISubscriptionManager>
    {
        public SubscriptionManagerClient(string endpointConfigurationName) : base(endpointConfigurationName) { }

        public SubscribeResponse Subscribe(SubscribeRequest request) { return Call(() => Channel.Subscribe(request)); }
        public UnsubscribeResponse Unsubscribe(UnsubscribeRequest request) { return Call(() => Channel.Unsubscribe(request)); }
        public RenewResponse Renew(RenewRequest request) { return Call(() => Channel.Renew(request)); }
        public GetStatusResponse GetStatus(GetStatusRequest request) { return Call(() => Channel.GetStatus(request)); }

        // Mono's HTTP stack may post a reply to the caller's SynchronizationContext, which a window blocks
        static T Call<T>(Func<T> call)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                return call();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }

    [DataContract]
    public class Identifier
    {
        [DataMember] public string Value;

        public override string ToString() { return Value; }
    }

    [DataContract]
    public class Expires
    {
        public Expires(TimeSpan duration) { Value = DateTime.Now + duration; }

        [DataMember] public DateTime Value;

        public override string ToString() { return Value.ToString("o"); }
    }

    [DataContract]
    public class Delivery
    {
        [DataMember] public string DeliveryMode;
        [DataMember] EndpointAddress10 notifyTo, endTo;

        public EndpointAddress NotifyTo
        {
            get { return notifyTo.ToEndpointAddress(); }
            set { notifyTo = EndpointAddress10.FromEndpointAddress(value); }
        }

        public EndpointAddress EndTo
        {
            get { return endTo.ToEndpointAddress(); }
            set { endTo = EndpointAddress10.FromEndpointAddress(value); }
        }
    }

    [DataContract]
    public class Renew
    {
        public Renew(Expires expires) { Expires = expires; }

        [DataMember] public Expires Expires;
    }

    [DataContract]
    public class SubscriptionStatus
    {
        [DataMember] public Identifier Identifier;
        [DataMember] public Expires Expires;

        public override string ToString() { return "Identifier: " + Identifier + "\r\nExpires: " + Expires; }
    }

    [MessageContract]
    public class SubscribeRequest
    {
        [MessageBodyMember] public string SubscriptionTopic;
        [MessageBodyMember] public Delivery Delivery = new Delivery();
        [MessageBodyMember] public Expires Expires;
    }

    [MessageContract]
    public class SubscribeResponse
    {
        [MessageBodyMember] public SubscriptionStatus Body;

        public SubscriptionStatus SubscriptionManager { get { return Body; } }
    }

    [MessageContract]
    public class UnsubscribeRequest
    {
        public UnsubscribeRequest() { }
        public UnsubscribeRequest(Identifier identifier) { Identifier = identifier; }

        [MessageBodyMember] public Identifier Identifier;
    }

    [MessageContract]
    public class UnsubscribeResponse { }

    [MessageContract]
    public class RenewRequest
    {
        public RenewRequest() { }
        public RenewRequest(Identifier identifier, Renew renew) { Identifier = identifier; Renew = renew; }

        [MessageBodyMember] public Identifier Identifier;
        [MessageBodyMember] public Renew Renew;
    }

    [MessageContract]
    public class RenewResponse
    {
        [MessageBodyMember] public SubscriptionStatus Body;
    }

    [MessageContract]
    public class GetStatusRequest
    {
        public GetStatusRequest() { }
        public GetStatusRequest(Identifier identifier) { Identifier = identifier; }

        [MessageBodyMember] public Identifier Identifier;
    }

    [MessageContract]
    public class GetStatusResponse
    {
        [MessageBodyMember] public SubscriptionStatus Body;
    }
}

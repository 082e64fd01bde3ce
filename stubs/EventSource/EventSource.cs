// Stand-in for the WS-Eventing event source server that ReceivingServer subscribes to, which is not
// part of this program and can't be had. It hosts the subscription manager at
// http://localhost:33334/SubscriptionManager until its standard input ends, and keeps the
// subscriptions it is given; it prints a line for each request.
using System;
using System.Collections.Concurrent;
using System.ServiceModel;
using RKiss.WSEventing;

namespace EventSource
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class EventSource : ISubscriptionManager
    {
        public readonly ConcurrentDictionary<string, SubscribeRequest> Subscriptions = new ConcurrentDictionary<string, SubscribeRequest>();

        static void Main(string[] args)
        {
            using (new EventSource().Open())
            {
                Console.WriteLine("Event source at http://localhost:33334/SubscriptionManager; end the input to stop");
                Console.In.ReadToEnd();
            }
        }

        public ServiceHost Open()
        {
            ServiceHost host = new ServiceHost(this);
            host.AddServiceEndpoint(typeof(ISubscriptionManager), new BasicHttpBinding(), "http://localhost:33334/SubscriptionManager");
            host.Open();
            return host;
        }

        public SubscribeResponse Subscribe(SubscribeRequest request)
        {
            Identifier id = new Identifier { Value = Guid.NewGuid().ToString() };
            Console.WriteLine("Subscribe " + id + ": " + request.SubscriptionTopic + " to " + request.Delivery.NotifyTo);
            Subscriptions[id.Value] = request;
            return new SubscribeResponse { Body = Status(id, request) };
        }

        public UnsubscribeResponse Unsubscribe(UnsubscribeRequest request)
        {
            SubscribeRequest subscription;
            Find("Unsubscribe", request.Identifier);
            Subscriptions.TryRemove(request.Identifier.Value, out subscription);
            return new UnsubscribeResponse();
        }

        public RenewResponse Renew(RenewRequest request)
        {
            SubscribeRequest subscription = Find("Renew", request.Identifier);
            subscription.Expires = request.Renew.Expires;
            return new RenewResponse { Body = Status(request.Identifier, subscription) };
        }

        public GetStatusResponse GetStatus(GetStatusRequest request)
        {
            return new GetStatusResponse { Body = Status(request.Identifier, Find("GetStatus", request.Identifier)) };
        }

        SubscribeRequest Find(string operation, Identifier id)
        {
            Console.WriteLine(operation + " " + id);
            SubscribeRequest subscription;
            if (id == null || !Subscriptions.TryGetValue(id.Value, out subscription))
            {
                throw new FaultException("No subscription " + id);
            }
            return subscription;
        }

        static SubscriptionStatus Status(Identifier id, SubscribeRequest subscription)
        {
            return new SubscriptionStatus { Identifier = id, Expires = subscription.Expires };
        }
    }
}

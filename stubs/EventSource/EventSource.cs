// Stand-in for the WS-Eventing event source server, which can't be had: it keeps subscriptions until
// its input ends, sends N notifications (N its argument, default 1) for each line, then SubscriptionEnd.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.Xml;
using RKiss.WSEventing;

namespace EventSource
{
    [ServiceContract]
    interface IOneWay
    {
        [OperationContract(IsOneWay = true, Action = "*")]
        void Send(Message message);
    }

    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class EventSource : ISubscriptionManager
    {
        public readonly ConcurrentDictionary<string, SubscribeRequest> Subscriptions = new ConcurrentDictionary<string, SubscribeRequest>();

        static void Main(string[] args)
        {
            EventSource source = new EventSource();
            using (source.Open())
            {
                Console.WriteLine("Event source running; end the input to stop it");
                source.Run(Console.In, args.Length > 0 ? int.Parse(args[0]) : 1);
            }
        }

        int sent;

        public void Run(TextReader input, int count)
        {
            while (input.ReadLine() != null)
            {
                for (int i = 0; i < count; i++)
                {
                    string text = "message " + ++sent;
                    foreach (SubscribeRequest subscription in Subscriptions.Values)
                    {
                        if (subscription.Expires.Value > DateTime.Now)
                        {
                            Send(subscription.Delivery.NotifyTo, "http://www.example.org/test/MessageSending",
                                "<MessageContents xmlns='http://www.example.org/test'><Text>" + text + "</Text></MessageContents>");
                        }
                    }
                }
            }
            foreach (var subscription in Subscriptions)
            {
                Send(subscription.Value.Delivery.EndTo, "http://schemas.xmlsoap.org/ws/2004/08/eventing/SubscriptionEnd",
                    "<SubscriptionEnd xmlns='http://schemas.xmlsoap.org/ws/2004/08/eventing'><Identifier>" + subscription.Key
                    + "</Identifier><Status>SourceShuttingDown</Status></SubscriptionEnd>");
            }
        }

        static void Send(EndpointAddress to, string action, string body)
        {
            ChannelFactory<IOneWay> factory = new ChannelFactory<IOneWay>(new BasicHttpBinding(), to);
            factory.CreateChannel().Send(Message.CreateMessage(MessageVersion.Soap11, action, XmlReader.Create(new StringReader(body))));
            factory.Close();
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
            SubscribeRequest subscription = Find("Unsubscribe", request.Identifier);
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

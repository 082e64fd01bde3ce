/*
 * Wraps a WS-Eventing subscription-manager client for one subscription. Subscribe sends a
 * push-mode request for topic messageTest and keeps the returned identifier. Unsubscribe, Renew
 * and GetStatus send that identifier back, so Subscribe has to succeed before they name a
 * subscription.
 */
using System;


using System.ServiceModel;

using System.ServiceModel.Channels;




using RKiss.WSEventing;



namespace ReceivingServer {
    class EventingProxy {



        private static Subscriber instance;

        private SubscriptionManagerClient manager;

        /// <summary>
        /// Set only by Subscribe, and each new Subscribe call replaces it, so the other calls act
        /// on the latest subscription.
        /// </summary>
        private Identifier id;



        public EventingProxy() {

            manager = new SubscriptionManagerClient("SubscriptionManager");

        } 



        /// <summary>
        /// Requests a lifetime of 36000 seconds, which is 10 hours.
        /// </summary>
        public SubscribeResponse Subscribe() {

            SubscribeRequest req = new SubscribeRequest();

            // Set topic

            req.SubscriptionTopic = "messageTest";

            // Set delivery method: push mode

            req.Delivery.DeliveryMode = "http://schemas.xmlsoap.org/ws/2004/08/eventing/DeliveryModes/Push";

            

            // Set notification address

            EndpointAddress address = new EndpointAddress(new Uri("http://localhost:33333/OnNewMessage"));

            req.Delivery.NotifyTo = address;
            // EndTo is where the event source sends a SubscriptionEnd notice, the action the Admin
            // service handles.
            req.Delivery.EndTo = new EndpointAddress("http://localhost:33333/Admin");

            // Set expiration time

            req.Expires = new Expires(TimeSpan.FromSeconds(36000));



            // Call WCF service

            SubscribeResponse response = manager.Subscribe(req);

            // Store identifer

            id = response.SubscriptionManager.Identifier;

            return response; 

        }



        public UnsubscribeResponse Unsubscribe() {

            // Call WCF

            return manager.Unsubscribe(new UnsubscribeRequest(id));

        }



        /// <summary>
        /// Asks for 120 seconds, so renewing a fresh 10-hour subscription cuts its remaining life
        /// to two minutes.
        /// </summary>
        public RenewResponse Renew() {

            // Call WCF

            return manager.Renew(new RenewRequest(id, new Renew(new Expires(TimeSpan.FromSeconds(120)))));

        }



        public GetStatusResponse GetStatus() {

            return manager.GetStatus(new GetStatusRequest(id));

        }

    }

}

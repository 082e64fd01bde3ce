/*
 * Receiving side of the eventing test. MessageUpdateService is a one-way WCF endpoint that reads
 * the body of each non-null message as MessageContents. It passes the contents to the shared
 * ReceivingServer object to be counted, then hands them to any MessageUpdated handlers.
 * ReceivingServer prints a line with the tick count at every 200th update. Admin answers the
 * SubscriptionEnd action by printing the whole message in magenta.
 */
using System;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using System.ServiceModel.Channels;

using Messages.WS.Eventing;

namespace ReceivingServer
{
    class ReceivingServer
    {
        static ReceivingServer instance = null;
        /// <summary>
        /// Static, so one count covers all updates; it runs from 0 up to 200 and then resets.
        /// </summary>
        static int counter = 0;

        /// <summary>
        /// Performs actions based on update contents
        /// </summary>
        /// <param name="message"></param>
        public void UpdateServer(MessageContents message)
        {
            counter++;

            // Example: the 200th update makes counter 200, prints it with DateTime.Now.Ticks and
            // resets it to 0, so the next line comes 200 updates later.
            if (counter == 200)
            {
                Console.WriteLine("Last message was: " + counter + "\n" + DateTime.Now.Ticks);
                counter = 0;
            }   
        }

        public static ReceivingServer GetInstance()
        {
            if (instance == null)
            {
                instance = new ReceivingServer();
            }
            return instance;
        }
    }

    /// <summary>
    /// Service class that implements IMessageUpdate contract
    /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        public class MessageUpdateService : IMessageUpdate
        {
            public delegate void MessageHandler(Messages.WS.Eventing.MessageTransferRequest req);
            MessageHandler messageHandler;

            public void UpdateMessage(Message update)
            {
                if (update != null)
                {
                    // Pass update contents to the server
                    MessageContents contents = update.GetBody<MessageContents>();
                    ReceivingServer.GetInstance().UpdateServer(contents);
                    // The update is counted before any handler runs; with no handler attached, the
                    // null-conditional call does nothing.
                    messageHandler?.Invoke(new MessageTransferRequest { message = contents });
                }
            }

            public event MessageUpdateService.MessageHandler MessageUpdated
            {
                // Synchronized locks the service object while a handler is added or removed.
                [MethodImpl(MethodImplOptions.Synchronized)]
                add { messageHandler += value; }
                [MethodImpl(MethodImplOptions.Synchronized)]
                remove { messageHandler -= value; }
            }
        }
        [ServiceContract]
        interface IMessageUpdate
        {
            /// <summary>
            /// One-way means no reply is sent. The Action must equal the action on incoming
            /// notifications for WCF to route them to this operation.
            /// </summary>
            [OperationContract(IsOneWay = true
                , Action = "http://www.example.org/test/MessageSending")]
            void UpdateMessage(Message update);
        }
        
        /// <summary>
        /// Service class that implements IAdmin contract
        /// </summary>
        public class Admin : IAdmin
        {
            public void SubscriptionEnd(Message request)
            {
                Console.ForegroundColor = ConsoleColor.Magenta;
                Console.WriteLine(request);
                Console.ResetColor();
            }
        }
        [ServiceContract]
        [XmlSerializerFormat]
        public interface IAdmin
        {
            [OperationContract(IsOneWay = true
                , Action = "http://schemas.xmlsoap.org/ws/2004/08/eventing/SubscriptionEnd")]
            void SubscriptionEnd(Message request);
        }
}

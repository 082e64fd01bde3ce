using System.Runtime.Serialization;
using System.ServiceModel;

namespace Messages.WS.Eventing
{
    /// <summary>
    /// Body of a notification sent by the event source
    /// </summary>
    [DataContract(Namespace = "http://www.example.org/test")]
    public class MessageContents
    {
        /// <summary>
        /// Text is the only field read from a notification body; a body without it leaves Text
        /// null.
        /// </summary>
        [DataMember]
        public string Text;

        public override string ToString()
        {
            return Text;
        }
    }

    /// <summary>
    /// Message contract of a notification
    /// </summary>
    [MessageContract]
    public class MessageTransferRequest
    {
        [MessageBodyMember]
        public MessageContents message;
    }
}

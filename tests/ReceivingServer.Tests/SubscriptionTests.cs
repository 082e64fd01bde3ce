using System;
using System.Linq;
using System.ServiceModel;
using System.Windows.Forms;
using RKiss.WSEventing;
using Xunit;

namespace ReceivingServer.Tests
{
    /// <summary>
    /// EventingProxy, as the window calls it, against the event source stand-in hosted here
    /// </summary>
    [Collection("Local server")]
    public class SubscriptionTests : IDisposable
    {
        readonly EventSource.EventSource source = new EventSource.EventSource();
        readonly ServiceHost host;
        readonly EventingProxy proxy = new EventingProxy();

        public SubscriptionTests()
        {
            host = source.Open();
        }

        public void Dispose()
        {
            host.Close();
        }

        [Fact]
        public void SubscribeIsKeptUnderTheIdentifierReturned()
        {
            Identifier id = proxy.Subscribe().SubscriptionManager.Identifier;

            SubscribeRequest kept = source.Subscriptions[id.Value];
            Assert.Equal("messageTest", kept.SubscriptionTopic);
            Assert.Equal(new Uri("http://localhost:33333/OnNewMessage"), kept.Delivery.NotifyTo.Uri);
        }

        [Fact]
        public void RenewMovesTheExpiryToTwoMinutesFromNow()
        {
            proxy.Subscribe();
            DateTime expires = proxy.Renew().Body.Expires.Value;

            Assert.InRange((expires - DateTime.Now).TotalSeconds, 110, 120);
            Assert.Equal(expires, source.Subscriptions.Values.Single().Expires.Value);
        }

        [Fact]
        public void GetStatusAnswersTheStoredExpiry()
        {
            proxy.Subscribe();
            source.Subscriptions.Values.Single().Expires = new Expires(TimeSpan.FromMinutes(5));

            Assert.Equal(source.Subscriptions.Values.Single().Expires.Value, proxy.GetStatus().Body.Expires.Value);
        }

        [Fact]
        public void UnsubscribeDropsTheSubscriptionThenGetStatusFaults()
        {
            proxy.Subscribe();
            proxy.Unsubscribe();

            Assert.Empty(source.Subscriptions);
            Assert.Throws<FaultException>(() => proxy.GetStatus());
        }

        [Fact]
        public void SubscribeButtonShowsTheIdentifier()
        {
            using (Subscriber window = new Subscriber())
            {
                window.Show();
                ((Button)window.Controls["cmdSub"]).PerformClick();

                string output = window.Controls["txtOutput"].Text;
                Assert.Contains("-------- Subscribe ---------", output);
                Assert.Contains(source.Subscriptions.Keys.Single(), output);
            }
        }
    }
}

/*
 * Checks subscription calls made by the proxy and the window against an in-process EventSource,
 * comparing replies with its Subscriptions store. xUnit builds the class anew per test, so each
 * test opens a fresh host with an empty store and closes it in Dispose. Sharing the "Local server"
 * collection keeps these tests serial.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Windows.Forms;
using RKiss.WSEventing;
using Xunit;

namespace ReceivingServer.Tests
{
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

            // The store keys requests by identifier, so the returned identifier must find the
            // proxy's own request.
            SubscribeRequest kept = source.Subscriptions[id.Value];
            Assert.Equal("messageTest", kept.SubscriptionTopic);
            Assert.Equal(new Uri("http://localhost:33333/OnNewMessage"), kept.Delivery.NotifyTo.Uri);
        }

        [Fact]
        public void RenewMovesTheExpiryToTwoMinutesFromNow()
        {
            proxy.Subscribe();
            DateTime expires = proxy.Renew().Body.Expires.Value;

            // Allows up to ten seconds between the renewal and this check against a two-minute
            // expiry.
            Assert.InRange((expires - DateTime.Now).TotalSeconds, 110, 120);
            Assert.Equal(expires, source.Subscriptions.Values.Single().Expires.Value);
        }

        [Fact]
        public void GetStatusAnswersTheStoredExpiry()
        {
            proxy.Subscribe();
            // Changing the stored expiry shows that GetStatus reports the server's value, not one
            // the proxy kept.
            source.Subscriptions.Values.Single().Expires = new Expires(TimeSpan.FromMinutes(5));

            Assert.Equal(source.Subscriptions.Values.Single().Expires.Value, proxy.GetStatus().Body.Expires.Value);
        }

        [Fact]
        public void UnsubscribeDropsTheSubscriptionThenGetStatusFaults()
        {
            proxy.Subscribe();
            proxy.Unsubscribe();

            Assert.Empty(source.Subscriptions);
            // Find no longer finds the identifier and throws FaultException, which reaches the
            // client as one.
            Assert.Throws<FaultException>(() => proxy.GetStatus());
        }

        [Fact]
        public void SubscribeButtonShowsTheIdentifier()
        {
            // PerformClick must run on the UI thread; the 0 only gives On a result type.
            Window.On(window => { ((Button)window.Controls["cmdSub"]).PerformClick(); return 0; });

            string output = Window.On(window => window.Controls["txtOutput"].Text);
            Assert.Contains("-------- Subscribe ---------", output);
            // Single holds only because the fresh source has just the click's subscription.
            Assert.Contains(source.Subscriptions.Keys.Single(), output);
        }

        [Fact]
        public void NotificationIsShownInTheWindow()
        {
            proxy.Subscribe();
            // One input line with count 1 sends "message 1" to each unexpired subscription, then
            // SubscriptionEnd.
            source.Run(new StringReader("\n"), 1);

            // Delivery goes over HTTP to the window, so this polls for up to ten seconds.
            Assert.True(SpinWait.SpinUntil(() => Window.On(window => window.Controls["txtOutput"].Text)
                .Contains("-------- Message updated ---------\nmessage 1\n"), 10000));
        }

        [Fact]
        public void AdminWritesSubscriptionEndWhenTheSourceEnds()
        {
            StringWriter console = new StringWriter();
            Console.SetOut(console);
            proxy.Subscribe();
            // Empty input sends no notifications, only SubscriptionEnd to each subscription's
            // end-to address; the receiver is expected to write it to the console.
            source.Run(new StringReader(""), 1);

            Assert.True(SpinWait.SpinUntil(() => console.ToString().Contains("<Status>SourceShuttingDown</Status>"), 10000));
        }
    }
}

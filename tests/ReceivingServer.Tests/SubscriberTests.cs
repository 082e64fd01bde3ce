using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace ReceivingServer.Tests
{
    [Collection("Local server")]
    public class SubscriberTests
    {
        [Fact]
        public void WindowShowsItsButtonsAndOutput()
        {
            using (Subscriber window = new Subscriber())
            {
                window.Show();
                Assert.True(window.Visible);
                Assert.Equal("Local server", window.Text);
                Assert.Equal(new[] { "", "Get status", "Renew", "Unsubscribe", "Subscribe" },
                    window.Controls.Cast<Control>().Select(c => c.Text));
            }
        }
    }
}

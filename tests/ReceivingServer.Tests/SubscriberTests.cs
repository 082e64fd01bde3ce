/*
 * Checks the Subscriber window's controls, that UpdateServer writes to the console once per 200
 * calls, and that a null update raises no event. Window runs one shared window on its own UI
 * thread and calls into it through Invoke.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace ReceivingServer.Tests
{
    /// <summary>
    /// The window, run once as Program runs it, on a thread of its own
    /// </summary>
    static class Window
    {
        /// <summary>
        /// Built once, on first use of Window, and shared by every test.
        /// </summary>
        public static readonly Subscriber Subscriber = Start();

        static Subscriber Start()
        {
            Subscriber window = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            // A background thread runs the message loop, keeping the test thread free and letting
            // the process exit.
            Thread thread = new Thread(() =>
            {
                window = new Subscriber();
                window.Shown += delegate { shown.Set(); };
                Application.Run(window);
            }) { IsBackground = true };
            thread.Start();
            // Waits until Shown fires, so the window's handle exists before any test calls Invoke
            // on it.
            shown.WaitOne();
            return window;
        }

        public static T On<T>(Func<Subscriber, T> call)
        {
            // Invoke runs call on the UI thread and returns object, hence the cast.
            return (T)Subscriber.Invoke(call, Subscriber);
        }
    }

    [Collection("Local server")]
    public class SubscriberTests
    {
        [Fact]
        public void WindowShowsItsButtonsAndOutput()
        {
            Assert.True(Window.On(window => window.Visible));
            Assert.Equal("Local server", Window.On(window => window.Text));
            Assert.Equal(new[] { "Get status", "Renew", "Unsubscribe", "Subscribe" },
                Window.On(window => window.Controls.OfType<Button>().Select(c => c.Text).ToArray()));
            Assert.IsType<TextBox>(Window.On(window => window.Controls["txtOutput"]));
        }

        [Fact]
        public void UpdateServerPrintsAtEachTwoHundredthMessage()
        {
            StringWriter console = new StringWriter();
            Console.SetOut(console);
            // Stops after the first print, so the shared counter, wherever earlier tests left it,
            // sits just past one.
            for (int i = 0; i < 200 && console.ToString() == ""; i++)
            {
                ReceivingServer.GetInstance().UpdateServer(null);
            }
            console.GetStringBuilder().Clear();
            for (int i = 0; i < 199; i++)
            {
                ReceivingServer.GetInstance().UpdateServer(null);
            }
            Assert.Equal("", console.ToString());

            ReceivingServer.GetInstance().UpdateServer(null);
            Assert.StartsWith("Last message was: 200", console.ToString());
        }

        [Fact]
        public void NullUpdateIsIgnored()
        {
            MessageUpdateService service = new MessageUpdateService();
            // Assert.Fail throws in the handler, failing the test if the event is raised.
            service.MessageUpdated += request => Assert.Fail("MessageUpdated raised");
            service.UpdateMessage(null);
        }
    }
}

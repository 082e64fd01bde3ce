/*
 * Windows Forms window that subscribes to pushed message notifications and receives them. The
 * constructor creates the subscription proxy and attaches a handler to one MessageUpdateService
 * instance. It then opens WCF hosts for that instance and for Admin, so notifications can arrive
 * before any button is pressed. Each button calls one proxy operation and appends the response to
 * the text box through PutText.
 */
using System;
using System.Windows.Forms;
using System.ServiceModel;
using RKiss.WSEventing;
using Messages.WS.Eventing;



namespace ReceivingServer
{
    /// <summary>
    /// This is just a minimal client-side application that
    /// allows testing of eventing to publish-subscribe support
    /// </summary>
    public partial class Subscriber : Form
    {
        
        EventingProxy proxy;
        private MessageUpdateService mus;

        public Subscriber()
        {
            InitializeComponent();
            proxy = new EventingProxy();
            

            mus = new MessageUpdateService();
            mus.MessageUpdated +=
                new MessageUpdateService.MessageHandler(mus_MessageUpdated);
            // The ServiceHost overload that takes an instance needs InstanceContextMode.Single,
            // which MessageUpdateService declares. It also means WCF calls the very object that
            // carries the handler attached above.
            new ServiceHost(mus).Open();
            new ServiceHost(typeof(Admin)).Open();
        }

        void mus_MessageUpdated(Messages.WS.Eventing.MessageTransferRequest req)
        {
            // WCF calls this on its own thread; the window's thread puts the text
            BeginInvoke(new Action(() => PutText(req.message.ToString(), "Message updated")));
        }

        public void PutText(object text)
        {
            // With an empty caption, PutText writes no caption line.
            PutText(text, "");
        }

        public void PutText(object text, string caption)
        {
            // Each entry is framed by separator lines, with the caption line first when one is
            // given.
            txtOutput.AppendText("\n########################\n\n");
            if (!caption.Equals(String.Empty))
            {
                txtOutput.AppendText("-------- " + caption + " ---------\n");
            }
            txtOutput.AppendText(text.ToString());
            txtOutput.AppendText("\n########################\n\n");
        }

        private void cmdSub_Click(object sender, EventArgs e)
        {
            SubscribeResponse resp = proxy.Subscribe();
            PutText(resp.Body.ToString(), "Subscribe");
        }

        private void cmdUnsub_Click(object sender, EventArgs e)
        {
            UnsubscribeResponse resp = proxy.Unsubscribe();
            // Prints the response object itself, where the other buttons print its Body.
            PutText(resp.ToString(), "Unsubscribe");
        }

        private void cmdRenew_Click(object sender, EventArgs e)
        {
            RenewResponse resp = proxy.Renew();
            PutText(resp.Body.ToString(), "Renew");
        }

        private void cmdGetStatus_Click(object sender, EventArgs e)
        {
            GetStatusResponse resp = proxy.GetStatus();
            PutText(resp.Body.ToString(), "Get status");
        }
    }
}

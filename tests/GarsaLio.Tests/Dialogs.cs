/*
 * Lets tests drive the Windows Forms side from the test thread. A Windows Forms timer fires its
 * Tick on this thread whenever a message loop is pumping. While a modal call blocks, that Tick
 * answers message boxes or performs scripted steps, and PumpUntil pumps the loop itself. Message
 * boxes are recognised as open forms that carry a private msgbox_text field, which is read by
 * reflection. SmtpListener is a one-connection mail endpoint on the loopback address that keeps
 * the body it receives in Message for the assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace GarsaLio.Tests
{
    /// <summary>
    /// Drives the window program's forms: answers the message boxes they show, and finds their
    /// controls by name.
    /// </summary>
    public static class Dialogs
    {
        /// <summary>
        /// Runs the action and closes each message box it shows with the answer; returns their
        /// texts.
        /// </summary>
        public static List<string> AnswerMessageBoxes(Action action, DialogResult answer = DialogResult.OK)
        {
            List<string> texts = new List<string>();
            // A forms timer, not a threading one, so Tick runs on this thread and may touch the
            // forms; it fires only while action pumps messages, as an open modal box does.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                string text = CloseMessageBox(answer);
                // Ticks that find no box return null and add nothing, so the list holds one text
                // per box closed, in the order they were closed.
                if (text != null)
                {
                    texts.Add(text);
                }
            };
            timer.Start();
            try
            {
                action();
            }
            finally
            {
                // Stopped in finally so that a throwing action leaves no timer answering boxes for
                // later tests.
                timer.Stop();
            }
            return texts;
        }

        /// <summary>
        /// Runs a modal dialog while a timer works through the steps, each of which returns
        /// true once it is done; asserts that all were done.
        /// </summary>
        public static void Drive(Action showModal, params Func<bool>[] steps)
        {
            // step is the index of the first step not yet done; each tick retries that step until
            // it returns true, so steps run in order and at most one finishes per tick.
            int step = 0;
            // After 60 seconds every open form is closed, which ends showModal, so the count check
            // below fails instead of the test hanging.
            DateTime end = DateTime.Now.AddSeconds(60);
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
            timer.Interval = 50;
            timer.Tick += delegate
            {
                if (step < steps.Length && steps[step]())
                {
                    step++;
                }
                if (DateTime.Now > end)
                {
                    foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                    {
                        form.Close();
                    }
                }
            };
            timer.Start();
            showModal();
            timer.Stop();
            Xunit.Assert.Equal(steps.Length, step);
        }

        public static T Open<T>() where T : Form
        {
            // The first open form of type T, or null when none is open.
            return Application.OpenForms.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// The text of an open message box, which it then closes with the answer; null when none
        /// is open.
        /// </summary>
        public static string CloseMessageBox(DialogResult answer = DialogResult.OK)
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                // Forms whose type has no such private instance field are skipped.
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    // Setting DialogResult on a modally shown form closes it with that answer;
                    // each call closes only the first box it finds.
                    form.DialogResult = answer;
                    return (string)text.GetValue(form);
                }
            }
            return null;
        }

        /// <summary>
        /// Lets the window program handle its events until the condition holds.
        /// </summary>
        public static void PumpUntil(Func<bool> condition)
        {
            // Polls roughly every 20 ms, pumping messages in between, for at most 60 seconds; the
            // final assert fails if the condition still does not hold.
            DateTime end = DateTime.Now.AddSeconds(60);
            while (!condition() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            Xunit.Assert.True(condition());
        }

        public static T Find<T>(Control form, string name) where T : Control
        {
            // Searches all nested controls; Single throws unless exactly one control has the name,
            // and the cast throws if that control is not a T.
            return (T)form.Controls.Find(name, true).Single();
        }

        public static void Select(Control form, string tabPage)
        {
            // The page's parent is cast to TabControl, and selecting the page there makes it the
            // shown tab.
            TabPage page = Find<TabPage>(form, tabPage);
            ((TabControl)page.Parent).SelectedTab = page;
        }
    }

    /// <summary>
    /// A mail server on 127.0.0.1 that takes one message.
    /// </summary>
    public class SmtpListener : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, which Port reads back after Start.
        /// </summary>
        private TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private Thread thread;
        public string Message;

        public SmtpListener()
        {
            listener.Start();
            // A background thread, so a listener that never gets a client does not keep the test
            // process alive.
            thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)listener.LocalEndpoint).Port; }
        }

        /// <summary>
        /// Serves one client with minimal SMTP replies: 220 on connect, 354 after DATA, 250 once a
        /// lone "." ends the body, 221 on QUIT, and 250 for any other command.
        /// </summary>
        private void Serve()
        {
            using (TcpClient client = listener.AcceptTcpClient())
            using (NetworkStream stream = client.GetStream())
            {
                StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                StreamWriter writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\r\n" };
                writer.WriteLine("220 localhost");
                StringBuilder data = new StringBuilder();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.StartsWith("DATA"))
                    {
                        writer.WriteLine("354 go on");
                        // Body lines up to the terminating "." keep their line breaks; Message is
                        // set on this thread only afterwards, so a reader must wait for the
                        // exchange to finish.
                        while ((line = reader.ReadLine()) != null && line != ".")
                        {
                            data.AppendLine(line);
                        }
                        Message = data.ToString();
                        writer.WriteLine("250 queued");
                    }
                    else if (line.StartsWith("QUIT"))
                    {
                        writer.WriteLine("221 bye");
                        break;
                    }
                    else
                    {
                        writer.WriteLine("250 ok");
                    }
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}

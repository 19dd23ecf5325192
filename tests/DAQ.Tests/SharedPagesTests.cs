using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using CommonServiceLocator;
using ComponentsWPF.ViewModels;
using Infrastructure.Events;
using Infrastructure.Resources;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.UnityExtensions;
using Unity;
using Unity.Lifetime;
using Xunit;

namespace DAQ.Tests
{
    /// <summary>
    /// The info pages of the shell: each shows the text of its StartInfo file, or says the file is
    /// missing. The path is relative, so the files are put in the working directory.
    /// </summary>
    [Collection("1 ViewModels")]
    public class InfoPagesTests
    {
        private static string PageText(string file)
        {
            switch (file)
            {
                case "Programmers.txt": return new ProgrammersViewModel().Text;
                case "jalrelix.txt": return new JalreLixViewModel().Text;
                case "Balance.txt": return new BalanceViewModel().Text;
                case "Measurements.txt": return new MeasurementsViewModel().Text;
                case "Presentation.txt": return new PresentationViewModel().Text;
            }
            throw new ArgumentException(file);
        }

        [Theory]
        [InlineData("Programmers.txt")]
        [InlineData("jalrelix.txt")]
        [InlineData("Balance.txt")]
        [InlineData("Measurements.txt")]
        [InlineData("Presentation.txt")]
        public void PageShowsItsStartInfoFile(string file)
        {
            // "StartInfo\x.txt": a file in the StartInfo folder on Windows, a file of that name here.
            string path = "StartInfo\\" + file;
            Directory.CreateDirectory("StartInfo");
            File.WriteAllText(path, "Line one\r\nLine two for " + file);
            try
            {
                Assert.Equal("Line one\r\nLine two for " + file, PageText(file));
            }
            finally
            {
                File.Delete(path);
            }

            Assert.Equal(string.Format(Strings.FormatFileNotFound, path), PageText(file));
        }
    }

    /// <summary>
    /// The console: lines published through ConsoleWritelineEvent, delivered on the UI thread.
    /// </summary>
    [Collection("1 ViewModels")]
    public class ConsoleTests
    {
        private static IEventAggregator Aggregator()
        {
            UnityContainer container = new UnityContainer();
            container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            ServiceLocator.SetLocatorProvider(() => new UnityServiceLocatorAdapter(container));
            return container.Resolve<IEventAggregator>();
        }

        /// <summary>
        /// Runs what was queued on this thread's dispatcher.
        /// </summary>
        private static void DeliverQueued()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => frame.Continue = false));
            Dispatcher.PushFrame(frame);
        }

        private static readonly Regex ConsoleLine = new Regex(@"^- \d\d:\d\d:\d\d line \d{4} -{60}$");

        [Fact]
        public void ConsoleShowsTimeStampedLinesAndKeepsTheNewestWithinItsCapacity()
        {
            IEventAggregator aggregator = Aggregator();
            ConsoleViewModel console = new ConsoleViewModel();
            ConsoleWritelineEvent ev = aggregator.GetEvent<ConsoleWritelineEvent>();

            ev.Publish("device attached");
            DeliverQueued();
            Assert.Matches(@"^- \d\d:\d\d:\d\d device attached" + Regex.Escape(Environment.NewLine) + "$", console.Text);

            // 1000 lines of 80-odd characters are far more than the 32 KB it holds: once past 90 %
            // it drops whole lines from the start, keeping the newest.
            for (int i = 0; i < 1000; i++)
            {
                ev.Publish(string.Format("line {0:0000} {1}", i, new string('-', 60)));
            }
            DeliverQueued();

            string text = console.Text;
            Assert.True(text.Length <= 0.9 * 32768 + 100, text.Length.ToString());
            string[] lines = text.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
            Assert.Equal("", lines.Last());
            Assert.All(lines.Take(lines.Length - 1), l => Assert.Matches(ConsoleLine, l));
            Assert.EndsWith("line 0999 " + new string('-', 60), lines[lines.Length - 2]);
            Assert.DoesNotContain("device attached", text);

            console.DeregisterComponents();
            ev.Publish("after deregistering");
            DeliverQueued();
            Assert.DoesNotContain("after deregistering", console.Text);
        }
    }
}

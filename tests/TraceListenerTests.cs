/*
 * Checks the program's trace listeners. With RsTraceListener registered, a failed Trace.Assert
 * must throw AssertionFailedException carrying the assert's message. Text written to
 * DebugTraceListener in pieces must reach log4net as one Debug event once a line ends, whether it
 * is written directly or through Trace.
 */
using System.Diagnostics;
using System.Linq;

using log4net.Appender;
using log4net.Config;
using Xunit;

namespace VelraTix.Tests
{
    public class TraceListenerTests
    {
        [Fact]
        public void FailedAssertThrowsWithItsMessage()
        {
            // Trace.Listeners is one list for the whole process, so the current listeners are
            // copied out before clearing and restored in finally; otherwise later tests would run
            // without them.
            TraceListener[] listeners = Trace.Listeners.Cast<TraceListener>().ToArray();
            Trace.Listeners.Clear();
            Trace.Listeners.Add(new RsTraceListener());
            try
            {
                AssertionFailedException ex = Assert.Throws<AssertionFailedException>(() => Trace.Assert(false, "capture queue empty"));
                Assert.Equal("capture queue empty", ex.Message);
            }
            finally
            {
                Trace.Listeners.Clear();
                Trace.Listeners.AddRange(listeners);
            }
        }

        [Fact]
        public void WriteThenWriteLineIsOneDebugEvent()
        {
            MemoryAppender appender = new MemoryAppender();
            // BasicConfigurator attaches the memory appender to log4net's root, so the test can
            // read back what was logged.
            BasicConfigurator.Configure(appender);

            DebugTraceListener listener = new DebugTraceListener();
            listener.Write("System.Windows.Data Warning: 4 : ");
            listener.WriteLine("Cannot find source");

            // Single fails on zero or on two matching events, so this proves the Write fragment is
            // held until WriteLine and sent joined as one message.
            log4net.Core.LoggingEvent logged = appender.GetEvents().Single(e => e.LoggerName == "DebugTraceListener");
            Assert.Equal(log4net.Core.Level.Debug, logged.Level);
            Assert.Equal("System.Windows.Data Warning: 4 : Cannot find source", logged.RenderedMessage);
        }

        [Fact]
        public void TraceLinesThroughRegisteredListenerAreOneDebugEvent()
        {
            MemoryAppender appender = new MemoryAppender();
            BasicConfigurator.Configure(appender);

            TraceListener[] listeners = Trace.Listeners.Cast<TraceListener>().ToArray();
            Trace.Listeners.Clear();
            Trace.Listeners.Add(new DebugTraceListener());
            try
            {
                // Two Write calls and one WriteLine through Trace must still arrive as a single
                // event, joined in call order.
                Trace.Write("System.Windows.Data ");
                Trace.Write("Warning: 4 : ");
                Trace.WriteLine("Cannot find source");
            }
            finally
            {
                Trace.Listeners.Clear();
                Trace.Listeners.AddRange(listeners);
            }

            log4net.Core.LoggingEvent logged = appender.GetEvents().Single(e => e.LoggerName == "DebugTraceListener");
            Assert.Equal("System.Windows.Data Warning: 4 : Cannot find source", logged.RenderedMessage);
        }
    }
}

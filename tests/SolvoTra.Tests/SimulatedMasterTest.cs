using System;
using System.Diagnostics;
using System.Threading;
using SolvoTra.ControlTool.SDK.Communication;
using SolvoTra.ControlTool.SDK.Types;
using SolvoTra.Simulation;
using SolvoTra.STIWrapper;
using Xunit;

namespace SolvoTra.Tests
{
    /// <summary>
    /// A simulated master on 127.0.0.1 and a free port, and the communication module set up for it
    /// as the app restores a saved master: the module's type created by Activator, its connection
    /// configuration read from the saved string.
    /// </summary>
    public abstract class SimulatedMasterTest : IDisposable
    {
        protected readonly SimulatedMaster _master = new SimulatedMaster(0);
        protected readonly IWiredCommunication _sti;

        protected SimulatedMasterTest()
        {
            _master.Start();
            _sti = (IWiredCommunication)Activator.CreateInstance(typeof(SerialTestInterface_t));
            _sti.ConnectionConfiguration.Deserialize($"TCPIP;127.0.0.1:{_master.Port}");
        }

        public void Dispose()
        {
            if (_sti.IsConnected) _sti.Disconnect();
            _master.Stop();
        }

        protected MasterIdentification_t Connect()
        {
            Assert.Equal(Result_t.SuccessResult, _sti.Connect(out var identification));
            return identification;
        }

        internal static void Until(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.ElapsedMilliseconds < 5000, "timed out");
                Thread.Sleep(20);
            }
        }
    }
}

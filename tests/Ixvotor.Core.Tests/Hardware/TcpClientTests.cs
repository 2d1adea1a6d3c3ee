using System;
using Ixvotor.Core.Communicate.Tcp;
using Ixvotor.Core.Hardware.Dps;
using Ixvotor.Core.Model;
using Ixvotor.Core.Model.Dps;
using Ixvotor.Core.Model.Enums;
using Ixvotor.Stubs.TesterStandIn;
using Xunit;

namespace Ixvotor.Core.Tests.Hardware
{
    public class TcpClientTests
    {
        [Fact]
        public void DpsForceThenReadThroughTcpClientGivesTheCodeOfTheForcedVoltage()
        {
            using var standIn = TesterStandIn.Start(0);
            using var client = new TCPClient(new CommunicateConfig { SlotNo = 1, RemoteIp = "127.0.0.1", RemotePort = standIn.PortOf(1), ReceiveTimeout = TimeSpan.FromSeconds(5) });
            var dps = new DpsHardware(64);

            client.Send(dps.GetDPSCmd(new[] { 1 }, DpsMode.FVMV_All, 1.2, DpsIRange._60mA, VRange.Normal));
            byte[] reply = client.Send(dps.GetReadAverageCmd(1, 0));

            // The code is the reply's first two bytes, high byte first.
            int code = reply[0] << 8 | reply[1];
            // 1.2 × 65535 / 25 = 3145.68, plus 22412 gives 25557.68, so only codes 25557 and 25558
            // pass.
            Assert.InRange(code, 22412 + 1.2 * 65535 / 25 - 1, 22412 + 1.2 * 65535 / 25 + 1);
            Assert.Empty(standIn.Errors);
        }
    }
}

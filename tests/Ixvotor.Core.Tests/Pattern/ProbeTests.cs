using System;
using Ixvotor.Core.Model.Pattern;
using Xunit;
using Xunit.Abstractions;

namespace Ixvotor.Core.Tests.Pattern
{
    public class ProbeTests
    {
        private readonly ITestOutputHelper _out;
        public ProbeTests(ITestOutputHelper o) { _out = o; }

        [Fact]
        public void Probe()
        {
            using var bench = new TestBench();
            var c = bench.Catalog.Configuration;
            _out.WriteLine($"{c.PatternVersion} {(int)c.PatternVersion} K7={c.MAX_K7_COUNT} start={c.StartK7Type} hw={c.HardwareAbstractVersion} erase={c.IS_CHECK_ONOR_ERASE} load={c.IS_CHECK_PATTERN_LOADING} readid={c.CheckReadId} spi={c.SNOR_SPI_RECVSTR_BYTES}");
            for (int k = 0; k < 4; k++) _out.WriteLine($"{(K7Type)k}");
            _out.WriteLine(Ixvotor.Core.Common.ApplicationDataPath.RootPath + " | " + bench.Root + " | " + bench.Catalog.GetObject<string>("WORKING_FOLDER"));
        }
    }
}

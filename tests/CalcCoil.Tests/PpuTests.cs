using CalcCoil;
using Xunit;

namespace CalcCoil.Tests
{
    public class PpuTests
    {
        [Fact]
        public void LiquidCoupledPairGetsValveAndPumpWithinAuthority()
        {
            var ppu = new DorlaniaPPULCHX(3000, 20, 30, 1, 1, 0);

            Assert.Equal(0, ppu.ErrorCode);
            Assert.StartsWith("PPU-LCHX", ppu.PPUCode);
            Assert.InRange(ppu.Authority, 0.3, 0.8);
            Assert.Equal("MHIL 302", ppu.PumpCodeName);
            Assert.True(ppu.SafetyOnPressure > 0);
        }
    }
}

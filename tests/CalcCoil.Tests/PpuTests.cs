using System;
using CalcCoil.States;
using Xunit;
using static CalcCoil.Tests.WaterJobTests;

namespace CalcCoil.Tests
{
    public class PpuTests
    {
        [Fact]
        public void LiquidCoupledPairGetsValveAndPumpWithinAuthority()
        {
            // 1.5 m3/h through 15 kPa: Kv 3.87, valve Kvs 4 drops 100 * (1.5 / 4)^2 = 14.06 kPa against 10 kPa of the coil
            var ppu = new DorlaniaPPULCHX(1500, 10, 15, 0, 1, 1);

            Assert.Equal(0, ppu.ErrorCode);
            Assert.Equal(4, ppu.Kvs);
            Assert.Equal(14.0625, ppu.FinalValvePD, 9);
            Assert.Equal(14.0625 / 24.0625, ppu.Authority, 9);
            Assert.Equal("PPU-LCHX-FQ-L-20-MHIL 302", ppu.PPUCode);
            Assert.True(ppu.SafetyOnPressure > 0);

            // 20 m3/h takes the fourth pump: its price, its frequency converter, the fittings and the margin
            ppu = new DorlaniaPPULCHX(20000, 20, 30, 0, 1, 0);
            Assert.Equal("MHI 1603", ppu.PumpCodeName);
            Assert.Equal((333.2 + 215 + 112.63032900834105 + 40) * 1.6, ppu.PrimeCost, 9);
        }

        [Fact]
        public void LiquidCoupledPairWithoutPumpForTheHeadIsRefused()
        {
            var ppu = new DorlaniaPPULCHX(30000, 150, 150, 1, 1, 0);

            Assert.Equal(243, ppu.ErrorCode);
            Assert.Equal("No pump delivers the needed head at this flow.", ppu.ErrorMessage);
        }

        [Fact]
        public void HeaterPpuFromCapacityPicksValveAndPump()
        {
            string s = "20;1;70;50;15;0;0;0;0;0;1;0";
            Calculations.ExtPpuCalc(ref s);
            string[] a = s.Split(';');
            double[] n = Numbers(s);

            Assert.StartsWith("PPU-HW-3R-", a[0]);
            Assert.Equal(20, n[1], 0.001);
            Assert.Contains(n[2], new[] { 0.4, 0.63, 1, 1.6, 2.5, 4.0, 6.3, 10, 16, 25, 40, 60, 90, 150 });
            Assert.InRange(n[4], 0.3, 0.8);
            Assert.NotEmpty(a[8]);
        }

        [Fact]
        public void GlycolFlowGivesCapacityFromItsHeatCapacity()
        {
            var ppu = new DorlaniaPPU(1000, 0, 7, 12, 20, 0, 0, 0, (int)GlycolType.WaterEthyleneVolume, 30, 1, 0);

            Assert.Equal(0, ppu.ErrorCode);
            double massRatio = CommonCoilCalculation.MassRatioFromVol(7, FluidType.WaterEthylene, 30);
            double density = CommonCoilCalculation.GetFluidDensity(9.5, FluidType.WaterEthylene, massRatio);
            double cp = CommonCoilCalculation.GetWaterHeatCapacity(9.5, FluidType.WaterEthylene, massRatio, 250000);
            Assert.Equal(1000 * density / 3600000 * cp * 5, ppu.TotalCapacity, ppu.TotalCapacity * 0.02);
            Assert.StartsWith("PPU-CW-", ppu.PPUCode);
        }

        [Fact]
        public void GlycolShareAndAvailablePressureAreChecked()
        {
            Assert.Equal(216, new DorlaniaPPU(20, 1, 70, 50, 15, 0, 0, 0, 1, 70, 1, 0).ErrorCode);
            Assert.Equal(241, new DorlaniaPPU(20, 1, 70, 50, 15, 5, 0, 0, 0, 0, 1, 0).ErrorCode);
            // 10 m at 3000 Pa/m take 30 kPa of the 20 kPa available
            Assert.Equal(244, new DorlaniaPPU(20, 1, 70, 50, 15, 20, 10, 3000, 0, 0, 1, 0).ErrorCode);
        }
    }

    public class AirMixingTests
    {
        static double Enthalpy(double t, double rh) => CoolProp.HAPropsSI("Hda", "T", 273.15 + t, "R", 0.01 * rh, "P", 101325);
        static double HumRatio(double t, double rh) => CoolProp.HAPropsSI("W", "T", 273.15 + t, "R", 0.01 * rh, "P", 101325);

        [Fact]
        public void MixedStateIsTheFlowWeightedMean()
        {
            string s = "1000;2000;-10;22;90;40";
            Calculations.AirMixingCalc(ref s);
            double[] a = Numbers(s);

            Calculations.AirMixCalc(1000, 2000, -10, 22, 90, 40, 101325, out double q3, out double h3, out double x3, out double t3, out double rh3);

            Assert.Equal(3000, a[0]);
            Assert.Equal((1000 * Enthalpy(-10, 90) + 2000 * Enthalpy(22, 40)) / 3000, h3, 1e-6);
            Assert.Equal((1000 * HumRatio(-10, 90) + 2000 * HumRatio(22, 40)) / 3000, x3, 1e-9);
            Assert.Equal(h3, CoolProp.HAPropsSI("Hda", "T", 273.15 + t3, "W", x3, "P", 101325), 1.0);
            Assert.Equal(t3, a[1], 1e-9);
            Assert.Equal(rh3, a[2], 1e-9);
        }

        [Fact]
        public void MixingColdAndWarmHumidAirCapsAtSaturation()
        {
            Calculations.AirMixCalc(1000, 1000, -15, 35, 95, 95, 101325, out _, out double h3, out double x3, out double t3, out double rh3);

            Assert.True(x3 < (HumRatio(-15, 95) + HumRatio(35, 95)) / 2);
            Assert.Equal(100, rh3, 0.01);
            Assert.Equal(h3, CoolProp.HAPropsSI("Hda", "T", 273.15 + t3, "R", 1.0, "P", 101325), 1.0);
        }
    }
}

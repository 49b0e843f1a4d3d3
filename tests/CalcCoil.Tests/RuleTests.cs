using System;
using CalcCoil.Coils.Freon;
using CalcCoil.Coils.Water;
using CalcCoil.Dimensions;
using CalcCoil.States;
using Xunit;

namespace CalcCoil.Tests
{
    public class NumMethodsTests
    {
        [Fact]
        public void NarrowGuessIsWidenedAndMissingRootIsMinusHundred()
        {
            Assert.Equal(7.5, NumMethods.RootFinding(x => x - 7.5, 0, 1, 1e-6, false), 5);
            Assert.Equal(-100, NumMethods.RootFinding(x => x * x + 1, -1, 1, 1e-6, false));
        }

        [Fact]
        public void GuessedIntervalIsSearchedPastTheNearerEndAndMayBeReversed()
        {
            Assert.Equal(7.5, NumMethods.RootFinding(x => x - 7.5, 0, 2, 1e-6), 5);
            // a step may land where the caller maps NaN to -1000: the root is still the real crossing before it
            Assert.Equal(5, NumMethods.RootFinding(x => x < 6 ? 5 - x : -1000, 0, 2, 1e-6), 5);
            Assert.Equal(1, NumMethods.RootFinding(x => x * x + 1, 1, 2));
            Assert.Equal(Math.Sqrt(2), NumMethods.RootFinding(x => x * x - 2, 3, 0, 1e-8), 7);
        }

        [Fact]
        public void IntegralIsSignedByDirection()
        {
            Assert.Equal(8.0 / 3, NumMethods.Integrate(x => x * x, 0, 2, 1e-6), 6);
            Assert.Equal(-8.0 / 3, NumMethods.Integrate(x => x * x, 2, 0, 1e-6), 6);
            Assert.Equal(0, NumMethods.Integrate(x => 1 / x, 3, 3, 1e-6));
        }

        [Fact]
        public void DerivativeIsExactForQuartics()
        {
            Assert.Equal(32, NumMethods.DerivativeOh4Central1(x => Math.Pow(x, 4), 2, 0.1), 9);
        }
    }

    public class RefrigerantCycleTests
    {
        static T Coil<T>(double condensing, double hotGas) where T : FreonCoil, new()
        {
            var coil = new T();
            coil.SetInputData(new InputData(new AirParameters(50, 28), new AirParameters(), null, null),
                new UsageDataFreon(3000, 5, condensing, hotGas, 3, 5, RefrigerantType.R410A, coilCapacity: 20),
                new FreonCoilDimensions(GeometryType.G1, 600, 1000, finPitch: 2.5));
            return coil;
        }

        [Fact]
        public void EvaporatorCycleFollowsThePressureDropAndTheCondensingTemperature()
        {
            var evaporator = Coil<Evaporator>(45, 0);
            evaporator.UsageDataFreon.setCycle(evaporator, 20);
            var cycle = (RefrigerantCycleEvaporator)evaporator.UsageDataFreon.RefrCycle;
            RefrigerantPoint p5 = cycle.Point5, p61 = cycle.Point61;
            double x = cycle.xActualQuality;

            Assert.Equal(0.2, p5.Pressure - p61.Pressure, 9);
            Assert.Equal(5, cycle.Point6ss.Temperature, 3);
            Assert.Equal(cycle.Point4.Enthalpy, p5.Enthalpy, 6);
            Assert.InRange(x, 0.001, 0.999);
            Assert.Equal(1, cycle.Point5.CapacityPart + cycle.Point6ss.CapacityPart, 9);

            cycle.EvaporatorCycleFix(60);
            Assert.True(cycle.Point5.Pressure > p5.Pressure);
            Assert.True(cycle.Point5.Temperature > p5.Temperature);
            cycle.EvaporatorCycleFix(20);
            Assert.Equal(p5.Pressure, cycle.Point5.Pressure, 12);
            Assert.Equal(x, cycle.xActualQuality, 12);

            var warmer = Coil<Evaporator>(55, 0);
            warmer.UsageDataFreon.setCycle(warmer, 20);
            Assert.True(warmer.UsageDataFreon.RefrCycle.xActualQuality > x);
        }

        [Fact]
        public void CondenserZonesShareTheDutyAndHotGasIsFormedWhenNotGiven()
        {
            var condenser = Coil<Condenser>(45, 70);
            condenser.UsageDataFreon.setCycle(condenser, 30);
            RefrigerantCycle given = condenser.UsageDataFreon.RefrCycle;
            var formed = Coil<Condenser>(45, 0);
            formed.UsageDataFreon.setCycle(formed, 30);

            Assert.Equal(70, given.Point23.Temperature, 6);
            Assert.Equal(45, given.Point3ss.Temperature, 3);
            Assert.Equal(given.Point4s.Temperature - 3, given.Point4.Temperature, 6);
            Assert.Equal(0.3, given.Point23.Pressure - given.Point4.Pressure, 9);
            Assert.Equal(1, given.Point23.CapacityPart + given.Point3ss.CapacityPart + given.Point4s.CapacityPart, 9);
            Assert.True(formed.UsageDataFreon.RefrCycle.Point23.Temperature > formed.UsageDataFreon.RefrCycle.Point3ss.Temperature + 3);
        }
    }

    public class PsychrometricsTests
    {
        [Fact]
        public void MoistAirAndGlycolPropertiesAtKnownStates()
        {
            double w = CommonCoilCalculation.GetHumidityRatio(30, 50, 101325);
            double h = CommonCoilCalculation.GetEnthalpyFromHumRatio(30, w, 101325);

            Assert.Equal(0.0133, w, 3);
            Assert.Equal(64.2, 0.001 * h, 0.3);
            Assert.Equal(30, CommonCoilCalculation.GetTempFromHumRatio(h, w, 101325), 6);
            Assert.Equal(18.4, CommonCoilCalculation.GetDewTemp(30, 50, 101325), 0.2);

            Assert.True(CommonCoilCalculation.GetFluidDensity(20, FluidType.WaterEthylene, 30) > CommonCoilCalculation.GetFluidDensity(20, FluidType.CleanWater, 0));
            Assert.True(CommonCoilCalculation.GetWaterHeatCapacity(20, FluidType.WaterEthylene, 30, 250000)
                < CommonCoilCalculation.GetWaterHeatCapacity(20, FluidType.CleanWater, 0, 250000));
        }
    }

    public class ManifoldTests
    {
        [Fact]
        public void EqualTopAndBottomAnglesBothCountTheirBend()
        {
            // 3 rows, 42 mm header: both sides drilled at 15°, x0 = xp0 = round((21 + 16.97) * sin 15°, 1) = 9.8 mm
            int[] collector = CommonCoilCalculation.ManifoldDimensions(0, 0.042, false, 3, 10, 0, 15);

            Assert.Equal(new[] { 0, 29, 72, 29, 130 }, collector);
        }
    }

    public class InputCheckTests
    {
        [Fact]
        public void MistakesInTheInputGiveTheirCodes()
        {
            // air out within 3 K of the water in
            string heater = "600;1;1000;1;2.5;0;3000;0;80;68;0;70;50;0;20;0;0;1;0;40;150;1;0;0;0;0;0;0;0;10;0;101325;0;0";
            Calculations.ExtWaterCalc(ref heater);
            Assert.StartsWith("249;", heater);

            // cooler water leaving colder than it enters
            string cooler = "600;1;1000;1;2.5;0;3000;28;50;18;0;7;5;0;30;0;0;1;0;40;150;0;0;0;0;0;0;0;0;10;0;101325;0;0";
            Calculations.ExtWaterCalc(ref cooler);
            Assert.StartsWith("212;", cooler);

            // step capacities that do not add up to the coil capacity
            string evaporator = "900;1;1500;1;2.5;0;6000;28;50;40;1;5;45;3;5;50;0;1;20;10;0;0;0;0;1;0;40;150;0;0;1;0;0;0;10;0;101325;0;0";
            Calculations.ExtEvaporatorCalc(ref evaporator);
            Assert.StartsWith("237;", evaporator);
        }
    }
}

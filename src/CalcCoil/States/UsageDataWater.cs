/*
 * Stores the fluid side of a water coil's usage data and derives the fluid properties used for
 * heat transfer. The constructor records the inputs and calls SetRatios at the inlet temperature
 * to fix the fluid type and both glycol ratios. setFluidData later evaluates density, heat
 * capacity, viscosity and conductivity at inlet and outlet temperatures, averages them and fills
 * the internal fields. setVolFlowrate and setTwaterIn change inputs only, so setFluidData must run
 * again afterwards, and SetRatios too if the ratios should follow a new inlet temperature.
 */
using System;

namespace CalcCoil.States
{
    public class UsageDataWater : UsageData
    {
        public int WaterPressure { get; private set; }

        public FluidType FluidType { get; private set; }

        public double GlycolVolRatio { get; private set; }

        public double GlycolMassRatio { get; private set; }

        public double? WaterOutTemp { get; private set; }

        public double FluidVolFlowrate { get; private set; }

        public bool FreezingSensor { get; private set; }

        /// <summary>
        /// All internal fields below stay 0 until setFluidData runs and are overwritten on each
        /// call.
        /// </summary>
        internal double averageFluidSpecHeatCapacity;
        internal double fluidThermalConductance;
        internal double minThermalConductance;
        internal double maxThermalConductance;
        internal double thermalConductanceRatio;
        internal double averageFluidDensity;
        internal double averageDynamicFluidViscosity;
        internal double averageThermalConductivity;
        internal double prandtlNumber;

        private GlycolType _glycolType;
        /// <summary>
        /// Read as a volume or a mass ratio depending on _glycolType.
        /// </summary>
        private double _glycolRatio;
        private double _tWaterIn;
        /// <summary>
        /// Only setFluidData sets this; the nullable WaterOutTemp input is not copied into it.
        /// </summary>
        private double _tWaterOut;
        internal double fluidMassFlowRate;

        public UsageDataWater(double airVolFlowRate, double tWaterIn, double hydraulicPressureDrop = 0, double? airOutTemp = null, double coilCapacity = 0,
            int rowsNumber = 0, int circuitsNumber = 0, int atmPressure = 101325,
            int waterPressure = 250000, double? tWaterOut = null, double fluidVolFlowrate = 0, GlycolType glycolType = GlycolType.NoGlycol, double glycolRatio = 0,
            bool freezSensor = false,
            InspectionSide inspSide = CalcCoil.States.InspectionSide.IS1, ReserveType reserveType = CalcCoil.States.ReserveType.CapacityReserve, double reserve = 0,
            string productName = "")
            : base(airVolFlowRate, hydraulicPressureDrop, airOutTemp, coilCapacity, rowsNumber, circuitsNumber, atmPressure, inspSide, reserveType, reserve, productName)
        {
            WaterPressure = waterPressure;
            WaterOutTemp = tWaterOut;
            FluidVolFlowrate = fluidVolFlowrate;
            _glycolType = glycolType;
            _glycolRatio = glycolRatio;
            _tWaterIn = tWaterIn;
            FreezingSensor = freezSensor;
            SetRatios(_tWaterIn);
        }
        /// <summary>
        /// The ratio given is kept in its own form, and the other form is converted at tWater and
        /// WaterPressure. For example, WaterPropyleneVolume with ratio 40 sets GlycolVolRatio to 40
        /// and computes GlycolMassRatio. Hycool30 treats the ratio as a mass ratio.
        /// </summary>
        internal void SetRatios(double tWater)
        {
            switch (_glycolType)
            {
                case GlycolType.NoGlycol:
                    FluidType = CalcCoil.States.FluidType.CleanWater;
                    GlycolVolRatio = 0;
                    GlycolMassRatio = 0;
                    break;
                case GlycolType.WaterEthyleneVolume:
                    FluidType = CalcCoil.States.FluidType.WaterEthylene;
                    GlycolVolRatio = _glycolRatio;
                    GlycolMassRatio = CommonCoilCalculation.MassRatioFromVol(tWater, FluidType, GlycolVolRatio, WaterPressure);
                    break;
                case GlycolType.WaterEthyleneMass:
                    FluidType = CalcCoil.States.FluidType.WaterEthylene;
                    GlycolMassRatio = _glycolRatio;
                    GlycolVolRatio = CommonCoilCalculation.VolRatioFromMass(tWater, FluidType, GlycolMassRatio, WaterPressure);
                    break;
                case GlycolType.WaterPropyleneVolume:
                    FluidType = CalcCoil.States.FluidType.WaterPropylene;
                    GlycolVolRatio = _glycolRatio;
                    GlycolMassRatio = CommonCoilCalculation.MassRatioFromVol(tWater, FluidType, GlycolVolRatio, WaterPressure);
                    break;
                case GlycolType.WaterPropyleneMass:
                    FluidType = CalcCoil.States.FluidType.WaterPropylene;
                    GlycolMassRatio = _glycolRatio;
                    GlycolVolRatio = CommonCoilCalculation.VolRatioFromMass(tWater, FluidType, GlycolMassRatio, WaterPressure);
                    break;
                case GlycolType.Hycool30:
                    FluidType = CalcCoil.States.FluidType.WaterHycool;
                    GlycolMassRatio = _glycolRatio;
                    GlycolVolRatio = CommonCoilCalculation.VolRatioFromMass(tWater, FluidType, GlycolMassRatio, WaterPressure);
                    break;
                // An unlisted glycol type leaves FluidType and both ratios unchanged.
                default:
                    break;
            }
        }
        internal void setVolFlowrate(double fluidVolFlowrate)
        {
            FluidVolFlowrate = fluidVolFlowrate;
        }
        /// <summary>
        /// Changes only the stored inlet temperature; glycol ratios and derived properties are not
        /// recomputed here.
        /// </summary>
        internal void setTwaterIn(double temperature)
        {
            _tWaterIn = temperature;
        }
        /// <summary>
        /// Mass flow uses density at the inlet temperature only, while the averages use the mean of
        /// inlet and outlet values. The capacity-rate ratio lies between 0 and 1 for positive
        /// rates. With zero fluid flow it is 0, and with both rates zero it is NaN.
        /// </summary>
        internal void setFluidData(double tWaterOut, double airThermalConductance)
        {
            fluidMassFlowRate = FluidVolFlowrate * (CommonCoilCalculation.GetFluidDensity(_tWaterIn, FluidType, GlycolMassRatio, WaterPressure) / 3600000.0);
            _tWaterOut = tWaterOut;
            averageFluidSpecHeatCapacity = (CommonCoilCalculation.GetWaterHeatCapacity(_tWaterIn, FluidType, GlycolMassRatio, WaterPressure)
                + CommonCoilCalculation.GetWaterHeatCapacity(_tWaterOut, FluidType, GlycolMassRatio, WaterPressure)) * 0.5;


            fluidThermalConductance = averageFluidSpecHeatCapacity * fluidMassFlowRate;
            minThermalConductance = Math.Min(airThermalConductance, fluidThermalConductance);
            maxThermalConductance = Math.Max(airThermalConductance, fluidThermalConductance);
            thermalConductanceRatio = minThermalConductance / maxThermalConductance;
            averageFluidDensity = (CommonCoilCalculation.GetFluidDensity(_tWaterIn, FluidType, GlycolMassRatio, WaterPressure)
                + CommonCoilCalculation.GetFluidDensity(_tWaterOut, FluidType, GlycolMassRatio, WaterPressure)) * 0.5;
            averageDynamicFluidViscosity = (CommonCoilCalculation.GetWaterDynamicViscosity(_tWaterIn, FluidType, GlycolMassRatio, WaterPressure)
                + CommonCoilCalculation.GetWaterDynamicViscosity(_tWaterOut, FluidType, GlycolMassRatio, WaterPressure)) * 0.5;
            averageThermalConductivity = (CommonCoilCalculation.GetWaterThermalConductivity(_tWaterIn, FluidType, GlycolMassRatio, WaterPressure)
                + CommonCoilCalculation.GetWaterThermalConductivity(_tWaterOut, FluidType, GlycolMassRatio, WaterPressure)) * 0.5;
            // Built from the averaged viscosity, heat capacity and conductivity computed just
            // above, so it must come last.
            prandtlNumber = CommonCoilCalculation.GetPrandtlNumber(averageDynamicFluidViscosity, averageFluidSpecHeatCapacity, averageThermalConductivity);
        }
    }
}

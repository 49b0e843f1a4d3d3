using static CalcCoil.CommonCoilCalculation;

namespace CalcCoil.States
{
    /// <summary>
    /// Fluid state at one point. Derived values stay zero until setMainParameters runs with a
    /// temperature set.
    /// </summary>
    public class WaterParameters
    {
        /// <summary>
        /// Water temperature in the point of interest, °C
        /// </summary>
        public double? Temperature { get; private set; }

        /// <summary>
        /// Water density in the point of interest, kg·m^-3
        /// </summary>
        public double Density { get; private set; }

        /// <summary>
        /// Water specific heat capacity in the point of interest, J·kg^-1·K^-1
        /// </summary>
        public double HeatCapacity { get; private set; }

        /// <summary>
        /// Actual water volume flow rate in the point of interest, m^3·s^-1
        /// </summary>
        public double ActualFlowrate { get; private set; }


        /// <summary>
        /// It is a constructor of the class
        /// </summary>
        public WaterParameters(double? temperature = null)
        {
            Temperature = temperature;
        }


        /// <summary>
        /// With a null Temperature, nothing changes and earlier values remain. ActualFlowrate
        /// scales the passed flow by Density over the same fixed divisor used in
        /// WaterCoil.calculateAirDp.
        /// </summary>
        internal void setMainParameters(FluidType fluidType, double glycolMassRatio, double airVolFlowrate, int waterPressure)
        {
            if (Temperature != null)
            {
                Density = GetFluidDensity((double)Temperature, fluidType, glycolMassRatio, waterPressure);
                HeatCapacity = GetWaterHeatCapacity((double)Temperature, fluidType, glycolMassRatio, waterPressure);
                ActualFlowrate = airVolFlowrate * Density / 1.19935927676075;
            }
        }

        /// <summary>
        /// Only stores the value. setMainParameters must run again to refresh Density, HeatCapacity
        /// and ActualFlowrate.
        /// </summary>
        internal void setTemperature(double temperature)
        {
            Temperature = temperature;
        }
    }
}

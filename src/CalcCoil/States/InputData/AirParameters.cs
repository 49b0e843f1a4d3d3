using static CalcCoil.CommonCoilCalculation;

namespace CalcCoil.States
{
    /// <summary>
    /// Air state at one point. Temperature and RelHumidity are nullable, but the computing methods
    /// cast them, so they must be set first or the cast throws InvalidOperationException.
    /// </summary>
    public class AirParameters
    {
        /// <summary>
        /// Air temperature in the point of interest, °C
        /// </summary>
        public double? Temperature { get; private set; }

        /// <summary>
        /// Relative humidity of air in the point of interest, %
        /// </summary>
        public double? RelHumidity { get; private set; }

        /// <summary>
        /// Air humidity ratio in the point of interest, kg·kg^-1
        /// </summary>
        public double HumRatio { get; private set; }

        /// <summary>
        /// Air enthalpy in the point of interest, kJ·kg^-1
        /// </summary>
        public double Enthalpy { get; private set; }

        /// <summary>
        /// Air density in the point of interest, kg·m^-3
        /// </summary>
        public double Density { get; private set; }

        /// <summary>
        /// Air specific heat capacity in the point of interest, J·kg^-1·K^-1
        /// </summary>
        public double SpecHeatCapacity { get; private set; }

        /// <summary>
        /// Actual air volume flow rate in the point of interest, m^3·s-1
        /// </summary>
        public double ActualVolFlowrate { get; private set; }

        /// <summary>
        /// Air dynamic viscosity in the point of interest, N·s·m^-2
        /// </summary>
        public double DynamicViscosity { get; private set; }

        /// <summary>
        /// Air thermal conductivity in the point of interest, W·m^-1·K^-1
        /// </summary>
        public double ThermalConductivity { get; private set; }

        /// <summary>
        /// Air dew point temperature in the point of interest, °C
        /// </summary>
        public double DewPointTemperature { get; private set; }

        /// <summary>
        /// Air dew point enthalpy in the point of interest, kJ·kg^-1
        /// </summary>
        public double DewPointEnthalpy { get; private set; }



        /// <summary>
        /// It is a constructor of the class
        /// </summary>
        public AirParameters(double? relHumidity = null, double? temperature = null)
        {
            Temperature = temperature;
            RelHumidity = relHumidity;
        }


        /// <summary>
        /// Inlet path: the humidity ratio comes from temperature and RH first, because
        /// setPsychroParameters reads HumRatio.
        /// </summary>
        internal void setMainParameters(int atmPressure)
        {
            HumRatio = GetHumidityRatio((double)Temperature, (double)RelHumidity, atmPressure);
            setPsychroParameters(atmPressure);
        }

        /// <summary>
        /// Only stores the value. Derived properties are not refreshed until setPsychroParameters
        /// runs.
        /// </summary>
        internal void setHumRatio(double humRatio)
        {
            HumRatio = humRatio;
        }

        /// <summary>
        /// Only stores the value. Derived properties are not refreshed until setPsychroParameters
        /// runs.
        /// </summary>
        internal void setRelHumidity(double relHumidity)
        {
            RelHumidity = relHumidity;
        }

        /// <summary>
        /// Outlet path: the humidity ratio is given and RH is derived from it. RH must be set
        /// before setPsychroParameters, which passes it to density, heat capacity and the other
        /// calls.
        /// </summary>
        internal void setAirOutParameters(int atmPressure, double humRatio)
        {
            HumRatio = humRatio;
            RelHumidity = GetRelHumFromHumRatio((double)Temperature, HumRatio, atmPressure);
            setPsychroParameters(atmPressure);
        }


        internal void setPsychroParameters(int atmPressure)
        {
            Enthalpy = GetEnthalpyFromHumRatio((double)Temperature, HumRatio, atmPressure);
            Density = GetAirDensity(atmPressure, (double)Temperature, (double)RelHumidity);
            SpecHeatCapacity = GetSpecAirHeatCapacity((double)Temperature, (double)RelHumidity, atmPressure);
            DynamicViscosity = GetAirDynamicViscosity((double)Temperature, (double)RelHumidity, atmPressure);
            ThermalConductivity = GetAirThermalConductivity((double)Temperature, (double)RelHumidity, atmPressure);

            DewPointTemperature = GetDewTemp((double)Temperature, (double)RelHumidity, atmPressure);
            // Dew-point enthalpy is taken at saturation, 100% RH, at the dew-point temperature.
            DewPointEnthalpy = GetEnthalpyFromHumRatio(DewPointTemperature, GetHumidityRatio(DewPointTemperature, 100, atmPressure), atmPressure);
        }


        /// <summary>
        /// Only stores the value. Derived properties are not refreshed until a set method runs.
        /// </summary>
        internal void setTemperature(double temperature)
        {
            Temperature = temperature;
        }
    }
}

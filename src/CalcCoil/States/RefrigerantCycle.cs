using CalcCoil.Coils.Freon;
using System;

namespace CalcCoil.States
{
    /// <summary>
    /// Freono būsenos taškas: temperatūra °C, slėgis bar (abs.), entalpija kJ/kg, tankis kg/m3, savitasis tūris m3/kg
    /// </summary>
    public class RefrigerantPoint
    {
        public double Temperature { get; private set; }
        public double Pressure { get; private set; }
        public double Enthalpy { get; private set; }
        public double Density { get; private set; }
        public double Volume { get { return 1 / Density; } }
        public double DynamicViscosity { get; private set; }        // Pa s
        public double ThermalConductivity { get; private set; }     // W/(m K)
        public double PrandtlNumber { get; private set; }
        public double SpecHeatCapacity { get; private set; }        // J/(kg K)
        public double SurfTension { get; private set; }             // N/m
        public double CapacityPart { get; internal set; }           // zonos galios dalis, saugoma zonos pradžios taške

        /// <summary>
        /// Būsena iš dviejų CoolProp įėjimų (SI vienetai)
        /// </summary>
        internal RefrigerantPoint(string fluid, string name1, double value1, string name2, double value2)
        {
            // All properties come from the same two inputs. Only T, P and H are converted (K→°C,
            // Pa→bar, J/kg→kJ/kg); the rest stay in SI units.
            Func<string, double> props = output => CoolProp.PropsSI(output, name1, value1, name2, value2, fluid);
            Temperature = props("T") - 273.15;
            Pressure = 1e-5 * props("P");
            Enthalpy = 0.001 * props("H");
            Density = props("D");
            DynamicViscosity = props("V");
            ThermalConductivity = props("L");
            SpecHeatCapacity = props("C");
            // Dimensionless only because cp, viscosity and conductivity are all still in SI units
            // here.
            PrandtlNumber = SpecHeatCapacity * DynamicViscosity / ThermalConductivity;
            SurfTension = props("I");
        }

        /// <summary>
        /// Dvifazis taškas, kurio sausumas x, tarp soties skysčio ir garų
        /// </summary>
        internal RefrigerantPoint(RefrigerantPoint liquid, RefrigerantPoint vapour, double x)
        {
            Temperature = liquid.Temperature;
            Pressure = liquid.Pressure;
            // Enthalpy mixes linearly in quality. Density mixes through specific volume: with x =
            // 0.5, ρl = 1200 and ρv = 30, 1/(0.5/30 + 0.5/1200) ≈ 58.5.
            Enthalpy = liquid.Enthalpy + x * (vapour.Enthalpy - liquid.Enthalpy);
            Density = 1 / (x / vapour.Density + (1 - x) / liquid.Density);
            DynamicViscosity = 1 / (x / vapour.DynamicViscosity + (1 - x) / liquid.DynamicViscosity);
            ThermalConductivity = x * vapour.ThermalConductivity + (1 - x) * liquid.ThermalConductivity;
            SpecHeatCapacity = x * vapour.SpecHeatCapacity + (1 - x) * liquid.SpecHeatCapacity;
            PrandtlNumber = SpecHeatCapacity * DynamicViscosity / ThermalConductivity;
            // Temperature, pressure and surface tension come from the liquid, so both endpoints
            // must be at the same saturation pressure.
            SurfTension = liquid.SurfTension;
        }
    }

    /// <summary>
    /// Šaldymo ciklo taškai: 23 karštos dujos kondensatoriaus įėjime, 3ss kondensacijos pradžia, 4s kondensacijos pabaiga,
    /// 4 peršaldytas skystis; 5 garintuvo įėjimas po droseliavimo, 5s ir 6ss soties skystis ir garai, 61 perkaitinti garai
    /// </summary>
    public abstract class RefrigerantCycle
    {
        public RefrigerantPoint Point23 { get; protected set; }
        public RefrigerantPoint Point3ss { get; protected set; }
        public RefrigerantPoint Point4s { get; protected set; }
        public RefrigerantPoint Point4 { get; protected set; }
        public RefrigerantPoint Point5 { get; protected set; }
        public RefrigerantPoint Point5s { get; protected set; }
        public RefrigerantPoint Point6ss { get; protected set; }
        public RefrigerantPoint Point61 { get; protected set; }
        public double xActualQuality { get; protected set; }

        protected readonly UsageDataFreon usageData;
        protected readonly string fluid;

        protected RefrigerantCycle(FreonCoil koilas)
        {
            usageData = koilas.UsageDataFreon;
            // The enum member name is passed straight to CoolProp as the fluid name.
            fluid = usageData.RefrigerantType.ToString();
        }

        /// <summary>
        /// Pressures here are in bar and temperatures in °C. They are converted to Pa and K for
        /// CoolProp.
        /// </summary>
        protected RefrigerantPoint Saturated(double pressureBar, double quality)
        {
            return new RefrigerantPoint(fluid, "P", 1e5 * pressureBar, "Q", quality);
        }

        protected RefrigerantPoint AtPT(double pressureBar, double temperature)
        {
            return new RefrigerantPoint(fluid, "P", 1e5 * pressureBar, "T", 273.15 + temperature);
        }

        protected double SaturationPressure(double temperature)
        {
            // Bubble-point (Q = 0) pressure at the given temperature, in bar.
            return 1e-5 * CoolProp.PropsSI("P", "T", 273.15 + temperature, "Q", 0, fluid);
        }
    }

    /// <summary>
    /// Garintuvo ciklas: garavimo temperatūra - soties garų (6ss) temperatūra išėjime; slėgio kritimas hydrPd (kPa) pakelia įėjimo slėgį
    /// </summary>
    public class RefrigerantCycleEvaporator : RefrigerantCycle
    {
        public RefrigerantCycleEvaporator(FreonCoil koilas, double hydrPd) : base(koilas)
        {
            double condensingPressure = SaturationPressure(usageData.CondensationTemperature);
            // When Subcooling is 0 or less, the liquid entering the throttle is saturated at the
            // condensing pressure.
            Point4 = usageData.Subcooling > 0
                ? AtPT(condensingPressure, usageData.CondensationTemperature - usageData.Subcooling)
                : Saturated(condensingPressure, 0);
            Point6ss = Saturated(SaturationPressure(usageData.EvaporationTemperature), 1);
            Point61 = usageData.Superheating > 0
                ? AtPT(Point6ss.Pressure, Point6ss.Temperature + usageData.Superheating)
                : Saturated(Point6ss.Pressure, 1);
            // Must run last, because it reads Point4, Point6ss and Point61.
            EvaporatorCycleFix(hydrPd);
        }

        /// <summary>
        /// Slėgio kritimas keičia tik įėjimo taškus (5, 5s); skystis prieš droseliavimą ir išėjimas nuo jo nepriklauso
        /// </summary>
        public void EvaporatorCycleFix(double hydrPd)
        {
            // hydrPd is in kPa, and 0.01 converts it to bar (50 kPa → 0.5 bar). The inlet sits
            // above the outlet saturation pressure by the full drop.
            double inletPressure = Point6ss.Pressure + 0.01 * hydrPd;
            Point5s = Saturated(inletPressure, 0);
            var inletVapour = Saturated(inletPressure, 1);
            // Throttling keeps h4, and x is solved at the inlet pressure: h4 = 250, h5s = 200, hv
            // = 400 gives x = 0.25. The clamp to [0.001, 0.998] always keeps Point5 two-phase.
            xActualQuality = Math.Min(Math.Max((Point4.Enthalpy - Point5s.Enthalpy) / (inletVapour.Enthalpy - Point5s.Enthalpy), 0.001), 0.998);
            Point5 = new RefrigerantPoint(Point5s, inletVapour, xActualQuality);

            // Shares of the total enthalpy rise, with superheat stored on 6ss and two-phase stored
            // on 5; they sum to 1. For example, h61 = 420, h6ss = 410 and h5 = 250 give 10/170 and
            // 160/170.
            double total = Point61.Enthalpy - Point5.Enthalpy;
            Point6ss.CapacityPart = (Point61.Enthalpy - Point6ss.Enthalpy) / total;
            Point5.CapacityPart = (Point6ss.Enthalpy - Point5.Enthalpy) / total;
        }
    }

    /// <summary>
    /// Kondensatoriaus ciklas: kondensacijos temperatūra - kondensacijos pradžios (3ss) temperatūra; slėgio kritimas hydrPd (kPa)
    /// paskirstomas zonoms pagal ankstesnes galios dalis
    /// </summary>
    public class RefrigerantCycleCondenser : RefrigerantCycle
    {
        /// <summary>
        /// Karštųjų dujų perkaitinimas, kai jų temperatūra nenurodyta, K
        /// </summary>
        const double DefaultHotGasSuperheat = 25;

        public RefrigerantCycleCondenser(FreonCoil koilas, double hydrPd, double part23, double part3ss, double part4s) : base(koilas)
        {
            double condensingPressure = SaturationPressure(usageData.CondensationTemperature);
            Point3ss = Saturated(condensingPressure, 1);
            // A HotGasTemperature of exactly 0 is treated as not given, so a real 0 °C input also
            // gets the default superheat.
            double hotGasTemperature = usageData.HotGasTemperature != 0 ? usageData.HotGasTemperature : Point3ss.Temperature + DefaultHotGasSuperheat;
            // The drop is split by zone share around the condensing pressure. With 100 kPa and
            // shares 0.15/0.8/0.05: P23 = Pc + 0.15 bar, P4s = Pc − 0.8 bar, P4 = Pc − 0.85 bar,
            // and 3ss stays at Pc.
            Point23 = AtPT(condensingPressure + 0.01 * hydrPd * part23, hotGasTemperature);
            Point4s = Saturated(condensingPressure - 0.01 * hydrPd * part3ss, 0);
            double outletPressure = Point4s.Pressure - 0.01 * hydrPd * part4s;
            // Subcooling is measured from the 4s temperature after its pressure drop.
            Point4 = usageData.Subcooling > 0 ? AtPT(outletPressure, Point4s.Temperature - usageData.Subcooling) : Saturated(outletPressure, 0);

            // The enthalpy differences telescope, so the three shares sum to 1. They become
            // part23/part3ss/part4s on the next setCycle call.
            double total = Point23.Enthalpy - Point4.Enthalpy;
            Point23.CapacityPart = (Point23.Enthalpy - Point3ss.Enthalpy) / total;
            Point3ss.CapacityPart = (Point3ss.Enthalpy - Point4s.Enthalpy) / total;
            Point4s.CapacityPart = (Point4s.Enthalpy - Point4.Enthalpy) / total;
        }
    }
}

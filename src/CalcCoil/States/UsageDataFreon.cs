/*
 * Holds the refrigerant-side operating inputs for a freon coil calculation and the
 * heat-capacity-rate values derived from them. The constructor stores temperatures, refrigerant
 * and step layout, and switches on manual mode when step capacities or circuits per step are
 * supplied. Before either setFluidDataEvap or setFluidDataCond is called, setCycle must have built
 * RefrCycle and setFreonFlowrate must have stored the mass flow, because both read the cycle
 * points and multiply by that flow. setStepsConfiguration can later replace the step layout and
 * recount the steps.
 */
using CalcCoil.Coils.Freon;
using System;
using System.Linq;

namespace CalcCoil.States
{
    /// <summary>
    ///     Rezimo kintamieji
    /// </summary>
    public class UsageDataFreon : UsageData
    {

     
        /// <summary>
        /// Set to true when the caller passes step capacities, circuits per step, or both;
        /// otherwise it keeps its default of false.
        /// </summary>
        internal bool manualRezimas;

        /// <summary>
        /// Filled by SetStepsCount from StepsConfiguration, in the range 1 to 6.
        /// </summary>
        internal int _stepsCount;


        /// <summary>
        /// The constructor always allocates six zeroed slots, one for each possible step.
        /// </summary>
        internal double[] FreonoPaskirstymas;
        private int[] CircuitsPerSteps;

        internal double HiTP, HiG, HiL;

        internal double freonThermalConductance;
        internal double minThermalConductance, maxThermalConductance, thermalConductanceRatio;
        internal double liquidThermalConductance, liquidMinThermalConductance, liquidMaxThermalConductance, liquidThermalConductanceRatio;

        /// <summary>
        /// Set to true only when the constructor receives an explicit circuits-per-step array.
        /// </summary>
        internal bool _autoCircuitsPerSteps;

        public double FreonMassFlowRate { get; private set; }
        public double EvaporationTemperature { get; private set; }
        public double CondensationTemperature { get; private set; }
        public double HotGasTemperature { get; private set; }
        public double Subcooling { get; private set; }
        public double Superheating { get; private set; }
        public RefrigerantType RefrigerantType { get; private set; }
        public RefrigerantStepsConfiguration StepsConfiguration { get; private set; }
        public double[] StepsCapacities { get; set; }
        public RefrigerantCycle RefrCycle { get; private set; }
        public int[] circuitsPerSteps { get { return CircuitsPerSteps; } set { CircuitsPerSteps = value; } }

        public UsageDataFreon(
            double airVolFlowRate,
            double evaporationTemperature,
            double condensationTemperature,
            double hotgastemperature,
            double subcooling,
            double superheating,
            RefrigerantType refrigerantType,
            RefrigerantStepsConfiguration stepConf = RefrigerantStepsConfiguration.OneStep,
            double[] galiosPaskirstymas = null,
            double hydraulicPressureDrop = 0,
            double? airOutTemp = null,
            double coilCapacity = 0,
            int rowsNumber = 0,
            int circuitsNumber = 0,
            int[] _circuitsPerSteps = null,
            int atmPressure = 101325,
            InspectionSide inspSide = InspectionSide.IS1,
            ReserveType reserveType = ReserveType.CapacityReserve,
            double reserve = 0,
            string productname = "")
            : base(
                    airVolFlowRate,
                    hydraulicPressureDrop,
                    airOutTemp,
                    coilCapacity,
                    rowsNumber,
                    circuitsNumber,
                    atmPressure,
                    inspSide,
                    reserveType,
                    reserve,
                    productname)
        {
            this.EvaporationTemperature = evaporationTemperature;
            this.CondensationTemperature = condensationTemperature;
            this.HotGasTemperature = hotgastemperature;
            this.Subcooling = subcooling;
            // Superheat is held at no less than 2, so an input of 0.5 is stored as 2.
            this.Superheating = Math.Max(superheating, 2);
            this.RefrigerantType = refrigerantType;
            this.StepsConfiguration = stepConf;
            this.SetStepsCount();
            if (galiosPaskirstymas != null)
            {
                // Each input value is multiplied by 1000, so 3.5 becomes 3500; this scaling
                // happens only here, not in setStepsConfiguration.
                this.StepsCapacities = galiosPaskirstymas.Select(x => 1000 * x).ToArray();
                //galios paskirstymas
                this.manualRezimas = true;
            }
            else
            {
                // Without a split, six zero capacities are kept, matching the largest step count.
                this.StepsCapacities = new double[6];
            }

            this.FreonoPaskirstymas = new double[6];
            if (_circuitsPerSteps != null)
            {
                this._autoCircuitsPerSteps = true;
                // A new array is built, so later changes to the caller's array do not reach this
                // object.
                circuitsPerSteps = _circuitsPerSteps.Select(x => x).ToArray();
                this.manualRezimas = true;
            }

        }

        private void SetStepsCount()
        {
            // A configuration with no case below leaves _stepsCount at its previous value.
            switch (this.StepsConfiguration)
            {
                case RefrigerantStepsConfiguration.OneStep:
                    this._stepsCount = 1;
                    break;
                case RefrigerantStepsConfiguration.TwoStepsIL:
                    this._stepsCount = 2;
                    break;
                case RefrigerantStepsConfiguration.TwoStepsFC:
                    this._stepsCount = 2;
                    break;
                case RefrigerantStepsConfiguration.ThreeStepsIL:
                    this._stepsCount = 3;
                    break;
                case RefrigerantStepsConfiguration.FourStepsMC:
                    this._stepsCount = 4;
                    break;
                case RefrigerantStepsConfiguration.SixStepsMC:
                    this._stepsCount = 6;
                    break;
            }
        }

        internal void setFreonFlowrate(double freonFlowRate)
        {
            this.FreonMassFlowRate = freonFlowRate;
        }

        internal void setFluidDataEvap(double airThermalConductance)
        {
            // The freon specific heat is the mean of the two cycle points, and multiplying it by
            // the mass flow gives the freon heat capacity rate.
            var cp1 = 0.5 * (RefrCycle.Point6ss.SpecHeatCapacity + RefrCycle.Point61.SpecHeatCapacity);
            this.freonThermalConductance = (cp1) * FreonMassFlowRate;
            this.minThermalConductance = Math.Min(airThermalConductance, freonThermalConductance);
            this.maxThermalConductance = Math.Max(airThermalConductance, freonThermalConductance);
            // The ratio is at most 1; for example, air 2000 and freon 500 give min 500, max 2000
            // and ratio 0.25. If both rates are zero, the ratio is NaN.
            this.thermalConductanceRatio = minThermalConductance / maxThermalConductance;
        }

        internal void setFluidDataCond(double airThermalConductance)
        {
            // An effective specific heat for the vapour segment is the enthalpy change times 1000
            // over the temperature change; a change of 20 over 10 degrees gives 2000.
            var cp1 = (1000 * (RefrCycle.Point23.Enthalpy - RefrCycle.Point3ss.Enthalpy) / (RefrCycle.Point23.Temperature - RefrCycle.Point3ss.Temperature));
            this.freonThermalConductance = (cp1) * FreonMassFlowRate;
            this.minThermalConductance = Math.Min(airThermalConductance, freonThermalConductance);
            this.maxThermalConductance = Math.Max(airThermalConductance, freonThermalConductance);
            this.thermalConductanceRatio = minThermalConductance / maxThermalConductance;

            // The same method applied to the liquid segment from Point4s to Point4 gives a second,
            // separate set of rates for the subcooled part.
            var liq_cp1 = (1000 * (RefrCycle.Point4s.Enthalpy - RefrCycle.Point4.Enthalpy) / (RefrCycle.Point4s.Temperature - RefrCycle.Point4.Temperature));
            this.liquidThermalConductance = (liq_cp1) * FreonMassFlowRate;
            this.liquidMinThermalConductance = Math.Min(airThermalConductance, liquidThermalConductance);
            this.liquidMaxThermalConductance = Math.Max(airThermalConductance, liquidThermalConductance);
            this.liquidThermalConductanceRatio = liquidMinThermalConductance / liquidMaxThermalConductance;
        }

        internal void setStepsConfiguration(RefrigerantStepsConfiguration stepsConfiguration, double[] galiosPaskirstymas)
        {
            setStepsConfiguration(stepsConfiguration);
            // The array is stored by reference, without the 1000 scaling the constructor applies.
            this.StepsCapacities = galiosPaskirstymas;
        }

        internal void setStepsConfiguration(RefrigerantStepsConfiguration stepsConfiguration)
        {
            this.StepsConfiguration = stepsConfiguration;
            this.SetStepsCount();
        }
    
        internal void setCycle(FreonCoil koilas, double hydrPD)
        {
            // The check uses exact runtime types, so an instance of a class derived from
            // Evaporator or Condenser matches neither branch, and RefrCycle stays unchanged.
            if (koilas.GetType() == typeof(Evaporator))
            {
                this.RefrCycle = new RefrigerantCycleEvaporator(koilas, hydrPD);
            }
            else if (koilas.GetType() == typeof(Condenser))
            {
                if (this.RefrCycle == null)
                {
                    // On the first condenser cycle, the fixed capacity shares 0.15, 0.8 and 0.05
                    // seed the three condenser segments.
                    this.RefrCycle = new RefrigerantCycleCondenser(koilas, hydrPD, 0.15, 0.8, 0.05);
                }
                else
                {
                    // Later calls carry over the capacity shares held by the previous cycle's
                    // points, so each new cycle starts from the last split.
                    this.RefrCycle = new RefrigerantCycleCondenser(koilas, hydrPD, RefrCycle.Point23.CapacityPart, RefrCycle.Point3ss.CapacityPart, RefrCycle.Point4s.CapacityPart);
                }
            }
        }
    }
}

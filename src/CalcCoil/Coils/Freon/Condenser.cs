/*
 * Sizes or rates an air-heating freon condenser coil. It first fixes the outlet air state from
 * whichever input is given: outlet temperature, capacity or rows. Calculate then searches row and
 * circuit counts, while CalculateFixed evaluates a geometry already set, and SetFinalResults fills
 * FreonResults. The methods pass data through inherited shared state (UsageDataFreon, InputData,
 * FreonCoilDimensions) and private fields rather than return values, so each step relies on
 * earlier ones having set capacity, freon flow, cycle and dimensions.
 * calcFixedCoilWorkPointPerformance splits the air path into liquid, two-phase and gas zones to
 * get required area and surface reserve.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using CalcCoil.States;

namespace CalcCoil.Coils.Freon
{
    public class Condenser : FreonCoil
    {
        /// <summary>
        /// Records which input drove the run; calcFixedCoilMaxPerformance and maxCapacityCalcHelper
        /// rebuild the outlet air from capacity only in RowsNumber mode.
        /// </summary>
        private InputtedParameterType airInputParameter;
        /// <summary>
        /// _Aliquid, _AtwoPhase and _Agas are the zone areas from the last work-point evaluation,
        /// and _AtotalReikalingas is their sum, so the three ratios passed to the price routine add
        /// up to 1; _surfaceReserve comes from the same evaluation.
        /// </summary>
        private double _calculatedHydrPd, _calculatedMaxCapacity, _dryAirPressureDrop, _wetAirPressureDrop,
                        _weight, _price, _productionTime, _surfaceReserve, _freonMass,
                        _AtotalReikalingas, _Agas, _Aliquid, _AtwoPhase;
        private string _coilNomenclature;
        /// <summary>
        /// Six values, reallocated on each SetFinalResults run and handed to FreonResults by
        /// reference.
        /// </summary>
        private double[] _internalVolume;
        private string _coilCode;

        /// <summary>
        /// Rates a coil whose rows and circuits are already set, as Reversible arranges before
        /// calling it.
        /// </summary>
        public override void CalculateFixed()
        {
            if (ErrorInfo.ErrorCode != 0)
                return;

            InputData.AirParametersIn.setMainParameters(UsageDataFreon.AtmPressure);
            // Half the preferred freon pressure drop is only a starting estimate for the cycle; it
            // is replaced by the calculated drop once a work point exists.
            UsageDataFreon.setCycle(this, 0.5 * UsageData.PreferredHydraulicPressureDrop);

            // An outlet temperature takes priority over a capacity; if both are absent, a positive
            // RowsNumber selects rating this geometry at its maximum capacity.
            if (UsageDataFreon.AirOutTemp != null)
            {
                airInputParameter = InputtedParameterType.AirTemperature;
                SetAirOutTemp();
                SetAirOutParameters();
                CalcCapacity();
                CalcAndSetFreonFlowrate();
            }
            else if (UsageDataFreon.CoilCapacity > 0)
            {
                airInputParameter = InputtedParameterType.Capacity;
                CalcAirOutTemp();
                SetAirOutParameters();
                CalcAndSetFreonFlowrate();
            }
            else if (UsageDataFreon.RowsNumber > 0)
            {
                airInputParameter = InputtedParameterType.RowsNumber;
            }

            if (airInputParameter != InputtedParameterType.RowsNumber)
            {
                // Evaluates the work point so a freon pressure drop can be computed and the cycle
                // refreshed with it before the maximum-capacity search.
                mainAirCalcForFixed();
                _calculatedHydrPd = calculateCondDp();
                UsageDataFreon.setCycle(this, _calculatedHydrPd);
            }

            // Runs the work point at many trial capacities and leaves flow rates and outlet air
            // from its last run.
            calcFixedCoilMaxPerformance();

            double reserve = CommonCoilCalculation.getReserve(_calculatedMaxCapacity, UsageDataFreon.CoilCapacity);

            // Restores the requested capacity, flow and work point, because the search above left
            // shared state at other capacities.
            if (airInputParameter != InputtedParameterType.RowsNumber)
                CalcFixedAtCapacity(UsageDataFreon.CoilCapacity);

            UsageDataFreon.setReserves(reserve, _surfaceReserve);

            SetFinalResults();
        }

        /// <summary>
        /// Unlike CalculateFixed, this picks rows and circuits itself through mainAirCalc when a
        /// temperature or capacity is given; rows mode here also needs CircuitsNumber above zero.
        /// </summary>
        public override void Calculate()
        {
            if (ErrorInfo.ErrorCode != 0)
                return;

            InputData.AirParametersIn.setMainParameters(UsageDataFreon.AtmPressure);
            UsageDataFreon.setCycle(this, 0.5 * UsageData.PreferredHydraulicPressureDrop);

            if (UsageDataFreon.AirOutTemp != null)
            {
                airInputParameter = InputtedParameterType.AirTemperature;
                SetAirOutTemp();
                SetAirOutParameters();
                CalcCapacity();
                CalcAndSetFreonFlowrate();
            }
            else if (UsageDataFreon.CoilCapacity > 0)
            {
                airInputParameter = InputtedParameterType.Capacity;
                CalcAirOutTemp();
                SetAirOutParameters();
                CalcAndSetFreonFlowrate();
            }
            else if (UsageDataFreon.RowsNumber > 0 && UsageDataFreon.CircuitsNumber > 0)
            {
                airInputParameter = InputtedParameterType.RowsNumber;
            }

            if (airInputParameter != InputtedParameterType.RowsNumber)
                mainAirCalc();
            else
            {
                // Rows and circuits are given, so only the maximum capacity and the resulting
                // reserves are worked out.
                calcFixedCoilMaxPerformance();
                UsageDataFreon.setReserves(CommonCoilCalculation.getReserve(_calculatedMaxCapacity, UsageDataFreon.CoilCapacity), _surfaceReserve);
            }

            SetFinalResults();
        }

        /// <summary>
        /// Order matters: the flow is derived from the capacity just set, and the work point reads
        /// that flow.
        /// </summary>
        private void CalcFixedAtCapacity(double capacity)
        {
            UsageDataFreon.setCapacity(capacity);
            CalcAndSetFreonFlowrate();
            mainAirCalcForFixed();
        }

        private void mainAirCalcForFixed()
        {
            // Fluid data receives the air heat capacity rate: the mean of inlet and outlet
            // specific heat times the air mass flow.
            UsageDataFreon.setFluidDataCond(0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity((double)InputData.AirParametersIn.Temperature, (double)InputData.AirParametersIn.RelHumidity, UsageDataFreon.AtmPressure) +
                CommonCoilCalculation.GetSpecAirHeatCapacity((double)InputData.AirParametersOut.Temperature, (double)InputData.AirParametersOut.RelHumidity, UsageDataFreon.AtmPressure)) * UsageDataFreon.AirMassFlowrate);

            // Header, initial dimensions and fin areas must be recomputed before the circuit steps
            // and the work point read them.
            FreonCoilDimensions.calculateHeaderCond(this);
            FreonCoilDimensions.setInitialDimensions(this);
            FreonCoilDimensions.calculateFinsAreas();
            circuitsStepsCalculationPart();

            calcFixedCoilWorkPointPerformance(UsageDataFreon.RowsNumber, UsageDataFreon.CircuitsNumber);
        }

        private void SetFinalResults()
        {
            // Reserves are compared with a 0.1 tolerance: with a minimum of 10, a calculated 9.85
            // fails (gap 0.15) and 9.95 passes.
            if (UsageDataFreon.MinReserveCapacity - UsageDataFreon.CalculatedReserveCapacity > 0.1 || UsageDataFreon.MinReserveSurface - UsageDataFreon.CalculatedReserveSurface > 0.1)
                ErrorInfo.ErrorCode = ErrorCodes.PreferredReserveNotReached;
            if (ErrorInfo.ErrorCode != 0)
                return;
            FreonCoilDimensions.SetTotalSurfaceArea(UsageDataFreon.RowsNumber);
            FreonCoilDimensions.geometryCalcCond(this);

            UsageDataFreon._autoCircuitsPerSteps = true;
            // The final geometry can change the pressure drop, so the cycle and freon flow are
            // recomputed from it before results are built.
            _calculatedHydrPd = calculateCondDp();
            UsageDataFreon.setCycle(this, _calculatedHydrPd);
            CalcAndSetFreonFlowrate();

            // Fills the dry and wet air pressure drops through the ref arguments.
            calculateAirDp(1, ref _dryAirPressureDrop, ref _wetAirPressureDrop);

            _coilNomenclature = nomenclatureCond(CommonCoilCalculation.KoiloRezimas.CD);

            _internalVolume = new double[6];

            // Passes each zone's share of the required area; the three shares sum to 1.
            priceAndWeightAndVolumeCond(_Agas / _AtotalReikalingas, _AtwoPhase / _AtotalReikalingas, _Aliquid / _AtotalReikalingas, ref _price, ref _weight, ref _productionTime, ref _internalVolume, ref _freonMass);
            UsageDataFreon.setCapacities(CommonCoilCalculation.SensibleAirCapacity(UsageDataFreon.AirMassFlowrate, (double)InputData.AirParametersIn.Temperature, (double)InputData.AirParametersOut.Temperature, InputData.AirParametersIn.HumRatio, InputData.AirParametersOut.HumRatio, UsageDataFreon.AtmPressure));
            // Condensate is the absolute humidity-ratio change times air mass flow, scaled by 3600
            // to an hourly figure; it is zero whenever SetAirOutParameters set the outlet, since
            // that copies the inlet humidity ratio.
            UsageDataFreon.setCondensate(Math.Abs(InputData.AirParametersOut.HumRatio - InputData.AirParametersIn.HumRatio) * UsageDataFreon.AirMassFlowrate * 3600);
            double airVelocity = CommonCoilCalculation.GetAirVelocity(UsageDataFreon.AirMassFlowrate, (double)InputData.AirParametersIn.Temperature, (double)InputData.AirParametersIn.RelHumidity, UsageDataFreon.AtmPressure, CoilDimensions.FinnedLength, CoilDimensions.FinnedHeight);
            // A face velocity above 5 ends with AirSpeedExceedValue before FreonResults is filled.
            if (airVelocity > 5)
            {
                ErrorInfo.ErrorCode = ErrorCodes.AirSpeedExceedValue;
                return;
            }

            // Freon velocity is derived from the volume flow at Point23 density, the inner tube
            // diameter and the circuit count.
            double fluidVelocity = CommonCoilCalculation.getFluidVelocity(UsageDataFreon.FreonMassFlowRate / UsageDataFreon.RefrCycle.Point23.Density, FreonCoilDimensions._tubesInnerDiameter, UsageDataFreon.CircuitsNumber);

            _coilCode = "";

            string fileName = "CalcCoil.Resources.CDcodes.txt";
            string nomenclature = _coilNomenclature;

            // A non-empty ProductName switches the lookup to the products list and matches on that
            // name instead of the computed nomenclature.
            if (UsageData.ProductName != string.Empty)
            {
                fileName = "CalcCoil.Resources.products.txt";
                nomenclature = UsageData.ProductName;
            }

            // Resource text is split on CRLF, CR or LF, and each line is split on tabs. The second
            // field is compared with the name, and the first field of the first matching line
            // becomes _coilCode, which stays empty if no line matches.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(fileName))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                var separator = "\r\n|\r|\n";
                var lines = Regex.Split(reader.ReadToEnd(), separator);
                foreach (var line in lines)
                {
                    var coilSplit = line.Split('\t');
                    if (coilSplit[1] == nomenclature)
                    {
                        _coilCode = coilSplit[0];
                        break;
                    }
                }
            }


            FreonResults.SetResults(_calculatedHydrPd, _dryAirPressureDrop, _wetAirPressureDrop, _coilNomenclature, _price, _weight, _internalVolume, _productionTime, airVelocity, fluidVelocity, "", _freonMass, _coilCode);
        }

        /// <summary>
        /// Saves the current capacity, then passes RootFinding the helper's surface reserve as a
        /// function of capacity. The search is bounded between 20% and 100% of a theoretical
        /// ceiling, and the returned capacity becomes _calculatedMaxCapacity.
        /// </summary>
        private void calcFixedCoilMaxPerformance()
        {
            double capacity = UsageDataFreon.CoilCapacity;

            // The ceiling is 0.98 of the air heat capacity rate times the rise from inlet air to
            // the Point3ss temperature less 0.1, scaled by (h23 - h4)/(h3ss - h4). Example: flow
            // 2, mean cp 1.0, Point3ss 45, inlet 25 and enthalpy ratio 1.2 give
            // 0.98*2*1.0*19.9*1.2 ≈ 46.8.
            double maxTheoreticalCapacity = 0.98 * UsageDataFreon.AirMassFlowrate * 0.5 * (InputData.AirParametersIn.SpecHeatCapacity + InputData.AirParametersOut.SpecHeatCapacity) *
                (UsageDataFreon.RefrCycle.Point3ss.Temperature - (double)InputData.AirParametersIn.Temperature - 0.1) *
                ((UsageDataFreon.RefrCycle.Point23.Enthalpy - UsageDataFreon.RefrCycle.Point4.Enthalpy) /
                (UsageDataFreon.RefrCycle.Point3ss.Enthalpy - UsageDataFreon.RefrCycle.Point4.Enthalpy));

            double minCapacity = 0.2 * maxTheoreticalCapacity;

            _calculatedMaxCapacity = NumMethods.RootFinding((double x) => { return maxCapacityCalcHelper(UsageDataFreon.RowsNumber, UsageDataFreon.CircuitsNumber, x, false); }, minCapacity, maxTheoreticalCapacity, 0.001, true);

            // Re-running the helper at the found capacity leaves flow, outlet air, cycle and areas
            // set for that work point.
            maxCapacityCalcHelper(UsageDataFreon.RowsNumber, UsageDataFreon.CircuitsNumber, _calculatedMaxCapacity, false);


            double tmpPCalc = _calculatedMaxCapacity;

            if (airInputParameter == InputtedParameterType.RowsNumber)
            {
                // With a capacity reserve, the state is left at the capacity that still keeps that
                // reserve: a maximum of 110 with a minimum of 10 gives 110/1.1 = 100.
                if (UsageDataFreon.ReserveType == ReserveType.CapacityReserve && UsageDataFreon.MinReserveCapacity > 0)
                {
                    maxCapacityCalcHelper(UsageDataFreon.RowsNumber, UsageDataFreon.CircuitsNumber, _calculatedMaxCapacity / (1 + 0.01 * UsageDataFreon.MinReserveCapacity), false);
                }
                else if (UsageDataFreon.ReserveType == ReserveType.SurfaceReserve && UsageDataFreon.MinReserveSurface > 0)
                {
                    // With surfaceReserve true the helper returns MinReserveSurface minus the
                    // reserve, so a zero of it is the capacity whose surface reserve equals the
                    // minimum; the state is then left there.
                    double calculatedSurfaceCapacity = NumMethods.RootFinding((double x) => { return maxCapacityCalcHelper(UsageDataFreon.RowsNumber, UsageDataFreon.CircuitsNumber, x, true); }, minCapacity, maxTheoreticalCapacity, 0.001, true);
                    maxCapacityCalcHelper(UsageDataFreon.RowsNumber, UsageDataFreon.CircuitsNumber, calculatedSurfaceCapacity, false);
                }

                _calculatedMaxCapacity = tmpPCalc;
            }
            else
            {
                // In the other modes the capacity saved at entry is restored, since every helper
                // call overwrote it.
                UsageDataFreon.setCapacity(capacity);
            }
        }

        /// <summary>
        /// Sets capacity and freon flow, and rebuilds the outlet air only in rows mode. When rows
        /// are known it refreshes dimensions and cycle, then evaluates the work point for r rows
        /// and c circuits. Returns the surface reserve, or its gap to MinReserveSurface when
        /// surfaceReserve is true.
        /// </summary>
        private double maxCapacityCalcHelper(int r, int c, double capacity, bool surfaceReserve)
        {
            UsageDataFreon.setCapacity(capacity);
            CalcAndSetFreonFlowrate();

            circuitsStepsCalculationPart();

            if (airInputParameter == InputtedParameterType.RowsNumber)
            {
                double airOutTemp = CommonCoilCalculation.GetAirOutTempFromCapacity(capacity, (double)InputData.AirParametersIn.Temperature, UsageDataFreon.AirMassFlowrate, InputData.AirParametersIn.HumRatio, UsageDataFreon.AtmPressure);
                InputData.AirParametersOut.setTemperature(airOutTemp);
                SetAirOutParameters();
            }

            UsageDataFreon.setFluidDataCond(0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity((double)InputData.AirParametersIn.Temperature, (double)InputData.AirParametersIn.RelHumidity, UsageDataFreon.AtmPressure) +
                CommonCoilCalculation.GetSpecAirHeatCapacity((double)InputData.AirParametersOut.Temperature, (double)InputData.AirParametersOut.RelHumidity, UsageDataFreon.AtmPressure)) * UsageDataFreon.AirMassFlowrate);

            if (airInputParameter == InputtedParameterType.RowsNumber || UsageDataFreon.RowsNumber > 0)
            {
                FreonCoilDimensions.calculateHeaderCond(this);
                FreonCoilDimensions.setInitialDimensions(this);
                FreonCoilDimensions.calculateFinsAreas();

                // The pressure drop depends on the current flow, so the cycle is refreshed from it
                // before the work point.
                _calculatedHydrPd = calculateCondDp();
                UsageDataFreon.setCycle(this, _calculatedHydrPd);
            }

            calcFixedCoilWorkPointPerformance(r, c);

            // A NaN from the zone logarithms becomes -1000, so callers, including the root finder,
            // get a finite and strongly negative reserve.
            if (double.IsNaN(_surfaceReserve))
                _surfaceReserve = -1000;

            if (surfaceReserve)
                return UsageDataFreon.MinReserveSurface - _surfaceReserve;

            return _surfaceReserve;
        }

        /// <summary>
        /// Freon mass flow is capacity times 0.001 divided by the enthalpy drop from Point23 to
        /// Point4. It is shared equally among steps when StepsCapacities sums to zero, otherwise in
        /// proportion: a flow of 0.3 with step capacities [20, 10] gives [0.2, 0.1].
        /// </summary>
        private void CalcAndSetFreonFlowrate()
        {
            UsageDataFreon.setFreonFlowrate(UsageData.CoilCapacity * 0.001 / (UsageDataFreon.RefrCycle.Point23.Enthalpy - UsageDataFreon.RefrCycle.Point4.Enthalpy));
            for (int i = 0; i < UsageDataFreon._stepsCount; i++)
            {
                if (UsageDataFreon.StepsCapacities.Sum() == 0)
                    UsageDataFreon.FreonoPaskirstymas[i] = UsageDataFreon.FreonMassFlowRate / UsageDataFreon._stepsCount;
                else
                    UsageDataFreon.FreonoPaskirstymas[i] = UsageDataFreon.FreonMassFlowRate * UsageDataFreon.StepsCapacities[i] / UsageDataFreon.StepsCapacities.Sum();
            }

            // The split above used StepsCapacities as they were before this reset. If their sum
            // differs from CoilCapacity, they become equal shares: a coil of 40 over two steps
            // gives [20, 20].
            if (UsageDataFreon.StepsCapacities.Sum() != UsageData.CoilCapacity)
            {
                for (int i = 0; i < UsageDataFreon._stepsCount; i++)
                {
                    UsageDataFreon.StepsCapacities[i] = UsageData.CoilCapacity / UsageDataFreon._stepsCount;
                }
            }
        }

        private void CalcCapacity()
        {
            // Capacity follows from the air mass flow and the inlet and outlet temperatures and
            // humidity ratios.
            UsageDataFreon.setCapacity(CommonCoilCalculation.SensibleAirCapacity(UsageDataFreon.AirMassFlowrate, (double)InputData.AirParametersIn.Temperature, (double)InputData.AirParametersOut.Temperature, InputData.AirParametersIn.HumRatio, InputData.AirParametersOut.HumRatio, UsageDataFreon.AtmPressure));
        }

        private void SetAirOutTemp()
        {
            InputData.AirParametersOut.setTemperature((double)UsageDataFreon.AirOutTemp);
        }

        private void CalcAirOutTemp()
        {
            // The inverse of CalcCapacity: gives the outlet temperature for the given capacity at
            // the inlet humidity ratio.
            InputData.AirParametersOut.setTemperature(CommonCoilCalculation.GetAirOutTempFromCapacity(UsageDataFreon.CoilCapacity, (double)InputData.AirParametersIn.Temperature, UsageDataFreon.AirMassFlowrate, InputData.AirParametersIn.HumRatio, UsageDataFreon.AtmPressure));
        }

        /// <summary>
        /// Tries row counts upward and takes the first one that meets pressure drop, surface
        /// reserve and capacity reserve, leaving the coil state at that solution; if none qualifies
        /// it sets ProductiveSolutionNotFound.
        /// </summary>
        private void mainAirCalc()
        {
            UsageDataFreon.setFluidDataCond(0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity((double)InputData.AirParametersIn.Temperature, (double)InputData.AirParametersIn.RelHumidity, UsageDataFreon.AtmPressure) +
                CommonCoilCalculation.GetSpecAirHeatCapacity((double)InputData.AirParametersOut.Temperature, (double)InputData.AirParametersOut.RelHumidity, UsageDataFreon.AtmPressure)) * UsageDataFreon.AirMassFlowrate);
            int minHydrCircuitsNumber;

            // Requires at least two circuits per step and no fewer than the capacity-based minimum
            // for this geometry: 3 steps and a minimum of 4 give 6.
            minHydrCircuitsNumber = Math.Max(UsageDataFreon._stepsCount * 2, CommonCoilCalculation.GetCondenserMinCircNumber(UsageDataFreon.CoilCapacity, FreonCoilDimensions.GeometryType));
            UsageData.SetRowsCircuits(UsageData.RowsNumber, minHydrCircuitsNumber);

            circuitsStepsCalculationPart();

            FreonCoilDimensions.calculateHeaderCond(this);
            FreonCoilDimensions.setInitialDimensions(this);
            FreonCoilDimensions.calculateFinsAreas();

            bool isEnoughCapacity = false;

            // Rows 7, 9 and 11 are skipped, so the counts tried are 1 to 6, 8, 10 and 12.
            for (int r = 1; r <= 12; r++)
            {
                if (r == 7 || r == 9 || r == 11)
                    continue;

                bool succesfulHydravlCalculation = false;
                int[] circuits = CommonCoilCalculation.hydraulicCircuits(r, FreonCoilDimensions.TubesNumberPerHeight, minHydrCircuitsNumber);
                // An empty list of candidate circuit counts ends the whole search, not just this
                // row count.
                if (circuits.Length == 0) break;
                // Reversed so the candidates are tried from the end of the returned list.
                Array.Reverse(circuits);

                int succesfulCircuitsNumber = 0;

                foreach (int circ in circuits)
                {
                    UsageData.SetRowsCircuits(r, circ);
                    circuitsStepsCalculationPart();
                    _calculatedHydrPd = calculateCondDp();
                    // The first circuit count whose drop is below 1.15 times the preferred drop is
                    // kept: with a preferred 20 the limit is 23.
                    if (_calculatedHydrPd < 1.15 * UsageDataFreon.PreferredHydraulicPressureDrop)
                    {
                        succesfulHydravlCalculation = true;
                        succesfulCircuitsNumber = circ;
                        break;
                    }
                }

                if (!succesfulHydravlCalculation)
                    continue;

                UsageDataFreon.setCycle(this, _calculatedHydrPd);

                _surfaceReserve = 0;
                calcFixedCoilWorkPointPerformance(r, succesfulCircuitsNumber);
                // A NaN, or a surface reserve not above the minimum, rejects this row count before
                // the costlier maximum-capacity search.
                if (Double.IsNaN(_surfaceReserve))
                    continue;

                if (_surfaceReserve <= UsageDataFreon.MinReserveSurface)
                    continue;

                // The maximum search changes shared state, so flow, dimensions, fluid data and
                // work point are rebuilt afterwards for the chosen rows and circuits.
                calcFixedCoilMaxPerformance();
                double reserve = CommonCoilCalculation.getReserve(_calculatedMaxCapacity, UsageDataFreon.CoilCapacity);

                if (reserve <= UsageDataFreon.MinReserveCapacity)
                    continue;

                CalcAndSetFreonFlowrate();

                FreonCoilDimensions.calculateHeaderCond(this);
                FreonCoilDimensions.setInitialDimensions(this);
                FreonCoilDimensions.calculateFinsAreas();

                UsageDataFreon.setFluidDataCond(0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity((double)InputData.AirParametersIn.Temperature, (double)InputData.AirParametersIn.RelHumidity, UsageDataFreon.AtmPressure) +
                    CommonCoilCalculation.GetSpecAirHeatCapacity((double)InputData.AirParametersOut.Temperature, (double)InputData.AirParametersOut.RelHumidity, UsageDataFreon.AtmPressure)) * UsageDataFreon.AirMassFlowrate);
                calcFixedCoilWorkPointPerformance(r, succesfulCircuitsNumber);

                UsageDataFreon.setReserves(reserve, _surfaceReserve);
                isEnoughCapacity = true;
                break;
            }

            if (!isEnoughCapacity)
                ErrorInfo.ErrorCode = ErrorCodes.ProductiveSolutionNotFound;
        }

        private void SetAirOutParameters()
        {
            // The outlet keeps the inlet humidity ratio, so only relative humidity is recomputed
            // for the new outlet temperature before the remaining properties are set.
            InputData.AirParametersOut.setHumRatio(InputData.AirParametersIn.HumRatio);
            InputData.AirParametersOut.setRelHumidity(CommonCoilCalculation.GetRelHumFromHumRatio((double)InputData.AirParametersOut.Temperature, InputData.AirParametersOut.HumRatio, UsageDataFreon.AtmPressure));
            InputData.AirParametersOut.setMainParameters(UsageDataFreon.AtmPressure);
        }

        /// <summary>
        /// Walks the air through the liquid, two-phase and gas zones in that order, each starting
        /// at the previous zone's air outlet temperature. It uses effectiveness–NTU relations to
        /// get each zone's required area, and compares their sum with the outer area to give
        /// _surfaceReserve.
        /// </summary>
        private void calcFixedCoilWorkPointPerformance(int rowsNumber, int circNumber)
        {
            HiSkaiciavimasCond();

            // The free-flow area is the finned length less the total fin thickness, times the
            // finned height less the tubes' outer diameters across the height; only FinnedLength
            // and FinnedHeight are scaled by 0.001 here.
            double finnedArea = (0.001 * FreonCoilDimensions.FinnedLength - FreonCoilDimensions.FinThickeness * FreonCoilDimensions.FinsNumberPerCoil) * (0.001 * FreonCoilDimensions.FinnedHeight - FreonCoilDimensions.TubesNumberPerHeight * FreonCoilDimensions._tubesOuterDiameterAnd2Foil);
            // This is mass flow per free area; dividing it by the mean density below gives the
            // velocity passed to the Reynolds number.
            double airSpeed = UsageDataFreon.AirMassFlowrate / finnedArea;

            // Inlet and outlet properties are averaged to represent the whole coil.
            double tmpAirDensity = 0.5 * (InputData.AirParametersIn.Density + InputData.AirParametersOut.Density);
            double tmpAirDynamicViscosity = 0.5 * (InputData.AirParametersIn.DynamicViscosity + InputData.AirParametersOut.DynamicViscosity);

            double outerReynoldsNumber = CommonCoilCalculation.GetReynoldsNumber(FreonCoilDimensions._tubesOuterDiameterAnd2Foil, airSpeed / tmpAirDensity, tmpAirDensity, tmpAirDynamicViscosity);

            double airHeatCapacity = 0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity((double)InputData.AirParametersIn.Temperature, (double)InputData.AirParametersIn.RelHumidity, UsageDataFreon.AtmPressure) +
                                     CommonCoilCalculation.GetSpecAirHeatCapacity((double)InputData.AirParametersOut.Temperature, (double)InputData.AirParametersOut.RelHumidity, UsageDataFreon.AtmPressure)) *
                                     UsageDataFreon.AirMassFlowrate;

            //Oro pusės šilumos perdavimo koeficientas
            double HoCoef = CommonCoilCalculation.CalculateHOcoefficient(rowsNumber, tmpAirDynamicViscosity, outerReynoldsNumber, CoilDimensions.FinPitch, CoilDimensions._tubesOuterDiameterAnd2Foil, CoilDimensions.FinThickeness, CoilDimensions.FoilType);

            // x1, the constant under the root in xc1, and the 1.28/0.2 or 1.27/0.3 factors set the
            // equivalent fin radius ratio; the first pair is used for one row.
            double x1 = 0.015;
            double r1 = FreonCoilDimensions._tubesOuterDiameterAnd2Foil / 2;
            double xc1 = 0.5 * Math.Sqrt(x1 * x1 + 0.0006749604);
            double muKintamasis = Math.Sqrt(2 * HoCoef / (205 * FreonCoilDimensions.FinThickeness));
            double radiusRatio = 0;

            if (rowsNumber == 1)
            {
                radiusRatio = 1.28 * x1 / r1 * Math.Sqrt(xc1 / x1 - 0.2);
            }
            else
            {
                radiusRatio = 1.27 * x1 / r1 * Math.Sqrt(xc1 / x1 - 0.3);
            }

            // Fin efficiency is tanh(m·phi·r1)/(m·phi·r1), with m = muKintamasis and phi derived
            // from the radius ratio.
            double phi = (radiusRatio - 1) * (1 + 0.35 * Math.Log(radiusRatio));
            double finEfficiency = Math.Tanh(muKintamasis * phi * r1) / (muKintamasis * phi * r1);
            double AoAreaCalc = FreonCoilDimensions._oneRowFinSurfaceArea * FreonCoilDimensions.FinsNumberPerCoil * rowsNumber;
            double Aotubes = FreonCoilDimensions._oneRowKakliukuArea * rowsNumber;
            double AoCalc = FreonCoilDimensions._oneRowExternalSurfaceArea * rowsNumber;
            // etao is the surface efficiency: fin area weighted by fin efficiency, plus bare tube
            // area, over the total outer area. arr1 = (1 - etao)/etao, so 0.8 gives 0.25.
            double etao = (finEfficiency * AoAreaCalc + Aotubes) / AoCalc;
            double arr1 = (1 - etao) / etao;

            // Because 1/Ho + arr1/Ho equals 1/(etao·Ho), each K combines the inner coefficient
            // (scaled by the inner-to-outer area ratio) with the fin-corrected outer one; the
            // three zones differ only in HiL, HiTP or HiG.
            double K_Ti_Os_T_Sk = 1 / (1 / UsageDataFreon.HiL / FreonCoilDimensions._intExtAreaRatio + 1 / HoCoef + 1 / HoCoef * arr1);

            // The liquid zone takes Point4s's share of the capacity and heats the air from the
            // inlet temperature.
            double capacity = UsageDataFreon.CoilCapacity * UsageDataFreon.RefrCycle.Point4s.CapacityPart;
            double airOutTemperature = CommonCoilCalculation.GetAirOutTempFromCapacity(capacity, (double)InputData.AirParametersIn.Temperature, UsageDataFreon.AirMassFlowrate,
                                        InputData.AirParametersIn.HumRatio, UsageDataFreon.AtmPressure);
            double p_liq = (airOutTemperature - (double)InputData.AirParametersIn.Temperature) * airHeatCapacity /
                            UsageDataFreon.liquidMinThermalConductance / (UsageDataFreon.RefrCycle.Point4s.Temperature - (double)InputData.AirParametersIn.Temperature);

            // p_liq is the effectiveness relative to the minimum conductance. x_liq inverts the
            // counterflow relation for capacity ratio liquidThermalConductanceRatio to give NTU,
            // and the area is NTU·Cmin/K. A negative argument to the logarithm yields NaN.
            double x_liq = Math.Log((p_liq - 1) / (p_liq * UsageDataFreon.liquidThermalConductanceRatio - 1)) / (UsageDataFreon.liquidThermalConductanceRatio - 1);
            _Aliquid = x_liq * UsageDataFreon.liquidMinThermalConductance / K_Ti_Os_T_Sk;

            double K_Ti_Os_T_Ter = 1 / (1 / UsageDataFreon.HiTP / FreonCoilDimensions._intExtAreaRatio + 1 / HoCoef + 1 / HoCoef * arr1);

            double twoPhaseOutTemperature = CommonCoilCalculation.GetAirOutTempFromCapacity(UsageDataFreon.CoilCapacity * UsageDataFreon.RefrCycle.Point3ss.CapacityPart, airOutTemperature, UsageDataFreon.AirMassFlowrate,
                                        InputData.AirParametersIn.HumRatio, UsageDataFreon.AtmPressure);
            // The freon temperature is constant at Point3ss in the two-phase zone, so NTU = -ln(1
            // - p_tp) with air as the minimum rate: p_tp of 0.5 gives about 0.693.
            double p_tp = (twoPhaseOutTemperature - airOutTemperature) / (UsageDataFreon.RefrCycle.Point3ss.Temperature - airOutTemperature);
            double capacityScaled = -Math.Log(1 - p_tp);
            _AtwoPhase = (capacityScaled * airHeatCapacity) / K_Ti_Os_T_Ter;

            double K_Ti_Os_T_Dujos = 1 / (1 / UsageDataFreon.HiG / FreonCoilDimensions._intExtAreaRatio + 1 / HoCoef + 1 / HoCoef * arr1);

            // The gas zone starts at the two-phase outlet air temperature and uses Point23 and the
            // gas conductance values, in the same counterflow form as the liquid zone.
            double gasOutTemperature = CommonCoilCalculation.GetAirOutTempFromCapacity(UsageDataFreon.CoilCapacity * UsageDataFreon.RefrCycle.Point23.CapacityPart, twoPhaseOutTemperature, UsageDataFreon.AirMassFlowrate,
                                        InputData.AirParametersIn.HumRatio, UsageDataFreon.AtmPressure);
            double p_gas = (gasOutTemperature - twoPhaseOutTemperature) * airHeatCapacity /
                            UsageDataFreon.minThermalConductance / (UsageDataFreon.RefrCycle.Point23.Temperature - twoPhaseOutTemperature);
            double x_gas = Math.Log((p_gas - 1) / (UsageDataFreon.thermalConductanceRatio * p_gas - 1)) / (UsageDataFreon.thermalConductanceRatio - 1);
            _Agas = x_gas * UsageDataFreon.minThermalConductance / K_Ti_Os_T_Dujos;

            _AtotalReikalingas = _Aliquid + _AtwoPhase + _Agas;
            // The surface reserve compares the available outer area AoCalc with the summed
            // required area.
            _surfaceReserve = CommonCoilCalculation.getReserve(AoCalc, _AtotalReikalingas);
        }
    }
}

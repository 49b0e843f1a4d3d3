/*
 * Sizes or rates a refrigerant evaporator air cooler. CalculateFixed rates a coil whose rows and
 * circuits are already set, while Calculate searches for a row and circuit count that meets the
 * pressure-drop and reserve limits. Either one first picks the input mode: a target outlet air
 * temperature, a capacity, or rows. Each trial step shares mutable state through UsageDataFreon,
 * InputData and this class's fields, so it runs in a fixed order: set capacity, derive refrigerant
 * flow, estimate outlet air, set fluid data, size the geometry, compute pressure drop, fix the
 * cycle, then rate performance. SetFinalResults turns the last state into outlet air, geometry,
 * cost and a looked-up coil code.
 */
using System;
using System.Linq;
using CalcCoil.States;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
namespace CalcCoil.Coils.Freon
{
    /// <summary>
    /// Results come back through shared objects and FreonResults rather than return values, so a
    /// calculation must run on one instance at a time.
    /// </summary>
    public class Evaporator : FreonCoil
    {
        /// <summary>
        /// Chooses which branch each entry point and its helpers follow. Calculate switches it from
        /// AirTemperature to Capacity before its search, which changes what maxCapacityCalcHelper
        /// does.
        /// </summary>
        private InputtedParameterType airInputParameter;

        /// <summary>
        /// Refrigerant-side pressure drop for the current geometry. It is recomputed after every
        /// geometry change and fed into EvaporatorCycleFix, so the cycle states match it.
        /// </summary>
        private double _calculatedHydrPd;
        /// <summary>
        /// The capacity at which the surface reserve returned by maxCapacityCalcHelper reaches
        /// zero.
        /// </summary>
        private double _calculatedMaxCapacity;

        /// <summary>
        /// Both air-side pressure drops are filled by reference in calculateAirDp.
        /// </summary>
        private double _dryAirPressureDrop;
        private double _wetAirPressureDrop;

        private string _coilNomenclature;

        private double _weight;
        private double _price;
        private double _productionTime;

        /// <summary>
        /// Reallocated with six elements in SetFinalResults before priceAndWeightAndVolumeEvap
        /// fills it.
        /// </summary>
        private double[] _internalVolume;
        private string _distributorCode;
        private double _freonMass;

        /// <summary>
        /// Comes from getReserve(F_o, CcUArvMax), comparing the coil's external area with the area
        /// the current duty needs. It is set to -1000 when the rating yields NaN.
        /// </summary>
        private double _surfaceReserve;

        /// <summary>
        /// Outlet-air estimate from the last rating. _t2final is the value compared with the target
        /// outlet temperature, and _relHum2 is in percent, clipped to at most 100.
        /// </summary>
        private double _t2initial;
        private double _relHum2;
        private double _t2final;

        /// <summary>
        /// Bounds on capacity for the root searches. They are recomputed per input mode before each
        /// search.
        /// </summary>
        private double _pmin;
        private double _pmax;

        /// <summary>
        /// Dry share of the required area, CC7/CC8, from the last rating. SetFinalResults passes it
        /// to calculateAirDp.
        /// </summary>
        private double _dryRatio;
        /// <summary>
        /// Reset at the start of each mainAirCalc and set only when a row count passes every check.
        /// </summary>
        private bool solutionFound;

        /// <summary>
        /// First cell of the resource row whose second cell matches. It stays empty when no row
        /// matches.
        /// </summary>
        private string _coilCode;

        #region basic method
        /// <summary>
        /// Rates the coil with its given rows and circuits. It does nothing if an error is already
        /// recorded.
        /// </summary>
        public override void CalculateFixed()
        {
            if (ErrorInfo.ErrorCode!=ErrorCodes.NoError)
            {
                return;
            }
            
            // Inlet air properties (enthalpy, humidity ratio, dew point) must exist before any
            // bound or estimate below reads them.
            InputData.AirParametersIn.setMainParameters(UsageDataFreon.AtmPressure);
            // Half the preferred hydraulic drop is only a starting guess for the cycle.
            // EvaporatorCycleFix later replaces it with the calculated drop.
            UsageDataFreon.setCycle(this,0.5*UsageData.PreferredHydraulicPressureDrop);
            // Priority: an outlet temperature wins over a capacity, which wins over a row count.
            if (UsageDataFreon.AirOutTemp.HasValue)
            {
                airInputParameter = InputtedParameterType.AirTemperature;
                SetAirOutTemp();
                SetAirOutParametersInitialy();
                // Bounds for the capacity search: the low end is the sensible duty to reach the
                // target temperature with saturated outlet humidity, and the high end comes from a
                // surface at the Point5 temperature.
                double humRatioOut = CommonCoilCalculation.GetHumidityRatio(InputData.AirParametersOut.Temperature.Value, 100.0, UsageDataFreon.AtmPressure);
                _pmin = CommonCoilCalculation.SensibleAirCapacity(UsageDataFreon.AirMassFlowrate, InputData.AirParametersOut.Temperature.Value, InputData.AirParametersIn.Temperature.Value, humRatioOut, InputData.AirParametersIn.HumRatio, UsageDataFreon.AtmPressure);
                _pmax = CommonCoilCalculation.GetCoolerCapacityFromSurfaceTemp(UsageDataFreon.AirMassFlowrate, InputData.AirParametersIn.Temperature.Value, InputData.AirParametersOut.Temperature.Value, UsageDataFreon.RefrCycle.Point5.Temperature, InputData.AirParametersIn.HumRatio, 100.0, UsageDataFreon.AtmPressure);
            }
            else if (UsageDataFreon.CoilCapacity>0)
            {
                airInputParameter = InputtedParameterType.Capacity;
                // With capacity given, the refrigerant flow follows directly and no search is
                // needed.
                CalcAndSetFreonFlowrate();
            }
            else if (UsageDataFreon.RowsNumber > 0)
            {
                // Here only a positive row count is required. Calculate also requires a positive
                // circuit count.
                airInputParameter = InputtedParameterType.RowsNumber;
            }
            if (airInputParameter == InputtedParameterType.AirTemperature)
            {
                // Searches for the capacity at which the predicted outlet temperature equals the
                // target.
                double capacity = NumMethods.RootFinding(x => AirOutTempDeviationAtCapacity(x), _pmin, _pmax);
                // Re-runs the rating at the root so the shared state reflects it rather than the
                // search's last trial point.
                AirOutTempDeviationAtCapacity(capacity);
                _calculatedHydrPd = calculateEvapDp();
                ((RefrigerantCycleEvaporator)UsageDataFreon.RefrCycle).EvaporatorCycleFix(_calculatedHydrPd);
            }
            else if (airInputParameter == InputtedParameterType.Capacity)
            {
                CalcAirOutTempInitialy();
                mainAirCalcForFixed();
                _calculatedHydrPd = calculateEvapDp();
                ((RefrigerantCycleEvaporator)UsageDataFreon.RefrCycle).EvaporatorCycleFix(_calculatedHydrPd);
            }
            // Runs for every input mode. For non-row modes it restores the working capacity
            // afterward, but flow, geometry and outlet state are left at the maximum-capacity
            // point.
            calcFixedCoilMaxPerformance();

            // Reserve is taken here, while CoilCapacity still holds the working value and the
            // maximum is fresh.
            double reserve = CommonCoilCalculation.getReserve(_calculatedMaxCapacity, UsageDataFreon.CoilCapacity);
            if (airInputParameter != InputtedParameterType.RowsNumber)
            {
                // Re-rates at the working capacity because the maximum search left flow, outlet
                // air and _surfaceReserve at the maximum point; setReserves needs the
                // working-point surface reserve.
                CalcFixedAtCapacity(UsageDataFreon.CoilCapacity);
            }
            UsageDataFreon.setReserves(reserve, _surfaceReserve);
            SetFinalResults();
        }

        /// <summary>
        /// Selects rows and circuits, or rates given ones, then publishes the results. It does
        /// nothing if an error is already recorded.
        /// </summary>
        public override void Calculate()
        {
             if (ErrorInfo.ErrorCode!=ErrorCodes.NoError)
            {
                return;
            }
            
             InputData.AirParametersIn.setMainParameters(UsageDataFreon.AtmPressure);
             UsageDataFreon.setCycle(this, 0.5 * UsageData.PreferredHydraulicPressureDrop);

             if (UsageDataFreon.AirOutTemp.HasValue)
             {
                 airInputParameter = InputtedParameterType.AirTemperature;
                 SetAirOutTemp();
                 SetAirOutParametersInitialy();
                 double humRatioOut = CommonCoilCalculation.GetHumidityRatio(InputData.AirParametersOut.Temperature.Value, 100.0, UsageDataFreon.AtmPressure);
                 _pmin = CommonCoilCalculation.SensibleAirCapacity(UsageDataFreon.AirMassFlowrate, InputData.AirParametersOut.Temperature.Value, InputData.AirParametersIn.Temperature.Value, humRatioOut, InputData.AirParametersIn.HumRatio, UsageDataFreon.AtmPressure);
                 _pmax = CommonCoilCalculation.GetCoolerCapacityFromSurfaceTemp(UsageDataFreon.AirMassFlowrate, InputData.AirParametersIn.Temperature.Value, InputData.AirParametersOut.Temperature.Value, UsageDataFreon.RefrCycle.Point5.Temperature, InputData.AirParametersIn.HumRatio, 100.0, UsageDataFreon.AtmPressure);
             }
             else if (UsageDataFreon.CoilCapacity > 0)
             {
                 airInputParameter = InputtedParameterType.Capacity;
                 CalcAndSetFreonFlowrate();
             }
             else if (UsageDataFreon.RowsNumber > 0 && UsageDataFreon.CircuitsNumber > 0)
             {
                 airInputParameter = InputtedParameterType.RowsNumber;
             }
             if (airInputParameter == InputtedParameterType.AirTemperature)
             {
                 // Switched to Capacity so that each search step runs the full selection in
                 // mainAirCalc, and so maxCapacityCalcHelper keeps the outlet temperature the
                 // search produced instead of re-estimating it.
                 airInputParameter = InputtedParameterType.Capacity;
                 // Each trial capacity reselects rows and circuits, so the function searched here
                 // can jump when the chosen geometry changes.
                 double capacity = NumMethods.RootFinding(x => FindCapacityFromTemperature(x), _pmin, _pmax);
                 // Rates the geometry chosen by the last trial at the found capacity. The returned
                 // reserve is discarded; only the side effects matter.
                 maxCapacityCalcHelper(UsageDataFreon.RowsNumber, UsageDataFreon.CircuitsNumber, capacity, false);
             }
             else if (airInputParameter == InputtedParameterType.Capacity)
             {
                 CalcAirOutTempInitialy();
                 mainAirCalc();
             }
             else
             {
                 // Reached for the rows-and-circuits case. It only rates maximum performance and
                 // sets reserves.
                 AirCalcRowsCircuitsNo();
             }
             SetFinalResults();
        }
        #endregion
        #region working methods

        /// <summary>
        /// Objective for Calculate's temperature search: a positive result means the air leaves
        /// warmer than the target at this capacity.
        /// </summary>
        private double FindCapacityFromTemperature(double capacity)
        {
            UsageData.setCapacity(capacity);
            CalcAndSetFreonFlowrate();
            CalcAirOutTempInitialy();
            mainAirCalc();
            return _t2final - UsageData.AirOutTemp.Value;
        }

        /// <summary>
        /// Publishes results from the last rating, or only records an error when the reserve or
        /// air-speed limits fail.
        /// </summary>
        private void SetFinalResults()
        {
            // A tolerance of 0.1 applies to both reserves. With a minimum of 10, a calculated 9.95
            // passes, but 9.85 gives a gap of 0.15 and fails.
            if (UsageDataFreon.MinReserveCapacity - UsageDataFreon.CalculatedReserveCapacity > 0.1 || UsageDataFreon.MinReserveSurface - UsageDataFreon.CalculatedReserveSurface > 0.1)
            {
                ErrorInfo.ErrorCode = ErrorCodes.PreferredReserveNotReached;
            }
            
            // On any error the method returns before FreonResults is set.
            if (ErrorInfo.ErrorCode!=ErrorCodes.NoError)
            {
                return;
            }
            // Outlet air is rebuilt from the last _t2final and _relHum2 so its humidity ratio
            // matches them.
            InputData.AirParametersOut.setTemperature(_t2final);
            InputData.AirParametersOut.setAirOutParameters(UsageDataFreon.AtmPressure, CommonCoilCalculation.GetHumidityRatio(_t2final, _relHum2, UsageDataFreon.AtmPressure));
            // Geometry is finished in this order: total area from rows, then header, then
            // remaining geometry, before the pressure drop is recomputed on it.
            FreonCoilDimensions.SetTotalSurfaceArea(UsageDataFreon.RowsNumber);
            FreonCoilDimensions.calculateHeaderEvap(this);
            FreonCoilDimensions.geometryCalcEvap(this);
            UsageDataFreon._autoCircuitsPerSteps = true;
            _calculatedHydrPd = calculateEvapDp();

            // The last _dryRatio divides the air-side drop between dry and wet surface.
            calculateAirDp(_dryRatio, ref _dryAirPressureDrop, ref _wetAirPressureDrop);

            _coilNomenclature = nomenclatureEvap(CommonCoilCalculation.KoiloRezimas.DX);
            _distributorCode = distributorPd();
            _internalVolume = new double[6];
            priceAndWeightAndVolumeEvap(ref _price, ref _weight, ref _productionTime, ref _internalVolume, ref _freonMass);
            // Reported capacities come from the sensible duty between the final inlet and outlet
            // states.
            UsageDataFreon.setCapacities(CommonCoilCalculation.SensibleAirCapacity(UsageDataFreon.AirMassFlowrate, InputData.AirParametersOut.Temperature.Value, InputData.AirParametersIn.Temperature.Value, InputData.AirParametersOut.HumRatio, InputData.AirParametersIn.HumRatio, UsageDataFreon.AtmPressure));
            // Condensate is the humidity-ratio change times air mass flow, times 3600. A change of
            // 0.002 at a flow of 2 gives 0.002 × 2 × 3600 = 14.4.
            UsageData.setCondensate(Math.Abs(InputData.AirParametersOut.HumRatio - InputData.AirParametersIn.HumRatio) * UsageDataFreon.AirMassFlowrate * 3600);
            double airVelocity = CommonCoilCalculation.GetAirVelocity(UsageDataFreon.AirMassFlowrate, InputData.AirParametersIn.Temperature.Value, InputData.AirParametersIn.RelHumidity.Value, UsageDataFreon.AtmPressure, CoilDimensions.FinnedLength, CoilDimensions.FinnedHeight);
            // Above 5.0 the run fails. Price, nomenclature and capacities are already computed,
            // but no results are published.
            if (airVelocity > 5.0)
            {
                ErrorInfo.ErrorCode = ErrorCodes.AirSpeedExceedValue;
                return;
            }
            // Volumetric refrigerant flow is mass flow divided by density at Point5s, then spread
            // over the circuits.
            double fluidVelocity = CommonCoilCalculation.getFluidVelocity(UsageDataFreon.FreonMassFlowRate / UsageDataFreon.RefrCycle.Point5s.Density, FreonCoilDimensions._tubesInnerDiameter, UsageDataFreon.CircuitsNumber);


            // Cleared so a previous call's code never carries over when nothing matches.
            _coilCode = "";

            string path = "CalcCoil.Resources.DXcodes.txt";
            string nameString = _coilNomenclature;

            // A product name, when given, becomes the lookup key and selects the product list
            // instead of the coil-code list.
            if (UsageData.ProductName != string.Empty)
            {
                path = "CalcCoil.Resources.products.txt";
                nameString = UsageData.ProductName;
            }



            // The resource is read as UTF-8 and split into lines on CRLF, CR or LF. Each line is
            // split on tabs, and the first line whose second cell equals the key gives its first
            // cell. For example, "A\tB" yields "A" for the key "B". Lines with fewer than two
            // cells are skipped.
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(path))
            {
                using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                {
                    foreach (var row in Regex.Split(reader.ReadToEnd(), "\r\n|\r|\n"))
                    {
                        string[] cells = row.Split('\t');
                        if (cells.Length > 1 && cells[1] == nameString)
                        {
                            _coilCode = cells[0];
                            break;
                        }
                    }
                }
            }

            FreonResults.SetResults(_calculatedHydrPd, _dryAirPressureDrop, _wetAirPressureDrop, _coilNomenclature, _price, _weight, _internalVolume, _productionTime, airVelocity, fluidVelocity, _distributorCode, _freonMass, _coilCode);
             
        }
        
        /// <summary>
        /// Rows and circuits are both given here, so only the maximum rating and reserves are
        /// needed.
        /// </summary>
        private void AirCalcRowsCircuitsNo()
        {
            calcFixedCoilMaxPerformance();
            UsageDataFreon.setReserves(CommonCoilCalculation.getReserve(_calculatedMaxCapacity, UsageDataFreon.CoilCapacity), _surfaceReserve);
        }

        /// <summary>
        /// Starts outlet relative humidity midway between inlet and saturation, so 40% in gives 70%
        /// out, then rebuilds the outlet properties from it.
        /// </summary>
        private void SetAirOutParametersInitialy()
        {
            InputData.AirParametersOut.setRelHumidity(0.5 * (100.0 + InputData.AirParametersIn.RelHumidity.Value));
            InputData.AirParametersOut.setMainParameters(UsageDataFreon.AtmPressure);
        }

        /// <summary>
        /// Objective for CalculateFixed's search: a positive result means the air leaves warmer
        /// than the target.
        /// </summary>
        private double AirOutTempDeviationAtCapacity(double capacity)
        {
            CalcFixedAtCapacity(capacity);
            return _t2final - UsageDataFreon.AirOutTemp.Value;
        }

        /// <summary>
        /// Rates the fixed geometry at a trial capacity. The flow has to be updated before the air
        /// calculation reads it.
        /// </summary>
        private void CalcFixedAtCapacity(double capacity)
        {
            UsageDataFreon.setCapacity(capacity);
            CalcAndSetFreonFlowrate();
            mainAirCalcForFixed();
        }

        /// <summary>
        /// Fluid data is mean air specific heat times air mass flow, so the outlet state must
        /// already be set. Fin areas are computed before the rating reads them, and the cycle is
        /// fixed with the new drop before the rating uses its states.
        /// </summary>
        private void mainAirCalcForFixed()
        {
            UsageDataFreon.setFluidDataEvap(0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersIn.Temperature.Value, InputData.AirParametersIn.RelHumidity.Value, UsageDataFreon.AtmPressure) + CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersOut.Temperature.Value, InputData.AirParametersOut.RelHumidity.Value, UsageDataFreon.AtmPressure)) * UsageDataFreon.AirMassFlowrate);
            FreonCoilDimensions.calculateHeaderEvap(this);
            FreonCoilDimensions.setInitialDimensions(this);
            FreonCoilDimensions.calculateFinsAreas(CoilDimensions.GeometryType == GeometryType.G1);
            _calculatedHydrPd = calculateEvapDp();
            ((RefrigerantCycleEvaporator)UsageDataFreon.RefrCycle).EvaporatorCycleFix(_calculatedHydrPd);   
            calcFixedCoilWorkPointPerformance(UsageDataFreon.RowsNumber, UsageDataFreon.CircuitsNumber);
        }

        /// <summary>
        /// Refrigerant flow is 0.001 × capacity / (h61 − h4). A capacity of 10000 with a difference
        /// of 200 gives 0.05. That flow is then split across steps.
        /// </summary>
        private void CalcAndSetFreonFlowrate()
        {
            UsageDataFreon.setFreonFlowrate(0.001 * UsageData.CoilCapacity / (UsageDataFreon.RefrCycle.Point61.Enthalpy - UsageDataFreon.RefrCycle.Point4.Enthalpy));
            for (int i = 0; i < UsageDataFreon._stepsCount; i++)
            {
                // When no step capacities are set, flow splits evenly: 0.05 over 2 steps is 0.025
                // each. Otherwise it follows the step shares, so steps of 3 and 7 get 30% and 70%.
                if (UsageDataFreon.StepsCapacities.Sum() == 0)
                {
                    UsageDataFreon.FreonoPaskirstymas[i] = UsageDataFreon.FreonMassFlowRate / UsageDataFreon._stepsCount;
                }
                else
                {
                    UsageDataFreon.FreonoPaskirstymas[i] = UsageDataFreon.FreonMassFlowRate * UsageDataFreon.StepsCapacities[i] / UsageDataFreon.StepsCapacities.Sum();
                }
            }
            // Exact comparison. When step capacities don't add up to the coil capacity, they are
            // rescaled to it using the flow split; an even 2-step split of 10000 becomes 5000
            // each.
            if (UsageDataFreon.StepsCapacities.Sum() != UsageData.CoilCapacity)
            {
                for (int i = 0; i < UsageDataFreon._stepsCount; i++)
                {
                    UsageDataFreon.StepsCapacities[i] = UsageData.CoilCapacity * UsageDataFreon.FreonoPaskirstymas[i] / UsageDataFreon.FreonMassFlowRate;
                }
            }
        }

        private void SetAirOutTemp()
        {
            InputData.AirParametersOut.setTemperature(UsageDataFreon.AirOutTemp.Value);
        }

        /// <summary>
        /// First outlet-temperature guess for a given capacity. The cycle's Point5 and Point6ss
        /// must already be set.
        /// </summary>
        private void CalcAirOutTempInitialy()
        {
            double airOutTemp;
            // If the inlet dew point is below the Point5 temperature, the coil is treated as dry:
            // the temperature falls by Q/(m·cp). With Q = 10000, m = 2 and cp = 1005, that is
            // about 4.98 K.
            if (InputData.AirParametersIn.DewPointTemperature < UsageDataFreon.RefrCycle.Point5.Temperature)
            {
                airOutTemp = InputData.AirParametersIn.Temperature.Value - UsageDataFreon.CoilCapacity / UsageDataFreon.AirMassFlowrate / InputData.AirParametersIn.SpecHeatCapacity;
            }
            else
            {
                // Wet case: the outlet lies on the line from the inlet state to saturated air at
                // the mean of the Point5 and Point6ss temperatures. With a 20 K temperature gap, a
                // 30000 enthalpy gap and Q/m = 6000, the outlet is 27 − 20/30000 × 6000 = 23 when
                // the inlet is 27.
                airOutTemp = InputData.AirParametersIn.Temperature.Value + (InputData.AirParametersIn.Temperature.Value - (UsageDataFreon.RefrCycle.Point5.Temperature + UsageDataFreon.RefrCycle.Point6ss.Temperature) / 2) / (InputData.AirParametersIn.Enthalpy - CommonCoilCalculation.GetEnthalpyFromHumRatio(0.5 * (UsageDataFreon.RefrCycle.Point5.Temperature + UsageDataFreon.RefrCycle.Point6ss.Temperature), CommonCoilCalculation.GetHumidityRatio(0.5 * (UsageDataFreon.RefrCycle.Point5.Temperature + UsageDataFreon.RefrCycle.Point6ss.Temperature), 100.0, UsageDataFreon.AtmPressure), UsageDataFreon.AtmPressure)) * (-UsageDataFreon.CoilCapacity / UsageDataFreon.AirMassFlowrate);
            }
            InputData.AirParametersOut.setTemperature(airOutTemp);
            SetAirOutParametersInitialy();
        }

        /// <summary>
        /// Picks the row and circuit count for a given capacity. It records an error when no
        /// candidate passes.
        /// </summary>
        private void mainAirCalc()
        {
            UsageDataFreon.setFluidDataEvap(0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersIn.Temperature.Value, InputData.AirParametersIn.RelHumidity.Value, UsageDataFreon.AtmPressure) + CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersOut.Temperature.Value, InputData.AirParametersOut.RelHumidity.Value, UsageDataFreon.AtmPressure)) * UsageDataFreon.AirMassFlowrate);

            // Starts with at least two circuits per step (2 steps gives 4), or more if the
            // refrigerant volume flow and tube diameter demand it.
            int circuitsNo = Math.Max(UsageDataFreon._stepsCount * 2, CommonCoilCalculation.GetEvaporatorMinCircNumber(UsageDataFreon.FreonMassFlowRate / UsageDataFreon.RefrCycle.Point5s.Density, CoilDimensions._tubesInnerDiameter));
            UsageData.SetRowsCircuits(UsageData.RowsNumber, circuitsNo);
            circuitsStepsCalculation();
            
            // circuitsStepsCalculation can record an error, and then nothing below is meaningful.
            if (ErrorInfo.ErrorCode!=ErrorCodes.NoError)
            {
                return;
            }
            FreonCoilDimensions.calculateHeaderEvap(this);

            FreonCoilDimensions.setInitialDimensions(this);
            FreonCoilDimensions.calculateFinsAreas(CoilDimensions.GeometryType == GeometryType.G1);
            solutionFound = false;

            for (int i = 1; i <= 12; i++) //pirma einam per visus drypack rezimus
            {
                // Of the row counts 1 to 12, seven, nine and eleven are skipped, leaving ten to
                // try.
                if (i == 7 || i == 9 || i == 11) continue;
                bool solutionFoundPerCurRow = false;
                int[] hydraulicCircuitsPerCurRow = CommonCoilCalculation.hydraulicCircuits(i, FreonCoilDimensions.TubesNumberPerHeight, circuitsNo);
                if (UsageDataFreon.manualRezimas)
                {
                    // In manual mode, circuit counts above 32 per step are dropped; with 2 steps
                    // the limit is 64.
                    hydraulicCircuitsPerCurRow = hydraulicCircuitsPerCurRow.Where(x => x <= UsageDataFreon._stepsCount * 32).ToArray();
                }
                // A row count with no candidate circuit counts is skipped.
                if (hydraulicCircuitsPerCurRow.Length != 0)
                {
                    Array.Reverse(hydraulicCircuitsPerCurRow); // einam nuo maziausio aukstuma
                    int tmpCircNumber = 0;
                    // The first circuit count whose drop is under 1.15 times the preferred drop is
                    // taken. With a preferred drop of 30, the limit is 34.5.
                    foreach (int j in hydraulicCircuitsPerCurRow)
                    {
                        UsageData.SetRowsCircuits(i, j);
                        circuitsStepsCalculation();
                        _calculatedHydrPd = calculateEvapDp();
                        if (_calculatedHydrPd < 1.15 * UsageDataFreon.PreferredHydraulicPressureDrop)
                        {
                            solutionFoundPerCurRow = true;
                            tmpCircNumber = j;
                            break;
                        }
                        solutionFoundPerCurRow = false;
                    }
                    if (solutionFoundPerCurRow)
                    {
                        ((RefrigerantCycleEvaporator)UsageDataFreon.RefrCycle).EvaporatorCycleFix(_calculatedHydrPd);

                        // Cleared so a surface reserve from an earlier candidate can't pass the
                        // check below.
                        _surfaceReserve = 0;
                        calcFixedCoilWorkPointPerformance(i, tmpCircNumber);
                        // Checks surface reserve before the costlier maximum-capacity search. A
                        // failing row count moves on to the next one.
                        if (_surfaceReserve > UsageDataFreon.MinReserveSurface) //jeigu nera paviršiaus reservo problemu, paleidziam likusius skaiciavimus
                        {
                            UsageDataFreon.SetRowsCircuits(i, tmpCircNumber);
                            circuitsStepsCalculation();
                            calcFixedCoilMaxPerformance();
                            double calcReserve = CommonCoilCalculation.getReserve(_calculatedMaxCapacity, UsageDataFreon.CoilCapacity);


                            // Only when the capacity reserve also clears its minimum is this row
                            // count accepted.
                            if (calcReserve > UsageDataFreon.MinReserveCapacity)
                            {
                                // The maximum search left flow, geometry and fluid data at the
                                // maximum point, so they are rebuilt at the working capacity
                                // before the final rating.
                                CalcAndSetFreonFlowrate();
                                FreonCoilDimensions.calculateHeaderEvap(this);
                                FreonCoilDimensions.setInitialDimensions(this);
                                FreonCoilDimensions.calculateFinsAreas(CoilDimensions.GeometryType == GeometryType.G1);
                                UsageDataFreon.setFluidDataEvap(0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersIn.Temperature.Value, InputData.AirParametersIn.RelHumidity.Value, UsageDataFreon.AtmPressure) + CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersOut.Temperature.Value, InputData.AirParametersOut.RelHumidity.Value, UsageDataFreon.AtmPressure)) * UsageDataFreon.AirMassFlowrate);

                                calcFixedCoilWorkPointPerformance(i, tmpCircNumber);
                                UsageDataFreon.setReserves(calcReserve, _surfaceReserve);
                                solutionFound = true;
                                // The loop ends at the first accepted row count in the order
                                // tried.
                                break;

                            }

                        }


                    }
                }
            }
            if (!solutionFound)
            {
                ErrorInfo.ErrorCode = ErrorCodes.ProductiveSolutionNotFound;
                return;
            }
        }
        #region max capacity
        /// <summary>
        /// Rates the coil at the current capacity in two sections: refrigerant from Point61 to
        /// Point6ss, then from Point6ss to Point5. In each section it splits the air path into a
        /// dry part, sized by NTU, and a wet part, sized by log-mean enthalpy difference. It sums
        /// the area each part needs and compares the total with the external area to get
        /// _surfaceReserve. It also leaves _t2final, _relHum2 and _dryRatio.
        /// </summary>
        private void calcFixedCoilWorkPointPerformance(int rowsNumber, int circNumber)
        {
            // Air enthalpy where the first section ends, from the energy balance. A refrigerant
            // drop of 10, flow 0.05 and air flow 2 gives 1000 × 10 × 0.05 / 2 = 250 below the
            // inlet. The 1000 matches the 0.001 used when deriving the flow.
            double h3ss = InputData.AirParametersIn.Enthalpy - 1000 * (UsageDataFreon.RefrCycle.Point61.Enthalpy - UsageDataFreon.RefrCycle.Point6ss.Enthalpy) * UsageDataFreon.FreonMassFlowRate / UsageData.AirMassFlowrate;
            // Outlet enthalpy that the full capacity implies; this is where the second section
            // ends.
            double h2init = InputData.AirParametersIn.Enthalpy - UsageData.CoilCapacity / UsageData.AirMassFlowrate;
            HiSkaiciavimasEvap();
            // Free flow area is finned length (×0.001) minus fin blockage, times height minus tube
            // blockage. For example, 1000 × 0.001 − 0.0001 × 500 = 0.95. Air mass flow over this
            // area gives mass velocity.
            double pi = 0.001 * FreonCoilDimensions.FinnedLength - FreonCoilDimensions.FinThickeness * FreonCoilDimensions.FinsNumberPerCoil;
            double pi1 = 0.001 * FreonCoilDimensions.FinnedHeight - FreonCoilDimensions.TubesNumberPerHeight * FreonCoilDimensions._tubesOuterDiameterAnd2Foil;
            double S = pi * pi1;
            double filtroGr = UsageDataFreon.AirMassFlowrate / S;
            // Mean of inlet and outlet air, so the outlet state must already hold an estimate.
            double airDensity = 0.5 * (InputData.AirParametersIn.Density + InputData.AirParametersOut.Density);
            double airViscosity = 0.5 * (InputData.AirParametersIn.DynamicViscosity + InputData.AirParametersOut.DynamicViscosity);
            double airHeatCapacity = 0.5 * (InputData.AirParametersIn.SpecHeatCapacity + InputData.AirParametersOut.SpecHeatCapacity);
            double airReynoldNumber = CommonCoilCalculation.GetReynoldsNumber(FreonCoilDimensions._tubesOuterDiameterAnd2Foil, filtroGr / airDensity, airDensity, airViscosity);
            double ho = CommonCoilCalculation.CalculateHOcoefficient(rowsNumber, airViscosity, airReynoldNumber, CoilDimensions.FinPitch, CoilDimensions._tubesOuterDiameterAnd2Foil, CoilDimensions.FinThickeness, CoilDimensions.FoilType);
            // All three areas scale linearly with the row count passed in, not with
            // UsageDataFreon.RowsNumber.
            double F_pi_A = FreonCoilDimensions._oneRowFinSurfaceArea * FreonCoilDimensions.FinsNumberPerCoil * rowsNumber;
            double F_A = FreonCoilDimensions._oneRowKakliukuArea * rowsNumber;
            double F_o = FreonCoilDimensions._oneRowExternalSurfaceArea * rowsNumber;
            double ro = 1 / FreonCoilDimensions._intExtAreaRatio;
            double r = 0.015;
            double ri = FreonCoilDimensions._tubesOuterDiameterAnd2Foil / 2;
            double r2 = 0.5 * Math.Sqrt(r * r + 0.0006749604);
            double i = Math.Sqrt(2 * ho / (205 * FreonCoilDimensions.FinThickeness));
            double fi;
            // A single-row coil uses its own pair of constants in fi.
            if (rowsNumber == 1)
            {
                fi = 1.28 * r / ri * Math.Sqrt(r2 / r - 0.2);
            }
            else
            {
                fi = 1.27 * r / ri * Math.Sqrt(r2 / r - 0.3);
            }
            double ghh = (fi - 1) * (1 + 0.35 * Math.Log(fi));
            // Fin efficiency is tanh(x)/x. It tends to 1 as x goes to 0, and x = 1 gives about
            // 0.76.
            double ef = Math.Tanh(i * ghh * ri) / (i * ghh * ri);
            // Share of the external area that works, with fins counted at efficiency ef. omega_a
            // turns it into the ratio of the idle share to the working share.
            double omega_fa = (ef * F_pi_A + F_A) / F_o;
            double omega_a = (1 - omega_fa) / omega_fa;
            double hio = 1 / UsageDataFreon.HiTP * ro;
            double hgo = 1 / UsageDataFreon.HiG * ro;
            double ao = 1 / ho;
            double aa;
            // aa uses a different Reynolds-number correlation for G0 geometry.
            if (FreonCoilDimensions.GeometryType == GeometryType.G0)
            {
                aa = ao * 0.1957 * Math.Pow(airReynoldNumber, .2126);
            }
            else
            {
                aa = ao * 0.287 * Math.Pow(airReynoldNumber, 0.1393);
            }
            double hiio = FreonCoilDimensions._tubesInnerDiameter * ro / 2 / 360 * Math.Log(FreonCoilDimensions._tubesOuterDiameter / FreonCoilDimensions._tubesInnerDiameter);
            double hao = ao * omega_a;
            double hugo = hao + hiio;
            double FtMerxTin_FtvarTin = (hugo + hgo) / (airHeatCapacity * aa);

            // Slope of refrigerant temperature against air enthalpy across the first section.
            double kk = (UsageDataFreon.RefrCycle.Point61.Temperature - UsageDataFreon.RefrCycle.Point6ss.Temperature) / (InputData.AirParametersIn.Enthalpy - h3ss);
            // Air enthalpy at which the surface reaches the inlet dew point, capped at the inlet
            // enthalpy. At the cap the dry part has zero duty. Below h3ss the whole section is
            // dry, because Math.Max(h2ss, h3ss) is used below.
            double h2ss = Math.Min((InputData.AirParametersIn.DewPointTemperature - UsageDataFreon.RefrCycle.Point61.Temperature + InputData.AirParametersIn.Enthalpy * kk + FtMerxTin_FtvarTin * InputData.AirParametersIn.DewPointEnthalpy) / (FtMerxTin_FtvarTin + kk), InputData.AirParametersIn.Enthalpy);
            double Tfi = UsageDataFreon.RefrCycle.Point61.Temperature - kk * (InputData.AirParametersIn.Enthalpy - h2ss);
            double Tf_av = 0.5 * (Tfi + UsageDataFreon.RefrCycle.Point6ss.Temperature);
            double hl_av = 0.5 * (h2ss + h3ss);
            // Second pass: the slope of saturated-air enthalpy at the first-pass mean surface
            // temperature corrects the resistance ratio, and h2ss is recomputed with it.
            double Ts_av = tSurfaceCalc(FtMerxTin_FtvarTin, Tf_av, hl_av);
            // Humid-air enthalpy at 100% relative humidity, with Celsius converted to kelvin,
            // differentiated numerically at Ts_av.
            double dhlDT = NumMethods.DerivativeOh4Central1(x => CoolProp.HAPropsSI("Hda", "T", 273.15 + x, "R", 1.0, "P", UsageDataFreon.AtmPressure), Ts_av);
            double AkKondens_Cp = dhlDT / airHeatCapacity / aa;
            double FtMerxTin_FtvarTin_PakorektinisTin = (omega_a / AkKondens_Cp + hiio + hgo) / (airHeatCapacity * aa);
            h2ss = Math.Min((InputData.AirParametersIn.DewPointTemperature - UsageDataFreon.RefrCycle.Point61.Temperature + InputData.AirParametersIn.Enthalpy * kk + FtMerxTin_FtvarTin_PakorektinisTin * InputData.AirParametersIn.DewPointEnthalpy) / (FtMerxTin_FtvarTin_PakorektinisTin + kk), InputData.AirParametersIn.Enthalpy);
            // Dry-part duty of the first section.
            double CC6sh3mm = UsageDataFreon.AirMassFlowrate * (InputData.AirParametersIn.Enthalpy - Math.Max(h2ss, h3ss));

            double CCsum = 1 / (ao + hugo + hgo);
            double t2s = InputData.AirParametersIn.Temperature.Value - CC6sh3mm / UsageDataFreon.AirMassFlowrate / airHeatCapacity;

            double Tfpaask = UsageDataFreon.RefrCycle.Point61.Temperature - kk * (InputData.AirParametersIn.Enthalpy - Math.Max(h2ss, h3ss));
            double TemWetP;
            // With no dry duty the effectiveness is zero. The 0.999 cap keeps the NTU below
            // finite; at a ratio of 1 it gives at most 999.
            if (Math.Abs(CC6sh3mm) < 0.00001)
            {
                TemWetP = 0;
            }
            else
            {
                TemWetP = (InputData.AirParametersIn.Temperature.Value - t2s) * airHeatCapacity * UsageDataFreon.AirMassFlowrate / UsageDataFreon.minThermalConductance / (InputData.AirParametersIn.Temperature.Value - Tfpaask);
            }
            TemWetP = Math.Min(TemWetP, 0.999);
            double NTUP = 0;

            // Exact equality with 1 selects the balanced form ε/(1−ε), so ε = 0.5 gives NTU 1. Any
            // other ratio uses the logarithmic form.
            if (UsageDataFreon.thermalConductanceRatio == 1)
            {
                NTUP = TemWetP / (1 - TemWetP);
            }
            else
            {
                NTUP = Math.Log((TemWetP - 1) / (TemWetP * UsageDataFreon.thermalConductanceRatio - 1)) / (UsageDataFreon.thermalConductanceRatio - 1);
            }

            // Area for the dry part is NTU × minimum conductance × total resistance; CCsum is the
            // inverse of that resistance.
            double CC6ss = NTUP * UsageDataFreon.minThermalConductance / CCsum;
            // Wet duty is the first section's share of capacity, from Point6ss.CapacityPart, minus
            // the dry duty.
            double CC6sh3SEN = UsageDataFreon.CoilCapacity * UsageDataFreon.RefrCycle.Point6ss.CapacityPart - CC6sh3mm;
            double Tssav = tSurfaceCalc(FtMerxTin_FtvarTin_PakorektinisTin, Tfpaask, h2ss);
            double Tslav = tSurfaceCalc(FtMerxTin_FtvarTin_PakorektinisTin, UsageDataFreon.RefrCycle.Point6ss.Temperature, h3ss);
            double hssav = CoolProp.HAPropsSI("Hda", "T", 273.15 + Tssav, "R", 1.0, "P", UsageData.AtmPressure);
            double hslav = CoolProp.HAPropsSI("Hda", "T", 273.15 + Tslav, "R", 1.0, "P", UsageData.AtmPressure);
            double DThav;
            // Log-mean enthalpy difference between air and saturated surface at both ends of the
            // wet part. Differences of 20 and 10 give 10/ln 2 ≈ 14.43. It is zero when there is no
            // wet duty.
            if (Math.Abs(CC6sh3SEN) < 0.00001)
            {
                DThav = 0;
            }
            else
            {
                DThav = (Math.Max(h2ss, h3ss) - hssav - (h3ss - hslav)) / Math.Log((Math.Max(h2ss, h3ss) - hssav) / (h3ss - hslav));
            }
            double CC6sh3SS;
            if (Math.Abs(DThav) < 0.00001)
            {
                CC6sh3SS = 0;
            }
            else
            {
                CC6sh3SS = airHeatCapacity * aa * CC6sh3SEN / DThav;
            }
            double CC6s = CC6sh3SS + CC6ss;
            // First-section ratio; the second section overwrites it before the method returns.
            _dryRatio = CC6ss / CC6s;
            // An all-dry section takes t2s directly. Otherwise the temperature is interpolated by
            // enthalpy between the mean surface state and t2s.
            if (Math.Abs(_dryRatio - 1) < 0.001)
            {
                _t2initial = t2s;
            }
            else
            {
                _t2initial = ((t2s - 0.5 * (Tssav + Tslav)) * h3ss + 0.5 * (Tssav + Tslav) * h2ss - CoolProp.HAPropsSI("Hda", "T", 273.15 + 0.5 * (Tssav + Tslav), "R", 1.0, "P", UsageDataFreon.AtmPressure) * t2s) / (h2ss - CoolProp.HAPropsSI("Hda", "T", 273.15 + 0.5 * (Tssav + Tslav), "R", 1.0, "P", UsageDataFreon.AtmPressure));
            }
            // Relative humidity is clipped to 100%, then temperature is re-derived from it and
            // h3ss, so the pair is a consistent air state. This _t2final becomes the second
            // section's inlet.
            _relHum2 = 100 * Math.Min(CoolProp.HAPropsSI("R", "Hda", h3ss, "T", 273.15 + _t2initial, "P", UsageData.AtmPressure), 1);
            _t2final = CoolProp.HAPropsSI("T", "R", 0.01 * _relHum2, "Hda", h3ss, "P", UsageData.AtmPressure) - 273.15;

            // hdew is used as a temperature here; the saturated enthalpy at it sets where the
            // second section starts to condense.
            double hdew = CommonCoilCalculation.GetDewTemp(_t2final, _relHum2, UsageData.AtmPressure);
            double hldew = CommonCoilCalculation.GetEnthalpyFromRelHum(hdew, 100, UsageData.AtmPressure);
            // The second section repeats the first-section steps with hio in place of hgo, from
            // h3ss down to h2init and from Point6ss to Point5.
            double FtMerxTin_FtvarTin2 = (hugo + hio) / (airHeatCapacity * aa);
            double kk2 = (UsageDataFreon.RefrCycle.Point5.Temperature - UsageDataFreon.RefrCycle.Point6ss.Temperature) / (h3ss - h2init);
            double h2_2ss = Math.Min((hdew - UsageDataFreon.RefrCycle.Point6ss.Temperature + h3ss * kk2 + FtMerxTin_FtvarTin2 * hldew) / (FtMerxTin_FtvarTin2 + kk2), h3ss);
            double Tfi2 = UsageDataFreon.RefrCycle.Point6ss.Temperature - kk2 * (h3ss - h2_2ss);
            double Tf_av2 = 0.5 * (Tfi2 + UsageDataFreon.RefrCycle.Point5.Temperature);
            double hl_av2 = 0.5 * (h2_2ss + h2init);
            double Ts_av2 = tSurfaceCalc(FtMerxTin_FtvarTin2, Tf_av2, hl_av2);
            double dhlDT2 = NumMethods.DerivativeOh4Central1(x => CoolProp.HAPropsSI("Hda", "T", 273.15 + x, "R", 1.0, "P", UsageDataFreon.AtmPressure), Ts_av2);
            double AkKondens_Cp2 = dhlDT2 / airHeatCapacity / aa;
            double FtMerxTin_FtvarTin_PakorektinisTin2 = (omega_a / AkKondens_Cp2 + hiio + hio) / (airHeatCapacity * aa);
            h2_2ss = Math.Min((hdew - UsageDataFreon.RefrCycle.Point6ss.Temperature + h3ss * kk2 + FtMerxTin_FtvarTin_PakorektinisTin2 * hldew) / (FtMerxTin_FtvarTin_PakorektinisTin2 + kk2), h3ss);
            double CC6_mm2 = UsageDataFreon.AirMassFlowrate * (h3ss - Math.Max(h2_2ss, h2init));

            double CCsum2 = 1 / (ao + hugo + hio);
            double tout_d = _t2final - CC6_mm2 / UsageDataFreon.AirMassFlowrate / airHeatCapacity;
            double tfout_d = UsageDataFreon.RefrCycle.Point6ss.Temperature + kk2 * (h3ss - Math.Max(h2_2ss, h2init));
            double TemWetP2 = (_t2final - tout_d) / (_t2final - tfout_d);
            double NTUP2 = 0;

            if (UsageDataFreon.thermalConductanceRatio == 1)
            {
                NTUP2 = TemWetP2 / (1 - TemWetP2);
            }
            else
            {
                NTUP2 = Math.Log((TemWetP2 - 1) / (TemWetP2 * UsageDataFreon.thermalConductanceRatio - 1)) / (UsageDataFreon.thermalConductanceRatio - 1);
            }
            double CC7 = NTUP2 * (0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersIn.Temperature.Value, InputData.AirParametersIn.RelHumidity.Value, UsageDataFreon.AtmPressure) + CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersOut.Temperature.Value, InputData.AirParametersOut.RelHumidity.Value, UsageDataFreon.AtmPressure)) * UsageDataFreon.AirMassFlowrate) / CCsum2;

            // Wet duty left for the second section after every duty already assigned is subtracted
            // from the total capacity.
            double CC_8_M = UsageDataFreon.CoilCapacity - CC6sh3mm - CC6_mm2 - CC6sh3SEN;
            double Tss_av2 = tSurfaceCalc(FtMerxTin_FtvarTin_PakorektinisTin2, tfout_d, h2_2ss);
            double Tsl_av2 = tSurfaceCalc(FtMerxTin_FtvarTin_PakorektinisTin2, UsageDataFreon.RefrCycle.Point5.Temperature, h2init);
            double hss_av2 = CoolProp.HAPropsSI("Hda", "T", 273.15 + Tss_av2, "R", 1.0, "P", UsageDataFreon.AtmPressure);
            double hsl_av2 = CoolProp.HAPropsSI("Hda", "T", 273.15 + Tsl_av2, "R", 1.0, "P", UsageDataFreon.AtmPressure);
            double DThav2;
            if (Math.Abs(CC_8_M) < 0.00001)
            {
                DThav2 = 0;
            }
            else
            {
                DThav2 = (Math.Max(h2_2ss, h2init) - hss_av2 - (h2init - hsl_av2)) / Math.Log((Math.Max(h2_2ss, h2init) - hss_av2) / (h2init - hsl_av2));
            }
            double CC_8_SS;
            if (Math.Abs(DThav2) < 0.00001)
            {
                CC_8_SS = 0;
            }
            else
            {
                CC_8_SS = airHeatCapacity * aa * CC_8_M / DThav2;
            }
            double CC8 = CC_8_SS + CC7;
            // Total area needed by both sections, compared with the external area F_o.
            double CcUArvMax = CC6s + CC8;
            _surfaceReserve = CommonCoilCalculation.getReserve(F_o, CcUArvMax);
            // Only this second-section ratio is left in _dryRatio for SetFinalResults.
            _dryRatio = CC7 / CC8;
            if (Math.Abs(_dryRatio - 1) < 0.001)
            {
                _t2initial = tout_d;
            }
            else
            {
                _t2initial = ((tout_d - 0.5 * (Tss_av2 + Tsl_av2)) * h2init + 0.5 * (Tss_av2 + Tsl_av2) * h2_2ss - CoolProp.HAPropsSI("Hda", "T", 273.15 + 0.5 * (Tss_av2 + Tsl_av2), "R", 1.0, "P", UsageDataFreon.AtmPressure) * tout_d) / (h2_2ss - CoolProp.HAPropsSI("Hda", "T", 273.15 + 0.5 * (Tss_av2 + Tsl_av2), "R", 1.0, "P", UsageDataFreon.AtmPressure));
            }
            _relHum2 = 100 * Math.Min(CoolProp.HAPropsSI("R", "Hda", h2init, "T", 273.15 + _t2initial, "P", UsageData.AtmPressure), 1);
            _t2final = CoolProp.HAPropsSI("T", "R", 0.01 * _relHum2, "Hda", h2init, "P", UsageData.AtmPressure) - 273.15;
        }
        /// <summary>
        /// Finds the largest capacity the fixed geometry can carry, where the surface reserve
        /// reaches zero. Afterward, row mode keeps a capacity below that maximum, while the other
        /// modes restore the working capacity.
        /// </summary>
        private void calcFixedCoilMaxPerformance()
        {
            double origCapacity = UsageDataFreon.CoilCapacity;
            double humRatioOut;
            if (airInputParameter == InputtedParameterType.AirTemperature)
            {
                humRatioOut = CommonCoilCalculation.GetHumidityRatio(InputData.AirParametersOut.Temperature.Value, 100.0, UsageDataFreon.AtmPressure);
                _pmin = 0.1 * CommonCoilCalculation.SensibleAirCapacity(UsageDataFreon.AirMassFlowrate, InputData.AirParametersOut.Temperature.Value, InputData.AirParametersIn.Temperature.Value, humRatioOut, InputData.AirParametersIn.HumRatio, UsageDataFreon.AtmPressure);
                _pmax = CommonCoilCalculation.GetCoolerCapacityFromSurfaceTemp(UsageDataFreon.AirMassFlowrate, InputData.AirParametersIn.Temperature.Value, InputData.AirParametersOut.Temperature.Value, UsageDataFreon.RefrCycle.Point5.Temperature, InputData.AirParametersIn.HumRatio, 100.0, UsageDataFreon.AtmPressure);
            }
            else
            {
                // Without a target outlet temperature, the bounds assume saturated air at
                // evaporation temperature plus 3, so 5 gives 8.
                humRatioOut = CommonCoilCalculation.GetHumidityRatio(UsageDataFreon.EvaporationTemperature + 3, 100.0, UsageDataFreon.AtmPressure);
                _pmin = 0.1 * CommonCoilCalculation.SensibleAirCapacity(UsageDataFreon.AirMassFlowrate, UsageDataFreon.EvaporationTemperature + 3, InputData.AirParametersIn.Temperature.Value, humRatioOut, InputData.AirParametersIn.HumRatio, UsageDataFreon.AtmPressure);
                _pmax = CommonCoilCalculation.GetCoolerCapacityFromSurfaceTemp(UsageDataFreon.AirMassFlowrate, InputData.AirParametersIn.Temperature.Value, UsageDataFreon.EvaporationTemperature + 3, UsageDataFreon.RefrCycle.Point5.Temperature, InputData.AirParametersIn.HumRatio, 100.0, UsageDataFreon.AtmPressure);
            }
            // Both bounds search maxCapacityCalcHelper with surfaceReserve false, whose result is
            // the raw surface reserve.
            _calculatedMaxCapacity = NumMethods.RootFinding(x => maxCapacityCalcHelper(UsageDataFreon.RowsNumber, UsageDataFreon.CircuitsNumber, x, false), _pmin, _pmax);
            maxCapacityCalcHelper(UsageDataFreon.RowsNumber, UsageDataFreon.CircuitsNumber, _calculatedMaxCapacity, false);
            if (airInputParameter == InputtedParameterType.RowsNumber)
            {
                if (UsageDataFreon.ReserveType == ReserveType.CapacityReserve && UsageDataFreon.MinReserveCapacity > 0)
                {
                    // Row mode with a capacity reserve leaves the state at the maximum divided by
                    // 1 + reserve/100, so 55000 at 10 gives 50000.
                    maxCapacityCalcHelper(UsageDataFreon.RowsNumber, UsageDataFreon.CircuitsNumber, _calculatedMaxCapacity / (1 + 0.01 * UsageDataFreon.MinReserveCapacity), false);
                }
                else if (UsageDataFreon.ReserveType == ReserveType.SurfaceReserve && UsageDataFreon.MinReserveSurface > 0)
                {
                    // With a surface reserve instead, it searches for the capacity whose surface
                    // reserve equals MinReserveSurface.
                    double maxCapacity = NumMethods.RootFinding(x => maxCapacityCalcHelper(UsageDataFreon.RowsNumber, UsageDataFreon.CircuitsNumber, x, true), _pmin, _pmax);
                    maxCapacityCalcHelper(UsageDataFreon.RowsNumber, UsageDataFreon.CircuitsNumber, maxCapacity, false);
                }
            }
            else
            {
                UsageDataFreon.setCapacity(origCapacity);
            }
        }
        /// <summary>
        /// Rates r rows and c circuits at a trial capacity. It returns the surface reserve, or its
        /// shortfall against MinReserveSurface when surfaceReserve is true.
        /// </summary>
        private double maxCapacityCalcHelper(int r, int c, double capacity, bool surfaceReserve)
        {
            UsageDataFreon.setCapacity(capacity);
            CalcAndSetFreonFlowrate();
            circuitsStepsCalculation();
            if (airInputParameter == InputtedParameterType.RowsNumber)
            {
                // Only row mode re-estimates the outlet temperature; the other modes keep the
                // caller's outlet state.
                CalcAirOutTempInitialy();
            }
            UsageDataFreon.setFluidDataEvap(0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersIn.Temperature.Value, InputData.AirParametersIn.RelHumidity.Value, UsageDataFreon.AtmPressure) + CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersOut.Temperature.Value, InputData.AirParametersOut.RelHumidity.Value, UsageDataFreon.AtmPressure)) * UsageDataFreon.AirMassFlowrate);
            // Geometry, pressure drop and cycle are rebuilt only when rows are known.
            if (airInputParameter == InputtedParameterType.RowsNumber || UsageDataFreon.RowsNumber > 0)
            {
                FreonCoilDimensions.calculateHeaderEvap(this);
                FreonCoilDimensions.setInitialDimensions(this);
                FreonCoilDimensions.calculateFinsAreas(CoilDimensions.GeometryType == GeometryType.G1);
                _calculatedHydrPd = calculateEvapDp();
                ((RefrigerantCycleEvaporator)UsageDataFreon.RefrCycle).EvaporatorCycleFix(_calculatedHydrPd);
            }
            calcFixedCoilWorkPointPerformance(r, c);
            if (Double.IsNaN(_surfaceReserve))
            {
                // NaN becomes -1000, so the root search gets a finite value that reads as far
                // short of any reserve.
                _surfaceReserve = -1000;
            }
            if (surfaceReserve)
            {
                return UsageDataFreon.MinReserveSurface - _surfaceReserve;
            }
            else
            {
                return _surfaceReserve;
            }
        }
        #endregion
        #endregion
    }
}

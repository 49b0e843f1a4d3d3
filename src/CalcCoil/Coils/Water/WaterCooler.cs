/*
 * Rates and selects a chilled-water cooling coil by balancing the air's enthalpy drop against the
 * heat the water picks up, and by checking whether the coil surface is large enough. Calculate
 * searches row and circuit counts for the design duty; when an outlet air temperature is the
 * target, it hands the chosen geometry to CalculateFixed, which rates a coil whose rows and
 * circuits are already set. Both methods sort the inputs into airInputParameter and
 * waterInputParameter, then drive capacity through root searches in which each trial runs
 * calcFixedCoilWorkPointPerformance, whose outputs live in fields the caller reads afterwards. The
 * shared InputData, UsageDataWater and WaterCoilDimensions objects change on every trial, so each
 * root search is followed by one more evaluation at the root to leave them at the answer.
 * SetFinalResults checks reserves, geometry and air velocity, computes pressure drops, price and a
 * catalogue code, and publishes them through WaterResults.
 */
using System;
using System.Text;
using CalcCoil.States;
using System.Reflection;
using System.Text.RegularExpressions;
using System.IO;

namespace CalcCoil.Coils.Water
{
    /// <summary>
    /// Cooling-mode water coil that keeps its intermediate results in the private fields below, so
    /// its methods depend on being called in the order the two entry points use.
    /// </summary>
    public class WaterCooler : WaterCoil
    {
        /// <summary>
        /// Air-side quantity that drives the run. It is assigned only when one of the three input
        /// conditions holds, so otherwise it keeps whatever value it already had.
        /// </summary>
        private InputtedParameterType airInputParameter;
        /// <summary>
        /// WaterTemperature when an outlet water temperature is given, WaterFlow when a flow is
        /// given. It decides whether each trial capacity yields a new outlet water temperature or a
        /// new flow.
        /// </summary>
        private InputtedParameterType waterInputParameter;

        /// <summary>
        /// Water-side pressure drop from calculateWaterDp. The searches compare it with 1.15 times
        /// the preferred drop, and SetFinalResults publishes it.
        /// </summary>
        private double _calculatedHydrPd;
        /// <summary>
        /// Capacity at which maxCapacityCalcHelper returns zero surface reserve; getReserve
        /// compares it with the design CoilCapacity.
        /// </summary>
        private double _calculatedMaxCapacity;
        /// <summary>
        /// Filled by reference in calculateAirDp, together with the wet value below.
        /// </summary>
        private double _dryAirPressureDrop;
        private double _wetAirPressureDrop;
        /// <summary>
        /// Coil designation; everything after its first three characters is the default key for the
        /// code lookup.
        /// </summary>
        private string _coilNomenclature;
        private double _weight;
        /// <summary>
        /// Price, weight, production time and internal volume are all filled by reference in
        /// priceAndWeightAndVolume.
        /// </summary>
        private double _price;
        private double _productionTime;
        private double _internalVolume;

        /// <summary>
        /// Reserve of the external area over the area the work point needs, as returned by
        /// getReserve. A NaN result is replaced by -1000 in maxCapacityCalcHelper.
        /// </summary>
        private double _surfaceReserve;
        /// <summary>
        /// Outlet air temperature from the dry/wet model, before it is reconciled with the outlet
        /// enthalpy and humidity.
        /// </summary>
        private double _t2initial;
        /// <summary>
        /// Outlet relative humidity in percent, capped at 100.
        /// </summary>
        private double _relHum2;
        /// <summary>
        /// Outlet air temperature consistent with the outlet enthalpy and _relHum2; the searches
        /// compare it with AirOutTemp.
        /// </summary>
        private double _t2final;
        /// <summary>
        /// Bracket for the root searches. calcFixedCoilMaxPerformance overwrites both values, so
        /// any search run after it uses its bracket.
        /// </summary>
        private double _pmin;
        private double _pmax;
        /// <summary>
        /// Share of the total required area that belongs to the dry zone; a value within 0.001 of 1
        /// means the coil is treated as fully dry.
        /// </summary>
        private double _dryRatio;

        /// <summary>
        /// Set by the row and circuit searches when a combination meets every criterion.
        /// </summary>
        private bool solutionFound;
        /// <summary>
        /// First column of the matching line in the embedded resource, or empty when no line
        /// matches.
        /// </summary>
        private string _coilCode;

        /// <summary>
        /// Rates the rows and circuits already stored in UsageDataWater. Calculate also calls it to
        /// finish a successful search.
        /// </summary>
        public override void CalculateFixed()
        {
            // A previously reported error stops the run before any state changes.
            if (ErrorInfo.ErrorCode != 0) return;
            // Derives the inlet air's psychrometric properties (humidity ratio, enthalpy, dew
            // point) at atmospheric pressure; every later step reads them.
            InputData.AirParametersIn.setMainParameters(UsageDataWater.AtmPressure);

            double reserve;

            // Precedence of the inputs: an outlet air temperature wins over a capacity, which wins
            // over a row count.
            if (UsageDataWater.AirOutTemp != null)
            {
                airInputParameter = InputtedParameterType.AirTemperature;
                SetAirOutTemp();
                SetAirOutParametersInitialy();

                // _pmin assumes the air leaves saturated at the target temperature. _pmax is taken
                // from the surface-temperature relation at the inlet water temperature. Together
                // they bracket the capacity search below.
                double humRatio = CommonCoilCalculation.GetHumidityRatio((double)InputData.AirParametersOut.Temperature, 100.0, UsageDataWater.AtmPressure);
                _pmin = CommonCoilCalculation.SensibleAirCapacity(UsageDataWater.AirMassFlowrate, (double)InputData.AirParametersOut.Temperature, (double)InputData.AirParametersIn.Temperature, humRatio, InputData.AirParametersIn.HumRatio, UsageDataWater.AtmPressure);
                _pmax = CommonCoilCalculation.GetCoolerCapacityFromSurfaceTemp(UsageDataWater.AirMassFlowrate, (double)InputData.AirParametersIn.Temperature, (double)InputData.AirParametersOut.Temperature, (double)InputData.WaterParametersIn.Temperature, InputData.AirParametersIn.HumRatio, 100.0, UsageDataWater.AtmPressure);
            }
            else if (UsageDataWater.CoilCapacity > 0.0)
            {
                airInputParameter = InputtedParameterType.Capacity;
            }
            else if (UsageDataWater.RowsNumber > 0)
            {
                airInputParameter = InputtedParameterType.RowsNumber;
            }

            if (UsageDataWater.WaterOutTemp != null)
            {
                // An outlet water temperature below the inlet is rejected with error code 212 and
                // the run stops; an equal temperature passes.
                if (UsageDataWater.WaterOutTemp < InputData.WaterParametersIn.Temperature)
                {
                    ErrorInfo.ErrorCode = 212;
                    return;
                }
                waterInputParameter = InputtedParameterType.WaterTemperature;
                SetWaterTemp();

                // With both water temperatures and a capacity known, the flow follows from the
                // capacity.
                if (UsageDataWater.CoilCapacity > 0.0)
                {
                    CalcAndSetWaterFlowrate();
                }
            }
            else if (UsageDataWater.FluidVolFlowrate > 0.0)
            {
                waterInputParameter = InputtedParameterType.WaterFlow;
                if (UsageDataWater.CoilCapacity > 0.0)
                {
                    // With the flow and a capacity known, the outlet water temperature follows
                    // from the capacity.
                    CalcAndSetWaterTemp();
                }
            }

            if (airInputParameter == InputtedParameterType.AirTemperature)
            {
                // Finds, within 0.001, the capacity at which the computed outlet air temperature
                // equals the target. The following call evaluates the root once more, because the
                // search's last trial need not be the root and every trial rewrites the shared
                // state.
                double capacity = NumMethods.RootFinding((x) => AirOutTempDeviationAtCapacity(x), _pmin, _pmax, 0.001, true);
                AirOutTempDeviationAtCapacity(capacity);
            }
            else if (airInputParameter == InputtedParameterType.Capacity)
            {
                // The outlet air state is estimated first, because mainAirCalcForFixed averages
                // the inlet and outlet specific heats.
                CalcAirOutTempInitialy();
                mainAirCalcForFixed();
            }
            // Finds the largest capacity the current surface can carry. Unless the input is a row
            // count, CoilCapacity is restored afterwards, and the reserve is that maximum measured
            // against it.
            calcFixedCoilMaxPerformance();
            reserve = CommonCoilCalculation.getReserve(_calculatedMaxCapacity, UsageDataWater.CoilCapacity);

            // For a row-count input, the work point was already placed by
            // calcFixedCoilMaxPerformance, so no further rating is needed.
            if (airInputParameter != InputtedParameterType.RowsNumber)
            {
                // Re-rates at the design capacity, because the maximum-capacity search left
                // _t2final, _surfaceReserve and _dryRatio at the maximum point.
                CalcFixedAtCapacity(UsageDataWater.CoilCapacity);
            }
            UsageDataWater.setReserves(reserve, _surfaceReserve);
            SetFinalResults();
        }

        private void SetFinalResults()
        {
            // Tolerances are 0.1 for capacity reserve and 0.2 for surface reserve. For example, a
            // minimum of 10 against a calculated 9.95 passes, while 9.8 gives 0.2 > 0.1 and fails.
            // The error is set before the early return below, so it also blocks the results.
            if ((UsageDataWater.MinReserveCapacity - UsageDataWater.CalculatedReserveCapacity > 0.1) ||
                (UsageDataWater.MinReserveSurface - UsageDataWater.CalculatedReserveSurface > 0.2))
            {
                ErrorInfo.ErrorCode = ErrorCodes.PreferredReserveNotReached;
            }
            if (ErrorInfo.ErrorCode != 0) return;

            // The published outlet air state is the last work point's _t2final and _relHum2.
            InputData.AirParametersOut.setTemperature(_t2final);
            InputData.AirParametersOut.setAirOutParameters(UsageDataWater.AtmPressure, CommonCoilCalculation.GetHumidityRatio(_t2final, _relHum2, UsageDataWater.AtmPressure));

            WaterCoilDimensions.SetTotalSurfaceArea(UsageDataWater.RowsNumber);
            // ErrorInfo.ErrorCode is zero at this point, so copying err only ever reports a
            // geometry error.
            int err = 0;
            WaterCoilDimensions.geometryCalc(UsageDataWater.FreezingSensor, UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber, UsageDataWater.InspectionSide, ref err);
            ErrorInfo.ErrorCode = err;
            if (err != 0) return;

            // Pressure drops, designation and cost figures all use the rows and circuits now
            // stored in UsageDataWater.
            _calculatedHydrPd = calculateWaterDp(UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber);
            calculateAirDp(_dryRatio, ref _dryAirPressureDrop, ref _wetAirPressureDrop);
            _coilNomenclature = nomenclature(CommonCoilCalculation.KoiloRezimas.CW);
            priceAndWeightAndVolume(ref _price, ref _weight, ref _productionTime, ref _internalVolume);

            // The reported capacity is recomputed from the final inlet and outlet air states
            // rather than taken from the trial capacity.
            UsageDataWater.setCapacities(CommonCoilCalculation.SensibleAirCapacity(UsageDataWater.AirMassFlowrate, (double)InputData.AirParametersOut.Temperature,
                (double)InputData.AirParametersIn.Temperature, InputData.AirParametersOut.HumRatio, InputData.AirParametersIn.HumRatio, UsageDataWater.AtmPressure));
            // Condensate is the humidity-ratio change times the air mass flow times 3600; for
            // example, 0.002 × 2 × 3600 = 14.4.
            UsageData.setCondensate(Math.Abs(InputData.AirParametersOut.HumRatio - InputData.AirParametersIn.HumRatio) * UsageDataWater.AirMassFlowrate * 3600.0);

            double airVelocity = CommonCoilCalculation.GetAirVelocity(UsageDataWater.AirMassFlowrate, (double)InputData.AirParametersIn.Temperature, (double)InputData.AirParametersIn.RelHumidity, UsageDataWater.AtmPressure, CoilDimensions.FinnedLength, CoilDimensions.FinnedHeight);
            // Above 5.0 the run stops with AirSpeedExceedValue before SetResults, so nothing is
            // published.
            if (airVelocity > 5.0)
            {
                ErrorInfo.ErrorCode = ErrorCodes.AirSpeedExceedValue;
                return;
            }

            // The volumetric flow is scaled by 1/(1000 × 3600) here, the same scaling the work
            // point calculation uses.
            double waterVelocity = CommonCoilCalculation.getFluidVelocity(UsageDataWater.FluidVolFlowrate / (1000.0 * 3600.0), WaterCoilDimensions._tubesInnerDiameter, UsageDataWater.CircuitsNumber);

            // By default the code is looked up in HWCWcodes by the designation minus its first
            // three characters. A non-empty product name switches to the products file and uses
            // the name as the key.
            _coilCode = "";
            string resourceFile = "CalcCoil.Resources.HWCWcodes.txt";
            string searchString = _coilNomenclature.Substring(3);

            if (UsageData.ProductName != string.Empty)
            {
                resourceFile = "CalcCoil.Resources.products.txt";
                searchString = UsageData.ProductName;
            }

            Assembly _assembly = Assembly.GetExecutingAssembly();
            using (Stream resourceStream = _assembly.GetManifestResourceStream(resourceFile))
            using (StreamReader reader = new StreamReader(resourceStream, Encoding.UTF8))
            {
                // Splits on CRLF, CR or LF, so the resource's line-ending style does not matter.
                string[] lines = Regex.Split(reader.ReadToEnd(), "\r\n|\r|\n");
                foreach (string line in lines)
                {
                    // Each line is tab-separated, with the code in column 0 and the key in column
                    // 1. The first match wins and ends the scan.
                    string[] splitter = line.Split('\t');
                    if (splitter[1] == searchString)
                    {
                        _coilCode = splitter[0];
                        break;
                    }
                }
            }
            WaterResults.SetResults(_calculatedHydrPd, _dryAirPressureDrop, _wetAirPressureDrop, _coilNomenclature,
            _price, _weight, _internalVolume, _productionTime, airVelocity, waterVelocity, _coilCode);
        }

        /// <summary>
        /// Selection mode: picks rows and circuits for the duty, unlike CalculateFixed, which rates
        /// a given geometry.
        /// </summary>
        public override void Calculate()
        {
            if (ErrorInfo.ErrorCode != 0) return;
            InputData.AirParametersIn.setMainParameters(UsageDataWater.AtmPressure);

            if (UsageDataWater.AirOutTemp != null)
            {
                airInputParameter = InputtedParameterType.AirTemperature;
                SetAirOutTemp();
                SetAirOutParametersInitialy();

                double humRatio = CommonCoilCalculation.GetHumidityRatio((double)InputData.AirParametersOut.Temperature, 100.0, UsageDataWater.AtmPressure);
                _pmin = CommonCoilCalculation.SensibleAirCapacity(UsageDataWater.AirMassFlowrate, (double)InputData.AirParametersOut.Temperature, (double)InputData.AirParametersIn.Temperature, humRatio, InputData.AirParametersIn.HumRatio, UsageDataWater.AtmPressure);
                _pmax = CommonCoilCalculation.GetCoolerCapacityFromSurfaceTemp(UsageDataWater.AirMassFlowrate, (double)InputData.AirParametersIn.Temperature, (double)InputData.AirParametersOut.Temperature, (double)InputData.WaterParametersIn.Temperature, InputData.AirParametersIn.HumRatio, 100.0, UsageDataWater.AtmPressure);
            }
            else if (UsageDataWater.CoilCapacity > 0.0)
            {
                airInputParameter = InputtedParameterType.Capacity;
            }
            else if (UsageDataWater.RowsNumber > 0 && UsageDataWater.CircuitsNumber > 0)
            {
                airInputParameter = InputtedParameterType.RowsNumber;
            }

            if (UsageDataWater.WaterOutTemp != null)
            {
                if (UsageDataWater.WaterOutTemp < InputData.WaterParametersIn.Temperature)
                {
                    ErrorInfo.ErrorCode = 212;
                    return;
                }
                waterInputParameter = InputtedParameterType.WaterTemperature;
                SetWaterTemp();

                if (UsageDataWater.CoilCapacity > 0.0)
                {
                    CalcAndSetWaterFlowrate();
                }
            }
            else if (UsageDataWater.FluidVolFlowrate > 0.0)
            {
                waterInputParameter = InputtedParameterType.WaterFlow;
                if (UsageDataWater.CoilCapacity > 0.0)
                {
                    CalcAndSetWaterTemp();
                }
            }
            if (airInputParameter == InputtedParameterType.AirTemperature)
            {
                // Prepares the geometry so that TubesNumberPerHeight is available for
                // HydraulicCircuits.
                WaterCoilDimensions.setInitialDimensions(UsageDataWater.CircuitsNumber);
                WaterCoilDimensions.calculateFinsAreas();

                solutionFound = false;

                // Tries row counts 1, 2, 3, 4, 5, 6, 8, 10 and 12 in that order, skipping 7, 9 and
                // 11. The first count that meets every criterion wins, so the fewest rows are
                // chosen.
                for (int rowsTmp = 1; rowsTmp <= 12; rowsTmp++)
                {
                    switch (rowsTmp)
                    {
                        case 7: continue;
                        case 9: continue;
                        case 11: continue;
                    }

                    // Permitted circuit counts for this row count; a row count with none is
                    // skipped. After the reversal, the loop walks the list from its former last
                    // element to its former first.
                    int[] circuits = CommonCoilCalculation.HydraulicCircuits(rowsTmp, WaterCoilDimensions.TubesNumberPerHeight);

                    if (circuits.Length == 0) continue;
                    Array.Reverse(circuits);
                    UsageDataWater.SetRowsCircuits(rowsTmp, circuits[0]);
                    // Screening step: rates the maximum performance with the first candidate
                    // circuit count. Only if its outlet temperature falls below the target is this
                    // row count examined further.
                    calcFixedCoilMaxPerformance();

                    if (_t2final < UsageDataWater.AirOutTemp)
                    {
                        // Rates the last candidate circuit count at the target outlet temperature
                        // and checks its pressure drop as a gate before the candidates are tried
                        // one by one.
                        UsageDataWater.SetRowsCircuits(rowsTmp, circuits[circuits.Length - 1]);
                        double capacity = NumMethods.RootFinding((x) => AirOutTempDeviationAtCapacity(x), _pmin, _pmax, 0.001, true);
                        AirOutTempDeviationAtCapacity(capacity);
                        WaterCoilDimensions.calculateHeader(UsageDataWater.FluidVolFlowrate, UsageDataWater.averageFluidDensity, UsageDataWater.averageDynamicFluidViscosity);
                        _calculatedHydrPd = calculateWaterDp(UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber);

                        // Allows up to 15 % over the preferred drop; with a preferred 20, the
                        // limit is 23, so 22.5 passes and 23.5 fails.
                        if (_calculatedHydrPd < (1.15 * UsageDataWater.PreferredHydraulicPressureDrop))
                        {
                            // A candidate must reach the target within 0.01 (any colder result
                            // also passes), exceed the minimum surface reserve, keep the pressure
                            // drop within the limit, and exceed the minimum capacity reserve.
                            // Failing the first two ends this row count; failing the last two
                            // moves on to the next circuit count.
                            foreach (int circTmp in circuits)
                            {
                                UsageDataWater.SetRowsCircuits(rowsTmp, circTmp);
                                capacity = NumMethods.RootFinding((x) => AirOutTempDeviationAtCapacity(x), _pmin, _pmax, 0.001, true);
                                AirOutTempDeviationAtCapacity(capacity);

                                if (_t2final - UsageDataWater.AirOutTemp < 0.01 && _surfaceReserve > UsageDataWater.MinReserveSurface)
                                {
                                    WaterCoilDimensions.calculateHeader(UsageDataWater.FluidVolFlowrate, UsageDataWater.averageFluidDensity, UsageDataWater.averageDynamicFluidViscosity);
                                    _calculatedHydrPd = calculateWaterDp(UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber);

                                    if (_calculatedHydrPd < (1.15 * UsageDataWater.PreferredHydraulicPressureDrop))
                                    {
                                        calcFixedCoilMaxPerformance();

                                        if (CommonCoilCalculation.getReserve(_calculatedMaxCapacity, UsageDataWater.CoilCapacity) > UsageDataWater.MinReserveCapacity)
                                        {
                                            solutionFound = true;
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    break;
                                }
                            }
                        }
                    }
                    if (solutionFound) break;
                }

                if (solutionFound)
                {
                    // CalculateFixed re-rates the chosen geometry from the start and calls
                    // SetFinalResults itself, so this method returns without calling it again.
                    CalculateFixed();
                    return;
                }
                else
                {
                    ErrorInfo.ErrorCode = ErrorCodes.ProductiveSolutionNotFound;
                }
            }
            else if (airInputParameter == InputtedParameterType.Capacity)
            {
                // A capacity input needs an estimated outlet air state before mainAirCalc searches
                // the geometry.
                CalcAirOutTempInitialy();
                mainAirCalc();
            }
            else
            {
                // Any other air input, including a row count, rates the geometry already stored.
                AirCalcRowsCircuitsNo();
            }
            SetFinalResults();
        }

        /// <summary>
        /// Stores the capacity reserve of the stored geometry against CoilCapacity, together with
        /// the surface reserve left by the last work point.
        /// </summary>
        private void AirCalcRowsCircuitsNo()
        {
            calcFixedCoilMaxPerformance();
            UsageDataWater.setReserves(CommonCoilCalculation.getReserve(_calculatedMaxCapacity, UsageDataWater.CoilCapacity), _surfaceReserve);
        }

        private void SetAirOutParametersInitialy()
        {
            // Initial outlet humidity guess halfway between the inlet value and saturation; for
            // example, 40 % gives 70 %. The outlet properties are then recomputed from it.
            InputData.AirParametersOut.setRelHumidity(0.5 * (100.0 + (double)InputData.AirParametersIn.RelHumidity));
            InputData.AirParametersOut.setMainParameters(UsageDataWater.AtmPressure);
        }

        /// <summary>
        /// Objective for the capacity root searches: positive when the outlet is warmer than the
        /// target. As a side effect it leaves the shared state rated at this capacity.
        /// </summary>
        private double AirOutTempDeviationAtCapacity(double capacity)
        {
            CalcFixedAtCapacity(capacity);
            return _t2final - (double)UsageDataWater.AirOutTemp;
        }

        private void CalcFixedAtCapacity(double capacity)
        {
            // The capacity is stored first, because both water-side derivations read
            // UsageDataWater.CoilCapacity.
            UsageDataWater.setCapacity(capacity);
            if (waterInputParameter == InputtedParameterType.WaterFlow)
            {
                CalcAndSetWaterTemp();
            }
            else if (waterInputParameter == InputtedParameterType.WaterTemperature)
            {
                CalcAndSetWaterFlowrate();
            }
            mainAirCalcForFixed();
        }

        private void mainAirCalcForFixed()
        {
            // Fluid data is set at the outlet water temperature, with the air heat capacity rate
            // taken as the mean of the inlet and outlet specific heats times the mass flow. The
            // header calculation then reads the density and viscosity held in UsageDataWater.
            UsageDataWater.setFluidData((double)InputData.WaterParametersOut.Temperature, 0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity((double)InputData.AirParametersIn.Temperature, (double)InputData.AirParametersIn.RelHumidity, UsageDataWater.AtmPressure) + CommonCoilCalculation.GetSpecAirHeatCapacity((double)InputData.AirParametersOut.Temperature, (double)InputData.AirParametersOut.RelHumidity, UsageDataWater.AtmPressure)) * UsageDataWater.AirMassFlowrate);
            WaterCoilDimensions.calculateHeader(UsageDataWater.FluidVolFlowrate, UsageDataWater.averageFluidDensity, UsageDataWater.averageDynamicFluidViscosity);
            WaterCoilDimensions.setInitialDimensions(UsageDataWater.CircuitsNumber); 
            WaterCoilDimensions.calculateFinsAreas();
            // Rates the work point with the rows and circuits stored in UsageDataWater.
            calcFixedCoilWorkPointPerformance(UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber);
        }

        private void CalcAndSetWaterFlowrate()
        {
            // Flow needed to carry CoilCapacity between the inlet and outlet water temperatures
            // for the given fluid, glycol ratio and pressure.
            UsageDataWater.setVolFlowrate(CommonCoilCalculation.WaterVolFlowFromCapacity(UsageDataWater.CoilCapacity, (double)InputData.WaterParametersIn.Temperature, (double)InputData.WaterParametersOut.Temperature, UsageDataWater.FluidType, UsageDataWater.GlycolMassRatio, UsageDataWater.WaterPressure));
        }

        private void SetWaterTemp()
        {
            InputData.WaterParametersOut.setTemperature((double)UsageDataWater.WaterOutTemp);
        }

        private void SetAirOutTemp()
        {
            InputData.AirParametersOut.setTemperature((double)UsageDataWater.AirOutTemp);
        }

        private void CalcAndSetWaterTemp()
        {
            // Outlet water temperature reached when the given flow carries CoilCapacity in the CW
            // mode.
            InputData.WaterParametersOut.setTemperature(CommonCoilCalculation.GetWaterTempFromFlow((double)InputData.WaterParametersIn.Temperature, UsageDataWater.CoilCapacity, UsageDataWater.FluidVolFlowrate, UsageDataWater.FluidType, UsageDataWater.GlycolMassRatio, CommonCoilCalculation.KoiloRezimas.CW, UsageDataWater.WaterPressure));
        }

        private void CalcAirOutTempInitialy()
        {
            // If the inlet dew point is below the inlet water temperature, the estimate is
            // sensible-only: t_out = t_in − Q/(m·cp). For example, 30 − 20/2/1.0 = 20.
            if (InputData.AirParametersIn.DewPointTemperature < InputData.WaterParametersIn.Temperature)
            {
                InputData.AirParametersOut.setTemperature((double)InputData.AirParametersIn.Temperature - UsageDataWater.CoilCapacity / UsageDataWater.AirMassFlowrate / InputData.AirParametersIn.SpecHeatCapacity);
            }
            else
            {
                // Otherwise the air temperature falls along a straight line toward saturated air
                // at the mean water temperature tm, in proportion to the enthalpy drop Q/m. For
                // example, with t_in 30, tm 10, h_in 60, h_sat(tm) 30 and Q/m 15, the result is 30
                // − 20·15/30 = 20.
                InputData.AirParametersOut.setTemperature((double)InputData.AirParametersIn.Temperature + (((double)InputData.AirParametersIn.Temperature -
                ((double)InputData.WaterParametersIn.Temperature + (double)InputData.WaterParametersOut.Temperature) / 2.0)) / (InputData.AirParametersIn.Enthalpy -
                CommonCoilCalculation.GetEnthalpyFromHumRatio(0.5 * ((double)InputData.WaterParametersIn.Temperature + (double)InputData.WaterParametersOut.Temperature),
                CommonCoilCalculation.GetHumidityRatio(0.5 * ((double)InputData.WaterParametersIn.Temperature + (double)InputData.WaterParametersOut.Temperature), 100.0,
                UsageDataWater.AtmPressure), UsageDataWater.AtmPressure)) * (-UsageDataWater.CoilCapacity / UsageDataWater.AirMassFlowrate));
            }
            SetAirOutParametersInitialy();
        }

        /// <summary>
        /// Capacity-driven selection. For each row count in the same order as Calculate, the first
        /// candidate circuit count whose pressure drop is within 1.15 times the preferred drop is
        /// rated, and the search stops at the first combination that exceeds both minimum reserves.
        /// </summary>
        private void mainAirCalc()
        {
            UsageDataWater.setFluidData((double)InputData.WaterParametersOut.Temperature, 0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity((double)InputData.AirParametersIn.Temperature, (double)InputData.AirParametersIn.RelHumidity, UsageDataWater.AtmPressure) + CommonCoilCalculation.GetSpecAirHeatCapacity((double)InputData.AirParametersOut.Temperature, (double)InputData.AirParametersOut.RelHumidity, UsageDataWater.AtmPressure)) * UsageDataWater.AirMassFlowrate);
            WaterCoilDimensions.calculateHeader(UsageDataWater.FluidVolFlowrate, UsageDataWater.averageFluidDensity, UsageDataWater.averageDynamicFluidViscosity);
            WaterCoilDimensions.setInitialDimensions(UsageDataWater.CircuitsNumber);
            WaterCoilDimensions.calculateFinsAreas();

            solutionFound = false;
            double surface;
            for (int rowsTmp = 1; rowsTmp <= 12; rowsTmp++)
            {
                switch (rowsTmp)
                {
                    case 7: continue;
                    case 9: continue;
                    case 11: continue;
                }

                bool optim = false;
                int[] circuits = CommonCoilCalculation.HydraulicCircuits(rowsTmp, WaterCoilDimensions.TubesNumberPerHeight);

                // Here an empty circuit list ends the whole row search, whereas Calculate's search
                // skips such a row count.
                if (circuits.Length == 0) break;
                Array.Reverse(circuits);

                int finCirc = 0;
                foreach (int circTmp in circuits)
                {
                    _calculatedHydrPd = calculateWaterDp(rowsTmp, circTmp);
                    if (_calculatedHydrPd < (1.15 * UsageDataWater.PreferredHydraulicPressureDrop))
                    {
                        optim = true;
                        WaterCoilDimensions.setInitialDimensions(circTmp);
                        WaterCoilDimensions.calculateFinsAreas();
                        finCirc = circTmp;
                        break;
                    }
                    else
                    {
                        optim = false;
                    }
                }
                if (!optim) continue;

                _surfaceReserve = 0.0;
                calcFixedCoilWorkPointPerformance(rowsTmp, finCirc);
                // Kept aside because calcFixedCoilMaxPerformance below overwrites _surfaceReserve,
                // and the work-point value is the one stored as the surface reserve.
                surface = _surfaceReserve;

                if (_surfaceReserve > UsageDataWater.MinReserveSurface)
                {
                    UsageDataWater.SetRowsCircuits(rowsTmp, finCirc);
                    calcFixedCoilMaxPerformance();
                    double reserveCapacity = CommonCoilCalculation.getReserve(_calculatedMaxCapacity, UsageDataWater.CoilCapacity);

                    // calcFixedCoilMaxPerformance restored the capacity but left the water side at
                    // its last trial, so the outlet temperature or flow is derived again for the
                    // design capacity.
                    if (waterInputParameter == InputtedParameterType.WaterFlow)
                    {
                        CalcAndSetWaterTemp();
                    }
                    else if (waterInputParameter == InputtedParameterType.WaterTemperature)
                    {
                        CalcAndSetWaterFlowrate();
                    }
                    if (reserveCapacity > UsageDataWater.MinReserveCapacity)
                    {
                        UsageDataWater.setReserves(reserveCapacity, surface);
                        solutionFound = true;
                        // Re-rates at the design capacity so the shared outputs describe the
                        // chosen combination and not the maximum point.
                        calcFixedCoilWorkPointPerformance(rowsTmp, finCirc);
                        break;
                    }
                }
            }

            if (!solutionFound)
            {
                ErrorInfo.ErrorCode = ErrorCodes.ProductiveSolutionNotFound;
                return;
            }
        }
        /// <summary>
        /// Rates one operating point. It splits the coil into a dry zone and a wet zone, works out
        /// the area each needs at the current capacity and water temperatures, and sets
        /// _surfaceReserve, _dryRatio, _t2initial, _relHum2 and _t2final.
        /// </summary>
        private void calcFixedCoilWorkPointPerformance(int rowsNumber, int circNumber)
        {
            // Outlet air enthalpy per unit of dry air; for example, 60 − 20/2 = 50.
            double enthalpyOut = InputData.AirParametersIn.Enthalpy - UsageDataWater.CoilCapacity / UsageDataWater.AirMassFlowrate;
            double waterVelocity = CommonCoilCalculation.getFluidVelocity(UsageDataWater.FluidVolFlowrate / (1000.0 * 3600.0), WaterCoilDimensions._tubesInnerDiameter, circNumber);
            // Water-side coefficient from the chain velocity → Reynolds → Nusselt at the mean
            // fluid properties.
            double alpha1 = CommonCoilCalculation.getInsideHeatTransfCoef(
            CommonCoilCalculation.GetNusseltNumber(CommonCoilCalculation.GetReynoldsNumber(WaterCoilDimensions._tubesInnerDiameter, waterVelocity, UsageDataWater.averageFluidDensity, UsageDataWater.averageDynamicFluidViscosity),
                UsageDataWater.prandtlNumber, WaterCoilDimensions._tubesInnerDiameter, WaterCoilDimensions.FinnedLength),
                UsageDataWater.averageThermalConductivity, WaterCoilDimensions._tubesInnerDiameter);

            // Free-flow area is the face length minus the fin thicknesses, times the face height
            // minus the tube diameters; the factor 0.001 scales the finned length and height.
            double freeFlowArea = (0.001 * WaterCoilDimensions.FinnedLength - WaterCoilDimensions.FinThickeness * WaterCoilDimensions.FinsNumberPerCoil) *
            (0.001 * WaterCoilDimensions.FinnedHeight - WaterCoilDimensions.TubesNumberPerHeight * WaterCoilDimensions._tubesOuterDiameterAnd2Foil);

            // This is the mass flux per unit of free area; it is divided by the mean density where
            // the Reynolds number needs a velocity.
            double airVelocity = UsageDataWater.AirMassFlowrate / freeFlowArea;
            double ro = 0.5 * (InputData.AirParametersIn.Density + InputData.AirParametersOut.Density);
            double dynVisc = 0.5 * (InputData.AirParametersIn.DynamicViscosity + InputData.AirParametersOut.DynamicViscosity);
            double specHeat = 0.5 * (InputData.AirParametersIn.SpecHeatCapacity + InputData.AirParametersOut.SpecHeatCapacity);

            double reynolsNumberAir = CommonCoilCalculation.GetReynoldsNumber(WaterCoilDimensions._tubesOuterDiameterAnd2Foil, (airVelocity / ro), ro, dynVisc);
            double hOS = CommonCoilCalculation.CalculateHOcoefficient(rowsNumber, dynVisc, reynolsNumberAir, CoilDimensions.FinPitch, CoilDimensions._tubesOuterDiameterAnd2Foil,
                                                                        CoilDimensions.FinThickeness, CoilDimensions.FoilType);

            // Fin, collar and external areas are per-row values scaled by the row count.
            double finSurfArea = WaterCoilDimensions._oneRowFinSurfaceArea * WaterCoilDimensions.FinsNumberPerCoil * rowsNumber;
            double collarsArea = WaterCoilDimensions._oneRowKakliukuArea * rowsNumber;
            double externalArea = WaterCoilDimensions._oneRowExternalSurfaceArea * rowsNumber;
            double kR = 1.0 / WaterCoilDimensions._intExtAreaRatio;

            double s = 0.015;
            double r = WaterCoilDimensions._tubesOuterDiameterAnd2Foil / 2.0;
            double halfDiagonal = 0.5 * Math.Sqrt(s * s + 0.0006749604);
            // A single-row coil uses its own pair of coefficients in the radius ratio below.
            double finParameter = Math.Sqrt(2.0 * hOS / (205.0 * WaterCoilDimensions.FinThickeness));
            double radiusRatio;

            if (rowsNumber == 1)
            {
                radiusRatio = 1.28 * (s / r) * Math.Sqrt(halfDiagonal / s - 0.2);
            }
            else
            {
                radiusRatio = 1.27 * (s / r) * Math.Sqrt(halfDiagonal / s - 0.3);
            }

            double radiusFactor = (radiusRatio - 1.0) * (1.0 + 0.35 * Math.Log(radiusRatio));
            // The tanh(x)/x term is the fin efficiency. Weighting it by the fin area, adding the
            // collar area and dividing by the external area gives the surface efficiency, and f =
            // (1−η)/η expresses the fin's share of the air-side resistance.
            double surfaceEfficiency = (Math.Tanh(finParameter * radiusFactor * r) / (finParameter * radiusFactor * r) * finSurfArea + collarsArea) / externalArea;
            double f = (1.0 - surfaceEfficiency) / surfaceEfficiency;

            double oneOnK_uA1 = 1.0 / alpha1 * kR;
            double one_Ph = 1.0 / hOS;
            double hK;
            // The hK correlation depends on the geometry type and is scaled by 1/hOS.
            if (WaterCoilDimensions.GeometryType == GeometryType.G0)
            {
                hK = one_Ph * 0.1957 * Math.Pow(reynolsNumberAir, 0.2126);
            }
            else
            {
                hK = one_Ph * 0.287 * Math.Pow(reynolsNumberAir, 0.1393);
            }
            double walRev = WaterCoilDimensions._tubesInnerDiameter * kR * 0.5 / 360 * Math.Log(WaterCoilDimensions._tubesOuterDiameter / WaterCoilDimensions._tubesInnerDiameter);
            double oneOnK_Sa = one_Ph * f;

            double oneOnKN = walRev + oneOnK_Sa;
            double oneOnKNoper = (oneOnKN + oneOnK_uA1) / (specHeat * hK);

            // Water temperature change per unit of air enthalpy change, the slope of the linear
            // water–air relation used below; for example, water 7→12 against air 60→50 gives 0.5.
            double waterTempSlope = ((double)InputData.WaterParametersOut.Temperature - (double)InputData.WaterParametersIn.Temperature) / (InputData.AirParametersIn.Enthalpy - enthalpyOut);
            // Air enthalpy at which the surface reaches the inlet dew point, i.e. the dry/wet
            // boundary. It is capped at the inlet enthalpy, so a coil that is wet from the inlet
            // has no dry zone.
            double wetBoundaryEnthalpy = Math.Min(((InputData.AirParametersIn.DewPointTemperature - (double)InputData.WaterParametersOut.Temperature + InputData.AirParametersIn.Enthalpy * waterTempSlope + oneOnKNoper * InputData.AirParametersIn.DewPointEnthalpy) / (oneOnKNoper + waterTempSlope)), InputData.AirParametersIn.Enthalpy);

            double boundaryWaterTemp = (double)InputData.WaterParametersOut.Temperature - waterTempSlope * (InputData.AirParametersIn.Enthalpy - wetBoundaryEnthalpy);
            double tm1 = 0.5 * (boundaryWaterTemp + (double)InputData.WaterParametersIn.Temperature);
            double hMid1 = 0.5 * (wetBoundaryEnthalpy + enthalpyOut);
            double tSurf = tSurfaceCalc(oneOnKNoper, tm1, hMid1);
            // Slope of saturated-air enthalpy against surface temperature, taken by central
            // difference with step 0.01. CoolProp works in kelvin, hence the 273.15 offset;
            // relative humidity 1.0 means saturation.
            double deriv = NumMethods.DerivativeOh4Central1((x) => CoolProp.HAPropsSI("Hda", "T", 273.15 + x, "R", 1.0, "P", UsageData.AtmPressure), tSurf, 0.01) / specHeat / hK;

            // The wet-zone resistance is refined with that slope, and the boundary is recomputed
            // from it.
            double oneOnKNoper2 = (f / deriv + walRev + oneOnK_uA1) / (specHeat * hK);
            wetBoundaryEnthalpy = Math.Min(((InputData.AirParametersIn.DewPointTemperature - (double)InputData.WaterParametersOut.Temperature + InputData.AirParametersIn.Enthalpy * waterTempSlope + oneOnKNoper2 * InputData.AirParametersIn.DewPointEnthalpy) / (oneOnKNoper2 + waterTempSlope)), InputData.AirParametersIn.Enthalpy);

            // Dry-zone capacity. When the boundary lies below the outlet enthalpy, the whole coil
            // is dry and this equals the full capacity.
            double qdr = UsageDataWater.AirMassFlowrate * (InputData.AirParametersIn.Enthalpy - Math.Max(wetBoundaryEnthalpy, enthalpyOut));
            double KN = 1.0 / (one_Ph + oneOnKN + oneOnK_uA1);

            double minHeatCapR = UsageDataWater.minThermalConductance;
            double capacityRateRatio = UsageDataWater.thermalConductanceRatio;
            // cOne is the air temperature at the end of the dry zone and cTwo the water
            // temperature at the boundary. cOne is kept at least 0.01 above cTwo so the
            // temperature difference stays positive.
            double cOne = (double)InputData.AirParametersIn.Temperature - qdr / UsageDataWater.AirMassFlowrate / specHeat;
            double cTwo = (double)InputData.WaterParametersOut.Temperature - waterTempSlope * (InputData.AirParametersIn.Enthalpy - Math.Max(wetBoundaryEnthalpy, enthalpyOut));
            if (cOne < cTwo) cOne = cTwo + 0.01;
            // Dry-zone effectiveness: the air temperature drop times the air capacity rate over
            // Cmin, divided by the maximum temperature difference t_in − cTwo.
            double tminThermalParameter_fin = ((double)InputData.AirParametersIn.Temperature - cOne) * specHeat * UsageDataWater.AirMassFlowrate / minHeatCapR / ((double)InputData.AirParametersIn.Temperature - cTwo);
            double ntu;
            if (capacityRateRatio == 1.0)
            {
                ntu = tminThermalParameter_fin / (1.0 - tminThermalParameter_fin);
            }
            else
            {
                // Counterflow NTU from effectiveness and capacity-rate ratio; for example, Cr 0.5
                // and ε 0.6 give ln(−0.4/−0.7)/(−0.5) ≈ 1.12. Exactly equal rates use ε/(1−ε)
                // instead.
                ntu = Math.Log((tminThermalParameter_fin - 1.0) / (tminThermalParameter_fin * capacityRateRatio - 1.0)) / (capacityRateRatio - 1.0);
            }
            // NTU·Cmin divided by the overall coefficient KN gives the dry zone's area term.
            double UA_fin = ntu * minHeatCapR / KN;
            // The wet zone carries whatever the dry zone does not.
            double qdr_ft = UsageDataWater.CoilCapacity - qdr;
            double tSat1_fin = tSurfaceCalc(oneOnKNoper2, cTwo, wetBoundaryEnthalpy);
            double tSat2_fin = tSurfaceCalc(oneOnKNoper2, (double)InputData.WaterParametersIn.Temperature, enthalpyOut);
            // Saturated enthalpies at the surface temperatures at both ends of the wet zone,
            // capped 0.1 below the air enthalpy so the driving differences stay positive.
            double enthalpySat1_fin = Math.Min(CoolProp.HAPropsSI("Hda", "T", 273.15 + tSat1_fin, "R", 1.0, "P", UsageDataWater.AtmPressure), wetBoundaryEnthalpy - 0.1);
            double enthalpySat2_fin = Math.Min(CoolProp.HAPropsSI("Hda", "T", 273.15 + tSat2_fin, "R", 1.0, "P", UsageDataWater.AtmPressure), enthalpyOut - 0.1);
            double basisSensHeatExchCoef_fin, SensHeatExchCoef_fin, UAdry_fin;
            // With practically no wet duty, the wet area term is zero.
            if (Math.Abs(qdr_ft) < 0.00001)
            {
                basisSensHeatExchCoef_fin = 0.0;
                SensHeatExchCoef_fin = 0.0;
            }
            else
            {
                double enthalpyDiffChange = Math.Max(wetBoundaryEnthalpy, enthalpyOut) - enthalpySat1_fin - (enthalpyOut - enthalpySat2_fin);
                double enthalpyDiffRatio = (Math.Max(wetBoundaryEnthalpy, enthalpyOut) - enthalpySat1_fin) / (enthalpyOut - enthalpySat2_fin);
                // Guards the log-mean: a non-positive ratio becomes 0.001, a ratio of exactly 1
                // (whose log is zero) becomes 0.999, and a zero difference becomes 0.001.
                if (enthalpyDiffRatio <= 0.0) enthalpyDiffRatio = 0.001;
                if (enthalpyDiffRatio == 1.0) enthalpyDiffRatio = 0.999;
                if (enthalpyDiffChange == 0.0) enthalpyDiffChange = 0.001;
                basisSensHeatExchCoef_fin = enthalpyDiffChange / Math.Log(enthalpyDiffRatio);
                // Wet-zone area term: wet capacity divided by the log-mean enthalpy difference,
                // scaled by cp·hK.
                SensHeatExchCoef_fin = specHeat * hK * qdr_ft / basisSensHeatExchCoef_fin;
            }
            UAdry_fin = SensHeatExchCoef_fin + UA_fin;
            // The reserve compares the available external area with the sum of the dry and wet
            // area terms.
            _surfaceReserve = CommonCoilCalculation.getReserve(externalArea, UAdry_fin);
            _dryRatio = UA_fin / UAdry_fin;

            if (Math.Abs(_dryRatio - 1.0) < 0.001)
            {
                _t2initial = cOne;
            }
            else
            {
                // With a wet zone, the outlet temperature is interpolated between cOne and the
                // mean saturation state of the wet surface, using the outlet and boundary
                // enthalpies.
                _t2initial = ((cOne - 0.5 * (tSat1_fin + tSat2_fin)) * enthalpyOut + 0.5 * (tSat1_fin + tSat2_fin) * wetBoundaryEnthalpy -
                    CoolProp.HAPropsSI("Hda", "T", 273.15 + 0.5 * (tSat2_fin + tSat1_fin), "R", 1.0, "P", UsageDataWater.AtmPressure)
                    * cOne) / (wetBoundaryEnthalpy - CoolProp.HAPropsSI("Hda", "T", 273.15 + 0.5 * (tSat2_fin + tSat1_fin), "R", 1.0, "P", UsageDataWater.AtmPressure));
            }
            // Relative humidity implied by the outlet enthalpy at _t2initial, capped at
            // saturation. When the cap applies, the next line yields the saturation temperature
            // for that enthalpy instead of _t2initial.
            _relHum2 = 100.0 * Math.Min(CoolProp.HAPropsSI("R", "Hda", enthalpyOut, "T", 273.15 + _t2initial, "P", UsageDataWater.AtmPressure), 1.0);
            _t2final = CoolProp.HAPropsSI("T", "R", 0.01 * _relHum2, "Hda", enthalpyOut, "P", UsageDataWater.AtmPressure) - 273.15;
        }

        /// <summary>
        /// Finds the largest capacity the stored rows and circuits can carry, defined as the
        /// capacity where the surface reserve reaches zero, and for a row-count input also places
        /// the work point at a reduced capacity.
        /// </summary>
        private void calcFixedCoilMaxPerformance()
        {
            double capacityTmp = UsageDataWater.CoilCapacity;
            double humRatio;

            if (UsageDataWater.AirOutTemp != null)
            {
                // With a target outlet temperature, the bracket is built as in the entry points.
                humRatio = CommonCoilCalculation.GetHumidityRatio((double)InputData.AirParametersOut.Temperature, 100.0, UsageDataWater.AtmPressure);
                _pmin = CommonCoilCalculation.SensibleAirCapacity(UsageDataWater.AirMassFlowrate, (double)InputData.AirParametersOut.Temperature, (double)InputData.AirParametersIn.Temperature, humRatio, InputData.AirParametersIn.HumRatio, UsageDataWater.AtmPressure);
                _pmax = CommonCoilCalculation.GetCoolerCapacityFromSurfaceTemp(UsageDataWater.AirMassFlowrate, (double)InputData.AirParametersIn.Temperature, (double)InputData.AirParametersOut.Temperature, (double)InputData.WaterParametersIn.Temperature, InputData.AirParametersIn.HumRatio, 100.0, UsageDataWater.AtmPressure);
            }
            else
            {
                // Without a target, the air is assumed to leave at the inlet water temperature,
                // with saturation taken 3 above it for the humidity ratio.
                humRatio = CommonCoilCalculation.GetHumidityRatio((double)InputData.WaterParametersIn.Temperature + 3.0, 100.0, UsageDataWater.AtmPressure);
                _pmin = CommonCoilCalculation.SensibleAirCapacity(UsageDataWater.AirMassFlowrate, (double)InputData.WaterParametersIn.Temperature, (double)InputData.AirParametersIn.Temperature, humRatio, InputData.AirParametersIn.HumRatio, UsageDataWater.AtmPressure);
                _pmax = CommonCoilCalculation.GetCoolerCapacityFromSurfaceTemp(UsageDataWater.AirMassFlowrate, (double)InputData.AirParametersIn.Temperature, (double)InputData.WaterParametersIn.Temperature, (double)InputData.WaterParametersIn.Temperature, InputData.AirParametersIn.HumRatio, 100.0, UsageDataWater.AtmPressure);

                if (waterInputParameter == InputtedParameterType.WaterFlow)
                {
                    // With a given flow, _pmax becomes 98 % of the capacity that flow could carry
                    // from the inlet water temperature to the inlet air temperature.
                    _pmax = 0.98 * CommonCoilCalculation.TotalWaterCapacity(UsageDataWater.FluidVolFlowrate / 3600.0, (double)InputData.WaterParametersIn.Temperature, (double)InputData.AirParametersIn.Temperature, UsageDataWater.FluidType, UsageDataWater.GlycolMassRatio, UsageDataWater.WaterPressure);
                }
            }
            // Caps _pmax at cooling the air down to the lower of two enthalpies at the inlet water
            // temperature: one at saturation, one at the inlet dew point.
            double dryCapacity = UsageDataWater.AirMassFlowrate * (InputData.AirParametersIn.Enthalpy - Math.Min(CoolProp.HAPropsSI("Hda", "T", 273.15 + (double)InputData.WaterParametersIn.Temperature, "R", 1.0, "P", UsageDataWater.AtmPressure), CoolProp.HAPropsSI("Hda", "T", 273.15 + (double)InputData.WaterParametersIn.Temperature, "Tdp", InputData.AirParametersIn.DewPointTemperature + 273.15, "P", UsageDataWater.AtmPressure)));
            _pmax = Math.Min(_pmax, dryCapacity);
            // _pmin is reset to half of _pmax whichever branch ran, so the search runs from a
            // quarter of _pmax up to _pmax; for example, _pmax 40 gives the bracket [10, 40].
            _pmin = 0.5 * _pmax;
            _calculatedMaxCapacity = NumMethods.RootFinding((x) => maxCapacityCalcHelper(UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber, x, false), 0.5 * _pmin, _pmax, 0.001, true);
            // Evaluated again at the root so the shared state is left at the maximum point.
            maxCapacityCalcHelper(UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber, _calculatedMaxCapacity, false);

            if (airInputParameter == InputtedParameterType.RowsNumber)
            {
                if ((UsageDataWater.ReserveType == ReserveType.CapacityReserve) && UsageDataWater.MinReserveCapacity > 0.0)
                {
                    // Capacity reserve: the work point moves to max/(1 + reserve/100); for
                    // example, 55 with a 10 % reserve gives 50.
                    maxCapacityCalcHelper(UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber, _calculatedMaxCapacity / (1.0 + 0.01 * UsageDataWater.MinReserveCapacity), false);
                }
                else if ((UsageDataWater.ReserveType == ReserveType.SurfaceReserve) && UsageDataWater.MinReserveSurface > 0.0)
                {
                    // Surface reserve: finds the capacity whose surface reserve equals
                    // MinReserveSurface, then rates it.
                    double surfaceCapacity = NumMethods.RootFinding((x) => maxCapacityCalcHelper(UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber, x, true), _pmin, _pmax, 0.001, true);
                    maxCapacityCalcHelper(UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber, surfaceCapacity, false);
                }
            }
            else
            {
                // Restores the design capacity; the water-side values and shared outputs stay from
                // the last evaluation.
                UsageDataWater.setCapacity(capacityTmp);
            }
        }
        /// <summary>
        /// One trial for the root searches. It stores the capacity, updates the water side,
        /// prepares fluid data and geometry, and rates the work point with r and c as rows and
        /// circuits. It returns the surface reserve, or its shortfall from MinReserveSurface when
        /// surfaceReserve is true.
        /// </summary>
        private double maxCapacityCalcHelper(int r, int c, double capacity, bool surfaceReserve)
        {
            UsageDataWater.setCapacity(capacity);
            if (waterInputParameter == InputtedParameterType.WaterFlow)
            {
                CalcAndSetWaterTemp();
            }
            else if (waterInputParameter == InputtedParameterType.WaterTemperature)
            {
                CalcAndSetWaterFlowrate();
            }
            if (airInputParameter == InputtedParameterType.RowsNumber)
            {
                // For a row-count input, the outlet air estimate depends on the trial capacity and
                // is redone each time.
                CalcAirOutTempInitialy();
            }
            UsageDataWater.setFluidData((double)InputData.WaterParametersOut.Temperature, 0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity((double)InputData.AirParametersIn.Temperature, (double)InputData.AirParametersIn.RelHumidity, UsageDataWater.AtmPressure) + CommonCoilCalculation.GetSpecAirHeatCapacity((double)InputData.AirParametersOut.Temperature, (double)InputData.AirParametersOut.RelHumidity, UsageDataWater.AtmPressure)) * UsageDataWater.AirMassFlowrate);

            if (airInputParameter == InputtedParameterType.RowsNumber || UsageDataWater.RowsNumber > 0)
            {
                WaterCoilDimensions.calculateHeader(UsageDataWater.FluidVolFlowrate, UsageDataWater.averageFluidDensity, UsageDataWater.averageDynamicFluidViscosity);
                // The geometry takes its circuit count from UsageDataWater.CircuitsNumber, not
                // from c.
                WaterCoilDimensions.setInitialDimensions(UsageDataWater.CircuitsNumber);
                WaterCoilDimensions.calculateFinsAreas();
            }
            calcFixedCoilWorkPointPerformance(r, c);
            if (double.IsNaN(_surfaceReserve))
            {
                // A NaN from the work point becomes -1000, so the root finder sees a finite
                // deficit instead of NaN.
                _surfaceReserve = -1000.0;
            }
            if (surfaceReserve)
            {
                return UsageDataWater.MinReserveSurface - _surfaceReserve;
            }
            return _surfaceReserve;
        }
    }
}

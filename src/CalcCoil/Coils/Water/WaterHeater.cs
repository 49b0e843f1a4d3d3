/*
 * Sizes or checks a finned water-to-air heating coil. The entry points Calculate and
 * CalculateFixed pick the air-side driver (outlet temperature, capacity or a fixed row count) and
 * the water-side driver (outlet temperature or flow) from whichever inputs are set. They then
 * either search rows and circuits in mainAirCalc or rate a given geometry, and both routes end in
 * calcFixedCoilMaxPerformance, an effectiveness–NTU rating that writes maximum capacity and the
 * capacity and surface reserves into UsageDataWater. All steps share state through InputData,
 * UsageDataWater, WaterCoilDimensions and this class's fields, so each call reads what the one
 * before it wrote, and fluid data and dimensions must be set before any rating. SetFinalResults
 * checks reserves, geometry and air velocity, computes pressure drops, price and a coil code from
 * an embedded tab-separated resource, and passes them to WaterResults.
 */
using System;
using System.IO;
using System.Text;
using System.Reflection;
using System.Text.RegularExpressions;
using CalcCoil.States;

namespace CalcCoil.Coils.Water
{
    public class WaterHeater : WaterCoil
    {
        /// <summary>
        /// Records which air-side input drove the run and steers branches in the helpers; as an
        /// instance field it keeps its previous value when none of the air branches in Calculate or
        /// CalculateFixed is taken.
        /// </summary>
        InputtedParameterType airInputParameter;
        /// <summary>
        /// Records whether water outlet temperature or water flow was given; maxCapacityCalcHelper
        /// and CalcFixedAtCapacity use it to decide which water quantity to recompute after the
        /// capacity changes.
        /// </summary>
        InputtedParameterType waterInputParameter;

        double _calculatedHydrPd; // skaičiuojamas vandens šildytuvo vandens kontūrų hidraulinis pasipriešinimas
        double _calculatedAirMaxTemperature; // skaičiuojama ideali maksimalios galios galima išnaudoti oro srauto išėjimo temperatūra
        double _calculatedMaxCapacity; // nustatoma maksimali galima galia
        double _dryAirPressureDrop; // skaičiuojamas slėgio kritimas ritėje per sausą šilumokaitį
        double _wetAirPressureDrop; // skaičiuojamas slėgio kritimas ritėje per šlapią šilumokaitį
        string _coilNomenclature; // skaičiuojama vandens šildytuvo nomenklatūra
        double _weight; // skaičiuojamas vandens šildytuvo svoris
        double _price; // skaičiuojama vandens šildytuvo kaina
        double _productionTime; // skaičiuojamas vandens šildytuvo pagaminimo laikas
        double _internalVolume; // skaičiuojamas vandens šildytuvo vandens tūris
        double _density; // skaičiuojamas vandens tankis (priklausomai nuo nustatytų aplinkybių)
        double _surfaceReserve; // skaičiuojama šilumokaičio paviršiaus atsarga
        string _coilCode; // skaičiuojamas šilumokaičio (ritės) kodas

        /// <summary>
        /// Rates a coil whose rows and circuits are already in UsageDataWater instead of searching
        /// for them; the branch order gives outlet air temperature priority over capacity, and
        /// capacity priority over row count.
        /// </summary>
        public override void CalculateFixed()
        {
            if (ErrorInfo.ErrorCode != 0) return;

            InputData.AirParametersIn.setMainParameters(UsageDataWater.AtmPressure);

            // With a given outlet temperature the capacity follows from it; with a given capacity
            // the outlet temperature follows; in rows mode both are left for the rating to find.
            if (UsageDataWater.AirOutTemp != null)
            {
                airInputParameter = InputtedParameterType.AirTemperature;
                SetAirOutTemp();
                SetAirOutParameters();
                CalcCapacity();
            }
            else if (UsageDataWater.CoilCapacity > 0)
            {
                airInputParameter = InputtedParameterType.Capacity;
                CalcAirOutTemp();
                SetAirOutParameters();
            }
            else if (UsageDataWater.RowsNumber > 0)
            {
                airInputParameter = InputtedParameterType.RowsNumber;
            }

            if (UsageDataWater.WaterOutTemp != null)
            {
                waterInputParameter = InputtedParameterType.WaterTemperature;
                SetWaterTemp();

                // In rows mode the capacity is not known yet, so the flow rate cannot be derived
                // here and is recomputed later inside the capacity search.
                if (airInputParameter != InputtedParameterType.RowsNumber)
                    CalcWaterFlowrate();
            }
            else if (UsageDataWater.FluidVolFlowrate > 0)
            {
                waterInputParameter = InputtedParameterType.WaterFlow;

                if (airInputParameter != InputtedParameterType.RowsNumber)
                    CalcWaterTemp();
            }

            if(airInputParameter != InputtedParameterType.RowsNumber)
            {
                // The second argument is the air heat capacity rate: the mean of the inlet and
                // outlet specific heats times the air mass flow, which the rating compares with
                // the water side.
                UsageDataWater.setFluidData(InputData.WaterParametersOut.Temperature.Value,
                    (0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersIn.Temperature.Value,
                        InputData.AirParametersIn.RelHumidity.Value, UsageDataWater.AtmPressure) +
                        CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersOut.Temperature.Value,
                            InputData.AirParametersOut.RelHumidity.Value, UsageDataWater.AtmPressure)) * UsageDataWater.AirMassFlowrate));
                // Header, initial dimensions and fin areas must be computed in this order before
                // calcFixedCoilMaxPerformance, which reads the tube diameters, fin counts and
                // per-row areas they set.
                WaterCoilDimensions.calculateHeader(UsageDataWater.FluidVolFlowrate, UsageDataWater.averageFluidDensity, UsageDataWater.averageDynamicFluidViscosity);
                WaterCoilDimensions.setInitialDimensions(UsageDataWater.CircuitsNumber);
                WaterCoilDimensions.calculateFinsAreas();
                calcFixedCoilMaxPerformance(UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber);
            }
            else
            {
                // Rows mode: first find the largest capacity the fixed geometry can deliver, then
                // rate the coil again at CoilCapacity, which is read only after the search and its
                // setCapacity calls have run.
                calcFixedCoilMaxPerformance();
                CalcFixedAtCapacity(UsageDataWater.CoilCapacity);
            }

            SetFinalResults();
        }

        /// <summary>
        /// Sizing entry point: unlike CalculateFixed, rows mode here also needs a positive circuit
        /// count, and the non-rows path searches for rows and circuits in mainAirCalc.
        /// </summary>
        public override void Calculate()
        {
            if (ErrorInfo.ErrorCode != 0) return;

            InputData.AirParametersIn.setMainParameters(UsageDataWater.AtmPressure);

            if (UsageDataWater.AirOutTemp != null)
            {
                airInputParameter = InputtedParameterType.AirTemperature;
                SetAirOutTemp();
                SetAirOutParameters();
                CalcCapacity();
            }
            else if (UsageDataWater.CoilCapacity > 0)
            {
                airInputParameter = InputtedParameterType.Capacity;
                CalcAirOutTemp();
                SetAirOutParameters();
            }
            else if (UsageDataWater.RowsNumber > 0 && UsageDataWater.CircuitsNumber > 0)
            {
                airInputParameter = InputtedParameterType.RowsNumber;
            }

            if (UsageDataWater.WaterOutTemp != null)
            {
                waterInputParameter = InputtedParameterType.WaterTemperature;
                SetWaterTemp();
            
                if (airInputParameter != InputtedParameterType.RowsNumber)
                    CalcWaterFlowrate();
            }
            else if (UsageDataWater.FluidVolFlowrate > 0)
            {
                waterInputParameter = InputtedParameterType.WaterFlow;

                if (airInputParameter != InputtedParameterType.RowsNumber)
                    CalcWaterTemp();
            }

            if (airInputParameter != InputtedParameterType.RowsNumber)
            {
                // Searches row and circuit counts for a geometry that meets the hydraulic and
                // reserve limits; the error code is set if none is found.
                mainAirCalc();
            }
            else
            {
                // With rows and circuits fixed, only the maximum capacity is found, and the
                // capacity reserve is then set from it against the requested CoilCapacity.
                calcFixedCoilMaxPerformance();

                UsageDataWater.setReserves(CommonCoilCalculation.getReserve(_calculatedMaxCapacity, UsageDataWater.CoilCapacity),
                    _surfaceReserve);
            }

            SetFinalResults();
        }

        /// <summary>
        /// Fixes the capacity, rederives the free water quantity from it, and rates the given
        /// geometry at that operating point.
        /// </summary>
        private void CalcFixedAtCapacity(double capacity)
        {
            UsageDataWater.setCapacity(capacity);

            if (waterInputParameter == InputtedParameterType.WaterFlow)
            {
                CalcWaterTemp();
            }
            else if (waterInputParameter == InputtedParameterType.WaterTemperature)
            {
                CalcWaterFlowrate();
            }

            // The water side must be updated before this call because setFluidData and the header
            // calculation read the new outlet temperature and flow rate.
            mainAirCalcForFixed();
        }

        /// <summary>
        /// Repeats the fluid data, dimension and rating sequence for the current rows and circuits
        /// without any search.
        /// </summary>
        private void mainAirCalcForFixed()
        {
            UsageDataWater.setFluidData(InputData.WaterParametersOut.Temperature.Value,
                        (0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersIn.Temperature.Value,
                            InputData.AirParametersIn.RelHumidity.Value, UsageDataWater.AtmPressure) +
                            CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersOut.Temperature.Value,
                                InputData.AirParametersOut.RelHumidity.Value, UsageDataWater.AtmPressure)) * UsageDataWater.AirMassFlowrate));

            WaterCoilDimensions.calculateHeader(UsageDataWater.FluidVolFlowrate, UsageDataWater.averageFluidDensity, UsageDataWater.averageDynamicFluidViscosity);
            WaterCoilDimensions.setInitialDimensions(UsageDataWater.CircuitsNumber);
            WaterCoilDimensions.calculateFinsAreas();
            calcFixedCoilMaxPerformance(UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber);
        }

        /// <summary>
        /// Runs last on both paths: it validates the result, then computes the derived outputs and
        /// publishes them together in one SetResults call.
        /// </summary>
        private void SetFinalResults()
        {
            // A shortfall of more than 0.1 in either reserve counts as failure; for example a
            // minimum of 10 and a calculated 9.95 passes, while 9.85 fails.
            if (UsageDataWater.MinReserveCapacity - UsageDataWater.CalculatedReserveCapacity > 0.1
                || UsageDataWater.MinReserveSurface - UsageDataWater.CalculatedReserveSurface > 0.1)
                ErrorInfo.ErrorCode = ErrorCodes.PreferredReserveNotReached;
            if (ErrorInfo.ErrorCode != 0) return;

            WaterCoilDimensions.SetTotalSurfaceArea(UsageDataWater.RowsNumber);

            int errorCode = 0;
            // Geometry problems come back through the ref argument and overwrite
            // ErrorInfo.ErrorCode, so a zero result also clears the code.
            WaterCoilDimensions.geometryCalc(UsageDataWater.FreezingSensor,
                UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber, UsageDataWater.InspectionSide, ref errorCode);
            ErrorInfo.ErrorCode = errorCode;
            if (errorCode != 0) return;

            _calculatedHydrPd = calculateWaterDp(UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber);
            calculateAirDp(1.0, ref _dryAirPressureDrop, ref _wetAirPressureDrop); 
            _coilNomenclature = nomenclature(CommonCoilCalculation.KoiloRezimas.HW);
            priceAndWeightAndVolume(ref _price, ref _weight, ref _productionTime, ref _internalVolume);

            UsageDataWater.setCapacities(CommonCoilCalculation.SensibleAirCapacity(UsageDataWater.AirMassFlowrate,
                InputData.AirParametersIn.Temperature.Value, InputData.AirParametersOut.Temperature.Value,
                InputData.AirParametersIn.HumRatio, InputData.AirParametersOut.HumRatio, UsageDataWater.AtmPressure));
            // Condensate per hour is the humidity-ratio change times the air mass flow times 3600;
            // SetAirOutParameters copies the inlet humidity ratio to the outlet, so on those paths
            // this is zero.
            UsageDataWater.setCondensate(Math.Abs(InputData.AirParametersOut.HumRatio - InputData.AirParametersIn.HumRatio)
                * UsageDataWater.AirMassFlowrate * 3600);

            // coil code

            double airVelocity = CommonCoilCalculation.GetAirVelocity(UsageDataWater.AirMassFlowrate, InputData.AirParametersIn.Temperature.Value,
                InputData.AirParametersIn.RelHumidity.Value, UsageDataWater.AtmPressure,
                CoilDimensions.FinnedLength, CoilDimensions.FinnedHeight);

            // Above 5 the method stops before SetResults, so no results are published for this
            // run.
            if(airVelocity > 5)
            {
                ErrorInfo.ErrorCode = ErrorCodes.AirSpeedExceedValue;
                return;
            }

            // The flow rate is divided by 3 600 000, the inverse of the factor TmpPCalc2 uses when
            // it turns mass flow over density into the stored flow rate.
            double fluidVelocity = CommonCoilCalculation.getFluidVelocity(UsageDataWater.FluidVolFlowrate / 3600000,
                WaterCoilDimensions._tubesInnerDiameter, UsageDataWater.CircuitsNumber);

            _coilCode = "";

            string path = "CalcCoil.Resources.HWCWcodes.txt";
            // By default the lookup key is the nomenclature without its first three characters, so
            // the nomenclature must have at least three; a non-empty product name replaces both
            // the key and the resource file.
            string nomenclatureIncomplete = _coilNomenclature.Substring(3);

            if(UsageData.ProductName != string.Empty)
            {
                path = "CalcCoil.Resources.products.txt";
                nomenclatureIncomplete = UsageData.ProductName;
            }

            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(path))
            using (StreamReader sr = new StreamReader(s, Encoding.UTF8))
            {
                // Splitting on CRLF, CR or LF accepts the resource with any line ending style.
                String[] lines = Regex.Split(sr.ReadToEnd(), "\r\n|\r|\n");

                foreach(string line in lines)
                {
                    string[] tmp = line.Split(new char[] { '\t' });
                    // Each line is code TAB key; lines with fewer than two fields are skipped, the
                    // first matching line wins, and the code stays empty if nothing matches.
                    if (tmp.Length > 1 && tmp[1] == nomenclatureIncomplete)
                    {
                        _coilCode = tmp[0];
                        break;
                    }
                }    
            }

            WaterResults.SetResults(_calculatedHydrPd, _dryAirPressureDrop, _wetAirPressureDrop, _coilNomenclature, _price,
                _weight, _internalVolume, _productionTime, airVelocity, fluidVelocity, _coilCode);
        }

        /// <summary>
        /// Finds the capacity at which the current geometry has zero surface reserve, which is its
        /// maximum capacity; in rows mode it then moves the operating state to the point the
        /// required reserve allows.
        /// </summary>
        private void calcFixedCoilMaxPerformance()
        {
            double requestedCapacity = UsageDataWater.CoilCapacity;
            // The air-side ceiling is the sensible heat needed to warm the inlet air all the way
            // to the water inlet temperature, with humidity unchanged, scaled by 0.98.
            double directManufCapacity = 0.98 * CommonCoilCalculation.SensibleAirCapacity(UsageDataWater.AirMassFlowrate,
                InputData.AirParametersIn.Temperature.Value, InputData.WaterParametersIn.Temperature.Value,
                InputData.AirParametersIn.HumRatio, InputData.AirParametersIn.HumRatio, UsageDataWater.AtmPressure);

            double otherCapacity;
            if (waterInputParameter == InputtedParameterType.WaterFlow)
            {
                // With a given water flow a second ceiling applies: the water cooling all the way
                // to the air inlet temperature, also scaled by 0.98; the flow rate is passed
                // divided by 3600.
                otherCapacity = 0.98 * CommonCoilCalculation.TotalWaterCapacity(UsageDataWater.FluidVolFlowrate / 3600, 
                    InputData.AirParametersIn.Temperature.Value, InputData.WaterParametersIn.Temperature.Value, UsageDataWater.FluidType, 
                    UsageDataWater.GlycolMassRatio, UsageDataWater.WaterPressure);
            }
            else
            {
                otherCapacity = directManufCapacity;
            }

            double lowerCapacityLimit = Math.Min(directManufCapacity, otherCapacity);

            // Despite its name this is the smaller end of the bracket; for example, ceilings of
            // 100 and 80 give a search between 16 and 80.
            double upperCapacityLimit = 0.2 * lowerCapacityLimit;

            // The root is where maxCapacityCalcHelper returns a surface reserve of zero.
            _calculatedMaxCapacity = NumMethods.RootFinding(delegate (double x) 
            {
                return maxCapacityCalcHelper(UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber, x, false);
            },
                upperCapacityLimit, lowerCapacityLimit, 1e-3, true);

            // Runs the helper again at the root so the shared state matches the capacity that was
            // found and not the last value the search tried.
            maxCapacityCalcHelper(UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber, _calculatedMaxCapacity, false);

            double calcMaxCapacity = _calculatedMaxCapacity;

            if (airInputParameter == InputtedParameterType.RowsNumber) // patikrinimui fiksuotaičio šilumokaičio
            {
                if (UsageDataWater.ReserveType == ReserveType.CapacityReserve && UsageDataWater.MinReserveCapacity > 0)
                {
                    // For a capacity reserve the coil is rated at max/(1 + 0.01·min); for example
                    // a maximum of 50 with a minimum reserve of 10 gives 50/1.1 ≈ 45.45.
                    maxCapacityCalcHelper(UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber, _calculatedMaxCapacity / 
                        (1 + 0.01 * UsageDataWater.MinReserveCapacity), false);
                }
                else if (UsageDataWater.ReserveType == ReserveType.SurfaceReserve && UsageDataWater.MinReserveSurface > 0)
                {
                    // For a surface reserve, a second search finds the capacity at which the
                    // surface reserve equals MinReserveSurface, and the helper then rates the coil
                    // at that capacity.
                    double tmp = NumMethods.RootFinding(delegate (double x)
                    {
                        return maxCapacityCalcHelper(UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber, x, true);
                    },
                    upperCapacityLimit, lowerCapacityLimit, 1e-3, true);

                    maxCapacityCalcHelper(UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber, tmp, false);
                }

                // The helper calls overwrite _calculatedMaxCapacity through
                // calcFixedCoilMaxPerformance, so the maximum found by the first search is put
                // back here.
                _calculatedMaxCapacity = calcMaxCapacity;
            }
            else
            {
                // Outside rows mode only the requested capacity is restored; the other values
                // written during the search stay as the last helper call left them.
                UsageDataWater.setCapacity(requestedCapacity);
            }
        }

        /// <summary>
        /// Root-finding target: sets a trial capacity, updates the water side and, in rows mode,
        /// the outlet air, rebuilds the fluid data and dimensions, rates the coil, and returns
        /// either the surface reserve or its shortfall from the minimum.
        /// </summary>
        private double maxCapacityCalcHelper(int r, int c, double capacity, bool surfaceReserve)
        {
            UsageDataWater.setCapacity(capacity);

            if (waterInputParameter == InputtedParameterType.WaterFlow)
            {
                CalcWaterTemp();
            }
            else if (waterInputParameter == InputtedParameterType.WaterTemperature)
            {
                CalcWaterFlowrate();
            }

            if (airInputParameter == InputtedParameterType.RowsNumber) // fiksuotas šilumokaičio variantas
            {
                double airOutTemp = CommonCoilCalculation.GetAirOutTempFromCapacity(capacity, InputData.AirParametersIn.Temperature.Value,
                    UsageDataWater.AirMassFlowrate, InputData.AirParametersIn.HumRatio, UsageDataWater.AtmPressure);
                InputData.AirParametersOut.setTemperature(airOutTemp);
                SetAirOutParameters();
            }

            UsageDataWater.setFluidData(InputData.WaterParametersOut.Temperature.Value, (0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity(
                InputData.AirParametersIn.Temperature.Value, InputData.AirParametersIn.RelHumidity.Value, UsageDataWater.AtmPressure) +
                CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersOut.Temperature.Value, InputData.AirParametersOut.RelHumidity.Value,
                    UsageDataWater.AtmPressure)) * UsageDataWater.AirMassFlowrate));
            // Dimensions are rebuilt only when a row count is known, because setInitialDimensions
            // and the fin areas depend on the circuit and header data that are fixed in that case.
            if (airInputParameter == InputtedParameterType.RowsNumber || UsageDataWater.RowsNumber > 0)
            {
                WaterCoilDimensions.calculateHeader(UsageDataWater.FluidVolFlowrate, UsageDataWater.averageFluidDensity, UsageDataWater.averageDynamicFluidViscosity);
                WaterCoilDimensions.setInitialDimensions(UsageDataWater.CircuitsNumber);
                WaterCoilDimensions.calculateFinsAreas();
            }

            calcFixedCoilMaxPerformance(r, c);

            // A NaN reserve, for instance from a logarithm of a non-positive value in the rating,
            // is replaced by -1000 so the root finder always gets a finite and strongly negative
            // value.
            if (Double.IsNaN(_surfaceReserve)) _surfaceReserve = -1000;

            if (surfaceReserve)
                return UsageDataWater.MinReserveSurface - _surfaceReserve;
            else
                return _surfaceReserve;
        }

        /// <summary>
        /// Rates the coil for a trial water outlet temperature and water mass flow: capacity,
        /// outlet air, outlet water and stored flow rate follow from them, and it returns the
        /// shortfall of the selected reserve type, positive when the reserve is below its minimum.
        /// </summary>
        private double TmpPCalc2(double waterOutTemp, double fluidMassFlowrate)
        {
            double capacity = CommonCoilCalculation.TotalWaterCapacity(fluidMassFlowrate, InputData.WaterParametersIn.Temperature.Value,
                waterOutTemp, UsageDataWater.FluidType, UsageDataWater.GlycolMassRatio, UsageDataWater.WaterPressure);

            UsageDataWater.setCapacity(capacity);

            double airOutTemp = CommonCoilCalculation.GetAirOutTempFromCapacity(capacity, InputData.AirParametersIn.Temperature.Value,
                UsageDataWater.AirMassFlowrate, InputData.AirParametersIn.HumRatio, UsageDataWater.AtmPressure);
            InputData.AirParametersOut.setTemperature(airOutTemp);
            InputData.WaterParametersOut.setTemperature(waterOutTemp);
            // Mass flow over density gives a volume flow, and 3 600 000 scales it to the unit in
            // which FluidVolFlowrate is stored.
            UsageDataWater.setVolFlowrate(3600000 * fluidMassFlowrate / _density);

            SetAirOutParameters();

            UsageDataWater.setFluidData(InputData.WaterParametersOut.Temperature.Value, (0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity(
                InputData.AirParametersIn.Temperature.Value, InputData.AirParametersIn.RelHumidity.Value, UsageDataWater.AtmPressure) +
                CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersOut.Temperature.Value, InputData.AirParametersOut.RelHumidity.Value,
                    UsageDataWater.AtmPressure)) * UsageDataWater.AirMassFlowrate));

            WaterCoilDimensions.calculateHeader(UsageDataWater.FluidVolFlowrate, UsageDataWater.averageFluidDensity, UsageDataWater.averageDynamicFluidViscosity);
            WaterCoilDimensions.setInitialDimensions(UsageDataWater.CircuitsNumber);
            WaterCoilDimensions.calculateFinsAreas();
            calcFixedCoilMaxPerformance(UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber);

            if (UsageDataWater.ReserveType == ReserveType.CapacityReserve)
            {
                return UsageDataWater.MinReserveCapacity - UsageDataWater.CalculatedReserveCapacity;
            }
            else
            {
                return UsageDataWater.MinReserveSurface - UsageDataWater.CalculatedReserveSurface;
            }
        }

        /// <summary>
        /// Water flow from the set capacity and the water inlet and outlet temperatures; both
        /// temperatures must already be set.
        /// </summary>
        private void CalcWaterFlowrate()
        {
            UsageDataWater.setVolFlowrate(
                CommonCoilCalculation.WaterVolFlowFromCapacity(UsageDataWater.CoilCapacity, InputData.WaterParametersIn.Temperature.Value,
                InputData.WaterParametersOut.Temperature.Value, UsageDataWater.FluidType, UsageDataWater.GlycolMassRatio, UsageDataWater.WaterPressure));
        }

        /// <summary>
        /// Capacity from the air temperature rise; SetAirOutParameters must have run first so the
        /// outlet humidity ratio is set.
        /// </summary>
        private void CalcCapacity()
        {
            UsageDataWater.setCapacity(
                CommonCoilCalculation.SensibleAirCapacity(UsageDataWater.AirMassFlowrate, InputData.AirParametersIn.Temperature.Value,
                InputData.AirParametersOut.Temperature.Value,
                InputData.AirParametersIn.HumRatio, InputData.AirParametersOut.HumRatio, UsageDataWater.AtmPressure));
        }

        private void SetWaterTemp()
        {
            // The cast throws if WaterOutTemp is null, so callers reach this only after testing it
            // for null.
            InputData.WaterParametersOut.setTemperature((double)UsageDataWater.WaterOutTemp);
        }

        /// <summary>
        /// Water outlet temperature from the inlet temperature, the current CoilCapacity and flow,
        /// in heating mode; the capacity must be set before this call.
        /// </summary>
        private void CalcWaterTemp()
        {
            InputData.WaterParametersOut.setTemperature(
                CommonCoilCalculation.GetWaterTempFromFlow(InputData.WaterParametersIn.Temperature.Value, UsageDataWater.CoilCapacity,
                    UsageDataWater.FluidVolFlowrate, UsageDataWater.FluidType, UsageDataWater.GlycolMassRatio,
                    CommonCoilCalculation.KoiloRezimas.HW, UsageDataWater.WaterPressure));
        }

        private void SetAirOutTemp()
        {
            // The cast throws if AirOutTemp is null; both callers test it first.
            InputData.AirParametersOut.setTemperature((double)UsageDataWater.AirOutTemp);
        }

        private void CalcAirOutTemp()
        {
            InputData.AirParametersOut.setTemperature(
                CommonCoilCalculation.GetAirOutTempFromCapacity(UsageDataWater.CoilCapacity, InputData.AirParametersIn.Temperature.Value,
                    UsageDataWater.AirMassFlowrate, InputData.AirParametersIn.HumRatio, UsageDataWater.AtmPressure));
        }

        /// <summary>
        /// Searches row counts 1–6, 8, 10 and 12 in ascending order; for each, it takes the first
        /// circuit option whose water pressure drop is within tolerance, and it accepts the first
        /// row count whose capacity and surface reserves both exceed their minimums.
        /// </summary>
        private void mainAirCalc()
        {
            UsageDataWater.setFluidData(InputData.WaterParametersOut.Temperature.Value, 
                (0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersIn.Temperature.Value,
                    InputData.AirParametersIn.RelHumidity.Value, UsageDataWater.AtmPressure) + 
                    CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersOut.Temperature.Value,
                        InputData.AirParametersOut.RelHumidity.Value, UsageDataWater.AtmPressure)) * UsageDataWater.AirMassFlowrate));
            WaterCoilDimensions.calculateHeader(UsageDataWater.FluidVolFlowrate, UsageDataWater.averageFluidDensity, UsageDataWater.averageDynamicFluidViscosity);
            WaterCoilDimensions.setInitialDimensions(UsageDataWater.CircuitsNumber);
            WaterCoilDimensions.calculateFinsAreas();

            bool calculationSucceeded = false;
            for (int r = 1; r <= 12; r++)
            {
                // Rows 7, 9 and 11 are skipped, so at most nine row counts are tried.
                if (r == 7 || r == 9 || r == 11) continue;

                bool hasCircOptCapacity = false;

                int[] hydraulicCircs = CommonCoilCalculation.HydraulicCircuits(r, WaterCoilDimensions.TubesNumberPerHeight);
                // An empty circuit list for any row count ends the whole search at once with
                // ProductiveSolutionNotFound, without trying the larger row counts.
                if(hydraulicCircs.Length == 0)
                {
                    ErrorInfo.ErrorCode = ErrorCodes.ProductiveSolutionNotFound;
                    return;
                }

                // Reversing means the circuit options are tried from the end of the list returned
                // by HydraulicCircuits.
                Array.Reverse(hydraulicCircs);

                int circ = 0;
                foreach (int c in hydraulicCircs)
                {
                    _calculatedHydrPd = calculateWaterDp(r, c);

                    // Allows 15% over the preferred pressure drop: a preferred 20 accepts any
                    // value below 23.
                    if (_calculatedHydrPd < 1.15 * UsageDataWater.PreferredHydraulicPressureDrop)
                    {
                        hasCircOptCapacity = true;
                        // Dimensions and fin areas are rebuilt for the chosen circuit count so the
                        // rating below uses that geometry.
                        WaterCoilDimensions.setInitialDimensions(c);
                        WaterCoilDimensions.calculateFinsAreas();
                        circ = c;
                        break;
                    }
                }

                if (hasCircOptCapacity)
                {
                    calcFixedCoilMaxPerformance(r, circ);
                    // Both reserves must be strictly greater than their minimums here, a stricter
                    // test than the 0.1 tolerance in SetFinalResults.
                    if(UsageDataWater.CalculatedReserveCapacity > UsageDataWater.MinReserveCapacity && 
                        UsageDataWater.CalculatedReserveSurface > UsageDataWater.MinReserveSurface)
                    {
                        calculationSucceeded = true;
                        UsageDataWater.SetRowsCircuits(r, circ);
                        break;
                    }
                }
            }

            // Also reached when every row count had an acceptable circuit count but no reserves
            // large enough.
            if (!calculationSucceeded) ErrorInfo.ErrorCode = ErrorCodes.ProductiveSolutionNotFound;
        }

        /// <summary>
        /// Heating does not change moisture, so the outlet humidity ratio is copied from the inlet
        /// and relative humidity is recomputed at the outlet temperature; the outlet temperature
        /// must be set first, and setMainParameters then refreshes the properties that the rating
        /// averages.
        /// </summary>
        private void SetAirOutParameters()
        {
            InputData.AirParametersOut.setHumRatio(InputData.AirParametersIn.HumRatio);
            InputData.AirParametersOut.setRelHumidity(
                CommonCoilCalculation.GetRelHumFromHumRatio(InputData.AirParametersOut.Temperature.Value,
                    InputData.AirParametersOut.HumRatio, UsageDataWater.AtmPressure));
            InputData.AirParametersOut.setMainParameters(UsageDataWater.AtmPressure);
        }

        /// <summary>
        /// Rates the given rows and circuits by effectiveness–NTU: it builds the overall heat
        /// transfer coefficient from inside and outside film coefficients and fin efficiency,
        /// derives the maximum outlet air temperature and capacity, and compares the area needed
        /// for the current outlet temperature with the area available to get the surface reserve.
        /// </summary>
        private void calcFixedCoilMaxPerformance(int rowsNumber, int circNumber)
        {
            double fluidVelocity = CommonCoilCalculation.getFluidVelocity(UsageDataWater.FluidVolFlowrate / 3600000,
                WaterCoilDimensions._tubesInnerDiameter, circNumber);
            double nusseltNumber = CommonCoilCalculation.GetNusseltNumber(CommonCoilCalculation.GetReynoldsNumber(
                WaterCoilDimensions._tubesInnerDiameter, fluidVelocity, UsageDataWater.averageFluidDensity,
                UsageDataWater.averageDynamicFluidViscosity), UsageDataWater.prandtlNumber, 
                WaterCoilDimensions._tubesInnerDiameter, WaterCoilDimensions.FinnedLength);
            double insideCoef = CommonCoilCalculation.getInsideHeatTransfCoef(nusseltNumber,
                UsageDataWater.averageThermalConductivity, WaterCoilDimensions._tubesInnerDiameter);
            // Free flow area: the finned length less the total fin thickness, times the finned
            // height less the tube blockage; the 0.001 factor scales length and height so they can
            // be combined with the fin thickness and tube diameter.
            double surfForPassage = (0.001 * WaterCoilDimensions.FinnedLength - WaterCoilDimensions.FinThickeness * WaterCoilDimensions.FinsNumberPerCoil) *
                (0.001 * WaterCoilDimensions.FinnedHeight - WaterCoilDimensions.TubesNumberPerHeight *
                    WaterCoilDimensions._tubesOuterDiameterAnd2Foil);
            // This is a mass flux; dividing it by the mean air density below gives the velocity
            // used in the Reynolds number.
            double airVelocityStandard = UsageDataWater.AirMassFlowrate / surfForPassage;
            double x0Density = 0.5 * (InputData.AirParametersIn.Density +
                InputData.AirParametersOut.Density);
            double x0DynamicViscosity = 0.5 * (InputData.AirParametersIn.DynamicViscosity +
                InputData.AirParametersOut.DynamicViscosity);
            double x0Reynolds = CommonCoilCalculation.GetReynoldsNumber(WaterCoilDimensions._tubesOuterDiameterAnd2Foil,
                airVelocityStandard / x0Density, x0Density, x0DynamicViscosity);
            double outsideCoef = CommonCoilCalculation.CalculateHOcoefficient(rowsNumber, x0DynamicViscosity, x0Reynolds,
                CoilDimensions.FinPitch, CoilDimensions._tubesOuterDiameterAnd2Foil, CoilDimensions.FinThickeness, CoilDimensions.FoilType);
            double finsArea = WaterCoilDimensions._oneRowFinSurfaceArea * WaterCoilDimensions.FinsNumberPerCoil * rowsNumber; // finų plotas
            double collarsArea = WaterCoilDimensions._oneRowKakliukuArea * rowsNumber; // kakliukų plotas
            double externalArea = WaterCoilDimensions._oneRowExternalSurfaceArea * rowsNumber; // išorinis ritės plotas
            double halfTubePitch = 0.015;
            double tubeRadius = WaterCoilDimensions._tubesOuterDiameterAnd2Foil / 2;
            double halfDiagonal = 0.5 * Math.Sqrt(halfTubePitch * halfTubePitch + 0.02598 * 0.02598);
            double finParameter = Math.Sqrt(2 * outsideCoef / (205 * WaterCoilDimensions.FinThickeness));
            double radiusRatio;
            if (rowsNumber == 1)
                radiusRatio = 1.28 * halfTubePitch / tubeRadius * Math.Sqrt(halfDiagonal / halfTubePitch - 0.2);
            else
                radiusRatio = 1.27 * halfTubePitch / tubeRadius * Math.Sqrt(halfDiagonal / halfTubePitch - 0.3);
            double radiusFactor = (radiusRatio - 1) * (1 + 0.35 * Math.Log(radiusRatio));
            // Fin efficiency is tanh(x)/x with x = m·φ·r, which tends to 1 for short or
            // well-conducting fins.
            double finEfficiency = Math.Tanh(finParameter * radiusFactor * tubeRadius) / (finParameter * radiusFactor * tubeRadius);
            // Overall surface effectiveness: efficiency-weighted fin area plus collar area over
            // total external area; oru is then its reciprocal minus one.
            double od = (finEfficiency * finsArea + collarsArea) / externalArea;
            double oru = (1 - od) / od;
            // The overall coefficient is referred to the external area: the inside resistance is
            // scaled by the internal-to-external area ratio, and the fin penalty is added as oru
            // times the outside resistance.
            double userReduced = 1 / (1 / insideCoef / WaterCoilDimensions._intExtAreaRatio + 1 / outsideCoef +
                1 / outsideCoef * oru);
            double ntu = externalArea * userReduced / UsageDataWater.minThermalConductance;
            double C1 = 0.0;
            // An exact ratio of 1 uses ntu/(1+ntu), because the general counterflow formula gives
            // 0/0 there; ratios only close to 1 still use the general formula.
            if (UsageDataWater.thermalConductanceRatio == 1.0)
            {
                C1 = ntu / (1 + ntu);
            }
            else
            {
                C1 = (1 - Math.Exp(-ntu * (1 - UsageDataWater.thermalConductanceRatio))) / (1 - UsageDataWater.thermalConductanceRatio * Math.Exp(-ntu * (1 - UsageDataWater.thermalConductanceRatio)));
            }
            double capRate = 0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersIn.Temperature.Value,
                InputData.AirParametersIn.RelHumidity.Value, UsageDataWater.AtmPressure) + CommonCoilCalculation.GetSpecAirHeatCapacity(InputData.AirParametersOut.Temperature.Value,
                    InputData.AirParametersOut.RelHumidity.Value, UsageDataWater.AtmPressure)) * UsageDataWater.AirMassFlowrate;
            // Maximum outlet air temperature: the inlet temperature plus effectiveness·Cmin·(water
            // inlet − air inlet)/air capacity rate; for example, effectiveness 0.6 with Cmin equal
            // to the air rate, water at 80 and air at 0 gives 48.
            _calculatedAirMaxTemperature = C1 * UsageDataWater.minThermalConductance * (InputData.WaterParametersIn.Temperature.Value -
                InputData.AirParametersIn.Temperature.Value) / capRate + InputData.AirParametersIn.Temperature.Value;
            _calculatedMaxCapacity = CommonCoilCalculation.SensibleAirCapacity(UsageDataWater.AirMassFlowrate, InputData.AirParametersIn.Temperature.Value,
                _calculatedAirMaxTemperature, InputData.AirParametersIn.HumRatio, InputData.AirParametersOut.HumRatio,
                UsageDataWater.AtmPressure);
            // Effectiveness needed for the current outlet air temperature; for heating both
            // differences are negative, so the ratio is positive.
            double calcEfficiency = (InputData.AirParametersIn.Temperature.Value - InputData.AirParametersOut.Temperature.Value) * capRate / UsageDataWater.minThermalConductance /
                (InputData.AirParametersIn.Temperature.Value - InputData.WaterParametersIn.Temperature.Value);
            // Capping at 0.999 keeps the inverse formulas finite: an effectiveness of 1 would
            // divide by zero when the ratio is 1 and take the log of zero otherwise.
            calcEfficiency = Math.Min(calcEfficiency, 0.999);
            double NTU;
            if (UsageDataWater.thermalConductanceRatio == 1.0)
            {
                NTU = calcEfficiency / (1 - calcEfficiency);
            }
            else
            {
                // Inverse of the counterflow effectiveness formula above, giving the NTU the
                // current outlet temperature needs.
                NTU = Math.Log(
                    (calcEfficiency - 1) /
                    (calcEfficiency * UsageDataWater.thermalConductanceRatio - 1)) / (UsageDataWater.thermalConductanceRatio - 1);
            }
            // Required external area: the needed NTU times Cmin divided by the overall
            // coefficient; the surface reserve then compares the available externalArea against
            // it.
            double userProper = NTU * UsageDataWater.minThermalConductance / userReduced;
            _surfaceReserve = CommonCoilCalculation.getReserve(externalArea, userProper);

            // Both reserves are published together, so callers read a matching pair after each
            // rating.
            UsageDataWater.setReserves(CommonCoilCalculation.getReserve(_calculatedMaxCapacity, UsageDataWater.CoilCapacity), _surfaceReserve);
        }
    }
}

/*
 * Sizes two glycol coils joined in one closed loop: one warms an air stream and the other cools a
 * second. It searches row and circuit counts until the two coils' water pressure drops together
 * fit the given budget. For each candidate layout, CalculateRowsCircuits brackets a warm-side
 * water temperature with firstguess and root-finds on surfaceReserveAtWaterTemp until the cooler's
 * required conductance equals its outer surface sum. Every step writes temperatures, flows and
 * dimensions straight into the shared WaterHeater and WaterCooler objects and the _tw2 field, so
 * each later step reads whatever the previous call left there. CalculateHeaterCooler then runs
 * both coils' fixed calculations and sets Efficiency and Effectiveness.
 */
using System;
using CalcCoil.Coils.Water;
using CalcCoil.States;

namespace CalcCoil.Coils.Glycol
{
    /// <summary>
    /// All sizing work runs inside the constructor. When mode is 2 or more, a built instance holds
    /// either the chosen layout or ProductiveSolutionNotFound in both coils' ErrorInfo.
    /// </summary>
    public class RunAround
    {
        #region Поля и свойства
        /// <summary>
        /// Total water-side pressure drop allowed for the loop. The search compares the sum of both
        /// coils' drops against it, and the flow-rate root finds aim the heater alone at half of
        /// it.
        /// </summary>
        private double systemPD; //system pressure drop, kPa
        /// <summary>
        /// Water temperature carried between calls. firstguess sets it to 0 and uses it as the
        /// cooler inlet; surfaceReserveAtWaterTemp starts it at the guess minus 10 and ends by
        /// storing its computed heater outlet temperature here.
        /// </summary>
        private double _tw2;
        /// <summary>
        /// Set by the constructor's search loops, and cleared by CalculateRowsCircuits when the
        /// root finder reports no water temperature.
        /// </summary>
        private bool solutionFound;

        public WaterHeater WaterHeater { get; private set; }
        public WaterCooler WaterCooler { get; private set; }

        /// <summary>
        /// Heater air temperature rise as a percentage of the difference between the two air inlet
        /// temperatures; set by CalculateHeaterCooler.
        /// </summary>
        public double Efficiency { get; private set; }
        /// <summary>
        /// Efficiency scaled by heater air mass flow over the smaller of the two air mass flows, so
        /// equal flows give the same number as Efficiency.
        /// </summary>
        public double Effectiveness { get; private set; }
        #endregion

        #region Конструктор

        /// <summary>
        /// A mode below 2 returns before the coils are stored, which leaves both properties null
        /// and sets no error code. A mode above 4 stores the coils and completes their inlet air,
        /// but it skips both searches, so the final check marks both coils
        /// ProductiveSolutionNotFound. maxRows is read only by modes 3 and 4.
        /// </summary>
        public RunAround(WaterHeater wh, WaterCooler wc, double system_pd, int mode, int maxRows)
        {
            //mode: 1 = undefined, 2 = half tubes per circuit, 3 = same tubes per circuit in all rows, maxRows = max number of rows, 4 = fixed. 
            if (mode < 2) return;

            WaterHeater = wh;
            WaterCooler = wc;

            // Both coils' inlet air states are completed from the heater's atmospheric pressure
            // before firstguess and the reserve function read their density, viscosity and
            // enthalpy.
            WaterHeater.InputData.AirParametersIn.setMainParameters(WaterHeater.UsageDataWater.AtmPressure);
            WaterCooler.InputData.AirParametersIn.setMainParameters(WaterHeater.UsageDataWater.AtmPressure);

            systemPD = system_pd;

            // Mode 2 keeps the heater's current row count and varies only the circuit count.
            if (mode == 2)
            {
                solutionFound = false;
                //mode: half tubes per circuit
                WaterHeater.WaterCoilDimensions.setInitialDimensions(10); //10 is an initial guess. It can be arbitrary
                // Dimensions and fin areas are prepared before TubesNumberPerHeight is read to
                // list the circuit candidates.
                WaterHeater.WaterCoilDimensions.calculateFinsAreas();

                int m = WaterHeater.UsageData.RowsNumber;
                // Candidate circuit counts for this row count. Reversing the array tries its last
                // entry first, and the first candidate that passes is kept.
                int[] circuits = CommonCoilCalculation.HydraulicCircuits(m, WaterHeater.WaterCoilDimensions.TubesNumberPerHeight);
                Array.Reverse(circuits);
                foreach (var itemCircs in circuits)
                {
                    // Both coils always receive the same rows and circuits, so one tube layout and
                    // one loop flow serve the pair.
                    WaterHeater.UsageData.SetRowsCircuits(m, itemCircs);
                    WaterCooler.UsageData.SetRowsCircuits(m, itemCircs);
                    // Passing 0 means no mode branch in the reserve function matches, so each
                    // trial uses the heat-capacity flow estimate unclamped. A candidate passes
                    // only if a water temperature root is found and the two coils' drops together
                    // stay strictly below system_pd.
                    if (CalculateRowsCircuits(0) && WaterHeater.WaterResults.CalculatedWaterPressureDrop + WaterCooler.WaterResults.CalculatedWaterPressureDrop < system_pd)
                    {
                        solutionFound = true;
                        break;
                    }
                }
                // The accepted layout is recomputed with mode 2. That run replaces the estimate
                // with the pressure-drop flow clamped to the tube velocity range, and the coils
                // are left in that final state.
                if (solutionFound) CalculateRowsCircuits(mode);
                else
                {
                    WaterHeater.ErrorInfo.ErrorCode = ErrorCodes.ProductiveSolutionNotFound;
                    WaterCooler.ErrorInfo.ErrorCode = ErrorCodes.ProductiveSolutionNotFound;
                }
            }
            else if (mode == 3 || mode == 4)
            {
                solutionFound = false;
                //mode: same tubes per circuit in all coils or fixed
                WaterHeater.WaterCoilDimensions.setInitialDimensions(10); //10 is an initial guess. It can be arbitrary
                WaterHeater.WaterCoilDimensions.calculateFinsAreas();
                // Tries row counts from maxRows down to 2, so one row is never tried. The counts
                // 7, 9, 11, 13, 14, 15, 17, 18, 19, 21, 22 and 23 are skipped: with maxRows 12 the
                // order is 12, 10, 8, 6, 5, 4, 3, 2.
                for (int i = maxRows; i > 1; i--)
                {
                    if (i == 7 || i == 9 || i == 11 || i == 13) continue;
                    if (i == 14 ||
                    i == 15 ||
                    i == 17 ||
                    i == 18 ||
                    i == 19 ||
                    i == 21 ||
                    i == 22 ||
                    i == 23) continue;
                    // Circuit candidates depend on the row count, so they are rebuilt for each i.
                    int[] circuits = CommonCoilCalculation.HydraulicCircuits(i, WaterHeater.WaterCoilDimensions.TubesNumberPerHeight);
                    Array.Reverse(circuits);
                    foreach (var item in circuits)
                    {
                        WaterHeater.UsageData.SetRowsCircuits(i, item);
                        WaterCooler.UsageData.SetRowsCircuits(i, item);
                        // Here the mode itself is passed, so modes 3 and 4 test each candidate
                        // with their own flow rule.
                        if (CalculateRowsCircuits(mode) && WaterHeater.WaterResults.CalculatedWaterPressureDrop + WaterCooler.WaterResults.CalculatedWaterPressureDrop < system_pd)
                        {
                            solutionFound = true;
                            break;
                        }
                    }
                    if (solutionFound)
                    {
                        // Recalculates the accepted layout once more and then leaves the row loop.
                        // The inner break on its own would end only the circuit loop.
                        CalculateRowsCircuits(mode);
                        break;
                    }
                }
            }
            // Reached with solutionFound false when modes 3 and 4 have run out of row counts, or
            // for any mode above 4, which never searched. For mode 2 it sets the same codes again.
            if (!solutionFound)
            {
                WaterHeater.ErrorInfo.ErrorCode = ErrorCodes.ProductiveSolutionNotFound;
                WaterCooler.ErrorInfo.ErrorCode = ErrorCodes.ProductiveSolutionNotFound;
            }
        }

        private void IncreaseFlowrate()
        {
            double vol = WaterHeater.UsageDataWater.FluidVolFlowrate;
            double tmpVol = NumMethods.RootFinding(x => HeaterWaterDpAtFlowrate(x) - 0.5 * systemPD, 0.5 * vol, 2 * vol, 0.1, true);
            WaterHeater.UsageDataWater.setVolFlowrate(tmpVol);
            WaterCooler.UsageDataWater.setVolFlowrate(tmpVol);


            CalculateHeaterCooler();
        }

        /// <summary>
        /// Finds the loop's warm-side water temperature for the current rows and circuits, lays the
        /// warm and cold temperatures onto both coils, and runs their fixed calculations. Returns
        /// false and clears solutionFound when the root finder reports no root; the coils then keep
        /// whatever the last trial left. mode is passed through to surfaceReserveAtWaterTemp to
        /// choose the flow rule.
        /// </summary>
        private bool CalculateRowsCircuits(int mode)
        {
            double waterTemp = 0;
            // Freezing point of the current fluid type and glycol ratio; the starting guess is
            // never allowed below it.
            double glycolFreezeTemp = CommonCoilCalculation.GetFluidFreezingTemperature(
                WaterHeater.UsageDataWater.FluidType, WaterHeater.UsageDataWater.GlycolMassRatio);

            // firstguess also writes trial temperatures, a flow rate and fresh dimensions into
            // both coils, and the reserve function starts from that state.
            double tw2First = firstguess();
            tw2First = Math.Max(tw2First, glycolFreezeTemp);

            // Brackets the root from 4 below to 6 above the first guess, with tolerance 0.001. A
            // first guess of 5 gives a search from 1 to 11. The reserve function is zero where the
            // cooler's required conductance equals its outer surface sum.
            waterTemp = NumMethods.RootFinding(x => surfaceReserveAtWaterTemp(x, mode), tw2First - 4, tw2First + 6, 0.001, false);
            if (waterTemp == -100) //solution not found
            {
                solutionFound = false;
                return false;
            }

            // The last reserve call left the heater outlet at its computed temperature. Taking the
            // min and max with the root orders the pair into cold and warm whichever is larger. A
            // root of 12 with a stored outlet of 7 gives the heater 12 in and 7 out, and the
            // cooler 7 in and 12 out.
            double waterTempMinusOne = Math.Min((double)WaterHeater.InputData.WaterParametersOut.Temperature, waterTemp);
            double waterTempPlusOne = Math.Max((double)WaterHeater.InputData.WaterParametersOut.Temperature, waterTemp);

            WaterHeater.InputData.WaterParametersIn.setTemperature(waterTempPlusOne);
            // Each coil's ratios are set from the inlet temperature it will see, after that
            // temperature is stored.
            WaterHeater.UsageDataWater.SetRatios(waterTempPlusOne);
            WaterHeater.InputData.WaterParametersOut.setTemperature(waterTempMinusOne);

            WaterCooler.InputData.WaterParametersIn.setTemperature(waterTempMinusOne);
            WaterCooler.UsageDataWater.SetRatios(waterTempMinusOne);
            WaterCooler.InputData.WaterParametersOut.setTemperature(waterTempPlusOne);

            // The fixed calculations recompute loads and water pressure drops at these
            // temperatures; the constructor's check reads those drops from WaterResults.
            CalculateHeaterCooler();
            return true;
        }

        /// <summary>
        /// Builds a rough estimate of the heater's inlet water temperature, used only to centre the
        /// root bracket in CalculateRowsCircuits. It fixes the heater at 10 in and 0 out and
        /// derives fin and surface terms for both coils. It then picks a flow rate, combines both
        /// coils' counterflow effectiveness into a system value, and converts that back to a
        /// temperature. As side effects both coils get fresh dimensions and the heater keeps the
        /// chosen flow rate.
        /// </summary>
        private double firstguess()
        {
            // _tw2 of 0 becomes both the heater outlet and the cooler inlet for this estimate.
            _tw2 = 0;
            // A zero flow is replaced by 1000 on both coils before header sizing and the property
            // lookups use it.
            if (WaterHeater.UsageDataWater.FluidVolFlowrate == 0)
            {
                WaterHeater.UsageDataWater.setVolFlowrate(1000);
                WaterCooler.UsageDataWater.setVolFlowrate(1000);
            }

            // First guess waterHeater inlet temp

            WaterHeater.InputData.WaterParametersIn.setTemperature(10);
            WaterHeater.UsageDataWater.setTwaterIn(10);
            WaterHeater.UsageDataWater.SetRatios(10);

            // WaterHeater
            WaterHeater.InputData.WaterParametersIn.setMainParameters(WaterHeater.UsageDataWater.FluidType,
                WaterHeater.UsageDataWater.GlycolMassRatio,
                WaterHeater.UsageDataWater.AirVolFlowrate,
                WaterHeater.UsageDataWater.WaterPressure);

            WaterHeater.InputData.WaterParametersOut.setTemperature(_tw2);
            WaterHeater.InputData.WaterParametersOut.setMainParameters(WaterHeater.UsageDataWater.FluidType,
                WaterHeater.UsageDataWater.GlycolMassRatio,
                WaterHeater.UsageDataWater.AirVolFlowrate,
                WaterHeater.UsageDataWater.WaterPressure);
            // Heater outlet air is set to the mean of the two air inlet temperatures with its
            // humidity ratio unchanged, so only relative humidity is recomputed for the warmer
            // air.
            WaterHeater.InputData.AirParametersOut.setTemperature(0.5 *
                ((double)WaterCooler.InputData.AirParametersIn.Temperature + (double)WaterHeater.InputData.AirParametersIn.Temperature));
            WaterHeater.InputData.AirParametersOut.setHumRatio(WaterHeater.InputData.AirParametersIn.HumRatio);
            WaterHeater.InputData.AirParametersOut.setRelHumidity(CommonCoilCalculation.GetRelHumFromHumRatio(
                (double)WaterHeater.InputData.AirParametersOut.Temperature,
                WaterHeater.InputData.AirParametersOut.HumRatio,
                WaterHeater.UsageDataWater.AtmPressure));

            // Completes the outlet air state so that its density, viscosity and heat capacity can
            // be averaged below.
            WaterHeater.InputData.AirParametersOut.setMainParameters(WaterHeater.UsageDataWater.AtmPressure);
            // Passes the outlet water temperature and the air capacity rate, which is the mean of
            // the inlet and outlet air specific heats times the air mass flow.
            WaterHeater.UsageDataWater.setFluidData((double)WaterHeater.InputData.WaterParametersOut.Temperature,
                0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterHeater.InputData.AirParametersIn.Temperature,
                (double)WaterHeater.InputData.AirParametersIn.RelHumidity, WaterHeater.UsageDataWater.AtmPressure) +
                CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterHeater.InputData.AirParametersOut.Temperature,
                (double)WaterHeater.InputData.AirParametersOut.RelHumidity, WaterHeater.UsageDataWater.AtmPressure)) *
                WaterHeater.UsageDataWater.AirMassFlowrate);
            // Header sizing reads the flow and the averaged fluid properties just set, and the
            // circuit count then drives the dimensions. The order fluid data, header, dimensions,
            // fin areas is therefore kept each time.
            WaterHeater.WaterCoilDimensions.calculateHeader(WaterHeater.UsageDataWater.FluidVolFlowrate,
                WaterHeater.UsageDataWater.averageFluidDensity, WaterHeater.UsageDataWater.averageDynamicFluidViscosity);
            WaterHeater.WaterCoilDimensions.setInitialDimensions(WaterHeater.UsageDataWater.CircuitsNumber);
            WaterHeater.WaterCoilDimensions.calculateFinsAreas();

            // Free-flow area: finned length and height are scaled by 0.001, then fin thickness
            // times fin count and tube outer diameter times tube count are subtracted. Air mass
            // flow over this area is a mass velocity, and dividing it by mean density gives the
            // velocity passed to the Reynolds number.
            double faceArea = (0.001 * WaterHeater.WaterCoilDimensions.FinnedLength - WaterHeater.WaterCoilDimensions.FinThickeness *
                WaterHeater.WaterCoilDimensions.FinsNumberPerCoil) * (0.001 * WaterHeater.WaterCoilDimensions.FinnedHeight
                - WaterHeater.WaterCoilDimensions.TubesNumberPerHeight * WaterHeater.WaterCoilDimensions._tubesOuterDiameterAnd2Foil);
            double maxAirVelocity = WaterHeater.UsageDataWater.AirMassFlowrate / faceArea;
            double tmpAirDensity = 0.5 * (WaterHeater.InputData.AirParametersIn.Density + WaterHeater.InputData.AirParametersOut.Density);
            double tmpAirViscosity = 0.5 * (WaterHeater.InputData.AirParametersIn.DynamicViscosity +
                                            WaterHeater.InputData.AirParametersOut.DynamicViscosity);
            double tmpAirThermalConductivity = 0.5 * (WaterHeater.InputData.AirParametersIn.ThermalConductivity +
                                                 WaterHeater.InputData.AirParametersOut.ThermalConductivity);
            double tmpAirSpecificHeat = 0.5 * (WaterHeater.InputData.AirParametersIn.SpecHeatCapacity +
                                               WaterHeater.InputData.AirParametersOut.SpecHeatCapacity);
            double reynNumber = CommonCoilCalculation.GetReynoldsNumber(WaterHeater.WaterCoilDimensions._tubesOuterDiameterAnd2Foil, maxAirVelocity / tmpAirDensity, tmpAirDensity, tmpAirViscosity);
            // Heater air-side film coefficient from the row count, the Reynolds number and the fin
            // geometry read from CoilDimensions.
            double h0 = CommonCoilCalculation.CalculateHOcoefficient(WaterHeater.UsageDataWater.RowsNumber, tmpAirViscosity,
                reynNumber, WaterHeater.CoilDimensions.FinPitch, WaterHeater.CoilDimensions._tubesOuterDiameterAnd2Foil,
                WaterHeater.CoilDimensions.FinThickeness, WaterHeater.CoilDimensions.FoilType);

            // s1 and the fixed constants below set the fin radius terms; only the tube outer
            // diameter comes from the coil.
            var s1 = 15 / 1000.0; //в метрах
            double finRadius = WaterHeater.WaterCoilDimensions._tubesOuterDiameterAnd2Foil / 2;
            double realFinRadius = 0.5 * Math.Sqrt(s1 * s1 + 0.0006749604);
            // ksi rises with the film coefficient h0 and falls as fin thickness grows.
            var ksi = Math.Sqrt(2 * h0 / (205 * WaterHeater.WaterCoilDimensions.FinThickeness));
            double correctedFinRadius;
            // Single-row coils use 1.28 and 0.2 in the corrected radius ratio; all other row
            // counts use 1.27 and 0.3.
            if (WaterHeater.UsageDataWater.RowsNumber == 1)
            {
                correctedFinRadius = 1.28 * s1 / finRadius * Math.Sqrt(realFinRadius / s1 - 0.2);
            }
            else
            {
                correctedFinRadius = 1.27 * s1 / finRadius * Math.Sqrt(realFinRadius / s1 - 0.3);
            }

            // psi corrects the radius ratio and is 0 when the ratio is exactly 1.
            var psi = (correctedFinRadius - 1) * (1 + 0.35 * Math.Log(correctedFinRadius));

            // Fin efficiency as tanh(x)/x with x = ksi·psi·finRadius. Small x gives values near 1
            // and larger x gives lower ones; x = 1 gives about 0.76.
            var efficiency = Math.Tanh(ksi * psi * finRadius) / (ksi * psi * finRadius);
            // Fin, bare-tube and total outer surfaces are per-row areas times the row count; the
            // fin surface is also multiplied by the fin count per coil.
            var finSurfAir = WaterHeater.WaterCoilDimensions._oneRowFinSurfaceArea * WaterHeater.WaterCoilDimensions.FinsNumberPerCoil * WaterHeater.UsageDataWater.RowsNumber;
            var kakliykAir = WaterHeater.WaterCoilDimensions._oneRowKakliukuArea * WaterHeater.UsageDataWater.RowsNumber;
            var totalAir = WaterHeater.WaterCoilDimensions._oneRowExternalSurfaceArea * WaterHeater.UsageDataWater.RowsNumber;

            // Surface-weighted efficiency. a turns it into the extra outer-resistance factor used
            // in the U value; a ratio of 0.8 gives a = 0.25.
            var effectiveAreaRatio = (efficiency * finSurfAir + kakliykAir) / totalAir;
            double a = (1 - effectiveAreaRatio) / effectiveAreaRatio;

            // The cooler inlet takes _tw2 (0 here) and its outlet is set to 10, mirroring the
            // heater's 10 in and 0 out so the loop closes.
            WaterCooler.InputData.WaterParametersIn.setTemperature(_tw2);
            WaterCooler.UsageDataWater.setTwaterIn(_tw2);
            WaterCooler.UsageDataWater.SetRatios(_tw2);

            WaterCooler.InputData.WaterParametersIn.setMainParameters(WaterCooler.UsageDataWater.FluidType,
                WaterCooler.UsageDataWater.GlycolMassRatio,
                WaterCooler.UsageDataWater.AirVolFlowrate,
                WaterCooler.UsageDataWater.WaterPressure);

            WaterCooler.InputData.WaterParametersOut.setTemperature(10);
            WaterCooler.InputData.WaterParametersOut.setMainParameters(WaterCooler.UsageDataWater.FluidType,
                WaterCooler.UsageDataWater.GlycolMassRatio,
                WaterCooler.UsageDataWater.AirVolFlowrate,
                WaterCooler.UsageDataWater.WaterPressure);
            // Cooler outlet air gets the same mean temperature, and a relative humidity halfway
            // between its inlet value and 100; 40 at the inlet gives 70.
            WaterCooler.InputData.AirParametersOut.setTemperature(0.5 *
                ((double)WaterCooler.InputData.AirParametersIn.Temperature + (double)WaterHeater.InputData.AirParametersIn.Temperature));
            WaterCooler.InputData.AirParametersOut.setRelHumidity(0.5 *
                (100 + (double)WaterCooler.InputData.AirParametersIn.RelHumidity));

            WaterCooler.InputData.AirParametersOut.setMainParameters(WaterCooler.UsageDataWater.AtmPressure);
            WaterCooler.UsageDataWater.setFluidData(
                (double)WaterCooler.InputData.WaterParametersOut.Temperature,
                0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterCooler.InputData.AirParametersIn.Temperature,
                (double)WaterCooler.InputData.AirParametersIn.RelHumidity, WaterCooler.UsageDataWater.AtmPressure) +
                CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterCooler.InputData.AirParametersOut.Temperature,
                (double)WaterCooler.InputData.AirParametersOut.RelHumidity, WaterCooler.UsageDataWater.AtmPressure)) *
                WaterCooler.UsageDataWater.AirMassFlowrate);
            WaterCooler.WaterCoilDimensions.calculateHeader(WaterCooler.UsageDataWater.FluidVolFlowrate,
                WaterCooler.UsageDataWater.averageFluidDensity, WaterCooler.UsageDataWater.averageDynamicFluidViscosity);
            WaterCooler.WaterCoilDimensions.setInitialDimensions(WaterCooler.UsageDataWater.CircuitsNumber);
            WaterCooler.WaterCoilDimensions.calculateFinsAreas();

            faceArea = (0.001 * WaterCooler.WaterCoilDimensions.FinnedLength - WaterCooler.WaterCoilDimensions.FinThickeness *
                WaterCooler.WaterCoilDimensions.FinsNumberPerCoil) * (0.001 * WaterCooler.WaterCoilDimensions.FinnedHeight
                - WaterCooler.WaterCoilDimensions.TubesNumberPerHeight * WaterCooler.WaterCoilDimensions._tubesOuterDiameterAnd2Foil);
            maxAirVelocity = WaterCooler.UsageDataWater.AirMassFlowrate / faceArea;
            tmpAirDensity = 0.5 * (WaterCooler.InputData.AirParametersIn.Density + WaterCooler.InputData.AirParametersOut.Density);
            tmpAirViscosity = 0.5 * (WaterCooler.InputData.AirParametersIn.DynamicViscosity +
                                            WaterCooler.InputData.AirParametersOut.DynamicViscosity);
            tmpAirThermalConductivity = 0.5 * (WaterCooler.InputData.AirParametersIn.ThermalConductivity +
                                                 WaterCooler.InputData.AirParametersOut.ThermalConductivity);
            tmpAirSpecificHeat = 0.5 * (WaterCooler.InputData.AirParametersIn.SpecHeatCapacity +
                                               WaterCooler.InputData.AirParametersOut.SpecHeatCapacity);
            reynNumber = CommonCoilCalculation.GetReynoldsNumber(WaterCooler.WaterCoilDimensions._tubesOuterDiameterAnd2Foil, maxAirVelocity / tmpAirDensity, tmpAirDensity, tmpAirViscosity);
            // Cooler air-side film coefficient, computed with the same steps as the heater's but
            // with the cooler's geometry and air states.
            double externalHOcoef = CommonCoilCalculation.CalculateHOcoefficient(WaterCooler.UsageDataWater.RowsNumber, tmpAirViscosity,
                reynNumber, WaterCooler.CoilDimensions.FinPitch, WaterCooler.CoilDimensions._tubesOuterDiameterAnd2Foil,
                WaterCooler.CoilDimensions.FinThickeness, WaterCooler.CoilDimensions.FoilType);
            double finSurfCooler = WaterCooler.WaterCoilDimensions._oneRowFinSurfaceArea * WaterCooler.WaterCoilDimensions.FinsNumberPerCoil * WaterCooler.UsageDataWater.RowsNumber;
            double kakliykCooler = WaterCooler.WaterCoilDimensions._oneRowKakliukuArea * WaterCooler.UsageDataWater.RowsNumber;
            double totalCooler = WaterCooler.WaterCoilDimensions._oneRowExternalSurfaceArea * WaterCooler.UsageDataWater.RowsNumber;
            const double fAr = 15 / 1000.0; //в метрах
            double fRad = WaterCooler.WaterCoilDimensions._tubesOuterDiameterAnd2Foil / 2;
            double rFinRad = 0.5 * Math.Sqrt(fAr * fAr + 0.0006749604);
            var ksiCooler = Math.Sqrt(2 * externalHOcoef / (205 * WaterCooler.WaterCoilDimensions.FinThickeness));
            double corFinRad;
            if (WaterCooler.UsageDataWater.RowsNumber == 1)
            {
                corFinRad = 1.28 * fAr / fRad * Math.Sqrt(rFinRad / fAr - 0.2);
            }
            else
            {
                corFinRad = 1.27 * fAr / fRad * Math.Sqrt(rFinRad / fAr - 0.3);
            }

            var psiCooler = (corFinRad - 1) * (1 + 0.35 * Math.Log(corFinRad));

            double cooEff = Math.Tanh(ksiCooler * psiCooler * fRad) / (ksiCooler * psiCooler * fRad);
            double cooEffArRatio =
                (cooEff * finSurfCooler + kakliykCooler) / totalCooler;
            // b is the cooler's counterpart of a, built from its own fin efficiency and surfaces.
            var b = (1 - cooEffArRatio) / cooEffArRatio;

            // Fluid properties are taken at the mean of the two air inlet temperatures, using the
            // heater's fluid type, glycol ratio and water pressure.
            var tmpAirTemp = 0.5 *
                ((double)WaterHeater.InputData.AirParametersIn.Temperature + (double)WaterCooler.InputData.AirParametersIn.Temperature);
            double fluidDensityCooler = CommonCoilCalculation.GetFluidDensity(tmpAirTemp, WaterHeater.UsageDataWater.FluidType,
                WaterHeater.UsageDataWater.GlycolMassRatio,
                WaterHeater.UsageDataWater.WaterPressure);
            // This value is the fluid's heat capacity at that temperature; it serves as heat
            // capacity in the flow estimate, the capacity rate and the Prandtl number below.
            double guessFLowrate = CommonCoilCalculation.GetWaterHeatCapacity(tmpAirTemp, WaterHeater.UsageDataWater.FluidType,
                WaterHeater.UsageDataWater.GlycolMassRatio,
                WaterHeater.UsageDataWater.WaterPressure);
            // Flow that gives the fluid the same capacity rate as the air: air mass flow over heat
            // capacity and density, scaled by 1000, 1000 and 3600.
            double guessFlowrateM3H = WaterHeater.UsageData.AirMassFlowrate * 1000 / guessFLowrate / fluidDensityCooler * 1000 * 3600;

            // Flow at which the heater alone uses 95% of half the budget, searched between half
            // and twice the estimate with tolerance 0.1. The larger of this flow and the estimate
            // is kept. Every trial sets the heater's flow as a side effect.
            double tmpGuessFLowrate = NumMethods.RootFinding(x => HeaterWaterDpAtFlowrate(x) - 0.5 * systemPD * 0.95, 0.5 * guessFlowrateM3H, 2 * guessFlowrateM3H, 0.1, true);
            guessFlowrateM3H = Math.Max(guessFlowrateM3H, tmpGuessFLowrate);

            // The chosen flow is set on the heater only, and fluid data is refreshed so that
            // fluidMassFlowRate reflects it.
            WaterHeater.UsageDataWater.setVolFlowrate(guessFlowrateM3H);
            WaterHeater.UsageDataWater.setFluidData((double)WaterHeater.InputData.WaterParametersOut.Temperature,
                0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterHeater.InputData.AirParametersIn.Temperature,
                (double)WaterHeater.InputData.AirParametersIn.RelHumidity, WaterHeater.UsageDataWater.AtmPressure) +
                CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterHeater.InputData.AirParametersOut.Temperature,
                (double)WaterHeater.InputData.AirParametersOut.RelHumidity, WaterHeater.UsageDataWater.AtmPressure)) * WaterHeater.UsageDataWater.AirMassFlowrate);
            // Fluid capacity rate, computed as heat capacity times mass flow.
            double mDot = guessFLowrate * WaterHeater.UsageDataWater.fluidMassFlowRate;
            double tmpFluidViscosityCooler = CommonCoilCalculation.GetWaterDynamicViscosity(tmpAirTemp,
                WaterHeater.UsageDataWater.FluidType,
                WaterHeater.UsageDataWater.GlycolMassRatio,
                WaterHeater.UsageDataWater.WaterPressure);
            double tmpFluidThermalCondCooler = CommonCoilCalculation.GetWaterThermalConductivity(tmpAirTemp,
                WaterHeater.UsageDataWater.FluidType,
                WaterHeater.UsageDataWater.GlycolMassRatio,
                WaterHeater.UsageDataWater.WaterPressure);
            // Prandtl number from viscosity, heat capacity and thermal conductivity.
            double tmpFluidPrandtlCooler = tmpFluidViscosityCooler * guessFLowrate / tmpFluidThermalCondCooler;
            // totAir and totMax are the smaller and larger of the fluid and air capacity rates, so
            // their ratio lies in (0, 1] for positive rates.
            double totAir = Math.Min(mDot, 0.5 *
                (CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterHeater.InputData.AirParametersIn.Temperature,
                    (double)WaterHeater.InputData.AirParametersIn.RelHumidity, WaterHeater.UsageDataWater.AtmPressure) +
                 CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterHeater.InputData.AirParametersOut.Temperature,
                     (double)WaterHeater.InputData.AirParametersOut.RelHumidity, WaterHeater.UsageDataWater.AtmPressure)) *
                WaterHeater.UsageDataWater.AirMassFlowrate);
            double totMax = Math.Max(mDot, 0.5 *
                (CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterHeater.InputData.AirParametersIn.Temperature,
                    (double)WaterHeater.InputData.AirParametersIn.RelHumidity, WaterHeater.UsageDataWater.AtmPressure) +
                 CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterHeater.InputData.AirParametersOut.Temperature,
                     (double)WaterHeater.InputData.AirParametersOut.RelHumidity, WaterHeater.UsageDataWater.AtmPressure)) *
                WaterHeater.UsageDataWater.AirMassFlowrate);
            double ntuRatio = totAir / totMax;
            // Tube-side velocity from the flow divided by 3600000, the tube inner diameter and the
            // circuit count.
            double velocity = CommonCoilCalculation.getFluidVelocity(
                WaterHeater.UsageDataWater.FluidVolFlowrate / 3600000, WaterHeater.WaterCoilDimensions._tubesInnerDiameter,
                WaterHeater.UsageDataWater.CircuitsNumber);
            double innerHOcoef = CommonCoilCalculation.getInsideHeatTransfCoef(
                CommonCoilCalculation.GetNusseltNumber(
                    CommonCoilCalculation.GetReynoldsNumber(WaterHeater.WaterCoilDimensions._tubesInnerDiameter, velocity,
                        fluidDensityCooler, tmpFluidViscosityCooler), tmpFluidPrandtlCooler,
                    WaterHeater.WaterCoilDimensions._tubesInnerDiameter, WaterHeater.WaterCoilDimensions.FinnedLength),
                tmpFluidThermalCondCooler, WaterHeater.WaterCoilDimensions._tubesInnerDiameter);
            // Overall U referred to the outer surface, made of three resistances in series: the
            // inner film scaled by the inner-to-outer area ratio, the outer film, and the outer
            // film times a.
            var uoa = 1 / (1 / innerHOcoef / WaterHeater.WaterCoilDimensions._intExtAreaRatio + 1 / h0 + 1 / h0 * a);
            // UA divided by the smaller capacity rate, i.e. the NTU.
            double condUATot = totalAir * uoa / totAir;

            //NTU calculation
            double ntu = 0;
            // ntu holds counterflow effectiveness computed from NTU and the capacity ratio. At a
            // ratio of exactly 1 this reduces to NTU/(1+NTU), so NTU 3 gives 0.75; a ratio merely
            // near 1 takes the general form.
            if (ntuRatio == 1) ntu = condUATot / (1 + condUATot);
            else
            {
                ntu = (1 - Math.Exp(-condUATot * (1 - ntuRatio))) / (1 - ntuRatio * Math.Exp(-condUATot * (1 - ntuRatio)));
            }

            // Inlet enthalpies of both air streams, used to split the inlet difference into
            // sensible and total parts.
            double enthalpyHeaterIn = CommonCoilCalculation.GetEnthalpyFromRelHum((double)WaterHeater.InputData.AirParametersIn.Temperature,
                (double)WaterHeater.InputData.AirParametersIn.RelHumidity, WaterHeater.UsageData.AtmPressure);
            double enthalpyCoolerIn = CommonCoilCalculation.GetEnthalpyFromRelHum((double)WaterCooler.InputData.AirParametersIn.Temperature,
                (double)WaterCooler.InputData.AirParametersIn.RelHumidity, WaterCooler.UsageData.AtmPressure);
            // Sensible share of the enthalpy difference between the two air inlets, using 1005 per
            // degree and capped at 1.
            double sensibleRatio = Math.Min(((double)WaterCooler.InputData.AirParametersIn.Temperature -
                (double)WaterHeater.InputData.AirParametersIn.Temperature) * 1005 / (enthalpyCoolerIn - enthalpyHeaterIn), 1);

            // The cooler's U reuses innerHOcoef, which comes from the heater's flow and tube
            // diameter, paired with the cooler's area ratio and b.
            var uoaCooler = 1 / (1 / innerHOcoef / WaterCooler.WaterCoilDimensions._intExtAreaRatio + 1 / externalHOcoef + 1 / externalHOcoef * b);
            double condUATotCooler = totalCooler * uoaCooler / totAir;

            //NTU calculation
            double ntuCooler = 0;
            if (ntuRatio == 1) ntuCooler = condUATotCooler / (1 + condUATotCooler);
            else
            {
                ntuCooler = (1 - Math.Exp(-condUATotCooler * (1 - ntuRatio))) / (1 - ntuRatio * Math.Exp(-condUATotCooler * (1 - ntuRatio)));
            }

            // Combines the two effectiveness values with the capacity ratio, then scales the
            // result by a quadratic in sensibleRatio: 0.9988 at a ratio of 1 and about 1.297 at
            // 0.5.
            double systemEffectiveness = 1 / (1 / ntu + 1 / ntuCooler - ntuRatio) *
                (1.3347 * sensibleRatio * sensibleRatio - 2.5988 * sensibleRatio + 2.2629);

            double heaterAirIn = (double)WaterHeater.InputData.AirParametersIn.Temperature;
            // The heaterAirIn terms inside the bracket cancel, leaving the air inlet span times
            // system effectiveness over the heater effectiveness, plus the heater air inlet.
            // Inlets of -10 and 22 with values 0.5 and 0.8 give 32·0.5/0.8 − 10 = 10.
            return (((double)WaterCooler.InputData.AirParametersIn.Temperature - heaterAirIn) * systemEffectiveness + heaterAirIn - heaterAirIn) / ntu + heaterAirIn;
        }

        /// <summary>
        /// Runs the heater's fixed calculation first because its water outlet becomes the cooler's
        /// water inlet. The heater's water inlet becomes the cooler's water outlet, closing the
        /// loop. Afterwards it derives Efficiency and Effectiveness from the resulting air
        /// temperatures.
        /// </summary>
        private void CalculateHeaterCooler()
        {
            WaterHeater.UsageData.setCapacity(0);
            WaterCooler.UsageData.setCapacity(0);

            // WaterHeater
            WaterHeater.CalculateFixed();

            // WaterCooler
            WaterCooler.InputData.WaterParametersIn.setTemperature((double)WaterHeater.InputData.WaterParametersOut.Temperature);
            WaterCooler.UsageDataWater.SetRatios((double)WaterHeater.InputData.WaterParametersOut.Temperature);

            WaterCooler.InputData.WaterParametersOut.setTemperature((double)WaterHeater.InputData.WaterParametersIn.Temperature);

            WaterCooler.CalculateFixed();

            // Heater air rise over the air inlet span, as a percentage. With the heater air going
            // from -10 to 8 and the cooler air entering at 22, this gives 100·18/32 = 56.25.
            Efficiency = 100 * ((double)WaterHeater.InputData.AirParametersOut.Temperature -
                (double)WaterHeater.InputData.AirParametersIn.Temperature)
                / ((double)WaterCooler.InputData.AirParametersIn.Temperature - (double)WaterHeater.InputData.AirParametersIn.Temperature);
            // With heater air mass flow 2 and cooler 1.5, Effectiveness is Efficiency times 2/1.5,
            // about 1.33 times larger.
            Effectiveness = Efficiency * WaterHeater.UsageDataWater.AirMassFlowrate /
                Math.Min(WaterHeater.UsageDataWater.AirMassFlowrate, WaterCooler.UsageDataWater.AirMassFlowrate);
        }
        #endregion

        #region Методы
        /// <summary>
        /// Sets the heater's flow and returns its water pressure drop for the current rows and
        /// circuits. It serves as the function inside root finds, so the heater keeps the last flow
        /// tried, which may not be the root.
        /// </summary>
        private double HeaterWaterDpAtFlowrate(double volFlowRate)
        {
            WaterHeater.UsageDataWater.setVolFlowrate(volFlowRate);
            return WaterHeater.calculateWaterDp(
                    WaterHeater.UsageDataWater.RowsNumber, WaterHeater.UsageDataWater.CircuitsNumber);
        }

        /// <summary>
        /// For a trial heater inlet water temperature, this sizes the loop flow, computes the
        /// heater's outlet water temperature, and then computes the cooler's required conductance
        /// as a wet part plus a sensible part. It returns how far the cooler's outer surface sum
        /// exceeds that conductance, in percent. CalculateRowsCircuits root-finds on this value.
        /// Every call rewrites both coils' states, flows and dimensions, and _tw2 ends at the
        /// computed heater outlet temperature.
        /// </summary>
        private double surfaceReserveAtWaterTemp(double waterTempGuess, int mode)
        {

            // Provisional cooler inlet 10 below the guess, used until the heater outlet has been
            // computed.
            _tw2 = waterTempGuess - 10;
            // A zero flow is replaced by 1000 on both coils before header sizing and the property
            // lookups read it.
            if (WaterHeater.UsageDataWater.FluidVolFlowrate == 0)
            {
                WaterHeater.UsageDataWater.setVolFlowrate(1000);
                WaterCooler.UsageDataWater.setVolFlowrate(1000);
            }


            // Водонагреватель
            WaterHeater.InputData.WaterParametersIn.setTemperature(waterTempGuess);
            WaterHeater.UsageDataWater.setTwaterIn(waterTempGuess);
            WaterHeater.UsageDataWater.SetRatios(waterTempGuess);

            WaterHeater.InputData.WaterParametersIn.setMainParameters(WaterHeater.UsageDataWater.FluidType,
                WaterHeater.UsageDataWater.GlycolMassRatio,
                WaterHeater.UsageDataWater.AirVolFlowrate,
                WaterHeater.UsageDataWater.WaterPressure);

            // The heater outlet holds the provisional _tw2 until the energy balance below replaces
            // it.
            WaterHeater.InputData.WaterParametersOut.setTemperature(_tw2);
            WaterHeater.InputData.WaterParametersOut.setMainParameters(WaterHeater.UsageDataWater.FluidType,
                WaterHeater.UsageDataWater.GlycolMassRatio,
                WaterHeater.UsageDataWater.AirVolFlowrate,
                WaterHeater.UsageDataWater.WaterPressure);
            // As in firstguess, heater outlet air sits at the mean of the two air inlets with its
            // humidity ratio unchanged.
            WaterHeater.InputData.AirParametersOut.setTemperature(0.5 *
                ((double)WaterCooler.InputData.AirParametersIn.Temperature + (double)WaterHeater.InputData.AirParametersIn.Temperature));
            WaterHeater.InputData.AirParametersOut.setHumRatio(WaterHeater.InputData.AirParametersIn.HumRatio);
            WaterHeater.InputData.AirParametersOut.setRelHumidity(CommonCoilCalculation.GetRelHumFromHumRatio(
                (double)WaterHeater.InputData.AirParametersOut.Temperature,
                WaterHeater.InputData.AirParametersOut.HumRatio,
                WaterHeater.UsageDataWater.AtmPressure));

            WaterHeater.InputData.AirParametersOut.setMainParameters(WaterHeater.UsageDataWater.AtmPressure);
            WaterHeater.UsageDataWater.setFluidData((double)WaterHeater.InputData.WaterParametersOut.Temperature,
                0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterHeater.InputData.AirParametersIn.Temperature,
                (double)WaterHeater.InputData.AirParametersIn.RelHumidity, WaterHeater.UsageDataWater.AtmPressure) +
                CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterHeater.InputData.AirParametersOut.Temperature,
                (double)WaterHeater.InputData.AirParametersOut.RelHumidity, WaterHeater.UsageDataWater.AtmPressure)) *
                WaterHeater.UsageDataWater.AirMassFlowrate);
            WaterHeater.WaterCoilDimensions.calculateHeader(WaterHeater.UsageDataWater.FluidVolFlowrate, WaterHeater.UsageDataWater.averageFluidDensity, WaterHeater.UsageDataWater.averageDynamicFluidViscosity);
            WaterHeater.WaterCoilDimensions.setInitialDimensions(WaterHeater.UsageDataWater.CircuitsNumber);
            WaterHeater.WaterCoilDimensions.calculateFinsAreas();

            double faceArea = (0.001 * WaterHeater.WaterCoilDimensions.FinnedLength - WaterHeater.WaterCoilDimensions.FinThickeness *
                WaterHeater.WaterCoilDimensions.FinsNumberPerCoil) * (0.001 * WaterHeater.WaterCoilDimensions.FinnedHeight
                - WaterHeater.WaterCoilDimensions.TubesNumberPerHeight * WaterHeater.WaterCoilDimensions._tubesOuterDiameterAnd2Foil);
            double maxAirVelocity = WaterHeater.UsageDataWater.AirMassFlowrate / faceArea;
            double tmpAirDensity = 0.5 * (WaterHeater.InputData.AirParametersIn.Density + WaterHeater.InputData.AirParametersOut.Density);
            double tmpAirViscosity = 0.5 * (WaterHeater.InputData.AirParametersIn.DynamicViscosity +
                                            WaterHeater.InputData.AirParametersOut.DynamicViscosity);
            double tmpAirThermalConductivity = 0.5 * (WaterHeater.InputData.AirParametersIn.ThermalConductivity +
                                                 WaterHeater.InputData.AirParametersOut.ThermalConductivity);
            double tmpAirSpecificHeat = 0.5 * (WaterHeater.InputData.AirParametersIn.SpecHeatCapacity +
                                               WaterHeater.InputData.AirParametersOut.SpecHeatCapacity);
            double reynNumber = CommonCoilCalculation.GetReynoldsNumber(WaterHeater.WaterCoilDimensions._tubesOuterDiameterAnd2Foil, maxAirVelocity / tmpAirDensity, tmpAirDensity, tmpAirViscosity);
            double h0 = CommonCoilCalculation.CalculateHOcoefficient(WaterHeater.UsageDataWater.RowsNumber, tmpAirViscosity,
                reynNumber, WaterHeater.CoilDimensions.FinPitch, WaterHeater.CoilDimensions._tubesOuterDiameterAnd2Foil,
                WaterHeater.CoilDimensions.FinThickeness, WaterHeater.CoilDimensions.FoilType);

            var s1 = 15 / 1000.0; //в метрах
            double finRadius = WaterHeater.WaterCoilDimensions._tubesOuterDiameterAnd2Foil / 2;
            double realFinRadius = 0.5 * Math.Sqrt(s1 * s1 + 0.0006749604);
            var ksi = Math.Sqrt(2 * h0 / (205 * WaterHeater.WaterCoilDimensions.FinThickeness));
            double correctedFinRadius;
            if (WaterHeater.UsageDataWater.RowsNumber == 1)
            {
                correctedFinRadius = 1.28 * s1 / finRadius * Math.Sqrt(realFinRadius / s1 - 0.2);
            }
            else
            {
                correctedFinRadius = 1.27 * s1 / finRadius * Math.Sqrt(realFinRadius / s1 - 0.3);
            }

            var psi = (correctedFinRadius - 1) * (1 + 0.35 * Math.Log(correctedFinRadius));

            var efficiency = Math.Tanh(ksi * psi * finRadius) / (ksi * psi * finRadius);
            var finSurfAir = WaterHeater.WaterCoilDimensions._oneRowFinSurfaceArea * WaterHeater.WaterCoilDimensions.FinsNumberPerCoil * WaterHeater.UsageDataWater.RowsNumber;
            var kakliykAir = WaterHeater.WaterCoilDimensions._oneRowKakliukuArea * WaterHeater.UsageDataWater.RowsNumber;
            var totalAir = WaterHeater.WaterCoilDimensions._oneRowExternalSurfaceArea * WaterHeater.UsageDataWater.RowsNumber;

            double effectiveAreaRatio = (efficiency * finSurfAir + kakliykAir) / totalAir;
            double a = (1 - effectiveAreaRatio) / effectiveAreaRatio;

            WaterCooler.InputData.WaterParametersIn.setTemperature(_tw2);
            WaterCooler.UsageDataWater.setTwaterIn(_tw2);
            WaterCooler.UsageDataWater.SetRatios(_tw2);

            WaterCooler.InputData.WaterParametersIn.setMainParameters(WaterCooler.UsageDataWater.FluidType,
                WaterCooler.UsageDataWater.GlycolMassRatio,
                WaterCooler.UsageDataWater.AirVolFlowrate,
                WaterCooler.UsageDataWater.WaterPressure);

            // Cooler outlet water equals the heater inlet guess, because the loop returns the
            // fluid at that temperature.
            WaterCooler.InputData.WaterParametersOut.setTemperature(waterTempGuess);
            WaterCooler.InputData.WaterParametersOut.setMainParameters(WaterCooler.UsageDataWater.FluidType,
                WaterCooler.UsageDataWater.GlycolMassRatio,
                WaterCooler.UsageDataWater.AirVolFlowrate,
                WaterCooler.UsageDataWater.WaterPressure);
            WaterCooler.InputData.AirParametersOut.setTemperature(0.5 *
                ((double)WaterCooler.InputData.AirParametersIn.Temperature + (double)WaterHeater.InputData.AirParametersIn.Temperature));
            WaterCooler.InputData.AirParametersOut.setRelHumidity(0.5 *
                (100 + (double)WaterCooler.InputData.AirParametersIn.RelHumidity));

            WaterCooler.InputData.AirParametersOut.setMainParameters(WaterCooler.UsageDataWater.AtmPressure);
            WaterCooler.UsageDataWater.setFluidData(
                (double)WaterCooler.InputData.WaterParametersOut.Temperature,
                0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterCooler.InputData.AirParametersIn.Temperature,
                (double)WaterCooler.InputData.AirParametersIn.RelHumidity, WaterCooler.UsageDataWater.AtmPressure) +
                CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterCooler.InputData.AirParametersOut.Temperature,
                (double)WaterCooler.InputData.AirParametersOut.RelHumidity, WaterCooler.UsageDataWater.AtmPressure)) *
                WaterCooler.UsageDataWater.AirMassFlowrate);
            WaterCooler.WaterCoilDimensions.calculateHeader(WaterCooler.UsageDataWater.FluidVolFlowrate, WaterCooler.UsageDataWater.averageFluidDensity, WaterCooler.UsageDataWater.averageDynamicFluidViscosity);
            WaterCooler.WaterCoilDimensions.setInitialDimensions(WaterCooler.UsageDataWater.CircuitsNumber);
            WaterCooler.WaterCoilDimensions.calculateFinsAreas();

            faceArea = (0.001 * WaterCooler.WaterCoilDimensions.FinnedLength - WaterCooler.WaterCoilDimensions.FinThickeness *
                WaterCooler.WaterCoilDimensions.FinsNumberPerCoil) * (0.001 * WaterCooler.WaterCoilDimensions.FinnedHeight
                - WaterCooler.WaterCoilDimensions.TubesNumberPerHeight * WaterCooler.WaterCoilDimensions._tubesOuterDiameterAnd2Foil);
            maxAirVelocity = WaterCooler.UsageDataWater.AirMassFlowrate / faceArea;
            tmpAirDensity = 0.5 * (WaterCooler.InputData.AirParametersIn.Density + WaterCooler.InputData.AirParametersOut.Density);
            tmpAirViscosity = 0.5 * (WaterCooler.InputData.AirParametersIn.DynamicViscosity +
                                            WaterCooler.InputData.AirParametersOut.DynamicViscosity);
            tmpAirThermalConductivity = 0.5 * (WaterCooler.InputData.AirParametersIn.ThermalConductivity +
                                                 WaterCooler.InputData.AirParametersOut.ThermalConductivity);
            tmpAirSpecificHeat = 0.5 * (WaterCooler.InputData.AirParametersIn.SpecHeatCapacity +
                                               WaterCooler.InputData.AirParametersOut.SpecHeatCapacity);
            reynNumber = CommonCoilCalculation.GetReynoldsNumber(WaterCooler.WaterCoilDimensions._tubesOuterDiameterAnd2Foil, maxAirVelocity / tmpAirDensity, tmpAirDensity, tmpAirViscosity);
            double externalHOcoef = CommonCoilCalculation.CalculateHOcoefficient(WaterCooler.UsageDataWater.RowsNumber, tmpAirViscosity,
                reynNumber, WaterCooler.CoilDimensions.FinPitch, WaterCooler.CoilDimensions._tubesOuterDiameterAnd2Foil,
                WaterCooler.CoilDimensions.FinThickeness, WaterCooler.CoilDimensions.FoilType);
            double finSurfCooler = WaterCooler.WaterCoilDimensions._oneRowFinSurfaceArea * WaterCooler.WaterCoilDimensions.FinsNumberPerCoil * WaterCooler.UsageDataWater.RowsNumber;
            double kakliykCooler = WaterCooler.WaterCoilDimensions._oneRowKakliukuArea * WaterCooler.UsageDataWater.RowsNumber;
            double totalCooler = WaterCooler.WaterCoilDimensions._oneRowExternalSurfaceArea * WaterCooler.UsageDataWater.RowsNumber;
            const double fAr = 15 / 1000.0; //в метрах
            double fRad = WaterCooler.WaterCoilDimensions._tubesOuterDiameterAnd2Foil / 2;
            double rFinRad = 0.5 * Math.Sqrt(fAr * fAr + 0.0006749604);
            // invAreaRatio is reused for the water and tube-wall resistances in the wet-coil part
            // below.
            var invAreaRatio = 1 / WaterCooler.WaterCoilDimensions._intExtAreaRatio;
            var ksiCooler = Math.Sqrt(2 * externalHOcoef / (205 * WaterCooler.WaterCoilDimensions.FinThickeness));
            double corFinRad;
            if (WaterCooler.UsageDataWater.RowsNumber == 1)
            {
                corFinRad = 1.28 * fAr / fRad * Math.Sqrt(rFinRad / fAr - 0.2);
            }
            else
            {
                corFinRad = 1.27 * fAr / fRad * Math.Sqrt(rFinRad / fAr - 0.3);
            }

            var psiCooler = (corFinRad - 1) * (1 + 0.35 * Math.Log(corFinRad));

            double cooEff = Math.Tanh(ksiCooler * psiCooler * fRad) / (ksiCooler * psiCooler * fRad);
            double cooEffArRatio =
                (cooEff * finSurfCooler + kakliykCooler) / totalCooler;
            var b = (1 - cooEffArRatio) / cooEffArRatio;

            // Flow estimate using the same air-matching factors as firstguess, with the mean of
            // the heater's inlet and outlet water heat capacities and the averaged fluid density.
            double guessFluidFLowrate = WaterHeater.UsageData.AirMassFlowrate * 1000 /
                (0.5 * (WaterHeater.InputData.WaterParametersIn.HeatCapacity + WaterHeater.InputData.WaterParametersOut.HeatCapacity)) /
                WaterHeater.UsageDataWater.averageFluidDensity * 1000 * 3600;
            // Flow at which the heater's drop equals half the budget, searched between half and
            // twice the estimate. Every trial sets the heater's flow.
            double minFlowratem3H = NumMethods.RootFinding(x => HeaterWaterDpAtFlowrate(x) - 0.5 * systemPD, 0.5 * guessFluidFLowrate, 2 * guessFluidFLowrate, 0.1, true);

            // Flows for per-circuit velocities of 2 and 0.5: circuit cross-section times circuit
            // count times 3600000, the same factor the velocity calls divide by.
            double maxTubeFlow = 2 * Math.PI / 4 * Math.Pow(WaterHeater.WaterCoilDimensions._tubesInnerDiameter, 2) * WaterHeater.UsageDataWater.CircuitsNumber * 3600000;
            double minTubeFlow = 0.5 * Math.PI / 4 * Math.Pow(WaterHeater.WaterCoilDimensions._tubesInnerDiameter, 2) * WaterHeater.UsageDataWater.CircuitsNumber * 3600000;
            // Modes 2 and 3 clamp the pressure-drop flow into the velocity range, and mode 4 takes
            // the top of that range. Any other mode, including the 0 used by the mode 2 search,
            // keeps the estimate.
            if (mode == 2) //2 - half tubes per circuit
            {
                guessFluidFLowrate = minFlowratem3H;
                if (guessFluidFLowrate > maxTubeFlow) guessFluidFLowrate = maxTubeFlow;
                if (guessFluidFLowrate < minTubeFlow) guessFluidFLowrate = minTubeFlow;
            }
            else if (mode == 3) //3 - same tubes per circuit in all coils
            {
                guessFluidFLowrate = minFlowratem3H;
                if (guessFluidFLowrate > maxTubeFlow) guessFluidFLowrate = maxTubeFlow;
                if (guessFluidFLowrate < minTubeFlow) guessFluidFLowrate = minTubeFlow;
            }
            else if (mode == 4) //4 - fixed
            {
                guessFluidFLowrate = maxTubeFlow;
                if (guessFluidFLowrate < minTubeFlow) guessFluidFLowrate = minTubeFlow;
            }

            double fluidFlowrate = guessFluidFLowrate;
            // Sums of finned and overall lengths before the new flow is applied, because header
            // sizing with that flow can change them.
            var oldFinnedLength = WaterHeater.WaterCoilDimensions.FinnedLength + WaterCooler.WaterCoilDimensions.FinnedLength;
            var oldOverallLength = WaterHeater.WaterCoilDimensions.OverallLength + WaterCooler.WaterCoilDimensions.OverallLength;

            WaterHeater.UsageDataWater.setVolFlowrate(fluidFlowrate);
            WaterHeater.UsageDataWater.setFluidData((double)WaterHeater.InputData.WaterParametersOut.Temperature, 0.5 * (
                CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterHeater.InputData.AirParametersIn.Temperature,
                (double)WaterHeater.InputData.AirParametersIn.RelHumidity, WaterHeater.UsageDataWater.AtmPressure) +
                CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterHeater.InputData.AirParametersOut.Temperature,
                (double)WaterHeater.InputData.AirParametersOut.RelHumidity, WaterHeater.UsageDataWater.AtmPressure)) *
                WaterHeater.UsageDataWater.AirMassFlowrate);
            WaterHeater.WaterCoilDimensions.calculateHeader(WaterHeater.UsageDataWater.FluidVolFlowrate, WaterHeater.UsageDataWater.averageFluidDensity, WaterHeater.UsageDataWater.averageDynamicFluidViscosity);
            WaterHeater.WaterCoilDimensions.setInitialDimensions(WaterHeater.UsageDataWater.CircuitsNumber);
            WaterHeater.WaterCoilDimensions.calculateFinsAreas();

            WaterCooler.UsageDataWater.setVolFlowrate(fluidFlowrate);
            WaterCooler.UsageDataWater.setFluidData((double)WaterCooler.InputData.WaterParametersOut.Temperature, 0.5 * (
                CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterCooler.InputData.AirParametersIn.Temperature,
                (double)WaterCooler.InputData.AirParametersIn.RelHumidity, WaterCooler.UsageDataWater.AtmPressure) +
                CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterCooler.InputData.AirParametersOut.Temperature,
                (double)WaterCooler.InputData.AirParametersOut.RelHumidity, WaterCooler.UsageDataWater.AtmPressure)) *
                WaterCooler.UsageDataWater.AirMassFlowrate);
            WaterCooler.WaterCoilDimensions.calculateHeader(WaterCooler.UsageDataWater.FluidVolFlowrate, WaterCooler.UsageDataWater.averageFluidDensity, WaterCooler.UsageDataWater.averageDynamicFluidViscosity);
            WaterCooler.WaterCoilDimensions.setInitialDimensions(WaterCooler.UsageDataWater.CircuitsNumber);
            WaterCooler.WaterCoilDimensions.calculateFinsAreas();

            // If either sum moved, the surfaces computed above no longer match the coils. The
            // whole evaluation then restarts at the same guess with the new dimensions, and it
            // recurses until a pass leaves both sums unchanged.
            if (oldFinnedLength != WaterHeater.WaterCoilDimensions.FinnedLength + WaterCooler.WaterCoilDimensions.FinnedLength
                || oldOverallLength != WaterHeater.WaterCoilDimensions.OverallLength + WaterCooler.WaterCoilDimensions.OverallLength)
            {
                return surfaceReserveAtWaterTemp(waterTempGuess, mode);
            }

            double velo = CommonCoilCalculation.getFluidVelocity(
                WaterHeater.UsageDataWater.FluidVolFlowrate / 3600000, WaterHeater.WaterCoilDimensions._tubesInnerDiameter,
                WaterHeater.UsageDataWater.CircuitsNumber);
            // Heater inner film coefficient from the coil's own averaged fluid density, viscosity,
            // Prandtl number and conductivity at the new flow.
            double coolin = CommonCoilCalculation.getInsideHeatTransfCoef(
                CommonCoilCalculation.GetNusseltNumber(
                    CommonCoilCalculation.GetReynoldsNumber(WaterHeater.WaterCoilDimensions._tubesInnerDiameter, velo,
                        WaterHeater.UsageDataWater.averageFluidDensity, WaterHeater.UsageDataWater.averageDynamicFluidViscosity), WaterHeater.UsageDataWater.prandtlNumber,
                    WaterHeater.WaterCoilDimensions._tubesInnerDiameter, WaterHeater.WaterCoilDimensions.FinnedLength),
                WaterHeater.UsageDataWater.averageThermalConductivity, WaterHeater.WaterCoilDimensions._tubesInnerDiameter);
            // Heater U, using the same three series resistances as in firstguess.
            double condUA = 1 / (1 / coolin / WaterHeater.WaterCoilDimensions._intExtAreaRatio + 1 / h0 + 1 / h0 * a);
            // Dividing by the heater's minimum capacity rate gives its NTU.
            double condUATot2 = totalAir * condUA / WaterHeater.UsageDataWater.minThermalConductance;
            double ntu2 = 0;

            //NTU calculation
            if (WaterHeater.UsageDataWater.thermalConductanceRatio == 1) ntu2 = condUATot2 / (1 + condUATot2);
            else
            {
                // Counterflow effectiveness in the same form as firstguess, using the coil's own
                // capacity ratio; a ratio of exactly 1 takes the short form above.
                ntu2 = (1 - Math.Exp(-condUATot2 * (1 - WaterHeater.UsageDataWater.thermalConductanceRatio))) / (1 - WaterHeater.UsageDataWater.thermalConductanceRatio * Math.Exp(-condUATot2 * (1 - WaterHeater.UsageDataWater.thermalConductanceRatio)));
            }

            double airCapacityRate = 0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterHeater.InputData.AirParametersIn.Temperature,
                    (double)WaterHeater.InputData.AirParametersIn.RelHumidity, WaterHeater.UsageDataWater.AtmPressure) +
                CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterHeater.InputData.AirParametersOut.Temperature,
                    (double)WaterHeater.InputData.AirParametersOut.RelHumidity, WaterHeater.UsageDataWater.AtmPressure)) *
                WaterHeater.UsageDataWater.AirMassFlowrate;
            // Air temperature rise equals effectiveness times Cmin times the inlet water-to-air
            // difference, over the air capacity rate. With effectiveness 0.6, Cmin equal to the
            // air rate, and inlets of 40 and 0, the rise is 24, so approach is 24.
            double tdelt = ntu2 * WaterHeater.UsageDataWater.minThermalConductance *
                ((double)WaterHeater.InputData.WaterParametersIn.Temperature - (double)WaterHeater.InputData.AirParametersIn.Temperature) / airCapacityRate;
            double approach = tdelt + (double)WaterHeater.InputData.AirParametersIn.Temperature;
            // Sensible load for heating the heater's inlet air up to the approach temperature.
            double runAroundSAC = CommonCoilCalculation.SensibleAirCapacity(WaterHeater.UsageDataWater.AirMassFlowrate,
                (double)WaterHeater.InputData.AirParametersIn.Temperature, approach, WaterHeater.InputData.AirParametersIn.HumRatio,
                WaterHeater.InputData.AirParametersOut.HumRatio, WaterHeater.UsageDataWater.AtmPressure);
            // Heater outlet water temperature from an energy balance: the load divided by flow
            // times density times heat capacity, with the flow scaled by 1/3600000.
            double waterTemp = waterTempGuess - runAroundSAC / (fluidFlowrate * WaterHeater.UsageDataWater.averageFluidDensity *
                WaterHeater.UsageDataWater.averageFluidSpecHeatCapacity / 3600000);

            // Keeps the outlet 0.001 above the fluid's freezing point.
            waterTemp = Math.Max(waterTemp, CommonCoilCalculation.GetFluidFreezingTemperature(WaterHeater.UsageDataWater.FluidType,
                WaterHeater.UsageDataWater.GlycolMassRatio) + 0.001);

            // The heater outlet becomes the cooler inlet, and the cooler outlet stays at the
            // guess.
            WaterHeater.InputData.WaterParametersOut.setTemperature(waterTemp);
            WaterCooler.InputData.WaterParametersIn.setTemperature(waterTemp);
            WaterCooler.UsageDataWater.setTwaterIn(waterTemp);
            WaterCooler.UsageDataWater.SetRatios(waterTemp);
            WaterCooler.InputData.WaterParametersIn.setMainParameters(WaterCooler.UsageDataWater.FluidType,
                WaterCooler.UsageDataWater.GlycolMassRatio,
                WaterCooler.UsageDataWater.AirVolFlowrate,
                WaterCooler.UsageDataWater.WaterPressure);

            WaterCooler.InputData.WaterParametersOut.setTemperature(waterTempGuess);
            WaterCooler.InputData.WaterParametersOut.setMainParameters(WaterCooler.UsageDataWater.FluidType,
                WaterCooler.UsageDataWater.GlycolMassRatio,
                WaterCooler.UsageDataWater.AirVolFlowrate,
                WaterCooler.UsageDataWater.WaterPressure);
            // Cooler fluid data is refreshed for the new temperatures so that its averaged
            // properties and capacity rates match them.
            WaterCooler.UsageDataWater.setFluidData((double)WaterCooler.InputData.WaterParametersOut.Temperature, 0.5 * (CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterCooler.InputData.AirParametersIn.Temperature,
                    (double)WaterCooler.InputData.AirParametersIn.RelHumidity, WaterCooler.UsageDataWater.AtmPressure) +
                CommonCoilCalculation.GetSpecAirHeatCapacity((double)WaterCooler.InputData.AirParametersOut.Temperature,
                    (double)WaterCooler.InputData.AirParametersOut.RelHumidity, WaterCooler.UsageDataWater.AtmPressure)) *
                WaterCooler.UsageDataWater.AirMassFlowrate);
            var velocityCooler = CommonCoilCalculation.getFluidVelocity(
                WaterCooler.UsageDataWater.FluidVolFlowrate / 3600000, WaterCooler.WaterCoilDimensions._tubesInnerDiameter,
                WaterCooler.UsageDataWater.CircuitsNumber);
            var innerHOCoilCooler = CommonCoilCalculation.getInsideHeatTransfCoef(
                CommonCoilCalculation.GetNusseltNumber(
                    CommonCoilCalculation.GetReynoldsNumber(WaterCooler.WaterCoilDimensions._tubesInnerDiameter, velocityCooler,
                        WaterCooler.UsageDataWater.averageFluidDensity, WaterCooler.UsageDataWater.averageDynamicFluidViscosity), WaterCooler.UsageDataWater.prandtlNumber,
                    WaterCooler.WaterCoilDimensions._tubesInnerDiameter, WaterCooler.WaterCoilDimensions.FinnedLength),
                WaterCooler.UsageDataWater.averageThermalConductivity, WaterCooler.WaterCoilDimensions._tubesInnerDiameter);
            var fluidMassFlowRateCooler = WaterCooler.UsageDataWater.fluidMassFlowRate;
            // Water-side capacity from the cooler's mass flow and its water temperature change.
            // Dividing it by the air mass flow gives the air enthalpy drop it implies, hence
            // airOutletEnthalpy.
            var totalWaterCapacity = CommonCoilCalculation.TotalWaterCapacity(fluidMassFlowRateCooler,
                (double)WaterCooler.InputData.WaterParametersIn.Temperature,
                (double)WaterCooler.InputData.WaterParametersOut.Temperature, WaterCooler.UsageDataWater.FluidType,
                WaterCooler.UsageDataWater.GlycolMassRatio, WaterCooler.UsageDataWater.AtmPressure);
            var airOutletEnthalpy = WaterCooler.InputData.AirParametersIn.Enthalpy - totalWaterCapacity / (WaterCooler.UsageDataWater.AirMassFlowrate);

            // Water, air-side, tube-wall and contact resistances are combined below to place the
            // wet-coil operating line.
            var waterResistance = 1 / innerHOCoilCooler * invAreaRatio;
            var airSideResistance = 1 / externalHOcoef;
            double airsideSlope;
            // The air-side slope is the air-side resistance times 0.1957·Re^0.2126 for geometry
            // G0, or times 0.287·Re^0.1393 for any other geometry.
            if (WaterCooler.WaterCoilDimensions.GeometryType == GeometryType.G0)
            {
                airsideSlope = airSideResistance * 0.1957 * Math.Pow(reynNumber, 0.2126);
            }
            else
            {
                airsideSlope = airSideResistance * 0.287 * Math.Pow(reynNumber, 0.1393);
            }
            // Tube-wall resistance from the ratio of outer to inner diameter, scaled by the inner
            // diameter and the inverse area ratio.
            double tubeResistance = WaterCooler.WaterCoilDimensions._tubesInnerDiameter * invAreaRatio / 2
                / 360 * Math.Log(WaterCooler.WaterCoilDimensions._tubesOuterDiameter / WaterCooler.WaterCoilDimensions._tubesInnerDiameter);
            var contactResistance = airSideResistance * b;
            var latentResistance = tubeResistance + contactResistance;
            // latentSensible is the wet-path resistance over air heat capacity times slope.
            // lat_sensible is the water temperature change per unit drop in air enthalpy.
            var latentSensible = (latentResistance + waterResistance) / (tmpAirSpecificHeat * airsideSlope);
            var lat_sensible = ((double)WaterCooler.InputData.WaterParametersOut.Temperature - (double)WaterCooler.InputData.WaterParametersIn.Temperature) /
                (WaterCooler.InputData.AirParametersIn.Enthalpy - airOutletEnthalpy);
            // First estimate of outlet air enthalpy, where the dew-point line meets the water
            // line; the Min keeps it no higher than the inlet enthalpy.
            var outletEnth = Math.Min((WaterCooler.InputData.AirParametersIn.DewPointTemperature - (double)WaterCooler.InputData.WaterParametersOut.Temperature +
                                       WaterCooler.InputData.AirParametersIn.Enthalpy * lat_sensible + latentSensible * WaterCooler.InputData.AirParametersIn.DewPointEnthalpy) /
                                      (latentSensible + lat_sensible), WaterCooler.InputData.AirParametersIn.Enthalpy);
            var outletWaterTemp = (double)WaterCooler.InputData.WaterParametersOut.Temperature - lat_sensible * (WaterCooler.InputData.AirParametersIn.Enthalpy - outletEnth);
            var meanWaterTemp = 0.5 * (outletWaterTemp + (double)WaterCooler.InputData.WaterParametersIn.Temperature);
            var meanEnth = 0.5 * (outletEnth + airOutletEnthalpy);

            // Surface temperature at the mean water temperature and the mean of the two enthalpy
            // estimates.
            var surfTemp = WaterCooler.tSurfaceCalc(latentSensible, meanWaterTemp, meanEnth);

            // Slope of saturated moist-air enthalpy from CoolProp (relative humidity 1,
            // temperatures converted to kelvin) at the surface temperature, by a central
            // difference with step 0.01. It is divided by air heat capacity and the air-side
            // slope.
            var delta = NumMethods.DerivativeOh4Central1(x => CoolProp.HAPropsSI("Hda", "T", 273.15 + x, "R", 1, "P", WaterCooler.UsageData.AtmPressure), surfTemp, 0.01) / tmpAirSpecificHeat / airsideSlope;
            var tempVar = (b / delta + tubeResistance + waterResistance) / (tmpAirSpecificHeat * airsideSlope);

            // Recomputes outlet enthalpy with tempVar, which replaces the contact term with b over
            // that slope.
            outletEnth = Math.Min((WaterCooler.InputData.AirParametersIn.DewPointTemperature - (double)WaterCooler.InputData.WaterParametersOut.Temperature +
                                   WaterCooler.InputData.AirParametersIn.Enthalpy * lat_sensible + tempVar * WaterCooler.InputData.AirParametersIn.DewPointEnthalpy) /
                                  (tempVar + lat_sensible), WaterCooler.InputData.AirParametersIn.Enthalpy);

            // Air-side load uses the higher of the two outlet enthalpies, so it never exceeds the
            // water-side capacity.
            double airLoad = WaterCooler.UsageDataWater.AirMassFlowrate * (WaterCooler.InputData.AirParametersIn.Enthalpy - Math.Max(outletEnth,
                airOutletEnthalpy));

            var sensAir = 1 / (airSideResistance + latentResistance + waterResistance);

            // Air outlet temperature follows from the load, the air mass flow and the mean air
            // heat capacity.
            var tAirOut = (double)WaterCooler.InputData.AirParametersIn.Temperature - airLoad / WaterCooler.UsageDataWater.AirMassFlowrate / tmpAirSpecificHeat;
            double waterOutTemp = (double)WaterCooler.InputData.WaterParametersOut.Temperature - lat_sensible * (WaterCooler.InputData.AirParametersIn.Enthalpy - Math.Max(outletEnth, airOutletEnthalpy));
            // condKinal is a sensible effectiveness: the air cooling times the air capacity rate
            // over Cmin, divided by the air inlet temperature minus the water outlet temperature.
            var condKw = ((double)WaterCooler.InputData.AirParametersIn.Temperature - tAirOut) * tmpAirSpecificHeat *
                WaterCooler.UsageDataWater.AirMassFlowrate / WaterCooler.UsageDataWater.minThermalConductance;
            var condKa = (double)WaterCooler.InputData.AirParametersIn.Temperature - waterOutTemp;
            var condKinal = condKw / condKa;

            // Clamping to [0.0001, 0.9999] keeps the logarithm and the division in the NTU step
            // finite.
            condKinal = Math.Min(condKinal, 0.9999);
            condKinal = Math.Max(condKinal, 0.0001);
            double ntuResult = 0;
            // Inverse counterflow relation giving NTU from effectiveness. At a ratio of exactly 1
            // it is ε/(1−ε), so 0.5 gives 1.
            if (WaterCooler.UsageDataWater.thermalConductanceRatio == 1) ntuResult = condKinal / (1 - condKinal);
            else ntuResult = Math.Log((condKinal - 1) /
                                        (condKinal * WaterCooler.UsageDataWater.thermalConductanceRatio - 1)) /
                                        (WaterCooler.UsageDataWater.thermalConductanceRatio - 1);
            // UA of the sensible part: NTU times Cmin divided by the series conductance sensAir.
            var condUATotal = ntuResult * WaterCooler.UsageDataWater.minThermalConductance / sensAir;
            // The part of the water-side capacity that airLoad does not cover; it drives the wet
            // conductance.
            var totalLoad = totalWaterCapacity - airLoad;
            var tsurTemp = WaterCooler.tSurfaceCalc(tempVar, waterOutTemp, outletEnth);
            var inTempCool = WaterCooler.tSurfaceCalc(tempVar, (double)WaterCooler.InputData.WaterParametersIn.Temperature, airOutletEnthalpy);
            // Saturated enthalpies at the outlet and inlet surface temperatures, each kept at
            // least 0.1 below its matching air enthalpy so that both differences stay positive.
            var h_ts = Math.Min(CoolProp.HAPropsSI("Hda", "T", 273.15 + tsurTemp, "R", 1, "P", WaterCooler.UsageDataWater.AtmPressure),
                outletEnth - 0.1);
            var h_ts_in = Math.Min(CoolProp.HAPropsSI("Hda", "T", 273.15 + inTempCool, "R", 1, "P", WaterCooler.UsageDataWater.AtmPressure),
                airOutletEnthalpy - 0.1);
            double logMeanDiff;
            double condUAWet;
            // With no remaining load, both the log-mean difference and the wet conductance are 0.
            if (Math.Abs(totalLoad) < 0.00001)
            {
                logMeanDiff = 0;
                condUAWet = 0;
            }
            else
            {
                // Log-mean enthalpy difference. The guards keep the logarithm's argument positive
                // and away from 1, where ln 1 = 0 would divide by zero, and keep str1 away from 0.
                var str1 = Math.Max(outletEnth, airOutletEnthalpy) - h_ts - (airOutletEnthalpy - h_ts_in);
                var str2 = (Math.Max(outletEnth, airOutletEnthalpy) - h_ts) / (airOutletEnthalpy - h_ts_in);
                if (str2 <= 0) str2 = 0.001;
                if (str2 == 1) str2 = 0.999;
                if (str1 == 0) str1 = 0.001;
                logMeanDiff = str1 / Math.Log(str2);
                // Wet conductance is air heat capacity times slope times the remaining load, over
                // the log-mean difference.
                condUAWet = tmpAirSpecificHeat * airsideSlope * totalLoad / logMeanDiff;
            }

            var finalCondUA = condUAWet + condUATotal;

            // The computed heater outlet is stored in _tw2 for the next call.
            _tw2 = waterTemp;
            // Percent surface reserve. A required conductance of 80 against a surface sum of 100
            // gives 20; a negative value means more is required than the surface provides.
            return 100 * (1 - finalCondUA / totalCooler);
        }
        #endregion
    }
}

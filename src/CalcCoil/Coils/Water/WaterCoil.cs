/*
 * Computes a water coil's water-side and air-side pressure drops, builds its designation string,
 * and estimates its price, weight, production time and internal volume. SetInputData must run
 * first: it casts the generic usage data and dimensions to their water-specific types and stores
 * them in the properties that the other methods read. ExtPriceCalculation drives the commercial
 * path: it prepares the dimensions, then calls nomenclature and priceAndWeightAndVolume. For coils
 * with more than 12 rows, calculateWaterDp and priceAndWeightAndVolume work with half the rows
 * (truncated) and double their results.
 */
using CalcCoil.Dimensions;
using CalcCoil.States;
using System;
using System.Text;
using static CalcCoil.CommonCoilCalculation;

namespace CalcCoil.Coils.Water
{
    public abstract class WaterCoil : GenericCoil
    {
        public WaterCoilDimensions WaterCoilDimensions { get; private set; }
        public WaterCoilResults WaterResults { get; private set; }
        public UsageDataWater UsageDataWater { get; private set; }


        /// <summary>
        /// The base call runs before the temperature check, which reads InputData. The explicit
        /// casts throw InvalidCastException if the arguments are not the water-specific types. A
        /// fresh WaterCoilResults replaces any results from a previous call.
        /// </summary>
        public override void SetInputData(InputData inputData, UsageData usageData, CoilDimensions coilDimensions)
        {
            base.SetInputData(inputData, usageData, coilDimensions);
            UsageDataWater = (UsageDataWater)usageData;
            WaterCoilDimensions = (WaterCoilDimensions)coilDimensions;
            WaterResults = new WaterCoilResults();
            // The check applies only when an outlet air temperature was requested. It flags error
            // 249 when that temperature lies within 3 degrees of the water inlet temperature, for
            // example 80 against 82. The properties above are already assigned when the error is
            // set.
            if (UsageDataWater.AirOutTemp != null)
            {
                if (Math.Abs(UsageDataWater.AirOutTemp.Value - InputData.WaterParametersIn.Temperature.Value) < 3)
                {
                    ErrorInfo.ErrorCode = 249;
                    return;
                }
            }
        }


        /// <summary>
        /// Sums four water-side losses: straight tubes, return bends, headers, and an inertia term.
        /// It adds a constant 1.5 and doubles the total above 12 rows. circNumber and HeaderCount
        /// both appear as divisors, so they are expected to be non-zero.
        /// </summary>
        internal double calculateWaterDp(int rowsNumber, int circNumber)
        {
            var tubeRows = rowsNumber;
            // Above 12 rows the loss is computed for half the rows and doubled at the end. For
            // example, 13 rows gives tubeRows = 6 by truncation.
            if (rowsNumber > 12)
            {
				tubeRows = (int)(rowsNumber * 0.5);
            }

			// vamzdžių dalies hidrauliniai nuostoliai
			double waterTubeVelocity = getFluidVelocity(UsageDataWater.FluidVolFlowrate / 3600000, WaterCoilDimensions._tubesInnerDiameter, circNumber);

            // The flow rate is divided by 3600000 before use, here and for the header velocity.
            double waterTubesReynumber = GetReynoldsNumber(WaterCoilDimensions._tubesInnerDiameter, waterTubeVelocity, UsageDataWater.averageFluidDensity, UsageDataWater.averageDynamicFluidViscosity);
            // The third argument differs between the tube call (1.5e-6) and the header call
            // (2.5e-6).
            double ff1 = FrictionFactor(WaterCoilDimensions._tubesInnerDiameter, waterTubesReynumber, 1.5e-6);
            double Hf1d = FrictionalHeadLoss(ff1, WaterCoilDimensions.TubesNumberPerHeight, tubeRows, WaterCoilDimensions.FinnedLength, circNumber, WaterCoilDimensions._tubesInnerDiameter, waterTubeVelocity);
            double waterTubesPD = frictionalPressureDrop(UsageDataWater.averageFluidDensity, Hf1d);

			// mazgų hidrauliniai nuostoliai
			double pdAtBendCoef = PdAtBendCoef(WaterCoilDimensions._tubesInnerDiameter);
            double Hf2d = FrictionalHeadLoss(pdAtBendCoef, waterTubeVelocity);
            double waterBendPD = OneBendPd(UsageDataWater.averageFluidDensity, Hf2d);

            // The bend loss is the single-bend loss scaled by a bend count derived from tubes per
            // height, rows and circuits.
            int bendsNumber = BendsNumber(WaterCoilDimensions.TubesNumberPerHeight, tubeRows, circNumber);
            double totalWaterBends = BendsPd(bendsNumber, waterBendPD);

            // kolektoriaus dalies hidrauliniai nuostoliai
            double l2 = 0.001 * (WaterCoilDimensions.FinnedHeight + WaterCoilDimensions.ConnectionLength - 85);
            // The header velocity is scaled by 0.5·(n+1)/n. With 4 circuits this is 0.5·1.25 =
            // 0.625 of the velocity returned by actualHeaderVelocity.
            double waterHeaderVelocity = (0.5) * ((circNumber + 1d) / circNumber) * actualHeaderVelocity(UsageDataWater.FluidVolFlowrate / 3600000, WaterCoilDimensions.calculatedHeaderInsdiameter);
            double waterHeaderReynumber = GetReynoldsNumber(WaterCoilDimensions.calculatedHeaderInsdiameter, waterHeaderVelocity, UsageDataWater.averageFluidDensity, UsageDataWater.averageDynamicFluidViscosity);
            double ff2 = FrictionFactor(WaterCoilDimensions.calculatedHeaderInsdiameter, waterHeaderReynumber, 2.5e-6);
            // The length-over-diameter ratio times the friction factor is passed as the loss
            // coefficient of the two-argument FrictionalHeadLoss.
            double Hf3d = FrictionalHeadLoss(l2 * ff2 / WaterCoilDimensions.calculatedHeaderInsdiameter, waterHeaderVelocity);
            double waterHeaderPD = frictionalPressureDrop(UsageDataWater.averageFluidDensity, Hf3d);

            // ratio D5/D6
            double D5D6ratio = HeaderDiameterRatio(WaterCoilDimensions._tubesInnerDiameter, WaterCoilDimensions.calculatedHeaderInsdiameter);

            // circ_disp feeds only the inertia term. The tubes-per-height test is checked first.
            // For example, 48 tubes with 24 circuits gives 20; 30 tubes with 8 circuits gives 8;
            // 30 tubes with 16 circuits gives 30·0.75 = 22.5.
            double circ_disp;
            if (WaterCoilDimensions.TubesNumberPerHeight > 40)
            {
                circ_disp = Math.Min(20, circNumber);
            }
            else if (circNumber < 12)
            {
                circ_disp = circNumber;
            }
            else
            {
                circ_disp = WaterCoilDimensions.TubesNumberPerHeight * 0.75;
            }

            // nuostoliai dėl inercijos (pagreitėjimo)
            double inertionPD = (UsageDataWater.averageFluidDensity / 2) * 4 * Math.Pow(waterTubeVelocity * Math.Pow(D5D6ratio, 2), 2) / 1000 * (((1d / 3 + 2d / 3 * circ_disp / WaterCoilDimensions.HeaderCount) * (1 + circ_disp / WaterCoilDimensions.HeaderCount)) / 2 * circ_disp / WaterCoilDimensions.HeaderCount - 1)
                                + (UsageDataWater.averageFluidDensity / 2) * 1.5 * Math.Pow(waterHeaderVelocity, 2) / 1000 * 2;


            // vandens šilumokaičio pasipriešinimas
            double waterPD = TotalCoilPd(waterTubesPD, totalWaterBends, waterHeaderPD, inertionPD) + 1.5;
            // The tube and bend terms above used the halved row count, so doubling restores the
            // full coil.
            if (rowsNumber > 12)
            {
                waterPD *= 2;
            }
            return waterPD;
        }


        /// <summary>
        /// Only output is written through the refs: the incoming values of both ref arguments are
        /// overwritten. adryratio weights the dry and wet results. Fluid properties are averaged
        /// between the inlet and outlet air states.
        /// </summary>
        internal void calculateAirDp(double adryratio, ref double _dryAirPressureDrop, ref double _wetAirPressureDrop)
        {
            double dynVisc = 0.5 * (InputData.AirParametersIn.DynamicViscosity + InputData.AirParametersOut.DynamicViscosity);
            double dens = 0.5 * (InputData.AirParametersIn.Density + InputData.AirParametersOut.Density);

            double finnedCrossSectionArea = WaterCoilDimensions.FinnedHeight * WaterCoilDimensions.FinnedLength * 1e-6;
            // The free-flow area is the face area less the fin blockage in one direction and the
            // tube blockage in the other. Millimetre dimensions are scaled by 0.001, while fin
            // thickness and tube diameter are used as stored.
            double finsCrossArea = (0.001 * WaterCoilDimensions.FinnedLength - WaterCoilDimensions.FinThickeness * WaterCoilDimensions.FinsNumberPerCoil) * (0.001 * WaterCoilDimensions.FinnedHeight - WaterCoilDimensions.TubesNumberPerHeight * WaterCoilDimensions._tubesOuterDiameterAnd2Foil);
            // airMax is a mass flux (mass flow over free area). It is divided by 1.19935927676075
            // before being passed as the velocity argument of the Reynolds number.
            double airMax = UsageDataWater.AirMassFlowrate / finsCrossArea;

            double Re = CommonCoilCalculation.GetReynoldsNumber(WaterCoilDimensions._tubesOuterDiameterAnd2Foil, airMax / 1.19935927676075, dens, dynVisc);
            // The dry friction factor switches power laws at Re = 1000. The wet factor uses a
            // single power law over the whole range.
            double ff = Re < 1000 ? 88.23944 * Math.Pow(Re, -1.02307) : 0.24352 * Math.Pow(Re, -0.17505);
            double ffw = 0.66099 * Math.Pow(Re, -0.29084);

            double areasRatio = finsCrossArea / finnedCrossSectionArea;

            // The dry drop is G²/(2ρin) times a friction term plus a term driven by the
            // inlet-to-outlet density ratio, scaled by (1 + σ²), where σ is the free-to-face area
            // ratio. The wet drop below uses the same form with the wet friction factor.
            _dryAirPressureDrop = (Math.Pow(airMax, 2) / (2 * InputData.AirParametersIn.Density)) *
                (ff * ((WaterCoilDimensions.TotalSurfaceArea * InputData.AirParametersIn.Density / (finsCrossArea * dens)))
                    + (1 + (Math.Pow(areasRatio, 2))) * (InputData.AirParametersIn.Density / InputData.AirParametersOut.Density - 1));

            double wetAirPressureDrop = (Math.Pow(airMax, 2) / (2 * InputData.AirParametersIn.Density)) *
                (ffw * ((WaterCoilDimensions.TotalSurfaceArea * InputData.AirParametersIn.Density / (finsCrossArea * dens)))
                    + (1 + (Math.Pow(areasRatio, 2))) * (InputData.AirParametersIn.Density / InputData.AirParametersOut.Density - 1));

            // This line depends on the dry drop above. adryratio = 1 gives the pure dry drop; 0.25
            // gives 0.25·dry + 0.75·wet.
            _wetAirPressureDrop = adryratio * _dryAirPressureDrop + (1 - adryratio) * wetAirPressureDrop;


            /* if M1 */
             if (CoilDimensions.CoilType == CoilType.H2OM1CDE)
             {
                 // Only for H2OM1CDE, an extra term 2.81520·v^2.218246 is added to both results.
                 // It is driven by the face velocity from GetAirVelocity; v = 2 adds about 13.10.
                 double AirVelocity = GetAirVelocity(UsageData.AirMassFlowrate, (double)InputData.AirParametersIn.Temperature, (double)InputData.AirParametersIn.RelHumidity, UsageData.AtmPressure, CoilDimensions.FinnedLength, CoilDimensions.FinnedHeight);
                 double deltaP_EnvironFilter = 2.81520 * Math.Pow(AirVelocity, 2.218246);

                 _dryAirPressureDrop = _dryAirPressureDrop + deltaP_EnvironFilter;
                 _wetAirPressureDrop = _wetAirPressureDrop + deltaP_EnvironFilter;
             }
        }


		/// <summary>
		/// Builds the designation by appending fixed-width fields separated by dashes. Rows are
		/// written as two digits plus R (4 gives 04R), finned length and height as four digits (980
		/// gives 0980), and casing depth as three digits.
		/// </summary>
		internal string nomenclature(KoiloRezimas kr)
        {
            // KNK-WL-R3-980-590-30-1x3-10-E2(-XX-FS)
            // K_NK-WL-G1E2(M1WPE)-24R-0980-0590-30-1×3C-10F-FS-1D18×15/6×R1/2

            StringBuilder sb = new StringBuilder();
            sb.Append(kr);
            sb.Append("-");
            // Any geometry other than G1 is written as G2. The foil type number follows directly,
            // without a separator.
            if (CoilDimensions.GeometryType == GeometryType.G1) { sb.Append("G1"); } else { sb.Append("G2"); }
            sb.Append(CoilDimensions.FoilType);
            sb.Append("-");
            sb.Append(UsageData.RowsNumber.ToString("00") + "R");
            sb.Append("-");


            sb.Append(CoilDimensions.FinnedLength.ToString("0000"));
            sb.Append("-");
            sb.Append(CoilDimensions.FinnedHeight.ToString("0000"));
            sb.Append("-");
            sb.Append(WaterCoilDimensions.CasingDepthTotal.ToString("000"));
            sb.Append("-");
            sb.Append("1");
            sb.Append("×");
            sb.Append(UsageData.CircuitsNumber.ToString("00"));
            sb.Append("C");
            sb.Append("-");
            // The fin pitch is scaled by 10000 and written as two digits plus F, so 0.0025 gives
            // 25F.
            sb.Append(((10000 * CoilDimensions.FinPitch).ToString("00")) + "F");
            sb.Append("-");


            // A coil type outside the listed cases appends nothing here, so the string gets an
            // empty segment between two dashes. The inspection-side switch below behaves the same
            // way for unlisted sides.
            switch (CoilDimensions.CoilType)
            {
                case CoilType.H2OM1:
                case CoilType.H2OM1CWT:
                case CoilType.H2OM1CDE:
                    sb.Append("M1");
                    break;
                case CoilType.H2OM2:
                    sb.Append("M2");
                    break;
                case CoilType.H2OM3:
                    sb.Append("M3");
                    break;
                case CoilType.H2OM4:
                    sb.Append("M4");
                    break;
                case CoilType.H2OM5:
                    sb.Append("M5");
                    break;
            }
            sb.Append("-");

            // The CWT and CDE variants replace the flange field; every other type writes C
            // followed by TopBottomFlange.
            switch (CoilDimensions.CoilType)
            {
                case CoilType.H2OM1CWT:
                    sb.Append("CWT");
                    break;
                case CoilType.H2OM1CDE:
                    sb.Append("CDE");
                    break;
                default:
                    sb.Append("C" + CoilDimensions.TopBottomFlange.ToString());
                    break;
            }
            sb.Append("-");

            switch (UsageDataWater.InspectionSide)
            {
                case InspectionSide.IS1:
                    sb.Append("IS1");
                    break;
                case InspectionSide.IS2:
                    sb.Append("IS2");
                    break;
                case InspectionSide.IS5:
                    sb.Append("IS5");
                    break;
            }
            sb.Append("-");
            sb.Append(UsageDataWater.FreezingSensor ? "FS" : "XX");
            sb.Append("-");

            sb.Append(WaterCoilDimensions.HeaderCount);
            sb.Append("×");

            // Row indexes match positions in Constants._availableConnectSizes; column 1 holds the
            // thread label appended for the connection.
            object[,] Headers = new object[,] { { 0, "R½" },
                                        { 1, "R¾" },
                                        { 2, "R1" },
                                        { 3, "R1¼" },
                                        { 4, "R1½" },
                                        { 5, "R2" },
                                        { 6, "R2½" },
                                        { 7, "R3" },
                                        { 8, "R2½" },
                                        { 9, "R3" } };

            // If ConnectionSize is not found in the available sizes, q stays 0 and the first label
            // is used.
            int q = 0;

            for (int i = 0; i < Constants._availableConnectSizes.GetLength(0); i++)
            {
                if (Constants._availableConnectSizes[i] == WaterCoilDimensions.ConnectionSize)
                {
                    q = Array.IndexOf(Constants._availableConnectSizes, Constants._availableConnectSizes[i]);
                    break;
                }
            }

            // The same label is written for both the inlet group and the outlet group, each
            // prefixed by HeaderCount.
            string hsize = (string)Headers[q, 1];

            sb.Append(hsize);
            sb.Append("/");
            sb.Append(WaterCoilDimensions.HeaderCount);
            sb.Append("×");
            sb.Append(hsize);

            return sb.ToString();
        }


        /// <summary>
        /// The dimension steps run first because nomenclature and pricing read dimension values.
        /// Only the nomenclature, the price and the production time are handed back to the caller;
        /// the computed weight and internal volume stay local.
        /// </summary>
        public void ExtPriceCalculation(ref string _nomenclature, ref double _price, ref double _productionTime)
        {
            WaterCoilDimensions.SetHeaderSize(ManifoldCalculated(WaterCoilDimensions.ConnectionSize));
            WaterCoilDimensions.setInitialDimensions(UsageDataWater.CircuitsNumber);
            WaterCoilDimensions.calculateFinsAreas();

            int matrixfit = 0;

            WaterCoilDimensions.geometryCalc(UsageDataWater.FreezingSensor, UsageDataWater.RowsNumber, UsageDataWater.CircuitsNumber, UsageDataWater.InspectionSide, ref matrixfit);
            _nomenclature = nomenclature(KoiloRezimas.HW);

            double intVol = 0;
            double weight = 0;
            priceAndWeightAndVolume(ref _price, ref weight, ref _productionTime, ref intVol);
        }


        internal void priceAndWeightAndVolume(ref double _price, ref double _weight, ref double _productionTime, ref double _internalVolume)
        {
            // The same half-row rule as calculateWaterDp applies: quantities are computed for half
            // the rows and all four outputs are doubled at the end.
            int tubeRows = UsageDataWater.RowsNumber;
            if (UsageData.RowsNumber > 12)
            {
				tubeRows = (int)(UsageData.RowsNumber * 0.5);
            }

			double finnedSurfaceArea = WaterCoilDimensions.FinnedHeight * 27.56833333333333 * tubeRows * WaterCoilDimensions.FinsNumberPerCoil * 1e-6; // m2            
            double qTubesPerCoil = CommonCoilCalculation.TubesQuantPCoil(WaterCoilDimensions.TubesNumberPerHeight, tubeRows);

            // The tube length per tube is rounded up in millimetres before scaling. For example, a
            // finned length of 980 gives ceil(1041·1.015) = 1057, so 1.057 m per tube times the
            // tube count.
            double _tubesLength = Math.Ceiling((25 + WaterCoilDimensions.FinnedLength + 10 + 26) * 1.015) * 0.001 * qTubesPerCoil;
            double _headerLength = UsageDataWater.CircuitsNumber * 2 * 55 * 0.001;
            // The bend count is the tube count less one per circuit, and each tube contributes two
            // connections.
            double _bendsLength = qTubesPerCoil - UsageDataWater.CircuitsNumber;
            double _connectionsLength = qTubesPerCoil * 2;
            double _casingLength = 0.0;
            // Casing sheet area applies only to the CDE and CWT variants; the condensate area
            // below applies only to CDE.
            if (WaterCoilDimensions.CoilType == CoilType.H2OM1CDE || WaterCoilDimensions.CoilType == CoilType.H2OM1CWT)
            {
                _casingLength = (WaterCoilDimensions.CasingDepthTotal * WaterCoilDimensions.FinnedLength + (40) * (WaterCoilDimensions.FinnedLength + WaterCoilDimensions.CasingDepthTotal) * 2) * 1e-6; // m2
            }
            double condLength = 0;
            if (WaterCoilDimensions.CoilType == CoilType.H2OM1CDE)
            {
                condLength = WaterCoilDimensions.FinnedHeight * WaterCoilDimensions.FinnedLength * 1e-6; // m2
            }
            double _foilLength = finnedSurfaceArea * WaterCoilDimensions.FinThickeness * 2720;
            double _tubesLengthWeight = 7037.167544041136 * _tubesLength * (Math.Pow(WaterCoilDimensions._tubesOuterDiameter, 2) - Math.Pow(WaterCoilDimensions._tubesInnerDiameter, 2));
            double _casingLengthWeight = 2.358e-5 * ((WaterCoilDimensions.FinnedHeight + 2 * WaterCoilDimensions.TopBottomFlange) * (40 + WaterCoilDimensions.CasingDepthTotal + 40)
                                   + (WaterCoilDimensions.FinnedLength * (WaterCoilDimensions.CasingDepthTotal + 2 * WaterCoilDimensions.TopBottomFlange)));

            // Rows are keyed by header size in column 0. Column 1 gives the fittings factor, and
            // column 2 (doubled) gives the added weight. Column 3 (doubled) gives the header
            // price.
            double[,] Dimensions = new double[,]  // matmenys
            { { 0.022,0.59 ,0.152 , 2.24},
              { 0.028,1.116,0.202 , 2.54},
              { 0.035,1.411,0.263 , 3.47},
              { 0.042,1.706,0.341 , 3.67},
              { 0.054,2.921,0.393 , 4.28},
              { 0.064,3.482,0.500 , 4.39},
              { 0.0761,4.162,0.642 , 5.59},
              {0.0889,4.881,0.756 , 7.82 }};

            double l2 = 0;
            for (int i = 0; i < 8; i++)
            {
                // The match is exact double equality, so HeaderSize must equal a listed value
                // exactly. Without a match, l2, weightInch and _headersPrice all stay 0.
                if (Dimensions[i, 0] == WaterCoilDimensions.HeaderSize)
                {
                    l2 = Dimensions[i, 1];
                    break;
                }
            }

            double _fittingsLength = 0.002 * (WaterCoilDimensions.FinnedHeight + WaterCoilDimensions.ConnectionLength - 85) * l2;
            // π/4·(Do² − Di²) is the wall cross-section of the copper tube, with diameters chosen
            // by geometry type.
            double CtubeCrossArea = 0.7853981633974483 * (Math.Pow(CommonCoilCalculation.GetOutsideCopperTubeDiameter(WaterCoilDimensions.GeometryType), 2) - Math.Pow(CommonCoilCalculation.GetInsideCopperTubeDiameter(WaterCoilDimensions.GeometryType), 2));
            double _copperLength = 8960 * _headerLength * CtubeCrossArea;
            double _brassLength = _bendsLength * 0.00985;
            double _connectionsLengthWeight = _connectionsLength * 0.001;
            double _inoxSheetWeight = _casingLength * 0.001 * 1.5 * 8030;
            double condWeight = condLength * 10.5;

            double weightInch = 0;
            for (int i = 0; i < 8; i++)
            {
                if (Dimensions[i, 0] == WaterCoilDimensions.HeaderSize)
                {
                    weightInch = 2 * Dimensions[i, 2];
                    break;
                }
            }
            double sensorLength = 0d;
            if(UsageDataWater.FreezingSensor)
            {
                sensorLength = 0.0728;
            }
            double _foilPrice = _foilLength * 1.05;
            double _tubesPrice = _tubesLengthWeight * 1.12;
            double _casingPrice = _casingLengthWeight * 1.30;
            double _fittingsPrice = _fittingsLength * 1.12;
            double _copperPrice = _copperLength * 1.10;
            double _inoxSheetPrice = _inoxSheetWeight * 1.30;
            double _foilUnitPrice = 2.68;
            // Foil types 1 and 2 use the higher base unit price. Types 3 and 4 keep the base price
            // but add a surcharge proportional to TotalSurfaceArea.
            if(WaterCoilDimensions.FoilType == 1 || WaterCoilDimensions.FoilType == 2)
            {
                _foilUnitPrice = 3.95;
            }

            double _foilCost = _foilPrice * _foilUnitPrice;

            if(WaterCoilDimensions.FoilType == 3)
            {
                _foilCost += WaterCoilDimensions.TotalSurfaceArea * 1.85;
            }
            else if(WaterCoilDimensions.FoilType == 4)
            {
                _foilCost += WaterCoilDimensions.TotalSurfaceArea * 0.75;
            }


            double _tubesCost = _tubesPrice * 7.75;
            double _casingCost = _casingPrice * 0.7;
            double _fittingsCost = _fittingsPrice * 7.75;
            double _copperCost = _copperPrice * 7.75;
            double _bendsPrice = _bendsLength * 0.2;
            double _connectionUnitPrice = 0;

            // Geometries other than G1 and G2 leave the connection unit price at 0, so connections
            // add nothing to the price.
            switch (WaterCoilDimensions.GeometryType)
            {
                case GeometryType.G1:
                    _connectionUnitPrice = 0.0608;
                    break;
                case GeometryType.G2:
                    _connectionUnitPrice = 0.0898;
                    break;
                default:
                    break;
            }
            double _connectionsPrice = _connectionsLength * _connectionUnitPrice;
            double _inoxSheetCost = _inoxSheetPrice * 2.49;
            double _condPrice = condLength * 42;
            double _headersPrice = 0d;

            for (int i = 0; i < 8; i++)
            {
                if (Dimensions[i, 0] == WaterCoilDimensions.HeaderSize)
                {
                    _headersPrice = 2 * Dimensions[i, 3];
                    break;
                }
            }
            double _sensorPrice = 0d;
            if(UsageDataWater.FreezingSensor)
            {
                _sensorPrice = 8;
            }
            // Each _T value is a labour time for one operation. Some scale with fins, tubes,
            // circuits or bends, some are fixed, and _T186, _T190 and _T191 apply only to the
            // casing variants, the freezing sensor and CDE respectively. Times are converted to
            // cost with _techCalcTime.
            double _T179 = 360 + (WaterCoilDimensions.FinsNumberPerCoil * qTubesPerCoil / 12);
            double _T180 = 270 + _tubesLength * 5;
            double _T181 = 132 + 0.00012 * WaterCoilDimensions.FinnedHeight * WaterCoilDimensions.FinnedLength + 10 * qTubesPerCoil;
            double _T182 = 195 + 3 * qTubesPerCoil + 5 * _tubesLength;
            double _T183 = 1264 + 12 * UsageDataWater.CircuitsNumber;
            double _T184 = 388 + 50 * UsageDataWater.CircuitsNumber;
            double _T185 = 82 * _bendsLength;
            double _T186 = 0d;
            if(WaterCoilDimensions.CoilType == CoilType.H2OM1CDE || WaterCoilDimensions.CoilType == CoilType.H2OM1CWT)
            {
                _T186 = 180;
            }
            double _T187 = 180;
            double _T188 = 900;
            double _T189 = 180;
            double _T190 = 0d;
            if(UsageDataWater.FreezingSensor)
            {
                _T190 = 180;
            }
            double _T191 = 0d;
            if(WaterCoilDimensions.CoilType == CoilType.H2OM1CDE)
            {
                _T191 = 180;
            }

            double _techCalcTime = 0.002638888888888889;
            double _T179_salary = _T179 * _techCalcTime;
            double _T180_salary = _T180 * _techCalcTime;
            double _T181_salary = _T181 * _techCalcTime;
            double _T182_salary = _T182 * _techCalcTime;
            double _T183_salary = _T183 * _techCalcTime;
            double _T184_salary = _T184 * _techCalcTime;
            double _T185_salary = _T185 * _techCalcTime;
            double _T186_salary = _T186 * _techCalcTime;
            double _T187_salary = _T187 * _techCalcTime;
            double _T188_salary = _T188 * _techCalcTime;
            double _T189_salary = _T189 * _techCalcTime;
            double _T190_salary = _T190 * _techCalcTime;
            double _T191_salary = _T191 * _techCalcTime;

            // SVORIAI  -------------------------
            _weight = _foilLength + _tubesLengthWeight + _casingLengthWeight + _fittingsLength
                     + _copperLength + _brassLength + _connectionsLengthWeight + _inoxSheetWeight + condWeight + weightInch + sensorLength;
            // KAINA  -------------------------
            _price = (_foilCost + _tubesCost + _casingCost + _fittingsCost
                     + _copperCost + _bendsPrice + _connectionsPrice + _inoxSheetCost + _condPrice + _headersPrice + _sensorPrice);

            // Labour cost is added before the 1.13 factor, so the factor applies to both materials
            // and labour.
            _price = _price + _T179_salary + _T180_salary + _T181_salary + _T182_salary + _T183_salary + _T184_salary + _T185_salary
                   + _T186_salary + _T187_salary + _T188_salary + _T189_salary + _T190_salary + _T191_salary;

            _price = _price * 1.13;

            // The production time is the raw sum of the _T values, at least 1260 from the three
            // fixed operations.
            _productionTime = _T179 + _T180 + _T181 + _T182 + _T183 + _T184 + _T185
                     + _T186 + _T187 + _T188 + _T189 + _T190 + _T191;

            // The internal volume sums tube bores over the finned length plus 0.08 m, the bend
            // volumes and two header runs, then scales by 1000.
            double headerInternalVolume = 0.7853981633974483 * Math.Pow(WaterCoilDimensions._tubesInnerDiameter, 2) * qTubesPerCoil * (0.001 * WaterCoilDimensions.FinnedLength + 0.055 + 0.025);
            double bendsInternalVolume = (Math.PI / 2) * WaterCoilDimensions._tubesInnerDiameter * _bendsLength * (0.7853981633974483 * Math.Pow(WaterCoilDimensions._tubesInnerDiameter, 2));
            double inletAndOutletInternalVolume = 2 * (WaterCoilDimensions.FinnedHeight + WaterCoilDimensions.ConnectionLength) * Math.PI * Math.Pow(WaterCoilDimensions.calculatedHeaderInsdiameter, 2) * 0.25 * 0.001;
            _internalVolume = 1000 * (headerInternalVolume + bendsInternalVolume + inletAndOutletInternalVolume);

            if (UsageData.RowsNumber > 12)
            {
                _weight = _weight * 2;
                _price = _price * 2;
                _productionTime = _productionTime * 2;
                _internalVolume = _internalVolume * 2;
            }
        }
	}
}

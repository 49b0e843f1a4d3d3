/*
 * Static helpers that size a finned-tube coil and evaluate its air-side and fluid-side physics.
 * Geometry routines turn required lengths and heights into stocked sizes, circuit and header
 * routines decide how tubes are split and connected, and property wrappers query CoolProp for
 * humid air and for water or glycol mixtures. Heat transfer chains Reynolds and Prandtl numbers
 * into a Nusselt number and then an inside coefficient. Pressure drop chains a Colebrook friction
 * factor through head losses in metres, then converts them with a 0.00980665·ρ factor. Shared
 * state is limited to the static size tables here and in Constants, which the lookups match by
 * exact equality.
 */
namespace CalcCoil
{
    using CalcCoil.States;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.ExceptionServices;

    public class CommonCoilCalculation
    {
        private static double[] tubesInCircuit = new double[] { 2.0, 4.0, 6.0, 8.0, 10.0, 12.0, 14.0, 16.0, 18.0, 20.0, 22.0, 24.0, 26.0, 28.0, 30.0, 32.0, 34.0, 36.0, 38.0, 40.0, 42.0, 44.0, 46.0, 48.0, 50.0 };
        /// <summary>
        /// Finned heights offered in 30 mm steps from 180 to 1590. FinnedHeight(int) snaps down to
        /// this list.
        /// </summary>
        public static int[] AvailableFinnedHeight = new int[] {
        180, 210, 240, 270, 300, 330, 360, 390, 420, 450, 480, 510, 540, 570, 600, 630, 660, 690, 720, 750,
        780, 810, 840, 870, 900, 930, 960, 990, 1020, 1050, 1080, 1110, 1140, 1170, 1200, 1230, 1260, 1290, 1320, 1350, 1380, 1410, 1440, 1470, 1500, 1530, 1560, 1590
    };
        /// <summary>
        /// Every second entry of AvailableFinnedHeight, in 60 mm steps from 180 to 1560.
        /// OverallHeightSelected and FlangeSelected snap their candidates down to this list.
        /// </summary>
        public static int[] AvailableFinnedHeightEven = new int[] {
        180, 240, 300, 360, 420, 480, 540,600, 660, 720, 780, 840, 900, 960, 1020, 1080, 1140, 1200, 1260, 1320, 1380, 1440, 1500, 1560
    };
        public const double RhOutMax = 1.0;

        public enum KoiloRezimas
        {
            HW, // Šildymo režimas
            CW, // Šaldymo režimas
            CD, // Condenseris

            DX
        }
        public const double MaxHeaderWaterVelocity = 1.19;
        /// <summary>
        /// Two-column table searched in both directions by exact equality. ManifoldCalculated maps
        /// column 1 to column 0, and ConnectSizeCalculated maps column 0 to column 1. Column 0 is
        /// the manifold value that FinnedLength multiplies by 1000 and rounds up.
        /// </summary>
        static double[,] ManifoldSizes = {
        {0.022, 0.500},
        {0.028, 0.750},
        {0.035, 1.000},
        {0.042, 1.250},
        {0.054, 1.500},
        {0.064, 2.000},
        {0.0761, 2.500},
        {0.0889, 3.000},
        {0.1060, 3.500},
        {0.1260, 4.000}            
    };

        internal static double GetInsideTubeDiameter(GeometryType geomType)
        {
            // Every geometry other than G1 gets the larger value. The same split holds for the
            // three diameter getters below.
            return geomType == GeometryType.G1 ? 0.00933 : 0.01248;
        }

        internal static double GetOutsideTubeDiameter(GeometryType geomType)
        {
            return geomType == GeometryType.G1 ? 0.00993 : 0.01318;
        }
    
        internal static double GetInsideCopperTubeDiameter(GeometryType geomType)
        {
            return geomType == GeometryType.G1 ? 0.00872 : 0.01170;
        }

        internal static double GetOutsideCopperTubeDiameter(GeometryType geomType)
        {
            return geomType == GeometryType.G1 ? 0.00952 : 0.0127;
        }

        /// <summary>
        /// Converts a mass flow to a face velocity. The mass flow is divided by the humid-air
        /// density from CoolProp, and the face area comes from millimetre dimensions scaled by 1e-6
        /// to m². Example: 1 kg/s at density 1.2 gives 0.833 m³/s, and over a 1000×500 mm face (0.5
        /// m²) that is about 1.67 m/s.
        /// </summary>
        internal static double GetAirVelocity(double airMassFlowRate, double temperature, double relHumidity, int atmPressure, int finnedLength, int finnedHeight)
        {
            double airDensity = GetAirDensity(atmPressure, temperature, relHumidity);
            double volumFlowRate = airMassFlowRate / airDensity;
            double frontArea = 0.000001 * finnedHeight * finnedLength;
            return volumFlowRate / frontArea;
        }

        internal static double GetOneRowInternalSurfaceArea(double innerTubeDiameter, int finnedLength, int tubeNumber)
        {
            // The finned length in mm is scaled by 0.001 to metres, so the diameter must already
            // be in metres for the area to come out in m².
            return Math.PI * innerTubeDiameter * 0.001 * finnedLength * tubeNumber;
        }

        internal static double GetInternalSurfaceArea(double oneRowArea, int rowNumber)
        {
            return oneRowArea * rowNumber;
        }

        internal static double GetExtIntArearatio(double extArea, double intArea)
        {
            return extArea / intArea;
        }

        /// <summary>
        /// Flow is split evenly across circNo circuits, each with a circular bore of the given
        /// inside diameter. A circNo of zero divides by zero.
        /// </summary>
        internal static double getFluidVelocity(double fluidFlowRate, double tubeInDiameter, int circNo)
        {
            return fluidFlowRate / (Math.PI * Math.Pow(0.5 * tubeInDiameter, 2) * circNo);
        }

        internal static double getInsideHeatTransfCoef(double nussNumber, double therCond, double insTubeDiam)
        {
            return nussNumber * therCond / insTubeDiam;
        }

        internal static double getTotalSurfaceArea(double calcRowNumber, double areaPerOneRow)
        {
            return calcRowNumber * areaPerOneRow;
        }

        /// <summary>
        /// Percentage margin of the available quantity over the needed one. Example: 110 available
        /// against 100 needed gives 10, and 90 against 100 gives -10.
        /// </summary>
        internal static double getReserve(double maxAvailableQuantity, double totalNeededQuantity)
        {
            return 100.0 * (maxAvailableQuantity / totalNeededQuantity - 1);
        }
        #region Headers
        internal static double maxHeaderSize(double fluidFlowRate, double velocity)
        {
            // Diameter whose circular cross-section carries the flow at exactly the given
            // velocity, from Q = v·πd²/4 solved for d.
            return Math.Sqrt(fluidFlowRate / velocity * 4 / Math.PI);
        }
        internal static double headerInDiameter(double calculatedDiameter)
        {
            // Picks the stocked inner diameter (row 2 of HeaderSizesJagged) closest to the
            // calculated one. Sorting by distance, largest first, and taking Last yields the
            // nearest entry. Because the sort is stable, a tie between two entries goes to the one
            // that appears later in the row.
            return Constants.HeaderSizesJagged[2].OrderByDescending(i => Math.Abs(i - calculatedDiameter)).Last();
        }
        internal static double actualHeaderVelocity(double fluidFlowRate, double headerInDiameter)
        {
            return fluidFlowRate / (0.25 * Math.PI * Math.Pow(headerInDiameter, 2));
        }
        internal static double headerOutDiameter(double headerInDiameter)
        {
            // Row 2 holds inner diameters and row 0 the matching outer ones. Only an exact inner
            // value from the table is found; any other value gives index -1, and reading row 0 at
            // -1 throws IndexOutOfRangeException.
            int index = Array.IndexOf(Constants.HeaderSizesJagged[2], headerInDiameter);
            return Constants.HeaderSizesJagged[0][index];
        }
        internal static double headerInFromOutDiameter(double headerOutDiameter)
        {
            int index = Array.IndexOf(Constants.HeaderSizesJagged[0], headerOutDiameter);
            return Constants.HeaderSizesJagged[2][index];
        }
        #endregion

        /// <summary>
        /// Converts a glycol volume percentage to a mass percentage using fixed glycol densities
        /// and water density at 20 °C. The 0.01 factor means volRatio is in percent. Example:
        /// ethylene at 30 % by volume with water near 998 kg/m³ gives 1113.2·30/(998+0.3·115.2),
        /// about 32.3 % by mass. Clean water returns its input unchanged, and unlisted fluid types
        /// keep the 1000 kg/m³ default.
        /// </summary>
        internal static double MassRatioFromVol(double t, FluidType glikolis, double volRatio, int waterPressure = 250000)
        {
            double glycolDensity = 1000;
            double waterDensity = 0;
            switch (glikolis)
            {
                case FluidType.CleanWater:
                    return volRatio;
                case FluidType.WaterEthylene:
                    glycolDensity = 1113.2;
                    break;
                case FluidType.WaterPropylene:
                    glycolDensity = 1036.0;
                    break;
                case FluidType.WaterHycool:
                    glycolDensity = 1248;
                    break;
            }
            waterDensity = GetFluidDensity(20, FluidType.CleanWater, 0, waterPressure);
            return (glycolDensity * volRatio) / (waterDensity + (0.01 * volRatio * (glycolDensity - waterDensity)));
        }
        /// <summary>
        /// Inverse of MassRatioFromVol with the same densities. Example: 32.3 % ethylene by mass
        /// gives 998·32.3/(1113.2−0.323·115.2), about 30 % by volume, so the two methods
        /// round-trip.
        /// </summary>
        internal static double VolRatioFromMass(double t, FluidType glikolis, double massRatio, int waterPressure = 250000)
        {
            double glycolDensity = 1000;
            double waterDensity = 0;
            switch (glikolis)
            {
                case FluidType.CleanWater:
                    return massRatio;
                case FluidType.WaterEthylene:
                    glycolDensity = 1113.2;
                    break;
                case FluidType.WaterPropylene:
                    glycolDensity = 1036.0;
                    break;
                case FluidType.WaterHycool:
                    glycolDensity = 1248;
                    break;
            }
            waterDensity = GetFluidDensity(20, FluidType.CleanWater, 0, waterPressure);
            return (waterDensity * massRatio) / (glycolDensity - 0.01 * massRatio * (glycolDensity - waterDensity));
        }

        /// <summary>
        /// Solves the Colebrook equation for the Darcy friction factor by fixed-point iteration.
        /// Each pass substitutes the previous f into the right-hand side. The loop ends once
        /// successive values differ by no more than 0.0001.
        /// </summary>
        internal static double FrictionFactor(double insideDiameter, double reynoldsNo, double roughness)
        {
            double f = 1.14 + 2.0 * Math.Log10(insideDiameter / roughness);
            double dif = f;
            do
            {
                dif = f;
                f = Math.Pow(-2.0 * Math.Log10(roughness / insideDiameter / 3.7 + 2.51 / (reynoldsNo * Math.Pow(f, 0.5))), -2.0);
            } while (Math.Abs(f - dif) > 0.0001);
            return f;
        }

        internal static double FrictionalHeadLoss(double frictionFactor, int tubeNo, int calcRowNo, int finnedLength, int calcCircNo, double inTubeDiameter, double fluidVelocity)
        {
            // Tube run per circuit is tubes × rows × finned length, with mm scaled to metres and
            // divided by the circuit count. The head loss in metres then follows the
            // Darcy–Weisbach form f·(L/D)·v²/2g with standard gravity.
            double lenght = tubeNo * calcRowNo * 0.001 * finnedLength;
            double _head = lenght / (calcCircNo * inTubeDiameter);
            return frictionFactor * _head * (Math.Pow(fluidVelocity, 2) / (2.0 * 9.80665));
        }
        internal static double frictionalPressureDrop(double waterDensity, double frictionalHeadLoss)
        {
            // Converts a head in metres to a pressure as ρ·g·h/1000. Example: 1 m of water at 1000
            // kg/m³ gives 9.80665.
            return 0.00980665 * waterDensity * frictionalHeadLoss;
        }

        internal static double PdAtBendCoef(double inTubeDiameter)
        {
            // Returns the same loss coefficient of 2 whatever diameter is passed.
            return 2;
        }
        internal static double FrictionalHeadLoss(double coefficient, double fluidVelocity)
        {
            // Minor-loss head K·v²/2g in metres. It uses the same gravity constant as the
            // straight-tube overload.
            return coefficient * (Math.Pow(fluidVelocity, 2) / (2.0 * 9.80665));
        }
        internal static double OneBendPd(double averWaterDensity, double frictionalHeadLossInBend)
        {
            return 0.00980665 * averWaterDensity * frictionalHeadLossInBend;
        }
        internal static int BendsNumber(int tubeNo, int calcRowNo, int calcCircNo)
        {
            // One bend joins each pair of consecutive tubes in a circuit. Example: 10 tubes × 4
            // rows over 5 circuits is 8 tubes per circuit, giving 7 bends. The division is
            // integer, so any remainder is dropped.
            return tubeNo * calcRowNo / calcCircNo - 1;
        }
        internal static double BendsPd(int bendsNo, double oneBendFrictionalPd)
        {
            return bendsNo * oneBendFrictionalPd;
        }
        internal static double HeaderDiameterRatio(double inTubeDiameter, double inHeaderDiameter)
        {
            return inTubeDiameter / inHeaderDiameter;
        }
        internal static double DischargeCoeficient(double diameterRatio)
        {
            // The coefficient grows as the tube-to-header diameter ratio approaches 1.1 and
            // divides by zero at exactly 1.1. Example: a ratio of 0.1 gives 0.582 + 0.0418 =
            // 0.6238.
            return 0.582 + 0.0418 / (1.1 - diameterRatio);
        }
        internal static double FrictionalHeadLossEntrance(double coef, double fluidVelocity)
        {
            // Entrance head in metres is (1/C − 1)²·v²/2g. Example: C = 0.6238 makes (1/C − 1)²
            // about 0.364.
            return (1 / coef - 1) * (1 / coef - 1) * fluidVelocity * fluidVelocity / (2.0 * 9.80665);
        }
        internal static double TotalCoilPd(double frictionalPd, double bendsPd, double headerPd, double entrancePd)
        {
            return frictionalPd + bendsPd + headerPd + entrancePd;
        }
        internal static int getNoOfFins(int finnedLength, double finPitch)
        {
            return FinsQuantPCoil(finnedLength, finPitch);
        }
        internal static double getFinnTransferArea(int finnedHeight, double extDiameter, int noOfTubes)
        {
            // Height in metres times a fixed factor, minus the circular openings of noOfTubes
            // tubes, with the result doubled. A tube diameter in metres is needed for consistent
            // units.
            return (0.001 * finnedHeight * 0.0275683 - Math.PI * Math.Pow(extDiameter, 2) * 0.25 * noOfTubes) * 2;
        }
        internal static double getKakliukuPlotas(int noOfTubes, int noOfFins, double extDiameter, double finPitch)
        {
            // Collar area is the tube circumference times the fin pitch, counted once for every
            // fin on every tube.
            return Math.PI * extDiameter * noOfFins * noOfTubes * finPitch;
        }
        internal static double GetOneRowExternalSurfaceArea(double finTransferArea, int noOfFins, double kakliukuArea)
        {
            return finTransferArea * noOfFins + kakliukuArea;
        }
        internal static double getOneFinAreaPerRow(double finTransferArea, double kakliukoPlotas, int noOfTubes)
        {
            return finTransferArea + kakliukoPlotas * noOfTubes;
        }
        #region maxCircNumberCalculation
        /// <summary>
        /// Lists every circuit count that splits the tube field into circuits of equal, even tube
        /// counts, from the largest count down. Row counts of 16, 20 and 24 are halved and any
        /// count is capped at 12. A count is kept only when tubes per circuit is an exact even
        /// number, at most 50 and at least half the rows. An odd tube total drops one tube first.
        /// Example: 4 rows × 10 tubes = 40 tubes gives [20, 10, 5, 4, 2, 1].
        /// </summary>
        public static int[] HydraulicCircuits(int noOfRows, int tubesPerHeight)
        {
            switch (noOfRows)
            {
                case 16:
                    noOfRows = 8;
                    break;
                case 20:
                    noOfRows = 10;
                    break;
                case 24:
                    noOfRows = 12;
                    break;
                default:
                    break;
            }
            noOfRows = Math.Min(noOfRows, 12);
            int NumberOfTubes = noOfRows * tubesPerHeight;

            double tubesPerCircuit;
            List<int> outArray = new List<int>();

            for (int counter = NumberOfTubes / 2; counter > 0; counter--)
            {
                tubesPerCircuit = ((double)noOfRows * tubesPerHeight) / counter;

                if (noOfRows * tubesPerHeight % 2 != 0)
                {
                    tubesPerCircuit = ((noOfRows * tubesPerHeight) - 1) / (double)counter;
                }

                // The % 2 == 0 test on a double passes only for an exact even integer, so counts
                // that do not divide the tube total evenly fall out.
                if (tubesPerCircuit % 2 == 0 && tubesPerCircuit <= 50 && tubesPerCircuit >= 0.5 * noOfRows)
                {
                    outArray.Add(counter);
                }
            }
            return outArray.ToArray();
        }

        /// <summary>
        /// Same list as HydraulicCircuits, keeping its descending order, but with counts below
        /// minCircNo removed. The result can be empty.
        /// </summary>
        public static int[] hydraulicCircuits(int noOfRows, int tubesPerHeight, int minCircNo)
        {
            List<int> fullOutArray = HydraulicCircuits(noOfRows, tubesPerHeight).ToList();
            fullOutArray.RemoveAll(x => x < minCircNo);
            return fullOutArray.ToArray();
        }

        internal static int GetEvaporatorMinCircNumber(double refrigerantVolFlowRate, double inDiam)
        {
            // Smallest circuit count n for which the flow divided by n bore areas (πd²/4) stays at
            // or below 0.3, rounded up.
            return (int)Math.Ceiling(4 * refrigerantVolFlowRate / (Math.PI * 0.3 * inDiam * inDiam));
        }


        internal static int GetCondenserMinCircNumber(double totalCapacity, GeometryType geomType)
        {
            
            double maxCapacityPerCircuit = (geomType == GeometryType.G1) ? 7.25 : 9.0;
            // Capacity is scaled by 0.001 and divided by a per-circuit limit that depends on
            // geometry, then rounded up. Example: 50000 gives ceil(50/7.25) = 7 circuits for G1
            // and ceil(50/9) = 6 otherwise.
            return (int)Math.Ceiling(0.001 * totalCapacity / maxCapacityPerCircuit);
        }
        #endregion

        /// <summary>
        /// Subtracts the end allowances from the overall length. For a single circuit this is 80
        /// mm, plus the manifold in mm rounded up unless the coil is one of the three H2OM1 types.
        /// For more circuits it is the manifold plus 55 and 40 mm. Example: 3 circuits, overall
        /// 1000, manifold 0.028 gives 1000 − 28 − 95 = 877. The result is clamped to 240..2429.
        /// </summary>
        public static int FinnedLength(int noOfCircuits, int overallCoilLength, double manifold, CoilType coilType)
        {
            int finnedLength;
            if (noOfCircuits == 1)
            {
                if (coilType == CoilType.H2OM1 ||
                    coilType == CoilType.H2OM1CDE ||
                    coilType == CoilType.H2OM1CWT)
                    finnedLength = overallCoilLength - 80;
                else
                {
                    finnedLength = overallCoilLength - 80 - (int)(Math.Ceiling(1000 * manifold));
                }
            }
            else
            {
                finnedLength = (int)(overallCoilLength - Math.Ceiling(1000 * manifold) - 55.0 - 40.0);
            }

            if (finnedLength < 240)
                finnedLength = 240;
            if (finnedLength > 2429)
                finnedLength = 2429;

            return finnedLength;
        }

        /// <summary>
        /// Inverse of FinnedLength, adding back the same allowances. It applies no clamp, so a
        /// finned length that FinnedLength clamped does not map back to the original overall
        /// length.
        /// </summary>
        public static int OverallCoilLength(int finnedLength, double manifold, int circNumber, CoilType coilType)
        {
            if (circNumber == 1)
            {
                if (coilType == CoilType.H2OM1 ||
                    coilType == CoilType.H2OM1CDE ||
                    coilType == CoilType.H2OM1CWT)
                    return finnedLength + 80;
                else
                {
                    return finnedLength + 80 + (int)(Math.Ceiling(1000 * manifold));
                }
            }
            else
            {
                return finnedLength + (int)(Math.Ceiling(1000 * manifold)) + 55 + 40;
            }
        }

        public static int FinnedHeight(int overallHeightSelected, int flange)
        {
            return overallHeightSelected - 2 * flange;
        }
        public static int FinnedHeight(int finnedHeightRequired)
        {
            if (finnedHeightRequired < 180)
            {
                finnedHeightRequired = 180;
            }
            // Largest stocked height not above the requirement, after raising anything below 180
            // to 180. Example: 500 becomes 480. Any requirement above 1590 returns 1590.
            return AvailableFinnedHeight.Where(x => x <= finnedHeightRequired).Max();
        }

        public static int OverallHeightSelected(int finnedHeightSelected, int flange)
        {
            return finnedHeightSelected + 2 * flange;
        }
        /// <summary>
        /// Tries flanges of 20, 30 and 40 mm, which remove 40, 60 and 80 mm from the overall
        /// height. Each candidate is clamped, snapped down to an even stocked height, and then has
        /// the flanges added back. The largest overall height wins. Example: 700 gives candidates
        /// 660, 600 and 600, which become 700, 660 and 680, so 700 is returned. Requirements below
        /// 220 come back larger than requested because of the 180 floor.
        /// </summary>
        public static int OverallHeightSelected(int overallHeightRequired)
        {
            int[] finnedHeightCandidate = { overallHeightRequired - 40, overallHeightRequired - 60, overallHeightRequired - 80 };

            for (int idx = 2; idx <= 4; idx++)
            {
                if (finnedHeightCandidate[idx - 2] < 180)
                {
                    finnedHeightCandidate[idx - 2] = 180;
                }

                // The caps 1640, 1660 and 1680 lie above the 1560 top of
                // AvailableFinnedHeightEven, so the snap below still lands on 1560.
                if (finnedHeightCandidate[idx - 2] > 1600 + 20 * idx)
                {
                    finnedHeightCandidate[idx - 2] = 1600 + 20 * idx;
                }

                finnedHeightCandidate[idx - 2] = AvailableFinnedHeightEven.Where(x => x <= finnedHeightCandidate[idx - 2]).Max();
                finnedHeightCandidate[idx - 2] = finnedHeightCandidate[idx - 2] + 2 * (20 + 10 * (idx - 2));
            }

            return finnedHeightCandidate.Max();
        }

        /// <summary>
        /// Repeats the candidate search of OverallHeightSelected and turns the position of the
        /// winning candidate back into its flange: index·10 + 20. IndexOf returns the first
        /// maximum, so on a tie the smaller flange is chosen. Example: 700 gives index 0, so the
        /// flange is 20.
        /// </summary>
        public static int FlangeSelected(int overallHeightRequired)
        {
            int[] finnedHeightCandidate = { overallHeightRequired - 40, overallHeightRequired - 60, overallHeightRequired - 80 };

            for (int idx = 2; idx <= 4; idx++)
            {
                if (finnedHeightCandidate[idx - 2] < 180)
                {
                    finnedHeightCandidate[idx - 2] = 180;
                }

                if (finnedHeightCandidate[idx - 2] > 1600 + 20 * idx)
                {
                    finnedHeightCandidate[idx - 2] = 1600 + 20 * idx;
                }

                finnedHeightCandidate[idx - 2] = AvailableFinnedHeightEven.Where(x => x <= finnedHeightCandidate[idx - 2]).Max();
                finnedHeightCandidate[idx - 2] = finnedHeightCandidate[idx - 2] + 2 * (20 + 10 * (idx - 2));
            }

            return (finnedHeightCandidate.ToList().IndexOf(finnedHeightCandidate.Max()) * 10 + 20);
        }

        public static double ManifoldCalculated(int connectionIndex)
        {
            // Indexes column 0 directly, so an index outside 0..9 throws IndexOutOfRangeException.
            return ManifoldSizes[connectionIndex, 0];
        }
        
        public static double ManifoldCalculated(double connectionSize)
        {
            double o = 0;
            for (int i = 0; i < ManifoldSizes.GetLength(0); i++)
            {
                if (ManifoldSizes[i, 1] == connectionSize)
                {
                    o = ManifoldSizes[i, 0];
                    break;
                }
            }
            // Returns 0 when no row matches exactly. FinnedLength and OverallCoilLength then add
            // no manifold allowance.
            return o;
        }

        internal static double ConnectSizeCalculated(double manifold)
        {
            double z = 0;
            for (int i = 0; i < ManifoldSizes.GetLength(0); i++)
            {
                if (ManifoldSizes[i, 0] == manifold)
                {
                    z = ManifoldSizes[i, 1];
                    break;
                }
            }
            return z;
        }

        internal static double distribInDiameter(double calculatedDiameter)
        {
            // Same nearest-value choice as headerInDiameter, applied to the distributor table.
            // Ties go to the later entry.
            return Constants.DistributorsSizesJagged[2].OrderByDescending(i => Math.Abs(i - calculatedDiameter)).Last();
        }

        internal static double distribOutDiameter(double headerInDiameter)
        {
            // Exact-match lookup like headerOutDiameter. A value not found in row 2 gives index
            // -1, and the read then throws.
            int index = Array.IndexOf(Constants.DistributorsSizesJagged[2], headerInDiameter);
            return Constants.DistributorsSizesJagged[0][index];
        }
        internal static double distribInDiameterFromOutDiameter(double headerOutDiameter)
        {
            int index = Array.IndexOf(Constants.DistributorsSizesJagged[0], headerOutDiameter);
            return Constants.DistributorsSizesJagged[2][index];
        }

        internal static double DistribSizeCalculated(double manifold)
        {
            double z = 0;
            for (int i = 0; i < Constants.DistribSizes.GetLength(0); i++)
            {
                if (Constants.DistribSizes[i, 0] == manifold)
                {
                    z = Constants.DistribSizes[i, 1];
                    break;
                }
            }
            return z;
        }
        /// <summary>
        /// Finds the row of DistribSizes whose column 1 equals connSize. One is added because row 0
        /// of DistributorsTubesSizes holds the circuit counts that serve as column keys. If
        /// connSize is not found, the index stays 0 and row 1 is read. A circuit count missing from
        /// row 0 gives -1 and throws.
        /// </summary>
        internal static int distribTubeDiameter(int circNumber, double connSize)
        {
            int connSizeIdx = 0, circNumberIdx;
            
            for (int i = 0; i < Constants.DistribSizes.GetLength(0); i++)
            {
                if (Constants.DistribSizes[i, 1] == connSize)
                {
                    connSizeIdx = i;
                    break;
                }
            }
            connSizeIdx = connSizeIdx + 1;
            circNumberIdx = Array.IndexOf(Constants.DistributorsTubesSizes[0], circNumber);
            return Constants.DistributorsTubesSizes[connSizeIdx][circNumberIdx];
        }

        /// <summary>
        /// Lays out a manifold pair in millimetres and returns either a single code (218, 219, 220
        /// or 215) or five values: 0, the height between manifolds, the calculated part, the
        /// preferred part, and the total height. The method picks the smallest angles at which two
        /// offset conditions hold, converts them to offsets, derives a minimum height, and snaps it
        /// to a chart. Example: 4 rows, header 0.028, no sensor, depth 0, spacing 0 gives [0, 36,
        /// 58, 36, 130].
        /// </summary>
        internal static int[] ManifoldDimensions(int preferredDepth, double _headerSize, bool freezSensor, int noOfRows, int noOfCircuits, int coilType, int spaceBetweenManifold)
        {
            int[] tubesFromBottomChart = { 100, 130, 160, 190, 220, 250, 280, 310, 340, 370, 400, 430, 460, 490, 520, 550, 580, 610, 640, 670, 700, 730, 760 };

            int[] preferredManifoldDepthCalculatedChart = { 100, 110, 120, 130, 140, 150, 160, 170, 180, 190, 200, 210, 220, 230, 240, 250, 260, 270, 280, 290, 300, 310, 320, 330, 340, 350, 360, 370, 380, 390, 400, 410, 420, 430, 440, 450, 460, 470, 480, 490, 500, 510, 520, 530, 540, 550, 560, 570, 580, 590, 600, 610, 620, 630, 640, 650, 660, 670, 680, 690, 700, 710, 720, 730, 740, 750, 760 };

            double headerSize;
            // Header size is scaled by 1000 here, so every later length in the layout is in mm.
            headerSize = 1000 * _headerSize;

            int[] collector = new int[5];
            //////Jeigu rps iseina virs 12

            if (noOfRows > 12)
            {
                // Truncates, so 13 rows become 6 before the cap of 12 is applied.
                noOfRows = (int)(noOfRows * 0.5);
            }
            noOfRows = Math.Min(noOfRows, 12);
            /////Apskaiciuoja jei jutiklio prisukimo anga yra, tada tikrina SalygaPlus lentele, ar yra galima konfiguracija////

            if (freezSensor)
            {
                if (noOfRows < 2)
                {
                    return new int[] { 218 };// "źlID17";
                }
                if (noOfCircuits < 2)
                {
                    return new int[] { 219 }; // "źlID18";
                }
                if (coilType != 0)
                {
                    return new int[] { 220 }; // "źlID19";
                }
            }
            int? angleToDrill1;
            int? angleToDrill2;
            int angleToBend1;


            int angleToBend2;

            int topSideHeight;
            int bottomSideHeight;
            int calculatedHeight;
            int manifoldBetweenHeightCalculated;
            int manifoldBetweenHeightPreferred;
            double preferredCasingDepthCalculated;
            double distanceOutside = 6.5;
            double minCalculatedHeightDrill;
            double minCalculatedHeightBend;


            double rowSpacing = 25.98;
            double openingDistFromManifold = 5;
            double borderDist = 1.5;
            double flangeConnectionHeight = 140;


            // Example: 4 rows, a 28 mm header and no extra spacing give 3·25.98 − 28 = 49.94.
            double distBetwMan = (noOfRows - 1) * rowSpacing - headerSize - spaceBetweenManifold;




            /////////Patikrina ar distancija MINUS yra patenkinama kampu ir pagal headerio dydi

            if (SalygaPlus(distBetwMan, headerSize, 14.92, 0, 1))
            { angleToDrill1 = 0; }
            else if (SalygaPlus(distBetwMan, headerSize, 16.97, 15, 1))
            { angleToDrill1 = 15; }
            else if (SalygaPlus(distBetwMan, headerSize, 19.02, 30, 1))
            { angleToDrill1 = 30; }
            else if (SalygaPlus(distBetwMan, headerSize, 21.21, 45, 1))
            { angleToDrill1 = 45; }
            else if (SalygaPlus(distBetwMan, headerSize, 23.66, 60, 1))
            { angleToDrill1 = 60; }
            else if (freezSensor)
            {
                return new int[] { 215 }; // "źlID14";
            }
            else
            { angleToDrill1 = null; }


            /////////Patikrina ar distancija MINUS yra patenkinama kampu ir pagal headerio dydi

            if (SalygaMinus(distBetwMan, headerSize, 14.92, 0, 1))
            { angleToBend1 = 0; }
            else if (SalygaMinus(distBetwMan, headerSize, 16.97, 15, 1))
            { angleToBend1 = -15; }
            else if (SalygaMinus(distBetwMan, headerSize, 19.02, 30, 1))
            { angleToBend1 = -30; }
            else
            { angleToBend1 = -45; }


            /////////Patikrina ar distancija PLIUS yra patenkinama kampu ir pagal headerio dydi////

            if (SalygaPlus(distBetwMan, headerSize, 14.92, 0, 2))
            { angleToDrill2 = 0; }
            else if (SalygaPlus(distBetwMan, headerSize, 16.97, 15, 2))
            { angleToDrill2 = 15; }
            else if (SalygaPlus(distBetwMan, headerSize, 19.02, 30, 2))
            { angleToDrill2 = 30; }
            else if (SalygaPlus(distBetwMan, headerSize, 21.21, 45, 2))
            { angleToDrill2 = 45; }
            else if (SalygaPlus(distBetwMan, headerSize, 23.66, 60, 2))
            { angleToDrill2 = 60; }
            else if (SalygaPlus(distBetwMan, headerSize, 26.49, 75, 2))
            { angleToDrill2 = 75; }
            else if (SalygaPlus(distBetwMan, headerSize, 30, 90, 2))
            { angleToDrill2 = 90; }
            else
            { angleToDrill2 = null; }


            /////Patikrina ar distancija yra patenkinama i kampa pagal headeri//////

            if (SalygaMinus(distBetwMan, headerSize, 14.92, 0, 2))
            { angleToBend2 = 0; }
            else if (SalygaMinus(distBetwMan, headerSize, 16.97, 15, 2))
            { angleToBend2 = -15; }
            else if (SalygaMinus(distBetwMan, headerSize, 19.02, 30, 2))
            { angleToBend2 = -30; }
            else
            { angleToBend2 = -45; }


            ///////////Check if null and return value/////////

            if (angleToDrill1 == null || angleToDrill2 == null)
            {
                // Addition binds tighter than ??, so this is (angleToBend1 + angleToDrill1) ?? 0.
                // The top angle becomes 0 when angleToDrill1 is null, and the bottom falls back to
                // angleToBend2 when angleToDrill2 is null.
                topSideHeight = angleToBend1 + angleToDrill1 ?? 0;
                bottomSideHeight = angleToDrill2 ?? angleToBend2;
            }
            else
            {
                topSideHeight = angleToBend1 + angleToDrill1.Value;
                bottomSideHeight = angleToBend2 + angleToDrill2.Value;
            }


            // Maps angles from 0 to 90 to their extra clearance. A negative or unlisted angle sum
            // matches no row and leaves its clearance at 0.
            double[,] angleHeightAABB = { { 0, 0 }, { 15, 16.97 }, { 30, 19.02 }, { 45, 21.21 }, { 60, 23.66 }, { 75, 26.49 }, { 90, 30 } };

            double bendMinusC = 0;
            double bendPlusC = 0;
            for (int j = 0; j < angleHeightAABB.GetLength(0); j++)
            {
                if (angleHeightAABB[j, 0] == topSideHeight)
                {
                    bendMinusC = angleHeightAABB[j, 1];
                }
                if (angleHeightAABB[j, 0] == bottomSideHeight)
                {
                    bendPlusC = angleHeightAABB[j, 1];
                }
            }

            // tan/√(tan²+1) equals the sine for angles below 90°, so this is (r + c)·sin θ. A
            // negative angle gives a negative offset. Example: a 28 mm header at −45° gives
            // 14·sin(−45°), which rounds to −9.9.
            double x0 = (headerSize / 2 + bendMinusC) * Tangens(topSideHeight) / Math.Sqrt(Math.Pow(Tangens(topSideHeight), 2) + 1);
            double xp0 = Math.Round((headerSize / 2 + bendPlusC) * Tangens(bottomSideHeight) / Math.Sqrt(Math.Pow(Tangens(bottomSideHeight), 2) + 1), 1, MidpointRounding.AwayFromZero);

            x0 = Math.Round(x0, 1, MidpointRounding.AwayFromZero);


            if (noOfRows == 1)
            {
                // One row uses a fixed minimum. Otherwise it is the row span plus 41.1. Example: 4
                // rows give 77.94 + 41.1 = 119.04.
                minCalculatedHeightBend = 67.08;
            }
            else
            {
                minCalculatedHeightBend = (noOfRows - 1) * rowSpacing + 41.1;
            }

            if (freezSensor)
            {
                // Sums the outside distance, both header halves, both offsets, the row span, the
                // opening distance and the border. With a sensor the top offset x0 is used;
                // otherwise the bottom offset xp0 is used. Example without a sensor: 6.5 + 14 −
                // 9.9 + 77.94 − 9.9 + 14 + 5 + 1.5 = 99.14.
                minCalculatedHeightDrill = distanceOutside + headerSize / 2 + x0 + (noOfRows - 1) * rowSpacing + x0 + headerSize / 2 + openingDistFromManifold + borderDist;
            }
            else
            {
                minCalculatedHeightDrill = distanceOutside + headerSize / 2 + xp0 + (noOfRows - 1) * rowSpacing + xp0 + headerSize / 2 + openingDistFromManifold + borderDist;
            }


            if (preferredDepth == 0)
            {
                // The larger minimum is capped at 760 and then rounded up to the 30 mm chart.
                // Since 760 is on the chart, Min always finds a value. Example: 119.04 rounds up
                // to 130.
                preferredCasingDepthCalculated = Math.Max(minCalculatedHeightDrill, minCalculatedHeightBend);
                if (preferredCasingDepthCalculated > 760)
                {
                    preferredCasingDepthCalculated = 760;
                }

                calculatedHeight = tubesFromBottomChart.Where(x => x >= preferredCasingDepthCalculated).Min();
                if (coilType == (int)CoilType.H2OUpBot)
                {
                    // H2OUpBot coils add the 140 mm flange connection height on top of the charted
                    // value.
                    calculatedHeight += (int)flangeConnectionHeight;
                }
            }
            else
            {
                // With a preferred depth, the minimum is clamped to 100..760 and rounded up to the
                // 10 mm chart. The preferred depth is then used if it is larger. A preferredDepth
                // above 760 leaves the chart query empty, and Min throws
                // InvalidOperationException.
                preferredCasingDepthCalculated = Math.Max(minCalculatedHeightDrill, minCalculatedHeightBend);

                if (preferredCasingDepthCalculated > 760)
                {
                    preferredCasingDepthCalculated = 760;
                }
                else if (preferredCasingDepthCalculated < 100)
                {
                    preferredCasingDepthCalculated = 100;
                }
                calculatedHeight = preferredManifoldDepthCalculatedChart.Where(x => x >= preferredCasingDepthCalculated).Min();
                if (coilType == (int)CoilType.H2OUpBot)
                {
                    calculatedHeight += (int)flangeConnectionHeight;
                }

                if (calculatedHeight < preferredDepth)
                {
                    calculatedHeight = preferredManifoldDepthCalculatedChart.Where(x => x >= preferredDepth).Min();
                }
            }


            if (freezSensor)
            {
                // With a sensor only one x0 offset is added. The preferred part centres the row
                // span in the height, and for H2OUpBot it centres it in the space above the flange
                // connection.
                manifoldBetweenHeightCalculated = (int)Math.Round(rowSpacing * (noOfRows - 1) + x0, 0, MidpointRounding.AwayFromZero);
                manifoldBetweenHeightPreferred = (int)Math.Round(0.5 * calculatedHeight - rowSpacing * (noOfRows - 1) / 2 - x0, 0, MidpointRounding.AwayFromZero);

                if (coilType == (int)CoilType.H2OUpBot)
                {
                    manifoldBetweenHeightPreferred = (int)flangeConnectionHeight + (int)Math.Round(0.5 * (calculatedHeight - flangeConnectionHeight) - rowSpacing * (noOfRows - 1) / 2 - x0, 0, MidpointRounding.AwayFromZero);
                }
            }
            else
            {
                // Without a sensor both xp0 offsets enter. Example: round(77.94 − 19.8) = 58, and
                // the preferred part is round(65 − 38.97 + 9.9) = 36.
                manifoldBetweenHeightCalculated = (int)Math.Round(rowSpacing * (noOfRows - 1) + 2 * xp0, 0, MidpointRounding.AwayFromZero);
                manifoldBetweenHeightPreferred = (int)Math.Round(0.5 * calculatedHeight - rowSpacing * (noOfRows - 1) / 2 - xp0, 0, MidpointRounding.AwayFromZero);
                if (coilType == (int)CoilType.H2OUpBot)
                {
                    manifoldBetweenHeightPreferred = (int)flangeConnectionHeight + (int)Math.Round(0.5 * (calculatedHeight - flangeConnectionHeight) - rowSpacing * (noOfRows - 1) / 2 - xp0, 0, MidpointRounding.AwayFromZero);
                }
            }


            // The remaining height after the calculated and preferred parts. Example: 130 − 58 −
            // 36 = 36.
            int heightBetweenManifold = calculatedHeight - manifoldBetweenHeightCalculated - manifoldBetweenHeightPreferred;

            collector[0] = 0; //Code of error, default 0.
            collector[1] = heightBetweenManifold;
            collector[2] = manifoldBetweenHeightCalculated;
            collector[3] = manifoldBetweenHeightPreferred;
            collector[4] = calculatedHeight;

            return collector;
        }
        double Radians(int angle)
        {
            return angle * (Math.PI / 180);
        }

        /// <summary>
        /// Tests whether a + value3·(header/2 + value1)·sin(value2) is non-negative. value3 of 1 or
        /// 2 counts the offset once or twice. Example: 49.94 with angle 0 holds at once, so the
        /// drill angle is 0.
        /// </summary>
        static bool SalygaPlus(double a, double header, double value1, int value2, int value3)
        {
            return (a + value3 * ((header / 2 + value1) * (Tangens(value2) / Math.Sqrt(Math.Pow(Tangens(value2), 2) + 1)))) >= 0;
        }
        /// <summary>
        /// Tests whether a − value3·(header/2 + value1)·sin(value2) is at most zero. Example: 49.94
        /// against 28 mm at 30° subtracts only 16.51, so it fails and the bend angle falls through
        /// to −45.
        /// </summary>
        static bool SalygaMinus(double a, double header, double value1, int value2, int value3)
        {
            return (a - value3 * ((header / 2 + value1) * (Tangens(value2) / Math.Sqrt(Math.Pow(Tangens(value2), 2) + 1)))) <= 0;
        }
        static double Tangens(int angle)
        {
            // Degrees to radians, then tangent. At 90° Math.Tan returns a very large finite value
            // rather than infinity, so the sine form in SalygaPlus still yields about 1.
            return Math.Tan(angle * (Math.PI / 180));
        }

        internal static int TubesQuantPerHeight(int finnedHeight)
        {
            // Integer division on a 30 mm pitch. Example: 480 gives 16 tubes, and 500 also gives
            // 16.
            return finnedHeight / 30;
        }

        internal static int TubesQuantPCoil(int tubQuantPh, int noOfRows)
        {
            // Rows above 12 are capped, so 16 rows count as 12 rows of tubes.
            noOfRows = Math.Min(noOfRows, 12);
            return tubQuantPh * noOfRows;
        }

        /// <summary>
        /// A thick foil or any nonzero foil type gives 0.00015. Otherwise a fine pitch gives
        /// 0.00010: at most 0.0026 for G2, or at most 0.0024 for G1. Coarser pitches give 0.00015.
        /// </summary>
        public static double FinsAlThickness(GeometryType geometryType, double finPitch, int foilType, bool thickFoil)
        {
            if (thickFoil)
                return 0.00015;
            if (foilType != 0)
                return 0.00015;
            else if (geometryType == GeometryType.G2 && finPitch <= 0.0026)
            {
                return 0.00010;
            }
            else if (geometryType == GeometryType.G2 && finPitch > 0.0026)
            {
                return 0.00015;
            }
            else if (geometryType == GeometryType.G1 && finPitch <= 0.0024)
            {
                return 0.00010;
            }
            else
            {
                return 0.00015;
            }
        }

        internal static int FinsQuantPCoil(int finnedLength, double finPitch)
        {
            // Length in metres divided by pitch, floored, minus one. Example: 1000 mm at 0.0024
            // gives floor(416.7) − 1 = 415.
            return (int)(Math.Floor(0.001 * finnedLength / finPitch) - 1.0);
        }
        /// <summary>
        /// CoolProp humid-air query. Temperature goes in Kelvin, relative humidity in percent is
        /// scaled to a fraction, and pressure is in Pa.
        /// </summary>
        internal static double GetHumidityRatio(double tDry, double relHum, int atmPressure)
        {
            return CoolProp.HAPropsSI("W", "T", 273.15 + tDry, "R", 0.01 * relHum, "P", atmPressure);
        }

        internal static double GetRelHumFromHumRatio(double tDry, double x, int atmPressure)
        {
            // Converts the fraction back to percent and caps it at 100, so supersaturated states
            // read as 100.
            return Math.Min(100.0 * CoolProp.HAPropsSI("R", "T", 273.15 + tDry, "W", x, "P", atmPressure), 100);
        }
        internal static double GetSpecAirHeatCapacity(double tDry, double relHum, int atmPressure)
        {
            return CoolProp.HAPropsSI("cp", "T", 273.15 + tDry, "R", 0.01 * relHum, "P", atmPressure);
        }
        internal static double GetSpecAirHeatCapacityFromHumRatio(double tDry, double humRatio, int atmPressure)
        {
            return CoolProp.HAPropsSI("cp", "T", 273.15 + tDry, "W", humRatio, "P", atmPressure);
        }
        internal static double GetEnthalpyFromHumRatio(double tDry, double humRatio, int atmPressure)
        {
            // Hda is the enthalpy per kilogram of dry air, which keeps it consistent with mass
            // flows of dry air.
            return CoolProp.HAPropsSI("Hda", "T", 273.15 + tDry, "W", humRatio, "P", atmPressure);
        }
        internal static double GetEnthalpyFromRelHum(double tDry, double relHum, int atmPressure)
        {
            return CoolProp.HAPropsSI("Hda", "T", 273.15 + tDry, "R", 0.01 * relHum, "P", atmPressure);
        }
        internal static double GetDewTemp(double tDry, double relHum, int atmPressure)
        {
            // Returns the dew point in °C by subtracting 273.15 from the Kelvin result.
            return CoolProp.HAPropsSI("D", "T", 273.15 + tDry, "R", 0.01 * relHum, "P", atmPressure) - 273.15;
        }

        internal static double GetTempFromHumRatio(double h, double humRatio, int atmPressure)
        {
            return CoolProp.HAPropsSI("T", "H", h, "W", humRatio, "P", atmPressure) - 273.15;
        }

        internal static double GetAirDensity(int atmPressure, double tDry, double relHum)
        {
            // Vha is the volume per kilogram of humid air, so its reciprocal is the humid-air
            // density.
            return 1.0 / CoolProp.HAPropsSI("Vha", "T", 273.15 + tDry, "P", atmPressure, "R", 0.01 * relHum);
        }
        internal static double GetWaterHeatCapacity(double temperature, FluidType glikolis, double mf, int waterPressure)
        {
            // The temperature is clamped to just above the mixture's freezing point and to at most
            // 99.99 °C before CoolProp is queried. Clean water, with a freezing point of 0, is
            // therefore evaluated at no less than 0.001 °C.
            double freezingTemp = GetFluidFreezingTemperature(glikolis, mf);

            temperature = Math.Max(temperature, freezingTemp + 0.001);
            temperature = Math.Min(temperature, 99.99);
            double tk = temperature + 273.15;
            string fluidName;
            switch (glikolis)
            {
                case FluidType.CleanWater:
                    return CoolProp.PropsSI("C", "T", tk, "P", waterPressure, "Water");
                case FluidType.WaterEthylene:
                    // Concatenating a double uses the current culture, so a decimal comma is
                    // turned into a dot. Example: 32,5 becomes "MEG-32.5%".
                    fluidName = "MEG-" + mf + "%";
                    fluidName = fluidName.Replace(',', '.');
                    return CoolProp.PropsSI("C", "T", tk, "P", waterPressure, "INCOMP::" + fluidName);
                case FluidType.WaterPropylene:
                    fluidName = "MPG-" + mf + "%";
                    fluidName = fluidName.Replace(',', '.');
                    return CoolProp.PropsSI("C", "T", tk, "P", waterPressure, "INCOMP::" + fluidName);
                case FluidType.WaterHycool:
                    fluidName = "HY30";
                    fluidName = fluidName.Replace(',', '.');
                    return CoolProp.PropsSI("C", "T", tk, "P", waterPressure, "INCOMP::" + fluidName);
                // Unlisted fluid types return 123 instead of a property value. GetFluidDensity,
                // GetFluidFreezingTemperature, GetWaterDynamicViscosity and
                // GetWaterThermalConductivity do the same.
                default: return 123;
            }
        }
        internal static double GetFluidDensity(double temperature, FluidType glikolis, double mf, int waterPressure = 250000)
        {
            double freezingTemp = GetFluidFreezingTemperature(glikolis, mf);

            temperature = Math.Max(temperature, freezingTemp + 0.001);
            temperature = Math.Min(temperature, 99.99);
            double tk = temperature + 273.15;
            string fluidName;
            switch (glikolis)
            {
                case FluidType.CleanWater:
                    return CoolProp.PropsSI("D", "T", tk, "P", waterPressure, "Water");
                case FluidType.WaterEthylene:
                    fluidName = "MEG-" + mf + "%";
                    fluidName = fluidName.Replace(',', '.');
                    return CoolProp.PropsSI("D", "T", tk, "P", waterPressure, "INCOMP::" + fluidName);
                case FluidType.WaterPropylene:
                    fluidName = "MPG-" + mf + "%";
                    fluidName = fluidName.Replace(',', '.');
                    return CoolProp.PropsSI("D", "T", tk, "P", waterPressure, "INCOMP::" + fluidName);
                case FluidType.WaterHycool:
                    fluidName = "HY30";
                    fluidName = fluidName.Replace(',', '.');
                    return CoolProp.PropsSI("D", "T", tk, "P", waterPressure, "INCOMP::" + fluidName);
                default: return 123;
            }
        }

        internal static double GetFluidFreezingTemperature(FluidType glikolis, double mf)
        {
            switch (glikolis)
            {
                case FluidType.CleanWater:
                    return 0;
                case FluidType.WaterEthylene:
                    return CoolProp.Props1SI(("INCOMP::MEG-" + mf + "%").Replace(',', '.'), "T_FREEZE") - 273.15;
                case FluidType.WaterPropylene:
                    return CoolProp.Props1SI(("INCOMP::MPG-" + mf + "%").Replace(',', '.'), "T_FREEZE") - 273.15;
                case FluidType.WaterHycool:
                    // Hycool is given a fixed freezing point of −30 °C instead of one queried from
                    // CoolProp, so the temperature clamp for HY30 starts at −29.999.
                    return -30;
                default: return 123;
            }
        }

        [HandleProcessCorruptedStateExceptions]
        internal static double GetWaterDynamicViscosity(double temperature, FluidType glikolis, double mf, int waterPressure)
        {
            double freezingTemp = GetFluidFreezingTemperature(glikolis, mf);

            temperature = Math.Max(temperature, freezingTemp + 0.001);
            temperature = Math.Min(temperature, 99.99);
            double tk = temperature + 273.15;
            double V1 = 0;
            string fluidName = "";
            switch (glikolis)
            {
                case FluidType.CleanWater:
                    V1 = CoolProp.PropsSI("V", "T", tk, "P", waterPressure, "Water");
                    break;
                case FluidType.WaterEthylene:
                    fluidName = "MEG-" + mf + "%";
                    fluidName = fluidName.Replace(',', '.');
                    V1 = CoolProp.PropsSI("V", "T", tk, "P", waterPressure, "INCOMP::" + fluidName);
                    break;
                case FluidType.WaterPropylene:
                    fluidName = "MPG-" + mf + "%";
                    fluidName = fluidName.Replace(',', '.');
                    V1 = CoolProp.PropsSI("V", "T", tk, "P", waterPressure, "INCOMP::" + fluidName);
                    break;
                case FluidType.WaterHycool:
                    fluidName = "HY30";
                    fluidName = fluidName.Replace(',', '.');
                    V1 = CoolProp.PropsSI("V", "T", tk, "P", waterPressure, "INCOMP::" + fluidName);
                    break;
                default: return 123;
            }
            return V1;
        }
        internal static double GetAirDynamicViscosity(double tDry, double relHum, int atmPressure)
        {
            return CoolProp.HAPropsSI("M", "T", 273.15 + tDry, "R", 0.01 * relHum, "P", atmPressure);
        }
        /// <summary>
        /// Dimensionless as long as all inputs use consistent SI units.
        /// </summary>
        internal static double GetReynoldsNumber(double diameter, double velocity, double density, double viscosity)
        {
            return diameter * velocity * density / viscosity;
        }

        internal static double GetPrandtlNumber(double averDynVisc, double averSpecHeat, double thermalConduct)
        {
            return averDynVisc * averSpecHeat / thermalConduct;
        }

        internal static double GetWaterThermalConductivity(double temperature, FluidType glikolis, double mf, int waterPressure)
        {
            double freezingTemp = GetFluidFreezingTemperature(glikolis, mf);

            temperature = Math.Max(temperature, freezingTemp + 0.001);
            temperature = Math.Min(temperature, 99.99);
            double tk = 273.15 + temperature;
            string fluidName = "";

            switch (glikolis)
            {
                case FluidType.CleanWater:
                    return CoolProp.PropsSI("L", "T", tk, "P", waterPressure, "Water");
                case FluidType.WaterEthylene:
                    fluidName = "MEG-" + mf + "%";
                    fluidName = fluidName.Replace(',', '.');
                    return CoolProp.PropsSI("L", "T", tk, "P", waterPressure, "INCOMP::" + fluidName);
                case FluidType.WaterPropylene:
                    fluidName = "MPG-" + mf + "%";
                    fluidName = fluidName.Replace(',', '.');
                    return CoolProp.PropsSI("L", "T", tk, "P", waterPressure, "INCOMP::" + fluidName);
                case FluidType.WaterHycool:
                    fluidName = "HY30";
                    fluidName = fluidName.Replace(',', '.');
                    return CoolProp.PropsSI("L", "T", tk, "P", waterPressure, "INCOMP::" + fluidName);
                default: return 123;
            }

        }

        internal static double GetAirThermalConductivity(double tDry, double relHum, int atmPressure)
        {
            return CoolProp.HAPropsSI("K", "T", 273.15 + tDry, "R", 0.01 * relHum, "P", atmPressure);
        }

        internal static double GetFoulingFactor(double reyNumber)
        {
            // Smooth-tube friction factor (1.82·log10 Re − 1.64)^−2. GetNusseltNumber passes it
            // into the turbulent correlation.
            return Math.Pow(1.82 * Math.Log10(reyNumber) - 1.64, -2.0);
        }

        /// <summary>
        /// Reynolds numbers up to 2000 use the laminar correlation, and 3000 and above use the
        /// turbulent one. Between them, a quadratic passes through both end values and through
        /// 0.45·y0 + 0.55·y1 at 2500, so the curve is continuous at both bounds. The finned length
        /// is converted from mm to metres for both correlations.
        /// </summary>
        internal static double GetNusseltNumber(double reyNumber, double prandtlNumber, double inDiameter, double finnedLength)
        {
            if (reyNumber <= 2000)
            {
                return edwardsNusselt(reyNumber, prandtlNumber, inDiameter, 0.001 * finnedLength);
            }
            else if (reyNumber >= 3000)
            {
                return gnielinskiNusselt(reyNumber, prandtlNumber, GetFoulingFactor(reyNumber), inDiameter, 0.001 * finnedLength);
            }
            else
            {

                // Tarpas 
                double x0, y0, x, x1, y1;
                x0 = 2000.0;
                x1 = 3000.0;
                x = 2500;
                y0 = edwardsNusselt(x0, prandtlNumber, inDiameter, 0.001 * finnedLength);
                y1 = gnielinskiNusselt(x1, prandtlNumber, GetFoulingFactor(x1), inDiameter, 0.001 * finnedLength);
                double k1, k2, k3,k4;
                // k1 and k2 express the midpoint condition once the end-point constraint has been
                // substituted, so k3 = k1/k2 is the linear coefficient. k4 then makes the curve
                // hit y1 at 3000, and z1 makes it hit y0 at 2000.
                k1 = (0.45 * y0 + 0.55 * y1) - y0 - (y1 - y0) * (x * x - x0 * x0) / (x1 * x1 - x0 * x0);
                k2 = x - x0 - (x * x - x0 * x0) * (x1 - x0) / (x1 * x1 - x0 * x0);
                k3 = k1 / k2;
                k4 = (y1 - y0 - k3 * (x1 - x0)) / (x1 * x1 - x0 * x0);

                double z1 = y0 - k4 * x0 * x0 - k3 * x0;

                return k4 * reyNumber * reyNumber + k3 * reyNumber + z1;
            }

        }
        static double edwardsNusselt(double reyNumber, double prandtlNumber, double inDiameter, double finnedLength)
        {
            // Laminar developing-flow form: 3.657 plus a term in Re·Pr·d/L that rises with
            // Re·Pr·d/L.
            return 3.657 + 0.0668 * reyNumber * prandtlNumber * inDiameter / finnedLength / (1 + 0.04 * Math.Pow(reyNumber * prandtlNumber * inDiameter / finnedLength, 2.0 / 3.0));
        }
        static double gnielinskiNusselt(double reyNumber, double prandtlNumber, double foulFactor, double inDiameter, double finnedLength)
        {
            // Turbulent form using the friction factor passed in as foulFactor. The last factor (1
            // + (d/L)^(2/3)) raises the value for short tubes.
            return ((foulFactor / 8.0) * (reyNumber - 1000) * prandtlNumber) / (1 + 12.7 * Math.Sqrt(foulFactor / 8.0) * (Math.Pow(prandtlNumber, 2.0 / 3.0) - 1)) * (1 + Math.Pow(inDiameter / finnedLength, 2.0 / 3.0));
        }
        static double haussenNusselt(double reyNumber, double prandtlNumber, double inDiameter, double finnedLength)
        {
            // Alternative transitional form: 0.116·(Re^(2/3) − 125)·Pr^(1/3) with the same length
            // correction factor.
            return 0.116 * (Math.Pow(reyNumber, 2.0 / 3.0) - 125) * Math.Pow(prandtlNumber, 1.0 / 3.0) * (1 + Math.Pow(inDiameter / finnedLength, 2.0 / 3.0));
        }
        internal static double GetAirOutTempFromCapacity(double coilCapacity, double t1, double airMassFlowRate, double humRatio, int atmPressure)
        {
            // Starting guess: add the capacity per unit mass to the inlet enthalpy at unchanged
            // humidity ratio and read back the temperature. The root search then looks for the
            // outlet temperature whose sensible capacity equals the duty within ±1 K of that
            // guess. A positive capacity raises the temperature.
            double t2guess = GetTempFromHumRatio(GetEnthalpyFromHumRatio(t1, humRatio, atmPressure) + coilCapacity / airMassFlowRate, humRatio, atmPressure);
            return NumMethods.RootFinding(t =>
                SensibleAirCapacity(airMassFlowRate, t1, t, humRatio, humRatio, atmPressure) - coilCapacity,
                t2guess - 1, t2guess + 1, 0.0001, false);
        }
        internal static double SensibleAirCapacity(double massFlowRate, double t1, double t2, double x1, double x2, int atmPressure)
        {
            // Mean of the inlet and outlet specific heats times mass flow and temperature change.
            // The sign follows t2 − t1.
            return massFlowRate * 0.5 * (GetSpecAirHeatCapacityFromHumRatio(t1, x1, atmPressure) + GetSpecAirHeatCapacityFromHumRatio(t2, x2, atmPressure)) * (t2 - t1);
        }
        internal static double LatentAirCapacity(double massFlowRate, double x1, double x2, double t1, double t2, int atmPressure)
        {
            // Total enthalpy change minus the sensible part, both taken as magnitudes, so the
            // latent share comes out non-negative whatever the direction of heating or cooling.
            double totalAirCapacity = massFlowRate * Math.Abs(GetEnthalpyFromHumRatio(t1, x1, atmPressure) - GetEnthalpyFromHumRatio(t2, x2, atmPressure));
            double sensAirCapacity = Math.Abs(SensibleAirCapacity(massFlowRate, t1, t2, x1, x2, atmPressure));
            return totalAirCapacity - sensAirCapacity;
        }

        internal static double TotalWaterCapacity(double massFlowRate, double t1, double t2, FluidType glikolis, double mf, int waterPressure = 250000)
        {
            // Integrates the temperature-dependent specific heat from t1 to t2. The result is
            // negative when t2 is below t1.
            return massFlowRate * NumMethods.Integrate(t => GetWaterHeatCapacity(t, glikolis, mf, waterPressure), t1, t2, 0.001);
        }
        internal static double WaterMassFlowFromCapacity(double capacity, double t1, double t2, FluidType glikolis, double mf, int waterPressure)
        {
            return capacity / Math.Abs(NumMethods.Integrate(t => GetWaterHeatCapacity(t, glikolis, mf, waterPressure), t1, t2, 0.001));
        }

        public static double WaterVolFlowFromCapacity(double capacity, double t1, double t2, FluidType glikolis, double mf, int waterPressure = 250000)
        {
            double massFlow = WaterMassFlowFromCapacity(capacity, t1, t2, glikolis, mf, waterPressure);
            double density = GetFluidDensity(t1, glikolis, mf, waterPressure);
            // Mass flow over inlet density gives m³/s, and 3.6e6 converts that to litres per hour.
            // Example: 10000 W from 70 to 50 °C water is about 0.119 kg/s, which is about 439 L/h.
            return 3600000.0 * massFlow / density;
        }
        internal static double GetWaterTempFromFlow(double t1, double duty, double volFlow, FluidType glikolis, double mf, KoiloRezimas rezimas, int waterPressure)
        {
            // volFlow is in litres per hour and is converted back to kg/s with the inlet density.
            double massFlow = volFlow * GetFluidDensity(t1, glikolis, mf, waterPressure) / 3600000;
            double tout = t1;
            switch (rezimas)
            {
                case KoiloRezimas.HW:
                    // First estimate uses the inlet specific heat. HW subtracts the temperature
                    // drop and CW adds the rise. Example: HW at 80 °C, 10000 W and 500 L/h gives
                    // about 0.135 kg/s and a first estimate near 62.4 °C. For CD and DX the outlet
                    // stays at t1.
                    tout = t1 - duty / (GetWaterHeatCapacity(t1, glikolis, mf, waterPressure) * massFlow);
                    break;
                case KoiloRezimas.CW:
                    tout = t1 + duty / (GetWaterHeatCapacity(t1, glikolis, mf, waterPressure) * massFlow);
                    break;
            }
            double outT = tout;
            switch (rezimas)
            {
                case KoiloRezimas.HW:
                    // Refines the estimate by solving for the outlet temperature at which the
                    // integrated capacity equals the duty, searching within ±5 K of the first
                    // estimate. The integration limits are ordered so the capacity comes out
                    // positive in each mode.
                    outT = NumMethods.RootFinding(t => TotalWaterCapacity(massFlow, t, t1, glikolis, mf, waterPressure) - duty,
                        tout - 5.0, tout + 5.0, 0.0001, false);
                    break;
                case KoiloRezimas.CW:
                    outT = NumMethods.RootFinding(t => TotalWaterCapacity(massFlow, t1, t, glikolis, mf, waterPressure) - duty,
                        tout - 5.0, tout + 5.0, 0.0001, false);
                    break;
            }
            return outT;
        }

        

        internal static double GetCoolerCapacityFromSurfaceTemp(double airMassFlowRate, double t1, double t2, double ts, double x1, double rhOutMax, int atmPressure)
        {
            // Works in the humidity-ratio/enthalpy plane. A straight line runs from the inlet
            // state to the state at surface temperature ts with humidity rhOutMax: ik is its slope
            // and ic0 its enthalpy at zero humidity ratio.
            double xs = GetHumidityRatio(ts, rhOutMax, atmPressure);
            double iA = GetEnthalpyFromHumRatio(t1, x1, atmPressure);
            double ik = (GetEnthalpyFromHumRatio(ts, xs, atmPressure) - iA) / (xs - x1);
            double ic0 = iA - ik * x1; // Ic = 0
            // dabar pagal t2
            double iB = GetEnthalpyFromHumRatio(t2, 0, atmPressure);
            // iB and il describe the line of constant outlet temperature t2. Its intersection with
            // the inlet-to-surface line gives i2, the outlet humidity ratio, from solving ic0 +
            // ik·x = iB + il·x.
            double il = (GetEnthalpyFromHumRatio(t2, 10, atmPressure) - iB) / 10;

            double i2 = (iB - il * 0 - ic0) / (ik - il);
            // Passing t2 before t1 makes the sensible part m·cp·(t1 − t2), which is positive when
            // the air is cooled. The latent part is added to give the total.
            return SensibleAirCapacity(airMassFlowRate, t2, t1, i2, x1, atmPressure) + LatentAirCapacity(airMassFlowRate, x1, i2, t1, t2, atmPressure);
        }

        /// <summary>
        /// Empirical air-side coefficient driven by row count, fin pitch in mm, fin thickness,
        /// outer tube diameter and air Reynolds number, scaled at the end by the air viscosity. Row
        /// counts above 12 are halved with truncation, so 13 becomes 6. The Reynolds number is
        /// raised to at least 251 so that Re − 250 stays at 1 or more.
        /// </summary>
        internal static double CalculateHOcoefficient(int rowsNumber, double airDynViscosity, double airReynolds, double finPitch, double _tubesOuterDiameterAnd2Foil, double finThickeness, int foilType)
        {
            int rowNoMax = rowsNumber;
            if (rowsNumber > 12)
            {
                rowNoMax = (int)(rowsNumber * 0.5);
            }

            airReynolds = Math.Max(airReynolds, 251);

            double AHeatTranfsCoeff = (2.5777319 * Math.Exp(-0.417 * rowNoMax) * Math.Pow(1000 * finPitch, 1.2881) / Math.Pow(finThickeness, 0.795) * Math.Pow(_tubesOuterDiameterAnd2Foil, -0.5087) *
                Math.Pow(airReynolds - 250, 1.0 / (0.0381 * Math.Pow(finThickeness, -0.355)) * (0.5731 * Math.Pow(1000 * finPitch, -0.377)) + 0.0495 * rowNoMax) * (airDynViscosity));

            // Foil types change the result: AlCopper plasma or hydrophilic foil multiplies it by
            // 0.98, Copper plasma foil by 0.95, and any other foil type leaves it unchanged.
            switch (foilType)
            {
                case (int)FoilTypeEnum.AlCopper_Plasma:
                case (int)FoilTypeEnum.AlCopper_Hydrophilic:
                    AHeatTranfsCoeff = 0.98 * AHeatTranfsCoeff;
                    break;
                case (int)FoilTypeEnum.Copper_Plasma:
                    AHeatTranfsCoeff = 0.95 * AHeatTranfsCoeff;
                    break;
            }
            if (rowsNumber > 12)
            {
                // Coils of more than 12 rows take a further 0.98 factor on top of any foil factor.
                AHeatTranfsCoeff = 0.98 * AHeatTranfsCoeff;
            }
            return AHeatTranfsCoeff;
        }
    }
}

/*
 * Sizes a pumping and mixing unit for a water or glycol coil. The constructor derives the fluid
 * flow and capacity, then picks a control valve Kvs from a fixed series by valve authority. After
 * that it either fills in a two-way valve set from its own tables, or selects a pump, builds the
 * product code and looks up the price and an accounting code. Every step runs inside the
 * constructor and writes to properties, and a failing step sets ErrorCode and returns, leaving
 * later properties at their defaults. Setting ErrorCode also loads the matching message from an
 * embedded XML list, and the static arrays at the end are parallel tables indexed by position in
 * KvsList or in the pump name list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using CalcCoil.States;

namespace CalcCoil
{
    public class DorlaniaPPU
    {
        private int _errorCode;
        private double LiquidVolFlowRateCubMeters;
        private double LiquidMassFlowRate;

        private FluidType FluidType;
        private GlycolType GlycolTypeExtended;
        private double GlycolMassFraction;
        private double GlycolVolumeFraction;

        private double WaterInT;
        private double WaterOutT;
        private double valvePD;
        private double PumpMaxPressure;

        public string InspSide { get; private set; }

        /// <summary>
        /// Standard Kvs series in ascending order; its index is also the column index into DNlist,
        /// ConnectSizes and SiurbliaiVisi, so those arrays must keep the same 14 entries in step
        /// with it.
        /// </summary>
        private static double[] KvsList = {0.4, 0.63, 1, 1.6, 2.5, 4.0, 6.3, 10, 16, 25, 40, 60, 90, 150};

        private string PumpCodeName;
        private string PumpCodeNameAlias;


        public double Kvs { get; private set; }
        public int ValveType { get; private set; }
        public double FinalValvePD { get; private set; }
        public double LiquidVolFlowRate { get; private set; }
        public double TotalCapacity { get; private set; }
        public double SecCircuitPD { get; private set; }
        public double PrimCircPD { get; private set; }
        public double Authority { get; private set; }
        public string PumpFullCode { get; private set; }
        public double SafetyOnPressure { get; private set; }
        public string ConnectionSize { get; private set; }
        public CommonCoilCalculation.KoiloRezimas Rezimas { get; private set; }
        public double PrimeCost { get; private set; }
        public string PPUCode { get; private set; }
        public string PPUBuhCode { get; private set; }
        public string WarningMessage { get; private set; }
        public string SelectedValve { get; private set; }
        public string SelectedActuator { get; private set; }

        public string PumpType = "EC";

        /// <summary>
        /// Assigning any code immediately reads the embedded error list, so every code set in this
        /// class must exist there as a matching codeN element.
        /// </summary>
        public int ErrorCode { get { return _errorCode; }
            set { _errorCode = value; SetErrorMessage(_errorCode); }
        }

        public string ErrorMessage { get; internal set; }

        /// <summary>
        /// flowCapacityType 0 means waterFlowRateCapacity is a volume flow and any other value
        /// means a capacity in kW; pressDiff 0 sizes the valve against the coil side, while 10 kPa
        /// or more sizes it against the available pressure less elevation times pressLoss;
        /// valveType 0 selects the two-way tables.
        /// </summary>
        public DorlaniaPPU(double waterFlowRateCapacity, int flowCapacityType, double tempin, double tempout, double coilPresure, double pressDiff, double elevation, double pressLoss, int glycolType = 0, double glycolRatio = 0, int valveType = 1, int operationSide = 0)
        {
            GlycolTypeExtended = (GlycolType)glycolType;
            WaterInT = tempin;
            WaterOutT = tempout;

            // The ratio is checked before anything else, so a value outside 0 to 60 returns with
            // even InspSide unset.
            if (glycolRatio < 0 || glycolRatio > 60)
            {
                ErrorCode = 216; return;
            }
            if (glycolType == 0 || glycolRatio == 0)
            {
                FluidType = FluidType.CleanWater;
                GlycolMassFraction = 0;
            }
            else
            {
                // Volume-based types convert to a mass fraction, and mass-based types and Hycool30
                // convert the other way, both evaluated at the inlet temperature; the mass
                // fraction is what the property calls below use. A type value outside these cases
                // leaves FluidType and both fractions at their defaults.
                switch (GlycolTypeExtended)
                {
                    case GlycolType.NoGlycol:
                        FluidType = FluidType.CleanWater;
                        GlycolVolumeFraction = 0;
                        GlycolMassFraction = 0;
                        break;
                    case GlycolType.WaterEthyleneVolume:
                        FluidType = FluidType.WaterEthylene;
                        GlycolVolumeFraction = glycolRatio;
                        GlycolMassFraction = CommonCoilCalculation.MassRatioFromVol(WaterInT, FluidType, GlycolVolumeFraction);
                        break;
                    case GlycolType.WaterEthyleneMass:
                        FluidType = FluidType.WaterEthylene;
                        GlycolMassFraction = glycolRatio;
                        GlycolVolumeFraction = CommonCoilCalculation.VolRatioFromMass(WaterInT, FluidType, GlycolMassFraction);
                        break;
                    case GlycolType.WaterPropyleneVolume:
                        FluidType = FluidType.WaterPropylene;
                        GlycolVolumeFraction = glycolRatio;
                        GlycolMassFraction = CommonCoilCalculation.MassRatioFromVol(WaterInT, FluidType, GlycolVolumeFraction);
                        break;
                    case GlycolType.WaterPropyleneMass:
                        FluidType = FluidType.WaterPropylene;
                        GlycolMassFraction = glycolRatio;
                        GlycolVolumeFraction = CommonCoilCalculation.VolRatioFromMass(WaterInT, FluidType, GlycolMassFraction);
                        break;
                    case GlycolType.Hycool30:
                        FluidType = FluidType.WaterHycool;
                        GlycolMassFraction = glycolRatio;
                        GlycolVolumeFraction = CommonCoilCalculation.VolRatioFromMass(WaterInT, FluidType, GlycolMassFraction);
                        break;
                }
            }
            
            // Any nonzero operationSide gives L; the letter goes into PPUCode.
            InspSide = operationSide == 0 ? "R" : "L";

            // Density is taken at the mean of the inlet and outlet temperatures and serves both
            // input modes below.
            var avgRho = CommonCoilCalculation.GetFluidDensity(0.5 * (WaterInT + WaterOutT), FluidType, GlycolMassFraction);
            if (flowCapacityType == 0)
            {
                LiquidVolFlowRate = waterFlowRateCapacity;
                // Dividing by 3,600,000 turns L/h times kg/m³ into kg/s; the capacity is made
                // positive so that heating and cooling both report a positive value.
                LiquidMassFlowRate = LiquidVolFlowRate * avgRho / 3600_000.0;
                TotalCapacity = Math.Abs(CommonCoilCalculation.TotalWaterCapacity(LiquidMassFlowRate, WaterInT, WaterOutT, FluidType, GlycolMassFraction));
            }
            else
            {
                TotalCapacity = 1000*waterFlowRateCapacity; //kW --> W
                LiquidVolFlowRate = CommonCoilCalculation.WaterVolFlowFromCapacity(TotalCapacity, WaterInT, WaterOutT, FluidType, GlycolMassFraction);
                LiquidMassFlowRate = LiquidVolFlowRate * avgRho / 3600_000.0;
            }
           

            // Converted to m³/h for the Kv formula and the pump curves.
            LiquidVolFlowRateCubMeters = LiquidVolFlowRate * 0.001;

            // With pressDiff 0 the valve is sized against the coil drop, taken as at least 10 kPa;
            // a pressDiff above 0 but below 10, or a negative one, gives error 241, and a
            // remaining drop of zero or less gives 244.
            if (pressDiff == 0) valvePD = Math.Max(coilPresure, 10);
            else if (pressDiff >= 10) //pressDiff in kPa
            {
               valvePD = pressDiff - (0.001 * elevation * pressLoss);
               if (valvePD <= 0) {ErrorCode = 244; return; }
            }
            else {ErrorCode = 241; return; } 

            // Kv = Q / sqrt(dp in bar), where 0.01 converts kPa to bar. Example: 2 m³/h at 40 kPa
            // gives 2 / sqrt(0.4) = 3.16, and the nearest series value is 2.5 (off by 0.66,
            // against 0.84 for 4.0). Its drop is 100 · (2 / 2.5)² = 64 kPa, and its system
            // authority is 64 / (64 + 40) = 0.615.
            var kvDetermination = LiquidVolFlowRateCubMeters / Math.Sqrt(0.01 * valvePD);
            // On an exact tie the stable OrderBy keeps the smaller Kvs.
            var kvOptimal = KvsList.OrderBy(x => Math.Abs(x - kvDetermination)).First();
            var dpOptimal = 100 * Math.Pow(LiquidVolFlowRateCubMeters / kvOptimal, 2);
            var pvSystemOptimal = dpOptimal / (dpOptimal + valvePD);
            var pvCoilOptimal = dpOptimal / (dpOptimal + coilPresure);

            var indx = Array.IndexOf(KvsList, kvOptimal);
            double kvOneSizeUp, kvOneSizeDown, dpOneSizeUp, dpOneSizeDown;
            // At either end of the series the missing neighbour is replaced by the optimum itself,
            // so the three candidates may contain a duplicate.
            if (indx == 0)
            {
                kvOneSizeDown = kvOptimal;
                kvOneSizeUp = KvsList[indx + 1];
            }
            else if (indx > 0 && indx < KvsList.Length - 1)
            {
                kvOneSizeDown = KvsList[indx - 1];
                kvOneSizeUp = KvsList[indx + 1];
            }
            else
            {
                kvOneSizeDown = KvsList[indx - 1];
                kvOneSizeUp = kvOptimal;
            }

            dpOneSizeDown = 100 * Math.Pow(LiquidVolFlowRateCubMeters / kvOneSizeDown, 2);
            var pvSystemOneSizeDown = dpOneSizeDown / (dpOneSizeDown + valvePD);
            var pvCoilOneSizeDown = dpOneSizeDown / (dpOneSizeDown + coilPresure);

            dpOneSizeUp = 100 * Math.Pow(LiquidVolFlowRateCubMeters / kvOneSizeUp, 2);
            var pvSystemOneSizeUp = dpOneSizeUp / (dpOneSizeUp + valvePD);
            var pvCoilOneSizeUp = dpOneSizeUp / (dpOneSizeUp + coilPresure);

            // Of the three sizes, the one whose authority is nearest 0.5 wins; equal authorities
            // resolve to the optimum first, then to the smaller size.
            var pvCoilBest = new List<double> { pvCoilOptimal, pvCoilOneSizeDown, pvCoilOneSizeUp }.OrderBy(x => Math.Abs(x - 0.5)).First();
            double kvCoilBest, dpCoilBest;
            if (pvCoilBest == pvCoilOptimal)
            {
                kvCoilBest = kvOptimal;
                dpCoilBest = dpOptimal;
            }
            else if (pvCoilBest == pvCoilOneSizeDown)
            {
                kvCoilBest = kvOneSizeDown;
                dpCoilBest = dpOneSizeDown;
            }
            else
            {
                kvCoilBest = kvOneSizeUp;
                dpCoilBest = dpOneSizeUp;
            }
            
            var pvSystemBest = new List<double> { pvSystemOptimal, pvSystemOneSizeDown, pvSystemOneSizeUp }.OrderBy(x => Math.Abs(x - 0.5)).First();
            double kvSystemBest, dpSystemBest;
            if (pvSystemBest == pvSystemOptimal)
            {
                kvSystemBest = kvOptimal;
                dpSystemBest = dpOptimal;
            }
            else if (pvSystemBest == pvSystemOneSizeDown)
            {
                kvSystemBest = kvOneSizeDown;
                dpSystemBest = dpOneSizeDown;
            }
            else
            {
                kvSystemBest = kvOneSizeUp;
                dpSystemBest = dpOneSizeUp;
            }

            // Only one of the two candidate sets is used: coil-based authority when pressDiff is
            // 0, system-based otherwise.
            if (pressDiff == 0)
            { //Alfa - boilerroom
                Authority = pvCoilBest;
                Kvs = kvCoilBest;
                FinalValvePD = dpCoilBest;
            }
            else
            {//Beta and delta - building (coil)
                Authority = pvSystemBest;
                Kvs = kvSystemBest;
                FinalValvePD = dpSystemBest;
            }

            // A larger Kvs lowers the valve drop and so the authority. The two loops walk the
            // series to bring authority into the range above 0.3 and up to 0.8, failing with
            // ProductiveSolutionNotFound at either end, and each pass recomputes drop and
            // authority against the same base as above.
            while (Authority > 0.8)
            {
                if (Authority > 0.8 && indx == KvsList.Length - 1) {ErrorCode = ErrorCodes.ProductiveSolutionNotFound;   return; }
                indx = indx + 1; Kvs = KvsList[indx];
                FinalValvePD = 100 * Math.Pow(LiquidVolFlowRateCubMeters / Kvs, 2);
                Authority = pressDiff == 0 ? FinalValvePD / (FinalValvePD + coilPresure) : FinalValvePD / (FinalValvePD + valvePD);
            }
            // A smaller Kvs raises the drop and with it the authority.
            while (Authority <= 0.3)
            {
                if (Authority <= 0.3 && indx == 0) { ErrorCode = ErrorCodes.ProductiveSolutionNotFound; return; }
                indx = indx - 1; Kvs = KvsList[indx];
                FinalValvePD = 100 * Math.Pow(LiquidVolFlowRateCubMeters / Kvs, 2);
                Authority = pressDiff == 0 ? FinalValvePD / (FinalValvePD + coilPresure) : FinalValvePD / (FinalValvePD + valvePD);
            }
            // The warning does not stop the calculation.
            if (Kvs > 40) WarningMessage += "Selected product (Kvs > 40) currently is not produced. ";

            ValveType = valveType;

            // The two-way branch needs Kvs to appear exactly in KvsList2R, which ends at 10, so a
            // larger size gives error 246. This branch fills the valve, actuator and price, then
            // returns without choosing a pump or building PPUCode.
            if (ValveType == 0)
            {
                indx = Array.IndexOf(KvsList2R, Kvs);
                if (indx == -1){ ErrorCode = 246; return; }

                SelectedValve = valves2R[indx];
                SelectedActuator = actuators2R[indx];
                PrimeCost = prices2R[indx];
                SecCircuitPD = coilPresure;
                return;
            }
            else
            {
                
                // Re-reading the index of the final Kvs aligns indx with the chosen size for the
                // pump column, DNlist and ConnectSizes lookups.
                indx = Array.IndexOf(KvsList, Kvs);
            }


            // The secondary drop is the coil drop plus 3 kPa; pump selection reads it, so it must
            // be set before SiurblioSkaiciavimas runs.
            SecCircuitPD = coilPresure + 3;
            SiurblioSkaiciavimas(indx);
            // An inlet hotter than the outlet means HW; equal temperatures fall to CW.
            Rezimas = WaterInT > WaterOutT ? CommonCoilCalculation.KoiloRezimas.HW : CommonCoilCalculation.KoiloRezimas.CW;

            // Only these two cases can reach here, since other pressDiff values returned earlier.
            if (pressDiff == 0) PrimCircPD = 0;
            else if (pressDiff >= 10) PrimCircPD = valvePD;

            var DN = DNlist[indx];
            
            // Example: HW, right side, DN 20, Kvs 4 and pump alias W2 give PPU-HW-3R-20-4-W2, and
            // the invariant culture keeps 0.63 from being written with a comma. The two-way branch
            // has already returned, so the valve digit here is 3.
            PPUCode = "PPU-" + Rezimas + "-" + (ValveType == 0 ? "2" : "3") + InspSide + "-" + DN.ToString(CultureInfo.InvariantCulture) + "-" + Kvs.ToString(CultureInfo.InvariantCulture) +
               "-" + PumpCodeNameAlias;
            
            ConnectionSize = ConnectSizes[indx];

            // Price rows exist only for HW right-side codes, so the lookup maps CW to HW and the
            // side letter L to R; a CW unit then costs 7 % more up to DN 25 and 6 % more above
            // that. No match leaves PrimeCost at 0.
            var indx1 = Array.IndexOf(finalNames, PPUCode.Replace("CW", "HW").Replace("L-","R-"));
            if (indx1 >= 0)
            {
                PrimeCost = finalPrices[indx1];
                if (Rezimas == CommonCoilCalculation.KoiloRezimas.CW)
                    PrimeCost = PrimeCost * (DN <= 25 ? 1.07 : 1.06);
            }
            PPUBuhCode = "";
            // Each resource line holds an accounting code and a product code separated by a tab.
            // The first line whose second field equals PPUCode exactly supplies PPUBuhCode, which
            // stays empty if none does.
            var resourceName = "CalcCoil.Resources.PPUcodes.txt";
            var codeToFind = PPUCode;

            using (var stream = Assembly.GetExecutingAssembly().
                                        GetManifestResourceStream(resourceName))
            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                string[] lines = Regex.Split(reader.ReadToEnd(), "\r\n|\r|\n");
                foreach (var line in lines)
                {
                    var tmp = line.Split('\t');
                    if (tmp[1] == codeToFind)
                    {
                        PPUBuhCode = tmp[0];
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Walks the candidate rows of SiurbliaiVisi for column indeksas in order and takes the
        /// first pump that fits; if none fits, it sets error 243 and the pump fields stay unset.
        /// </summary>
        private void SiurblioSkaiciavimas(int indeksas)
        {
            // One row per entry of PumpNames: a, b and c give the head in metres as a·Q² + b·Q + c
            // with Q in m³/h, and the fourth value caps it.
            var coefs = new[]
            {
                new[] {0.055029, -1.4575, 3.898, 4},
                new[] {0.014374, -1.5272, 6.2377, 6},
                new[] {0.085298, -2.2049, 9.7983, 7.5},
                new[] {0.018211, -1.3644, 11.228, 7},
                new[] {0.0155, -1.4683, 14.556, 9.9},
                new[] {-0.032967, -0.67423, 15.704, 10.8},
                new[] {-0.012573, -0.40126, 11.78, 8},
                new[] {0.0014544, -0.65633, 15.839, 12.5},
                new[] {-0.0014448, -0.32337, 11.649, 9},
                new[] {-0.0029327, -0.29744, 13.833, 11.5},
                new[] {-0.0018426, -0.13324, 11.545, 10},
                new[] {-0.0018347, -0.079973, 15.206, 12.5},
                new[] {-0.00026973, -0.082987, 16.315, 12}
            };
            // Largest flow in m³/h for each pump, parallel to PumpNames.
            var maxdebits = new[] { 2.4, 3.6, 4.8, 7.2, 8.0, 10.5, 14.5, 18.0, 23.0, 27.0, 38.0, 60.0, 100.0 };

            // Dividing kPa by 9.80665 gives metres of water column.
            var coils_rezisistance_in_mH2O = SecCircuitPD / 9.80665;
            double PumpMaxH;

            for (int i = 0; i <= SiurbliaiVisi.GetLength(0) - 1; i++)
            {
                var PumpName = SiurbliaiVisi[i][indeksas];
                // Empty cells mark columns with fewer candidates.
                if (PumpName != string.Empty)
                {
                    var ind = Array.IndexOf(PumpNames, PumpName);
                    var PumpMaxQ = maxdebits[ind];
                    var PC = PumpCodes[ind];

                    PumpMaxH = Math.Min(coefs[ind][0] * Math.Pow(LiquidVolFlowRateCubMeters, 2) + coefs[ind][1] * LiquidVolFlowRateCubMeters + coefs[ind][2], coefs[ind][3]);

                    var PressureUsageRatio = PumpMaxH - coils_rezisistance_in_mH2O;

                    // Example: 0.5 m³/h in column 0 tries Y15104 first, giving 0.055029·0.25 −
                    // 1.4575·0.5 + 3.898 = 3.18 m, under the 4 m cap. With SecCircuitPD 13 kPa
                    // (1.33 m), and 0.5 below 2.4, it is taken, giving PumpMaxPressure 31.2 kPa
                    // and SafetyOnPressure 18.2 kPa.
                    if (LiquidVolFlowRateCubMeters < PumpMaxQ && PumpMaxH > 0 && PressureUsageRatio > 0)
                    {
                        PumpCodeName = PumpName;
                        PumpCodeNameAlias = PumpNamesAlias[ind];
                        PumpFullCode = PC;
                        PumpMaxPressure = PumpMaxH * 9.80665;
                        SafetyOnPressure = PumpMaxPressure - SecCircuitPD;
                        return;
                    }
                }
            }
            ErrorCode = 243;
        }

        /// <summary>
        /// Reloads and parses the embedded XML on every call, reading root/codeN/message for the
        /// code held in _errorCode; a code without such an element makes the lookup fail.
        /// </summary>
        private void SetErrorMessage(int errorCode)
        {
            var resourceName = "CalcCoil.errorlist.xml";
            string xmlText;

            var assembly = Assembly.GetExecutingAssembly();
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            using (StreamReader reader = new StreamReader(stream)) xmlText = reader.ReadToEnd();

            XmlDocument xDoc = new XmlDocument();
            xDoc.LoadXml(xmlText);

            ErrorMessage = xDoc["root"]["code" + _errorCode]["message"].InnerText;
        }

        #region Hardcoded lists of data
        /// <summary>
        /// Product codes that have a price, parallel to finalPrices; only HW right-side names
        /// appear.
        /// </summary>
        private static readonly string[] finalNames = {
	                "PPU-HW-3R-15-0.4-W1",
	                "PPU-HW-3R-15-0.4-W2",
	                "PPU-HW-3R-15-0.4-W3",
	                "PPU-HW-3R-15-0.63-W1",
	                "PPU-HW-3R-15-0.63-W2",
	                "PPU-HW-3R-15-0.63-W3",
	                "PPU-HW-3R-15-1-W2",
	                "PPU-HW-3R-15-1-W3",
	                "PPU-HW-3R-15-1.6-W2",
	                "PPU-HW-3R-15-1.6-W3",
	                "PPU-HW-3R-15-2.5-W2",
	                "PPU-HW-3R-15-2.5-W3",
	                "PPU-HW-3R-20-4-W2",
	                "PPU-HW-3R-20-4-W3",
	                "PPU-HW-3R-20-4-W4",
	                "PPU-HW-3R-20-4-W5",
	                "PPU-HW-3R-25-6.3-W2",
	                "PPU-HW-3R-25-6.3-W3",
	                "PPU-HW-3R-25-6.3-W4",
	                "PPU-HW-3R-25-6.3-W5",
	                "PPU-HW-3R-25-10-W3",
	                "PPU-HW-3R-25-10-W5",
	                "PPU-HW-3R-25-10-W6",
	                "PPU-HW-3R-32-16-W3",
	                "PPU-HW-3R-32-16-W5",
	                "PPU-HW-3R-32-16-W6",
	                "PPU-HW-3R-32-16-W7",
	                "PPU-HW-3R-40-25-W3",
	                "PPU-HW-3R-40-25-W5",
	                "PPU-HW-3R-40-25-W7",
	                "PPU-HW-3R-40-25-W8",
                    "PPU-HW-3R-50-40-W7",
	                "PPU-HW-3R-50-40-W8",
	                "PPU-HW-3R-50-40-W9"
            };

        private static readonly int[] finalPrices = {
	                411,
	                426,
	                512,
	                411,
	                426,
	                512,
	                420,
	                521,
	                432,
	                533,
	                443,
	                544,
	                485,
	                590,
	                825,
	                833,
	                510,
	                616,
	                849,
	                857,
	                849,
	                894,
	                910,
	                914,
	                960,
	                1214,
	                1540,
	                994,
	                1040,
	                1286,
	                1803,
	                1437,
	                1958,
	                2228
            };

        /// <summary>
        /// Rows are pump choices in order of preference and columns follow KvsList; an empty string
        /// means that row has no candidate for that size.
        /// </summary>
        private static readonly string[][] SiurbliaiVisi = { new[] {"Y15104", "Y15104", "Y15106", "Y15106", "Y15106", "Y15106", "Y15106", "Y25108", "Y25108", "Y25108", "M400508", "M400508", "ST401012", "ST651012"},
                    new[] {"Y15106", "Y15106", "Y25108", "Y25108", "Y25108", "Y25108", "Y25108", "M250510", "M250510", "M250510", "ST401012", "ST401012", "ST501009", "ST801012"},
                    new[] {"Y25108", "Y25108", "", "", "", "M250507", "M250507", "M300512", "M300512", "M400508", "ST501009", "ST501009", "ST501012", "STD801012"},
                    new[] {"", "", "", "", "", "M250510", "M250510", "", "M400508", "ST401012", "", "ST501012", "ST651012", ""},
                    new[] {"", "", "", "", "", "", "", "", "", "", "", "ST651012", "ST801012", ""}
                };

        /// <summary>
        /// PumpNames, PumpNamesAlias, PumpCodes and the coefficient and max-flow arrays in
        /// SiurblioSkaiciavimas all share one index.
        /// </summary>
        private static readonly string[] PumpNames =
               { "Y15104", "Y15106", "Y25108", "M250507", "M250510", "M300512", "M400508", "ST401012",
                    "ST501009", "ST501012", "ST651012", "ST801012", "STD801012" };
        private static readonly string[] PumpNamesAlias =
               { "W1", "W2", "W3", "W4", "W5", "W6", "W7", "W8", "W9", "W10", "W11", "W12", "W13"};

        private static readonly string[] PumpCodes =
                {"Yonos Pico 15/1-4 [130mm]", "Yonos Pico 15/1-6 [130mm]", "Yonos Pico 25/1-8", "Yonos MAXO 25/0,5-7", "Yonos MAXO 25/0,5-10",
                    "Yonos MAXO 30/0,5-12", "Yonos MAXO 40/0,5-8", "STRATOS 40 / 1-12", "STRATOS 50 / 1-9", "STRATOS 50 / 1-12", "STRATOS 65 / 1-12",
                    "STRATOS 80 / 1-12", "STRATOS D 80 / 1-12"};

        /// <summary>
        /// DN and connection thread for each KvsList entry.
        /// </summary>
        private static readonly int[] DNlist = {15, 15, 15, 15, 15, 20, 25, 25, 32, 40, 50, 50, 65, 80 };

        private static readonly string[] ConnectSizes = {"R½", "R½", "R½", "R½", "R½", "R¾", "R1", "R1", "R1¼ ", "R1½", "R2", "R2", "R2½", "R3" };
        #endregion


        #region New conditional products
        /// <summary>
        /// Two-way valve data; all four arrays are indexed by position in KvsList2R.
        /// </summary>
        private static readonly double[] KvsList2R = { 0.25, 0.4, 0.63, 1.0, 1.6, 2.5, 4.0, 6.3, 10 };

        private static readonly string[] valves2R = { "VVP47.10-0.25", "VVP47.10-0.4", "VVP47.10-0.63",
               "VVP47.10-1.0", "VVP47.10-1.6", "VVP47.15-2.5", "VVP45.20-4.0", "VVP45.25-6.3", "VVP45.25-10.0" };

        private static readonly string[] actuators2R = { "SSP61", "SSP61", "SSP61", "SSP61", "SSP61", "SSP61", "SSB61", "SSB61", "SSC61" };

        private static readonly double[] prices2R = { 108, 108, 108, 108, 108, 112, 126, 154, 213 };

        #endregion
    }
}

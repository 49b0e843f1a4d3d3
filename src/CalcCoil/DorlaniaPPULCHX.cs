/*
 * Sizes a unit built around a pump and, for operation type 0, a three-way valve. The constructor
 * picks a Kvs from its series by valve authority, works out the secondary circuit drop, chooses
 * the first pump in the list with enough head and picks the pump connection DN from pipe velocity.
 * It then builds the product code and totals a price, running every step in that order and sharing
 * results through private fields. Setting ErrorCode loads the message from the embedded XML list,
 * and the constructor returns early when no valve size fits.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using CalcCoil.States;

namespace CalcCoil
{
    public class DorlaniaPPULCHX
    {
        /// <summary>
        /// Ascending valve series; DNlist, ValveNames, ValvePrices, ActuatorNames, ActuatorPrices
        /// and ElHeaterPrices are indexed in step with it.
        /// </summary>
        private static double[] KvsList = { 1.6, 2.5, 4.0, 6.3, 10, 16, 25, 40, 63, 100, 160 };

        private double LiquidVolFlowRateCubMeters, LiquidVolFlowRateCubMetersPerSecond;
        public string InspSide { get; private set; }

        private static readonly string[] ValveNames = { "VXG41.1301-1.6", "VXG41.1401-2.5", "VXG41.15-4.0",
               "VXG41.20-6.3",  "VXG41.25-10",   "VXG41.32-16",   "VXG41.40-25", "VXG41.50-40", "VXF43.65-63", "VXF43.80-100", "VXF43.100-160" };
        private static readonly double[] ValvePrices = { 102, 102, 102, 117, 137.66, 152.98, 160, 169.13, 448, 584, 772 };

        private static readonly string[] ActuatorNames = { "SAX619.03", "SAX619.03", "SAX619.03", "SAX619.03", "SAX619.03", "SAX619.03", "SAX619.03", "SAX619.03", "SKC60", "SKC60", "SKC60" };
        private static readonly double[] ActuatorPrices = { 150, 150, 150, 150, 150, 150, 150, 150, 398, 398, 398 };

        private static readonly double[] ElHeaterPrices = { 78, 78, 78, 78, 78, 78, 78, 78, 78, 78, 78 };

        /// <summary>
        /// Pump arrays share one index with the curve coefficients in SiurblioSkaiciavimas.
        /// </summary>
        private static readonly string[] PumpNames = { "MHIL 302", "MHI 403", "MHI 803", "MHI 1603", "MVI 3202" };
        private static readonly double[] PumpPrices = { 187, 220, 249, 333.2, 846 };
        private static readonly double[] FreqConverterPrices = { 159, 159, 177, 215, 257 };

        private static readonly int[] DNlist = { 15, 15, 15, 20, 25, 32, 40, 50, 65, 80, 100 };

        /// <summary>
        /// Parallel to the DN list inside PumpDNSkaiciavimas, not to KvsList.
        /// </summary>
        private static readonly string[] ConnectSizes = { "R½", "R¾", "R1", "R1¼ ", "R1½", "R2" };

        private static readonly string[] actuators2R = { "SSP61", "SSP61", "SSP61", "SSP61", "SSP61", "SSP61", "SSB61", "SSB61", "SSC61" };
        private static readonly double[] prices2R = { 101.25, 101.25, 101.25, 101.25, 101.25, 105.23, 118.53, 144.93, 201.17 };

        private int _errorCode;

        public double Kvs { get; private set; }
        public int OperationType { get; private set; }
        public double FinalValvePD { get; private set; }
        public double LiquidVolFlowRate { get; private set; }
        private double hydrPD1, hydrPD2;

        public double SecCircuitPD { get; private set; }
        public double Authority { get; private set; }
        public string PumpType { get; private set; }
        public double SafetyOnPressure { get; private set; }
        public string ConnectionSize { get; private set; }
        public double PrimeCost { get; private set; }
        public string PPUCode { get; private set; }

        public string WarningMessage { get; private set; }

        public int PumpDN { get; private set; }
        public int ValveDN { get; private set; }

        public string PumpCodeName { get; private set; }

        public int ErrorCode { get { return _errorCode; }
            set { _errorCode = value; SetErrorMessage(_errorCode); }
        }

        public string ErrorMessage { get; internal set; }

        public bool WithCasing { get; private set; }

        /// <summary>
        /// dp2 is the pressure the valve is first sized against and dp1 the drop used for
        /// authority. Any nonzero hasCasing adds the casing price; operType 0 selects the valve
        /// variant and any other value the frequency-converter variant.
        /// </summary>
        public DorlaniaPPULCHX(double waterFlowRate, double dp1, double dp2,
            int hasCasing = 1, int operType = 1, int operationSide = 0)
        {
            LiquidVolFlowRate = waterFlowRate;
            hydrPD1 = dp1;
            hydrPD2 = dp2;
            
            InspSide = operationSide == 0 ? "R" : "L";
            WithCasing = Convert.ToBoolean(hasCasing);

            LiquidVolFlowRateCubMeters = LiquidVolFlowRate * 0.001;
            // Flow is kept in m³/h for Kv and the pump curves, and in m³/s for pipe velocity.
            LiquidVolFlowRateCubMetersPerSecond = (LiquidVolFlowRate * 0.001) / 3600;
            
            valvePD = hydrPD2;

            #region Ankstyvasis skaiciavimas
            kvDetermination = LiquidVolFlowRateCubMeters / Math.Sqrt(0.01 * valvePD);
            // Kvs is first set to 85 % of the computed Kv only to fix a lower bound. OrderBy on a
            // bool puts false first, so kvsMinimum is the smallest series value not below that
            // bound, or 1.6 if every value is below it.
            Kvs = 0.85 * kvDetermination;

            kvsMinimum = KvsList.OrderBy(x => x < Kvs).First();

            var paFull = new double[KvsList.Length];

            // Authority of each size against dp1. Example: 5 m³/h with dp1 = dp2 = 20 kPa gives Kv
            // 11.18 and a minimum of 10. Size 10 drops 25 kPa for an authority of 25 / 45 = 0.56,
            // nearer 0.5 than 6.3 (0.76) or 16 (0.33), so Kvs 10 is kept.
            for (var j = 0; j < KvsList.Length; j++)
            {
                dpOptimal = 100 * Math.Pow(LiquidVolFlowRateCubMeters / KvsList[j], 2);
                paFull[j] = dpOptimal / (dpOptimal + hydrPD1);
            }

            pvCoilBest = paFull.OrderBy(x => Math.Abs(x - 0.5)).First();

            // The loop finds the index of the first size with the chosen authority; each pass
            // gives the same result.
            var pressureIndx = int.MinValue;
            for (var j = 0; j < paFull.Length; j++)
            {
                if (-1 != Array.IndexOf(paFull, pvCoilBest))
                {
                    pressureIndx = Array.IndexOf(paFull, pvCoilBest);
                }
            }

            kvCoilBest = KvsList[pressureIndx];
            // The size is never allowed below kvsMinimum.
            if (kvCoilBest < kvsMinimum)
            {
                kvCoilBest = kvsMinimum;
                pressureIndx = Array.IndexOf(KvsList, kvCoilBest);
            }
            Kvs = kvCoilBest;
            Authority = paFull[pressureIndx];
           // Smaller sizes raise authority and larger ones lower it; authority is pushed into the
           // range above 0.3 up to 0.8, failing at either end of the series.
           while (Authority <= 0.3)
            {
                if (pressureIndx == 0)
                {
                    ErrorCode = ErrorCodes.ProductiveSolutionNotFound;
                    return;
                }
                pressureIndx = pressureIndx - 1;
                Kvs = KvsList[pressureIndx];
                Authority = paFull[pressureIndx];
            }
            while (Authority > 0.8)
            {
                if (pressureIndx == KvsList.Length - 1)
                {
                    ErrorCode = ErrorCodes.ProductiveSolutionNotFound;
                    return;
                }
                pressureIndx = pressureIndx + 1;
                Kvs = KvsList[pressureIndx];
                Authority = paFull[pressureIndx];
            }
            #endregion

            FinalValvePD = 100 * Math.Pow(LiquidVolFlowRateCubMeters / Kvs, 2);
            OperationType = operType;

            // The secondary drop adds 10 kPa to dp1 and dp2, and adds the valve's own drop only in
            // the valve variant; pump selection reads it, so it must be set first.
            SecCircuitPD = dp1 + dp2 + 10; //kPa
            if (OperationType == 0)
            {
                SecCircuitPD += FinalValvePD; // kPa
            }

            #region Siurblio parinkimas
            SiurblioSkaiciavimas();
            #endregion

            #region DN surinkimas
            ValveDN = DNlist[pressureIndx];

            PumpDNSkaiciavimas();

            #region Koloninio numerio sudarymas
            // Example: the valve variant with Kvs 6.3, right side, pump DN 32 and MHI 403 gives
            // PPU-LCHX-3W63-R-32-MHI 403. The frequency variant writes FQ in place of 3W and the
            // Kvs.
            PPUCode = "PPU-LCHX-" +
                (OperationType == 0 ? "3W" + Math.Round(10 * Kvs, 0) : "FQ") + "-" +
                InspSide + "-" + PumpDN.ToString(CultureInfo.InvariantCulture) + "-" + PumpCodeName;
             #endregion

            PumpType = OperationType == 0 ? "AC" : "AC + FC";
            #endregion

            #region Kainosskaiciavimo dalis
            PriceCalculation();
            #endregion
        }

        /// <summary>
        /// Nothing is priced when no pump was chosen. Example: the frequency variant with MHI 403
        /// and a casing sums 220 + 159 + 112.63 + 40 + 40 = 571.63, which times 1.60 gives 914.61.
        /// </summary>
        private void PriceCalculation()
        {
            var indx = Array.IndexOf(PumpNames, PumpCodeName);
            PrimeCost = 0;
            if (indx < 0) return;
            PrimeCost += PumpPrices[indx];
            if (OperationType == 0)
            {
                var indx1 = Array.IndexOf(KvsList, Kvs);
                PrimeCost += ValvePrices[indx1];
                PrimeCost += ActuatorPrices[indx1];
                PrimeCost += ElHeaterPrices[indx1];
                PrimeCost += 19.650718257645966;
            } 
            else
            {
                PrimeCost += FreqConverterPrices[indx];
            }

            PrimeCost += 112.63032900834105;
            PrimeCost += 40;
            if (WithCasing) PrimeCost += 40;

            PrimeCost *= 1.60;
        }
        /// <summary>
        /// For each DN, the mean velocity 4Q / (π·ID²) is compared with a target of (DN/16)^0.6,
        /// and the closest wins. Example: 5000 L/h is 0.00139 m³/s; DN 32 gives 1.36 m/s against
        /// 1.52, closer than DN 25 (2.37 against 1.31) or DN 40 (1.01 against 1.73), so PumpDN is
        /// 32 with R1¼.
        /// </summary>
        private void PumpDNSkaiciavimas()
        {
            var DNs = new[] { 15, 20, 25, 32, 40, 50 };
            var ID = new[] { 0.0161, 0.0217, 0.0273, 0.0360, 0.0419, 0.0531 };
            var Preikvarta = new double[DNs.Length];
            double DNekviv;

            double DD;
            for (var j = 0; j < DNs.Length; j++)
            {
                DNekviv = Math.Pow(DNs[j] / 16.0, 0.6);
                DD = 4 * LiquidVolFlowRateCubMetersPerSecond / (Math.PI * ID[j] * ID[j]);
                Preikvarta[j] = Math.Abs(DD - DNekviv);
            }

            var indx = Array.IndexOf(Preikvarta, Preikvarta.Min());
            PumpDN = DNs[indx];
            ConnectionSize = ConnectSizes[indx];
        }

        /// <summary>
        /// Takes the first pump in list order whose head aQ² + bQ + c, with Q in m³/h, exceeds the
        /// secondary drop in metres. There is no flow limit or head cap here; if nothing fits,
        /// error 243 is set and PumpCodeName stays null, so PriceCalculation yields 0.
        /// </summary>
        private void SiurblioSkaiciavimas()
        {
            var coefs = new[]
            {
                new[] {-0.435501998, -0.9247003, 21.81868132}, //MHIL 302
                new[] {-0.344427245, -0.359778122, 33.13415893}, //MHI 403
                new[] {-0.106738849, -0.112798966, 35.54558824}, //MHI 803
                new[] {-0.036775724, 0.048826174, 35.23076923}, //MHI 1603
                new[] {-0.015671828, 0.16983017, 35.15384615} //MVI 3202
            };

            double PumpMaxH;

            var coils_rezisistance_in_mH2O = SecCircuitPD / 9.80665;


            var j = 0;
            string PumpName;
            do
            {
                PumpName = PumpNames[j];

                PumpMaxH = coefs[j][0] * Math.Pow(LiquidVolFlowRateCubMeters, 2) +
                           coefs[j][1] * LiquidVolFlowRateCubMeters + coefs[j][2];
                // A continue in a do-while jumps to the loop condition, so the next pump is tried.
                if (!(PumpMaxH > coils_rezisistance_in_mH2O)) continue;
                PumpCodeName = PumpName;
                PumpMaxPressure = PumpMaxH * 9.80665;
                SafetyOnPressure = PumpMaxPressure - SecCircuitPD;
                return;
            } while (++j < PumpNames.Length);

            ErrorCode = 243;

        }
        /// <summary>
        /// Same embedded lookup as in DorlaniaPPU: parses the XML on each call and reads
        /// root/codeN/message for _errorCode.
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

        #region Siurblio skaiciavimo kintamieji

        /// <summary>
        /// Working values shared between the constructor steps.
        /// </summary>
        private double kvCoilBest, kvDetermination;

        private double kvsMinimum;

        private double dpOptimal;

        private double PumpMaxPressure;

        private double pvCoilBest;

        private double valvePD; 
        #endregion
    }
}

using CalcCoil.Dimensions;
using CalcCoil.States;
using System;
using System.Linq;

namespace CalcCoil
{
    public abstract class GenericCoil
    {
        public abstract void Calculate();
        public abstract void CalculateFixed();

        public CoilDimensions CoilDimensions { get; private set; }
        public InputData InputData { get; private set; }
        public UsageData UsageData { get; private set; }
        public ErrorInfo ErrorInfo { get; set; }

        /// <summary>
        /// Sets input data for coil's calculation
        /// </summary>
        /// <param name="inputData">inputData as: InputData, including AirParametersIn</param>
        /// <param name="usageData">UsageData as: UsageData, including AirOutTemp, CoilCapacity, 
        /// AtmPressure, Inspection side, RowsNumber, CircuitsNumber, hydraulic pressure drop</param>
        public virtual void SetInputData(InputData inputData, UsageData usageData, CoilDimensions coilDimensions)
        {
            this.InputData = inputData;
            this.UsageData = usageData;
            this.CoilDimensions = coilDimensions;
            this.ErrorInfo = new ErrorInfo { ErrorCode = 0 };
        }

        internal double tSurfaceCalc(double C, double t2, double ha)
        {
            double ts0 = (-(1400.0 * C * UsageData.AtmPressureCorrectionFactor + 1.0) + Math.Sqrt(Math.Max(0.0, Math.Pow(1400.0 * C * UsageData.AtmPressureCorrectionFactor + 1.0, 2.0) - 184.0 * C * UsageData.AtmPressureCorrectionFactor * (C * (10760.0 * UsageData.AtmPressureCorrectionFactor - ha) - t2)))) / 2.0 / 46.0 / C / UsageData.AtmPressureCorrectionFactor;
            return NumMethods.RootFinding(x => tSurfaceCalcHelper(C, t2, ha, x), ts0 - 2.0, ts0 + 2.0, 0.00001, false);
        }

        private double tSurfaceCalcHelper(double C, double t2, double ha, double ts)
        {
            double db = CoolProp.HAPropsSI("Hda", "T", 273.15 + ts, "R", 1.0, "P", UsageData.AtmPressure);
            return ts + C * db - C * ha - t2;
        }
    }
}
namespace CalcCoil.States
{
    public class UsageData
    {
        public double CondensateFlowRate { get; private set; }

        public double PreferredHydraulicPressureDrop { get; private set; }

        public double? AirOutTemp { get; private set; }

        public double CoilCapacity { get; private set; }
        public double CoilLatentCapacity { get; private set; }
        public double CoilSensibleCapacity { get; private set; }
        public double CoilSHR { get; private set; }

        public int RowsNumber { get; private set; }
        public int CircuitsNumber { get; private set; }
        private double airVolFlowrate;
        public double AirVolFlowrate
        {
            get { return airVolFlowrate; }
            private set
            {
                airVolFlowrate = value;
                AirMassFlowrate = AirVolFlowrate * 1.19935927676075 / 3600;
            }
        }
        public double AirMassFlowrate { get; private set; }     // without water in it
        public int AtmPressure { get; private set; }            // atmosferos slegis [Pa]
        public double AtmPressureCorrectionFactor { get; private set; }
        public InspectionSide InspectionSide { get; private set; }

        public ReserveType ReserveType { get; private set; }
        public double MinReserveSurface { get; private set; }
        public double MinReserveCapacity { get; private set; }
        public double CalculatedReserveSurface { get; private set; }
        public double CalculatedReserveCapacity { get; private set; }

        public string ProductName { get; private set; }
        public UsageData(double airVolFlowRate,
                         double hydraulicPressureDrop,
                         double? airOutTemp,
                         double coilCapacity,
                         int rowsNumber,
                         int circuitsNumber,
                         int atmPressure,
                         InspectionSide inspSide,
                         ReserveType reserveType,
                         double reserve,
                         string productName)
        {
            AirVolFlowrate = airVolFlowRate;
            PreferredHydraulicPressureDrop = hydraulicPressureDrop;
            AirOutTemp = airOutTemp;
            CoilCapacity = coilCapacity * 1000;
            RowsNumber = rowsNumber;
            CircuitsNumber = circuitsNumber;
            AtmPressure = atmPressure;
            AtmPressureCorrectionFactor = 1 + 2.0 / 3.0 * (101325.0 / AtmPressure - 1);
            this.InspectionSide = inspSide;
            this.MinReserveCapacity = 0;
            this.MinReserveSurface = 0;

            this.ReserveType = reserveType;
            if (this.ReserveType == ReserveType.CapacityReserve)
                this.MinReserveCapacity = reserve;
            if (this.ReserveType == ReserveType.SurfaceReserve)
                this.MinReserveSurface = reserve;
            this.ProductName = productName;
        }

        internal void setCapacity(double coilCapacity)
        {
            this.CoilCapacity = coilCapacity;
        }
        public void SetRowsCircuits(int rowsNumber, int circuitsNumber)
        {
            this.RowsNumber = rowsNumber;
            this.CircuitsNumber = circuitsNumber;
        }

        internal void setReserves(double capacityReserve, double surfaceReserve)
        {
            this.CalculatedReserveCapacity = capacityReserve;
            this.CalculatedReserveSurface = surfaceReserve;
        }

        internal void setMinReserves(double capacityReserve, double surfaceReserve)
        {
            this.MinReserveCapacity = capacityReserve;
            this.MinReserveSurface = surfaceReserve;
        }

        internal void setCapacities(double sensibleCapacity)
        {
            CoilSensibleCapacity = sensibleCapacity;
            CoilLatentCapacity = CoilCapacity - CoilSensibleCapacity;
            CoilSHR = CoilSensibleCapacity / CoilCapacity;
        }

        internal void setCondensate(double condensate)
        {
            this.CondensateFlowRate = condensate;
        }
    }
}
namespace CalcCoil.Dimensions
{
    /// <summary>
    /// Dėžutės išmatavimų duomenys su tam tikrais jau atliktais skaičiavimais.
    /// </summary>
    public class CoilDimensions
    {
        internal bool finnedHeightTyped;
        internal bool finnedLengthTyped;
        internal bool overallHeightTyped;
        internal bool overallLengthTyped;
        /// <param name="topbottomflange">viršutinis ir apatinis flanšo dydis mm</param>
        /// <param name="connectionLength">jungimų ilgis, mm. Numatytasis 150.</param>
        public CoilDimensions(GeometryType geometryType, int finnedHeight = 0, int finnedLength = 0, int overallHeight = 0, int overallLength = 0,
            double finPitch = 0.0, int foilType = 0, int topbottomflange = 40, int connectionLength = 150, CoilType coilType = CoilType.H2OM1, int preferredCasingDepth = 0, bool thickFoil = false)
        {
            this.GeometryType = geometryType;
            this.FinnedHeight = finnedHeight;
            if (finnedLength > 0)
                FinnedLength = finnedLength;
            this.OverallHeight = overallHeight;
            this.OverallLength = overallLength;
            this.FinPitch = Math.Round(0.001 * finPitch, 4);
            this.FoilType = foilType;
            this.FinThickeness = setFinThickeness(thickFoil);
            this.TopBottomFlange = topbottomflange;

            if (FinnedHeight == 0 && OverallHeight > 0)
                overallHeightTyped = true;
            else if (FinnedHeight > 0 && OverallHeight == 0)
                finnedHeightTyped = true;

            if (FinnedLength == 0 && OverallLength > 0)
                overallLengthTyped = true;
            else if (FinnedLength > 0 && OverallLength == 0)
                finnedLengthTyped = true;

            this.ConnectionLength = connectionLength;
            this.CoilType = coilType;
            _preferredCasingDepth = preferredCasingDepth;

            _tubesInnerDiameter = CommonCoilCalculation.GetInsideTubeDiameter(GeometryType);
            _tubesOuterDiameter = CommonCoilCalculation.GetOutsideTubeDiameter(GeometryType);
        }

        public int FinnedHeight { get; private set; }
        int finnedLength;
        public int FinnedLength
        {
            get { return finnedLength; }
            private set
            {
                if (value < 240) value = 240;
                if (value > 2429) value = 2429;
                finnedLength = value;
            }
        }
        public int OverallHeight { get; private set; }
        public int OverallLength { get; private set; }
        double finPitch;
        public double FinPitch
        {
            get { return finPitch; }
            private set
            {
                if (Constants._availableFinPitches.Contains(value))
                {
                    finPitch = value;
                }
            }
        }
        public CoilType CoilType { get; private set; }
        public GeometryType GeometryType { get; private set; }
        public double FinThickeness { get; private set; }
        public int FoilType { get; private set; }
        public int TopBottomFlange { get; private set; }
        public int ConnectionLength { get; private set; }
        public int LeftRightFlange { get; set; }
        public int CasingDepthTotal { get; set; }
        public int FlansasKolektorius { get; set; }
        /// <summary>
        /// Paviršiaus plotas turint visą nurodytą suskaičiuotą eilių skaičių
        /// </summary>
        public double TotalSurfaceArea { get; private set; }
        /// <summary>
        /// Tubų skaičius per dėžutės aukščio kryptį
        /// </summary>
        public int TubesNumberPerHeight { get; private set; }
        /// <summary>
        /// Lamelių skaičius per dėžutės ilgio kryptį
        /// </summary>
        public int FinsNumberPerCoil { get; private set; }

        /// <summary>
        /// Skaičiavimo programoje panaudotas piešinio kodas
        /// </summary>
        public string SketchCode { get; set; }

        private double setFinThickeness(bool thickFoil)
        {
            return CommonCoilCalculation.FinsAlThickness(this.GeometryType, this.FinPitch, this.FoilType, thickFoil);
        }

        internal int _preferredCasingDepth;
        internal double _tubesInnerDiameter;
        internal double _tubesOuterDiameter;
        internal double _tubesOuterDiameterAnd2Foil;
        internal double _oneRowInternalSurfaceArea;
        internal double _oneRowFinSurfaceArea;
        internal double _oneRowKakliukuArea;
        internal double _oneRowExternalSurfaceArea;
        internal double _intExtAreaRatio;

        internal void setFinPitch(double finPitch)
        {
            this.FinPitch = finPitch;
        }

        internal void setTopBottomFlange(int topBottomFlange)
        {
            this.TopBottomFlange = topBottomFlange;
        }

        internal void setFinnedLength(int finnedLength)
        {
            this.FinnedLength = finnedLength;
        }

        internal void setFinnedHeight(int finnedHeight)
        {
            this.FinnedHeight = finnedHeight;
        }

        internal void setOverallLength(int overallLength)
        {
            OverallLength = overallLength;
        }

        internal void setOverallHeight(int overallHeight)
        {
            OverallHeight = overallHeight;
        }

        internal void setPreferredCasingDepth(int prefferedCasingDepth)
        {
            this._preferredCasingDepth = prefferedCasingDepth;
        }

        internal void calculateFinsAreas()
        {
            FinsNumberPerCoil = CommonCoilCalculation.FinsQuantPCoil(this.FinnedLength, this.FinPitch);
            TubesNumberPerHeight = CommonCoilCalculation.TubesQuantPerHeight(FinnedHeight);
            _tubesOuterDiameterAnd2Foil = _tubesOuterDiameter + 2 * this.FinThickeness;
            _oneRowInternalSurfaceArea = CommonCoilCalculation.GetOneRowInternalSurfaceArea(_tubesInnerDiameter, FinnedLength, TubesNumberPerHeight);
            _oneRowFinSurfaceArea = CommonCoilCalculation.getFinnTransferArea(FinnedHeight, _tubesOuterDiameterAnd2Foil, TubesNumberPerHeight);
            _oneRowKakliukuArea = CommonCoilCalculation.getKakliukuPlotas(TubesNumberPerHeight, FinsNumberPerCoil, _tubesOuterDiameterAnd2Foil, FinPitch);
            _oneRowExternalSurfaceArea = CommonCoilCalculation.GetOneRowExternalSurfaceArea(_oneRowFinSurfaceArea, FinsNumberPerCoil, _oneRowKakliukuArea);
            _intExtAreaRatio = 1 / CommonCoilCalculation.GetExtIntArearatio(_oneRowExternalSurfaceArea, _oneRowInternalSurfaceArea);
        }

        internal void calculateFinsAreas(bool groovedG1)
        {
            calculateFinsAreas();
            if (groovedG1)
            {
                _oneRowInternalSurfaceArea *= 1.572785;
            }
            _intExtAreaRatio = 1 / CommonCoilCalculation.GetExtIntArearatio(_oneRowExternalSurfaceArea, _oneRowInternalSurfaceArea);
        }

        internal void SetTotalSurfaceArea(int rowsNumber)
        {
            TotalSurfaceArea = CommonCoilCalculation.getTotalSurfaceArea(rowsNumber, _oneRowExternalSurfaceArea);
        }

        internal void setConnectionLength(int connectionLength)
        {
            this.ConnectionLength = connectionLength;
        }
    }
}
namespace CalcCoil.States
{
    public class ErrorInfo
    {
        private int _errorCode;
        public int ErrorCode
        {
            get { return _errorCode; }
            set
            {
                _errorCode = value;
                SetErrorMessage(_errorCode);
            }
        }
        public string ErrorMessage { get; private set; }

        private void SetErrorMessage(int errorCode)
        {
            string xmlString = new System.IO.StreamReader(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("CalcCoil.errorlist.xml")).ReadToEnd();
            var xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.XmlResolver = null;
            xmlDoc.LoadXml(xmlString);

            ErrorMessage = xmlDoc["root"]["code" + _errorCode]["message"].InnerText;
        }
    }
    public class WaterCoilResults
    {
        public void SetResults(double _calculatedHydrPd, double _dryAirPressureDrop, double _wetAirPressureDrop, string _coilNomenclature, double _price, double _weight, double _internalVolume, double _productionTime,
            double airVelocity, double fluidVelocity, string _coilCode)
        {
            this.CalculatedWaterPressureDrop = _calculatedHydrPd;
            this.CalculatedAirDryPressureDrop = _dryAirPressureDrop;
            this.CalculatedAirWetPressureDrop = _wetAirPressureDrop;
            this.CoilNomenclature = _coilNomenclature;
            this.CalculatedPrice = _price;
            this.CoilWeight = _weight;
            this.CoilInternalVolume = _internalVolume;
            this.CoilProductionTime = _productionTime;
            this.AirVelocity = airVelocity;
            this.FluidVelocity = fluidVelocity;
            this.CoilCode = _coilCode;
        }
        public double CalculatedAirDryPressureDrop { get; private set; }
        public double CalculatedAirWetPressureDrop { get; private set; }
        public double CalculatedWaterPressureDrop { get; private set; }
        public double CalculatedPrice { get; private set; }
        public string CoilNomenclature { get; private set; }
        public double CoilWeight { get; private set; }
        public double CoilProductionTime { get; private set; }
        public double CoilInternalVolume { get; private set; }
        public double AirVelocity { get; private set; }
        public double FluidVelocity { get; private set; }
        public string CoilCode { get; private set; }
    }
}
namespace CalcCoil.Coils.Water
{
    /// <summary>
    /// Vandeninio šildytuvo ir aušintuvo bendras skaičiavimas
    /// </summary>
    public class ChangeOver
    {
        public WaterHeater WaterHeater { get; private set; }
        public WaterCooler WaterCooler { get; private set; }

        public ChangeOver(WaterHeater wh, WaterCooler wc)
        {
            WaterHeater = wh;
            WaterCooler = wc;
            WaterHeater.InputData.AirParametersIn.setMainParameters(WaterHeater.UsageDataWater.AtmPressure);
            WaterCooler.InputData.AirParametersIn.setMainParameters(WaterHeater.UsageDataWater.AtmPressure);
        }

        //Sujungimas
        public void Calculation()
        {
            bool tooLowCoolerCapacity;
            bool tooLowHeaterCapacity;
            bool coolerHasPressureDrop = WaterCooler.UsageData.PreferredHydraulicPressureDrop > 0;
            bool tooHighHeaterPressureDrop = false;
            bool tooHighCoolerPressureDrop = false;
            bool needToReapeat = false;
            bool doAutoConnectionSize = WaterHeater.WaterCoilDimensions.ConnectionSize == 0;
            do
            {
                needToReapeat = false;
                CoolerCalcHeaterRecalc();
                if (WaterCooler.ErrorInfo.ErrorCode != 0) return;
                var coolerCapacity = WaterCooler.UsageData.CalculatedReserveCapacity;
                var heaterCapacity = WaterHeater.UsageData.CalculatedReserveCapacity;
                CheckCapacityAndPressureDrop(out tooLowHeaterCapacity, out tooLowCoolerCapacity, coolerHasPressureDrop, ref tooHighHeaterPressureDrop, ref tooHighCoolerPressureDrop);
                if (tooLowHeaterCapacity || tooHighHeaterPressureDrop)
                {
                    if (doAutoConnectionSize)
                    {
                        WaterHeater.WaterCoilDimensions.setConnectionSize(0);
                    }
                    WaterHeater.UsageData.setMinReserves(Math.Max(heaterCapacity, 0) + 0.5, 0);
                    HeaterCalcCoolerRecalc();
                    if (WaterHeater.ErrorInfo.ErrorCode != 0) return;
                    CheckCapacityAndPressureDrop(out tooLowHeaterCapacity, out tooLowCoolerCapacity, coolerHasPressureDrop, ref tooHighHeaterPressureDrop, ref tooHighCoolerPressureDrop);
                }
                if (tooLowCoolerCapacity || tooHighCoolerPressureDrop || tooLowHeaterCapacity || tooHighHeaterPressureDrop)
                {
                    if (doAutoConnectionSize)
                    {
                        WaterCooler.WaterCoilDimensions.setConnectionSize(0);
                    }
                    WaterCooler.UsageData.setMinReserves(Math.Max(coolerCapacity, 0) + 0.5, 0);
                    needToReapeat = true;
                }

            } while (needToReapeat && WaterCooler.UsageData.RowsNumber < 12);
        }

        private void CheckCapacityAndPressureDrop(out bool tooLowHeaterCapacity, out bool tooLowCoolerCapacity, bool needToCheckPressureDrop, ref bool tooHighHeaterPressureDrop, ref bool tooHighCoolerPressureDrop)
        {
            tooLowCoolerCapacity = WaterCooler.UsageData.CalculatedReserveSurface - WaterCooler.UsageData.MinReserveSurface < -0.1 || WaterCooler.UsageData.CalculatedReserveCapacity - WaterCooler.UsageData.MinReserveCapacity < -0.1;
            tooLowHeaterCapacity = WaterHeater.UsageData.CalculatedReserveSurface - WaterHeater.UsageData.MinReserveSurface < -0.1 || WaterHeater.UsageData.CalculatedReserveCapacity - WaterHeater.UsageData.MinReserveCapacity < -0.1;
            if (needToCheckPressureDrop)
            {
                tooHighCoolerPressureDrop = WaterCooler.WaterResults.CalculatedWaterPressureDrop > 1.15 * WaterCooler.UsageData.PreferredHydraulicPressureDrop;
                tooHighHeaterPressureDrop = WaterHeater.WaterResults.CalculatedWaterPressureDrop > 1.15 * WaterHeater.UsageData.PreferredHydraulicPressureDrop;
            }
        }

        private void CoolerCalcHeaterRecalc()
        {
            WaterCooler.ErrorInfo.ErrorCode = 0;
            WaterCooler.Calculate();
            if (WaterCooler.ErrorInfo.ErrorCode != 0) return;
            WaterHeater.UsageData.SetRowsCircuits(WaterCooler.UsageData.RowsNumber, WaterCooler.UsageData.CircuitsNumber);
            WaterHeater.CoilDimensions.setFinnedLength(WaterCooler.CoilDimensions.FinnedLength);
            WaterHeater.CoilDimensions.setFinnedHeight(WaterCooler.CoilDimensions.FinnedHeight);
            WaterHeater.WaterCoilDimensions.setConnectionSize(WaterCooler.WaterCoilDimensions.ConnectionSize);

            WaterHeater.ErrorInfo.ErrorCode = 0;
            WaterHeater.CalculateFixed();
        }

        private void HeaterCalcCoolerRecalc()
        {
            WaterHeater.ErrorInfo.ErrorCode = 0;
            WaterHeater.Calculate();
            if (WaterHeater.ErrorInfo.ErrorCode != 0) return;
            WaterCooler.UsageData.SetRowsCircuits(WaterHeater.UsageData.RowsNumber, WaterHeater.UsageData.CircuitsNumber);
            WaterCooler.CoilDimensions.setFinnedLength(WaterHeater.CoilDimensions.FinnedLength);
            WaterCooler.CoilDimensions.setFinnedHeight(WaterHeater.CoilDimensions.FinnedHeight);
            WaterCooler.WaterCoilDimensions.setConnectionSize(WaterHeater.WaterCoilDimensions.ConnectionSize);

            WaterCooler.ErrorInfo.ErrorCode = 0;
            WaterCooler.CalculateFixed();
        }
    }
}

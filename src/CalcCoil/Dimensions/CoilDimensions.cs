using System;
using System.Linq;
using CalcCoil.States;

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

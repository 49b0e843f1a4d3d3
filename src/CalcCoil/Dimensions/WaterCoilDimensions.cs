/*
 * Sizes a water coil. It snaps heights and lengths to selectable values, picks or checks the
 * header and connection size from the fluid flow, then works out flange, casing and connection
 * offsets and builds a sketch code string. HeaderSize links the steps: setInitialDimensions uses
 * it for length, and geometryCalc uses it for casing, D14 and the sketch code. calculateHeader or
 * SetHeaderSize should therefore run first, or a HeaderSize of 0 is used. A connection size of 0
 * switches header selection to automatic mode.
 */
using System;
using System.Linq;
using System.Text;
using CalcCoil.States;

namespace CalcCoil.Dimensions
{
    public class WaterCoilDimensions : CoilDimensions
    {
        /// <summary>
        /// Holds 0 whenever a size not in Constants._availableConnectSizes is assigned, so 0 means
        /// no usable size was given.
        /// </summary>
        private double connectionSize;

        /// <summary>
        /// True when no valid connection size was supplied; calculateHeader then derives header and
        /// connection size from the flow instead of from ConnectionSize.
        /// </summary>
        internal bool connectionSizeAuto;
        
        public double ConnectionSize
        {
            get
            {
                return connectionSize;
            }
            private set
            {
                if (Constants._availableConnectSizes.Contains(value))
                {
                    connectionSize = value;
                }
                else
                {
                    connectionSize = 0;
                }
            }
        }
        public int HeaderCount { get; private set; }

        public double HeaderSize { get; private set; }

        public int DrenazoAtvamzdys { get; private set; }
        public int D14 { get; private set; }
        public int D15 { get; private set; }
        public int D16 { get; private set; }
        public int D17 { get; private set; }

        public int CasingDepthA { get; private set; }

        public int CasingDepthB { get; private set; }

        public int CasingDepthC { get; private set; }

        /// <summary>
        /// Header inner diameter, velocity and Reynolds number are written by calculateHeader;
        /// SetHeaderSize updates only the inner diameter.
        /// </summary>
        internal double headerReynoldsNumber { get; private set; }

        internal double maxHeaderVelocity { get; private set; }

        internal double calculatedHeaderInsdiameter { get; private set; }

        public WaterCoilDimensions(GeometryType geometryType, double finPitch, int finnedHeight = 0, int finnedLength = 0, int overallHeight = 0, int overallLength = 0, int foilType = 0,
            double connectionSize = 0, CoilType coilType = CoilType.H2OM1, int connectionLength = 150, int prefCasingDepth = 0, int topbottomflange = 40,
            bool thickFoil = false)
            : base(geometryType, finnedHeight, finnedLength, overallHeight, overallLength, finPitch, foilType, topbottomflange, connectionLength, coilType, prefCasingDepth, thickFoil)
        {
            setConnectionSize(connectionSize);
        }

        /// <summary>
        /// An unsupported size passes through the setter as 0 and so turns automatic selection on,
        /// exactly like passing 0.
        /// </summary>
        internal void setConnectionSize(double connectionSize)
        {
            ConnectionSize = connectionSize;
            if (ConnectionSize > 0)
            {
                connectionSizeAuto = false;
            }
            else
            {
                connectionSizeAuto = true;
            }
        }
        /// <summary>
        /// A typed overall height wins over a typed finned height, and the other of the pair is
        /// derived from it; with neither typed, the heights are left as they are. Finned length is
        /// derived from a typed overall length using HeaderSize, and overall length is then always
        /// recomputed from the finned length.
        /// </summary>
        internal void setInitialDimensions(int circuitsNumber)
        {

            if (overallHeightTyped)
            {
                setTopBottomFlange(CommonCoilCalculation.FlangeSelected(OverallHeight));
                // These two types ignore the selected flange and use 40, derive finned height from
                // the overall height minus both flanges, then reselect the overall height from
                // that.
                if (CoilType == CalcCoil.States.CoilType.H2OM1CWT || CoilType == CalcCoil.States.CoilType.H2OM1CDE)
                {
                    setTopBottomFlange(40);
                    setFinnedHeight(CommonCoilCalculation.FinnedHeight(OverallHeight - 2 * TopBottomFlange));
                    setOverallHeight(CommonCoilCalculation.OverallHeightSelected(FinnedHeight, TopBottomFlange));
                }
                else
                {
                    setOverallHeight(CommonCoilCalculation.OverallHeightSelected(OverallHeight));
                    setFinnedHeight(CommonCoilCalculation.FinnedHeight(OverallHeight, TopBottomFlange));
                }
            }
            else if (finnedHeightTyped)
            {
                setFinnedHeight(CommonCoilCalculation.FinnedHeight(FinnedHeight));
                setOverallHeight(CommonCoilCalculation.OverallHeightSelected(FinnedHeight, TopBottomFlange));
            }
            if (overallLengthTyped)
            {
                setFinnedLength(CommonCoilCalculation.FinnedLength(circuitsNumber, OverallLength, HeaderSize, CoilType));
            }
            else if (finnedLengthTyped)
            {
                setFinnedLength(FinnedLength);
            }
            setOverallLength(CommonCoilCalculation.OverallCoilLength(FinnedLength, HeaderSize, circuitsNumber, CoilType));

            // kad nebutu pertekejimo 
            if (!finnedLengthTyped)
            {
                if ((CoilType == CalcCoil.States.CoilType.H2OM1CDE || CoilType == CalcCoil.States.CoilType.H2OM1CWT))
                {
                    if (circuitsNumber == 1)
                    {
                        setFinnedLength(FinnedLength - 2);
                    }
                    else
                    {
                        setFinnedLength(FinnedLength - 5);
                    }

                }
            }
            else
            {
                if ((CoilType == CalcCoil.States.CoilType.H2OM1CDE || CoilType == CalcCoil.States.CoilType.H2OM1CWT))
                {
                    if (circuitsNumber == 1)
                    {
                        setOverallLength(OverallLength + 2);
                    }
                    else
                    {
                        setOverallLength(OverallLength + 5);
                    }
                }
            }
        }
        /// <summary>
        /// Both paths end with header size, inner diameter, velocity and Reynolds number set, and
        /// the flow rate is divided by 3600000.0 before each velocity calculation. In automatic
        /// mode connectionSizeAuto stays true, so every call reselects from the current flow.
        /// </summary>
        internal void calculateHeader(double fluidFlowRate, double averWaterDensity, double averDynamicViscosity)
        {
            //"EN 1254" standart from page 14
            if (connectionSizeAuto)
            {
                var maxHeadersize = CommonCoilCalculation.maxHeaderSize(fluidFlowRate / 3600000.0, CommonCoilCalculation.MaxHeaderWaterVelocity);

                calculatedHeaderInsdiameter = CommonCoilCalculation.headerInDiameter(maxHeadersize);
                maxHeaderVelocity = CommonCoilCalculation.actualHeaderVelocity(fluidFlowRate / 3600000.0, calculatedHeaderInsdiameter);
                headerReynoldsNumber = CommonCoilCalculation.GetReynoldsNumber(calculatedHeaderInsdiameter, maxHeaderVelocity, averWaterDensity, averDynamicViscosity);

                HeaderSize = CommonCoilCalculation.headerOutDiameter(calculatedHeaderInsdiameter);
                // Goes through the ConnectionSize setter, so a result outside the available sizes
                // is stored as 0.
                ConnectionSize = CommonCoilCalculation.ConnectSizeCalculated(HeaderSize);
                if (HeaderSize == 0.106 || HeaderSize == 0.126)
                {
                    HeaderCount = 2;
                }
                else
                {
                    HeaderCount = 1;
                }
            }
            else
            {
                // Header follows from the chosen connection size; only the resulting velocity and
                // Reynolds number depend on the flow.
                HeaderSize = CommonCoilCalculation.ManifoldCalculated(ConnectionSize);
                calculatedHeaderInsdiameter = CommonCoilCalculation.headerInDiameter(HeaderSize);
                maxHeaderVelocity = CommonCoilCalculation.actualHeaderVelocity(fluidFlowRate / 3600000.0, calculatedHeaderInsdiameter);
                headerReynoldsNumber = CommonCoilCalculation.GetReynoldsNumber(calculatedHeaderInsdiameter, maxHeaderVelocity, averWaterDensity, averDynamicViscosity);

            }

            // The header sizes 0.106 and 0.126 are the only ones that give two headers; all others
            // give one.
            if (HeaderSize == 0.106 || HeaderSize == 0.126)
            {
                HeaderCount = 2;
            }
            else
            {
                HeaderCount = 1;
            }

        }
        /// <summary>
        /// Forces a header size without flow data: velocity and Reynolds number keep whatever the
        /// last calculateHeader left.
        /// </summary>
        internal void SetHeaderSize(double headerSize)
        {
            HeaderSize = headerSize;
            calculatedHeaderInsdiameter = CommonCoilCalculation.headerInDiameter(HeaderSize);
            if (HeaderSize == 0.106 || HeaderSize == 0.126)
            {
                HeaderCount = 2;
            }
            else
            {
                HeaderCount = 1;
            }
        }
        /// <summary>
        /// Needs HeaderSize, OverallLength and FinnedLength already set. If ManifoldDimensions
        /// reports an error, errorCode receives it and the method returns before D14 to D17 and
        /// SketchCode are updated, so those keep earlier values.
        /// </summary>
        internal void geometryCalc(bool freezSensor,int rowsNumber, int circNumber, InspectionSide inspSide, ref int errorCode)
        {
            DrenazoAtvamzdys = 40;
            LeftRightFlange = 40;
            // Whatever length is left beyond the finned part and one 40 side flange, e.g. overall
            // 1200 and finned 1000 give 160.
            FlansasKolektorius = OverallLength - LeftRightFlange - FinnedLength;

            // Casing
            int[] casing = CommonCoilCalculation.ManifoldDimensions(_preferredCasingDepth, HeaderSize, freezSensor, rowsNumber, circNumber, ((int)CoilType), 15);
            // Element 0 is an error code with 0 meaning success; elements 1 to 4 are depths A, B,
            // C and the total.
            if (casing[0] == 0)
            {
                CasingDepthA = casing[1];
                CasingDepthB = casing[2];
                CasingDepthC = casing[3];
                CasingDepthTotal = casing[4];
            }
            else
            {
                errorCode = casing[0];
                return;
            }
            if (circNumber == 1)
            {
                D14 = 7 + TopBottomFlange;
            }
            else
            {
                // Example: flange 40 and header 0.106 give floor(40 - 2 + 53) = 91; D15 then takes
                // two of these off the overall height, e.g. 700 - 182 = 518.
                D14 = (int)Math.Floor(TopBottomFlange - 2 + 1000 * HeaderSize / 2.0);
            }
            D15 = OverallHeight - 2 * D14;
            D16 = 70;
            D17 = 15;

            // Sketch code building
            StringBuilder skCode = new StringBuilder();
            skCode.Append("h2o");
            skCode.Append("-");
            switch (CoilType)
            {
                case CalcCoil.States.CoilType.H2OM1:
                case CalcCoil.States.CoilType.H2OM1CWT:
                case CalcCoil.States.CoilType.H2OM1CDE:
                    skCode.Append("m1");
                    break;
                case CalcCoil.States.CoilType.H2OM2:
                    skCode.Append("m2");
                    break;
                case CalcCoil.States.CoilType.H2OM3:
                    skCode.Append("m3");
                    break;
                case CalcCoil.States.CoilType.H2OM4:
                    skCode.Append("m4");
                    break;
                case CalcCoil.States.CoilType.H2OM5:
                    skCode.Append("m5");
                    break;
            }
            skCode.Append("-");
            skCode.Append(freezSensor ? "fs" : "xx");
            skCode.Append("-");
            switch (CoilType)
            {
                case CalcCoil.States.CoilType.H2OM1CWT:
                    skCode.Append("cwt");
                    break;
                case CalcCoil.States.CoilType.H2OM1CDE:
                    skCode.Append("cde");
                    break;
                default:
                    skCode.Append("cxx");
                    break;
            }
            skCode.Append("-");


            skCode.Append(circNumber == 1 ? "1cir" : "xcir");
            skCode.Append("-");
            switch (HeaderCount)
            {
                case 1:
                    skCode.Append("1h");
                    break;
                case 2:
                    skCode.Append("2h");
                    break;
            }
            skCode.Append("-");
            switch (inspSide)
            {
                case CalcCoil.States.InspectionSide.IS1:
                    skCode.Append("is1");
                    break;
                case CalcCoil.States.InspectionSide.IS2:
                    skCode.Append("is2");
                    break;
                case CalcCoil.States.InspectionSide.IS5:
                    skCode.Append("is5");
                    break;
            }

            SketchCode = skCode.ToString();
        }
    }
}

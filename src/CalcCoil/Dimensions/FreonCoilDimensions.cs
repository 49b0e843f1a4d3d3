/*
 * Sizes the refrigerant headers, distributors and casing of a freon coil, then derives its overall
 * geometry and a sketch code. Per-step results live in six-slot arrays indexed by refrigerant
 * step, and the evaporator header routines zero every slot at or beyond the coil's step count. For
 * an evaporator, calculateHeaderEvap fills the header and distributor arrays that geometryCalcEvap
 * later reads. A condenser's geometry reads header sizes set by calculateHeaderCond or by the
 * constructor. Each geometry method first runs setInitialDimensions to fit lengths, then calls a
 * static manifold routine that picks a casing depth from fixed lists.
 */
using System;
using System.Linq;
using System.Text;
using CalcCoil.Coils.Freon;
using CalcCoil.States;

namespace CalcCoil.Dimensions
{
    /// <summary>
    /// Holds sizing state shared by the methods below: the header routines write the internal
    /// arrays and the geometry routines read them, so every array uses the same refrigerant step
    /// index, 0 to 5.
    /// </summary>
    public class FreonCoilDimensions : CoilDimensions
    {
        /// <summary>
        /// Set by geometryCalcEvap from the manifold routine's vertical offset, which is a multiple
        /// of 10 mm and may be positive, negative or zero.
        /// </summary>
        public int AssymetricCoefficient { get; private set; } // asimetrijos nuokrypis
        /// <summary>
        /// D17, D19 and D21 are written only by geometryCalcCond, and only when the coil has one
        /// refrigerant step; D19 is the overall height left after D17 and D21.
        /// </summary>
        public int D17 { get; private set; }//atstumas nuo apacios iki tobulo kolektoriaus ašies
        public int D18 { get; private set; }//atstumas tarp kolektoriaus ašies ir išorines kolektoriaus dalies
        public int D19 { get; private set; }//atstumas tarp apatinio ir virsutinio kolektoriu
        public int D20 { get; private set; }//atstumas tarp aukstesnio kolektoriaus ašies ir viršutinio flanšo
        public int D21 { get; private set; }//atstumas tarp apatinio kolektoriaus ašies ir apatinio flanšo
        public int D22 { get; private set; }//atstumas tarp vidinio flanšo ir aukšciau esancio kolektoriaus inovelio krašto
        public int D23 { get; private set; }//atstumas tarp flanšo ir žemiau esancio kolektoriaus inovelio krašto
        /// <summary>
        /// Filled from the CondenserManifoldDimensions result: the outlet-side position h goes to
        /// A, the remainder C to D and the inlet-side position A to G, while B, C, E and F receive
        /// zeros from that result.
        /// </summary>
        public int CasingDepthA { get; private set; }//apvado gylis A
        public int CasingDepthB { get; private set; }//apvado gylis B
        public int CasingDepthC { get; private set; }//apvado gylis C
        public int CasingDepthD { get; private set; }//apvado gylis D
        public int CasingDepthE { get; private set; }//apvado gylis E
        public int CasingDepthF { get; private set; }//apvado gylis F
        public int CasingDepthG { get; private set; }//apvado gylis G
        /// <summary>
        /// Public values written at the end of the geometry methods: OutletHeaderSize and
        /// InletHeaderSize are new arrays scaled by 1000, while InletConnectionSize is the internal
        /// array itself.
        /// </summary>
        public double[] InletConnectionSize {get; private set;}
        public double[] OutletHeaderSize { get; private set; }
        public double[] InletHeaderSize { get; private set; }

        /// <summary>
        /// Per-step working arrays with six slots each, one per possible refrigerant step; slots
        /// the current step count does not use hold zeros or earlier values.
        /// </summary>
        internal double[] inletConnectionSize = new double[6];               //praslydimo kolektoriaus skersmuo, mm
        internal double[] outletHeaderSize = new double[6];                  //surinkimo kolektoriaus skersmuo, mm
        /// <summary>
        /// Per step, 1.5 times the distributor diameter rounded up to the next 10 mm;
        /// setInitialDimensions scales its maximum by 0.001 when fitting the coil length.
        /// </summary>
        private double[] distributorAndCapilDiam = new double[6];            //distributorius ir kapiliarinis vamzdelis
        /// <summary>
        /// Holds the CommonCoilCalculation.distribTubeDiameter result, where 0 and -1 mark a
        /// failing connection size and are passed on as the resize direction; the constructor may
        /// store given values here instead.
        /// </summary>
        internal int[] distribInDiameter = new int[6];                       //vidinis kapiliarinio vamzdelio diametras
        internal double[] inletHeaderSize = new double[6];                   //kondensatoriaus vidinio kolektoriaus skersmuo
        internal double[] calculatedInletHeaderInsdiameter = new double[6];  //kondensatoriaus vidinio kolektoriaus skersmuo
        internal double[] actualInletHeaderVelocity = new double[6];         //aktualus freono tekejimo greitis
        internal double[] distributorDiam = new double[6];                   //distributoriaus skersmuo
        internal double[] distributorLength = new double[6];                 //distributoriaus ilgis
        private double[] distributorExternalDiam = new double[6];            //distributoriaus isorinis skersmuo
        /// <summary>
        /// Volume flow per step: FreonoPaskirstymas[i] times the Volume of the cycle point that the
        /// calling routine uses.
        /// </summary>
        private double[] volFlowInletHeader = new double[6];                 //volume flow through the inlet header, m3/s
        private double[] calculatedInletHeaderMaxSize = new double[6];       //kolektoriaus skersmuo pagal max galima tekejimo greiti, m
        internal double[] inletHeaderReynoldsNumber = new double[6];         //incoming header Reynolds number
        private double[] volFlowOutletHeader = new double[6];                //volume flow through the outlet header, m3/s
        private double[] calculatedOutletHeaderMaxSize = new double[6];      //kolektoriaus skersmuo pagal max galima tekejimo greiti, m
        internal double[] calculatedOutletHeaderInsdiameter = new double[6]; //evaporatoriaus kolektoriaus vidinis skersmuo
        internal double[] actualOutletHeaderVelocity = new double[6];        //aktualus freono tekejimo greitis kolektoriuje
        internal double[] outletHeaderReynoldsNumber = new double[6];        //outlet header Reynolds number
        private double[] OutletConnectionSize = new double[6];               //kondensatoriaus jungtys tarp celiu, mm
        internal double[] capLength;                                         //kapiliarinio vamzdelio ilgis
        /// <summary>
        /// Left null unless the constructor receives both feeder and distributor arrays.
        /// </summary>
        internal double[] feederInDiameter;                                  //vidinis kapiliarinio vamzdelio diametras
        /// <summary>
        /// Reallocated as zeroed arrays on every geometryCalcEvap call before being passed by
        /// reference to the manifold routine.
        /// </summary>
        public double[] distanceFromBottomToManifold;
        public double[] distanceFromBottomToDistributor;
        public double[] distanceFroLeftToManifold;
        public double[] distanceFromLeftToDistributor;
        /// <summary>
        /// True when the constructor got no header sizes. The header routines then size headers
        /// from flow; otherwise they keep the given outer sizes and derive only the inner diameter,
        /// velocity and Reynolds number.
        /// </summary>
        internal bool connectionSizeAuto;

        /// <summary>
        /// Constructor used when dimensions should be calculated from existing one (used when temperature or air flow is changed)
        /// </summary>
        public FreonCoilDimensions(GeometryType geometryType, int finnedHeight = 0, int finnedLength = 0, int overallHeight = 0, int overallLength = 0, double finPitch = 0, int foilType = 0, int topbottomflange = 40, int connectionLength = 150, int[] inletHeaderSize = null, int[] outletHeaderSize = null, int[] distributorDiameter = null, int[] feederDiameter = null, CalcCoil.States.CoilType coilType = CoilType.H2OM1, int preferredCasingDepth = 0): base(geometryType, finnedHeight, finnedLength, overallHeight, overallLength, finPitch, foilType, topbottomflange, connectionLength, coilType, preferredCasingDepth, false)
        {
            // Automatic sizing is chosen only when both header arrays are null; giving either one
            // selects fixed sizes, and the loop below reads six entries from each array.
            if (inletHeaderSize == null && outletHeaderSize == null)
            {
                connectionSizeAuto = true;
            }
            else
            {
                connectionSizeAuto = false;
                 
                for (int i = 0; i < 6; i++)
                {
                    // Each given value is an index into row 0 of Constants.HeaderSizesJagged, not
                    // a size.
                    this.inletHeaderSize[i] = Constants.HeaderSizesJagged[0][inletHeaderSize[i]];
                    this.outletHeaderSize[i] = Constants.HeaderSizesJagged[0][outletHeaderSize[i]];
                }
                if (feederDiameter != null && distributorDiameter != null)
                {
                    feederInDiameter = new double[6];
                    for (int i = 0; i < 6; i++)
                    {
                        // When distributor and feeder data are present, the inlet size is looked
                        // up again in row 0 of Constants.DistributorsSizesJagged, replacing the
                        // header-table value set in the loop above.
                        this.inletHeaderSize[i] = Constants.DistributorsSizesJagged[0][inletHeaderSize[i]];
                        // A feeder index of 0 selects one fixed inner diameter and any other index
                        // the other; the distributor value is stored unchanged.
                        feederInDiameter[i] = feederDiameter[i] == 0 ? 2.9625 : 4.35;
                        distribInDiameter[i] = distributorDiameter[i];
                    }
                }
            }
        }


        /// <summary>
        /// Fits circuits, heights and lengths to catalogue values. It reads distributorAndCapilDiam
        /// and outletHeaderSize, so its result depends on header sizing that has already run, and
        /// HeaderInCalc calls it again after changing a distributor size.
        /// </summary>
        internal void setInitialDimensions(FreonCoil koilas) //pradiniu skaiciavimu aprasymas
        {
            // When no circuit count is set, the minimum is computed for the coil kind and stored
            // together with the unchanged row count.
            if (koilas.UsageData.CircuitsNumber == 0)
            {
                // The type comparison is exact, so a subclass of Evaporator or Condenser would
                // match neither branch and keep zero circuits.
                if (koilas.GetType() == typeof(Evaporator))
                {
                    // The evaporator minimum uses FreonMassFlowRate divided by Point5s.Density,
                    // which is a volume flow, together with the tube inner diameter.
                    koilas.UsageData.SetRowsCircuits(koilas.UsageData.RowsNumber, CommonCoilCalculation.GetEvaporatorMinCircNumber(koilas.UsageDataFreon.FreonMassFlowRate / koilas.UsageDataFreon.RefrCycle.Point5s.Density, koilas.CoilDimensions._tubesInnerDiameter));
                }
                else if (koilas.GetType() == typeof(Condenser))
                {
                    koilas.UsageData.SetRowsCircuits(koilas.UsageData.RowsNumber, CommonCoilCalculation.GetCondenserMinCircNumber(koilas.UsageData.CoilCapacity, koilas.FreonCoilDimensions.GeometryType));
                }
            }

                        

            // A typed overall height takes precedence over a typed finned height, and the flange
            // is chosen from the overall height before the coil-type override below.
            if (overallHeightTyped) //jeigu dydis pasirinktas is visos aukstines
            {
                setTopBottomFlange(CommonCoilCalculation.FlangeSelected(OverallHeight));
                // CWT and CDE force a 40 mm flange and take the finned height from the overall
                // height minus both flanges. They then rebuild the overall height from that finned
                // height, so the result can differ from the typed value.
                if( CoilType == CoilType.H2OM1CWT ||  CoilType == CoilType.H2OM1CDE)
                {
                    setTopBottomFlange(40);
                    setFinnedHeight(CommonCoilCalculation.FinnedHeight(OverallHeight - 2*TopBottomFlange));
                    setOverallHeight(CommonCoilCalculation.OverallHeightSelected(FinnedHeight, TopBottomFlange));
                } else {
                    // Other types snap the overall height first, then derive the finned height
                    // from the snapped value and the selected flange.
                    setOverallHeight(CommonCoilCalculation.OverallHeightSelected(OverallHeight));
                    setFinnedHeight(CommonCoilCalculation.FinnedHeight(OverallHeight, TopBottomFlange));
                }
            
            }
            else if (finnedHeightTyped) //jeigu dydis pasirinktas is ploksteliu aukstines
            {
                // A typed finned height is snapped first, and the overall height is built from it
                // with the current flange.
                setFinnedHeight(CommonCoilCalculation.FinnedHeight(FinnedHeight));
                setOverallHeight(CommonCoilCalculation.OverallHeightSelected(FinnedHeight, TopBottomFlange));
            }

            if (overallLengthTyped) //jeigu dydis pasirinktas is viso ilgio
            {
                // Length fitting uses the larger of the distributor envelope scaled by 0.001 and
                // the outlet header size, together with the circuit count and coil type.
                setFinnedLength(CommonCoilCalculation.FinnedLength(koilas.UsageData.CircuitsNumber, OverallLength, Math.Max(0.001 * distributorAndCapilDiam.Max(), outletHeaderSize.Max()),
                    CoilType));
            }
            else if (finnedLengthTyped)  //jeigu dydis pasirinktas is ploksteliu ilgio
            {
                setFinnedLength(FinnedLength);
            }
            // The overall length is always recomputed from the finned length, including when the
            // overall length was typed, so a typed value may change.
            setOverallLength(CommonCoilCalculation.OverallCoilLength(FinnedLength, Math.Max(0.001 * distributorAndCapilDiam.Max(), outletHeaderSize.Max()),
                koilas.UsageData.CircuitsNumber, CoilType));
            // For CWT and CDE the allowance is 2 for one circuit and 5 otherwise. It is added to
            // the overall length when the finned length was typed, and otherwise taken off the
            // finned length.
            if (finnedLengthTyped) 
            {
                if(CoilType == CoilType.H2OM1CDE || CoilType == CoilType.H2OM1CWT)
                {
                	if (koilas.UsageData.CircuitsNumber == 1)
						{ setOverallLength(OverallLength + 2); }
					else
					 {setOverallLength(OverallLength + 5);}
                }
            } else
            {
                if(CoilType == CoilType.H2OM1CDE || CoilType == CoilType.H2OM1CWT)
                {
                	if (koilas.UsageData.CircuitsNumber == 1)
						{ setFinnedLength(FinnedLength - 2); }
					else
					 {setFinnedLength(FinnedLength - 5);}
                }
            }
        }

        internal void calculateHeaderEvap(Evaporator koilas)
        {
        	
        	// Sizes the inlet side before the outlet side; the inlet pass may rerun
        	// setInitialDimensions after it resizes a distributor.
        	HeaderInCalc(koilas);
            HeaderOutCalc(koilas);
        }

        /// <summary>
        /// Condenser headers use cycle Point23 on the inlet side and Point4 on the outlet side, for
        /// every step up to the step count.
        /// </summary>
        internal void calculateHeaderCond(Condenser koilas)
        {
            if (connectionSizeAuto)
            {
                for (int i = 0; i < koilas.UsageDataFreon._stepsCount; i++)
                {
                    volFlowInletHeader[i] = koilas.UsageDataFreon.FreonoPaskirstymas[i] * koilas.UsageDataFreon.RefrCycle.Point23.Volume;
                    // In auto mode, the maximum size for the flow and the limit argument (2.7 on
                    // the inlet, 1.1 on the outlet) gives an inner diameter. Velocity, Reynolds
                    // number, outer size and connection size then follow from it in that order.
                    calculatedInletHeaderMaxSize[i] = CommonCoilCalculation.maxHeaderSize(volFlowInletHeader[i], 2.7);
                    calculatedInletHeaderInsdiameter[i] = CommonCoilCalculation.headerInDiameter(calculatedInletHeaderMaxSize[i]);
                    actualInletHeaderVelocity[i] = CommonCoilCalculation.actualHeaderVelocity(volFlowInletHeader[i], calculatedInletHeaderInsdiameter[i]);
                    inletHeaderReynoldsNumber[i] = CommonCoilCalculation.GetReynoldsNumber(calculatedInletHeaderInsdiameter[i], actualInletHeaderVelocity[i],
                        koilas.UsageDataFreon.RefrCycle.Point23.Density, koilas.UsageDataFreon.RefrCycle.Point23.DynamicViscosity);
                    inletHeaderSize[i] = CommonCoilCalculation.headerOutDiameter(calculatedInletHeaderInsdiameter[i]);
                    inletConnectionSize[i] = CommonCoilCalculation.ConnectSizeCalculated(inletHeaderSize[i]);
                    volFlowOutletHeader[i] = koilas.UsageDataFreon.FreonoPaskirstymas[i] * koilas.UsageDataFreon.RefrCycle.Point4.Volume;
                    calculatedOutletHeaderMaxSize[i] = CommonCoilCalculation.maxHeaderSize(volFlowOutletHeader[i], 1.1);
                    calculatedOutletHeaderInsdiameter[i] = CommonCoilCalculation.headerInDiameter(calculatedOutletHeaderMaxSize[i]);
                    actualOutletHeaderVelocity[i] = CommonCoilCalculation.actualHeaderVelocity(volFlowOutletHeader[i], calculatedOutletHeaderInsdiameter[i]);
                    outletHeaderReynoldsNumber[i] = CommonCoilCalculation.GetReynoldsNumber(calculatedOutletHeaderInsdiameter[i], actualOutletHeaderVelocity[i],
                        koilas.UsageDataFreon.RefrCycle.Point4.Density, koilas.UsageDataFreon.RefrCycle.Point4.DynamicViscosity);
                    outletHeaderSize[i] = CommonCoilCalculation.headerOutDiameter(calculatedOutletHeaderInsdiameter[i]);
                    OutletConnectionSize[i] = CommonCoilCalculation.ConnectSizeCalculated(outletHeaderSize[i]);
                }

            } else
            {
                // Fixed mode keeps the outer header sizes from the constructor and derives the
                // inner diameter, velocity and Reynolds number from them; connection sizes are
                // recomputed from the same outer sizes.
                for (int i = 0; i < koilas.UsageDataFreon._stepsCount; i++)
                {
                    volFlowInletHeader[i] = koilas.UsageDataFreon.FreonoPaskirstymas[i] * koilas.UsageDataFreon.RefrCycle.Point23.Volume;
                    inletConnectionSize[i] = CommonCoilCalculation.ConnectSizeCalculated(inletHeaderSize[i]);
                    calculatedInletHeaderInsdiameter[i] = CommonCoilCalculation.headerInFromOutDiameter(inletHeaderSize[i]);
                    actualInletHeaderVelocity[i] = CommonCoilCalculation.actualHeaderVelocity(volFlowInletHeader[i], calculatedInletHeaderInsdiameter[i]);
                    inletHeaderReynoldsNumber[i] = CommonCoilCalculation.GetReynoldsNumber(calculatedInletHeaderInsdiameter[i], actualInletHeaderVelocity[i],
                        koilas.UsageDataFreon.RefrCycle.Point23.Density, koilas.UsageDataFreon.RefrCycle.Point23.DynamicViscosity);
                    volFlowOutletHeader[i] = koilas.UsageDataFreon.FreonoPaskirstymas[i] * koilas.UsageDataFreon.RefrCycle.Point4.Volume;
                    OutletConnectionSize[i] = CommonCoilCalculation.ConnectSizeCalculated(outletHeaderSize[i]);
                    calculatedOutletHeaderInsdiameter[i] = CommonCoilCalculation.headerInFromOutDiameter(outletHeaderSize[i]);
                    actualOutletHeaderVelocity[i] = CommonCoilCalculation.actualHeaderVelocity(volFlowOutletHeader[i], calculatedOutletHeaderInsdiameter[i]);
                    outletHeaderReynoldsNumber[i] = CommonCoilCalculation.GetReynoldsNumber(calculatedOutletHeaderInsdiameter[i], actualOutletHeaderVelocity[i],
                        koilas.UsageDataFreon.RefrCycle.Point4.Density, koilas.UsageDataFreon.RefrCycle.Point4.DynamicViscosity);
                }
            }
        }

        /// <summary>
        /// Steps one refrigerant step's inlet connection size along a fixed list and recomputes
        /// that step's distributor data. An operacija of 0 moves to the next larger size and -1 to
        /// the next smaller; any other value leaves the size unchanged but still runs the
        /// recomputation.
        /// </summary>
        private void HeaderDidinamMazinam(FreonCoil koilas, int stepas, int operacija)
        {
            var connectSizeList = new double[] { 0.5, 0.625, 0.75, 0.875, 1.125 };
            // IndexOf uses exact double equality; a size missing from the list gives -1, which for
            // operacija 0 selects the first entry, 0.5.
            int sizeIndex = Array.IndexOf(connectSizeList, inletConnectionSize[stepas]);

            if (operacija == 0)
            {
                if (sizeIndex < connectSizeList.Length - 1) inletConnectionSize[stepas] = connectSizeList[sizeIndex + 1];
            }
            else
            {
                if (operacija == -1)
                {
                    // A downward step happens only while the index is above 1.
                    if (sizeIndex > 1) inletConnectionSize[stepas] = connectSizeList[sizeIndex - 1];
                }
            }
            // A result of 0 or -1 means the new size still fails; only a different result rewrites
            // the sizes and distributor values below.
            distribInDiameter[stepas] = CommonCoilCalculation.distribTubeDiameter(koilas.UsageDataFreon.circuitsPerSteps[stepas], inletConnectionSize[stepas]);
            if (distribInDiameter[stepas] != 0 && distribInDiameter[stepas] != -1)
            {
                // The connection size is treated as inches: 25.4 converts it to millimetres and
                // the inner diameter is taken as 2 mm less, so 0.625 gives 15.875 and 13.875. The
                // velocity call receives the inner diameter in metres.
                inletHeaderSize[stepas] = inletConnectionSize[stepas] * 25.4;
                calculatedInletHeaderInsdiameter[stepas] = inletHeaderSize[stepas] - 2;
                actualInletHeaderVelocity[stepas] = CommonCoilCalculation.actualHeaderVelocity(volFlowInletHeader[stepas], 0.001 * calculatedInletHeaderInsdiameter[stepas]);
                // The distributor diameter is 30 for up to 7 circuits; otherwise it is circuits
                // times 9 over 3.14 plus 8, so 10 circuits give 90 / 3.14 + 8 = 36.66.
                distributorDiam[stepas] = koilas.UsageDataFreon.circuitsPerSteps[stepas] <= 7 ? 30 : koilas.UsageDataFreon.circuitsPerSteps[stepas] * 9 / 3.14 + 8;
                // Envelope rounded up to 10 mm: 1.5 x 36.66 = 54.99 gives ceil(5.499) x 10 = 60,
                // and a diameter of 30 gives 45, then 50.
                distributorAndCapilDiam[stepas] = Math.Ceiling(1.5 * distributorDiam[stepas] / 10) * 10;
                // Length is half the diameter plus 4, divided by tan of 35 degrees (the constant
                // converts degrees to radians); a diameter of 30 gives 19 / 0.7002 = 27.1.
                distributorLength[stepas] = (0.5 * distributorDiam[stepas] + 4) / Math.Tan(35 * 0.017453292519943295);
                // The table lookup reads inletConnectionSize[stepas], so it must come after the
                // size has been updated above.
                distributorExternalDiam[stepas] = GetDistributorExternalDiam(stepas);
            }
            else if (Array.IndexOf(connectSizeList, inletConnectionSize[stepas]) != sizeIndex)
            {
                HeaderDidinamMazinam(koilas, stepas, operacija);
            }
        }

        /// <summary>
        /// Evaporator inlet side. It zeroes every slot from the step count up to 5, then sizes each
        /// step's distributor inlet either from the flow (auto mode) or from the given outer size.
        /// </summary>
        private void HeaderInCalc(FreonCoil koilas)
        {
            for (int i = koilas.UsageDataFreon._stepsCount; i < 6; i++)
            {
                volFlowInletHeader[i] = 0;
                calculatedInletHeaderMaxSize[i] = 0;
                calculatedInletHeaderInsdiameter[i] = 0;
                actualInletHeaderVelocity[i] = 0;
                inletHeaderReynoldsNumber[i] = 0;
                inletHeaderSize[i] = 0;
                inletConnectionSize[i] = 0;
                distributorDiam[i] = 0;
                distributorAndCapilDiam[i] = 0;
                distributorLength[i] = 0;
                distribInDiameter[i] = 0;
            }
            
            if (connectionSizeAuto)
            {
                for (int i = 0; i < koilas.UsageDataFreon._stepsCount; i++)
                {
                    // Inlet flow is taken at cycle Point5 with 5 as the limit argument, and the
                    // distributor-specific inner and outer diameter functions are used instead of
                    // the header ones.
                    volFlowInletHeader[i] = koilas.UsageDataFreon.FreonoPaskirstymas[i] * koilas.UsageDataFreon.RefrCycle.Point5.Volume;
                    calculatedInletHeaderMaxSize[i] = CommonCoilCalculation.maxHeaderSize(volFlowInletHeader[i], 5);
                    calculatedInletHeaderInsdiameter[i] =  CommonCoilCalculation.distribInDiameter(calculatedInletHeaderMaxSize[i]);
                    actualInletHeaderVelocity[i] = CommonCoilCalculation.actualHeaderVelocity(volFlowInletHeader[i], calculatedInletHeaderInsdiameter[i]);
                    inletHeaderReynoldsNumber[i] = CommonCoilCalculation.GetReynoldsNumber(calculatedInletHeaderInsdiameter[i], actualInletHeaderVelocity[i],
                        koilas.UsageDataFreon.RefrCycle.Point5.Density, koilas.UsageDataFreon.RefrCycle.Point5.DynamicViscosity);
                    inletHeaderSize[i] = CommonCoilCalculation.distribOutDiameter(calculatedInletHeaderInsdiameter[i]);
                    // This connection size is the value that HeaderDidinamMazinam later looks up
                    // in its list.
                    inletConnectionSize[i] = CommonCoilCalculation.DistribSizeCalculated(inletHeaderSize[i]);
                    distributorDiam[i] = koilas.UsageDataFreon.circuitsPerSteps[i] <= 7 ? 30 : koilas.UsageDataFreon.circuitsPerSteps[i] * 9 / 3.14 + 8;
                    distributorAndCapilDiam[i] = Math.Ceiling(1.5 * distributorDiam[i] / 10) * 10;
                    distributorLength[i] = (0.5 * distributorDiam[i] + 4) / Math.Tan(35 * 0.017453292519943295);
                    distributorExternalDiam[i] = GetDistributorExternalDiam(i);
                }
                //tikrinam paskirstytuvu vidinius diametrus
                for (int i = 0; i < koilas.UsageDataFreon._stepsCount; i++)
                {
                    // Second pass: each step's connection size is checked against its circuit
                    // count, and a 0 or -1 result is passed to HeaderDidinamMazinam as the
                    // direction to move.
                    distribInDiameter[i] = CommonCoilCalculation.distribTubeDiameter(koilas.UsageDataFreon.circuitsPerSteps[i], inletConnectionSize[i]);
                    if ((distribInDiameter[i] == 0) || (distribInDiameter[i] == -1))
                    {
                        HeaderDidinamMazinam(koilas, i, distribInDiameter[i]);
                        // A distributor change alters distributorAndCapilDiam, which feeds the
                        // length fit, so the length is refitted when the overall length was typed.
                        if (overallLengthTyped)
                        { 
                            setInitialDimensions(koilas);
                        }
                    }
                }
            }
            else
            {
                // Fixed mode derives the connection size and inner diameter from the given outer
                // size and recomputes distributor diameter, envelope and length;
                // distributorExternalDiam and distribInDiameter keep their earlier values.
                for (int i = 0; i < koilas.UsageDataFreon._stepsCount; i++)
                {
                    volFlowInletHeader[i] = koilas.UsageDataFreon.FreonoPaskirstymas[i] * koilas.UsageDataFreon.RefrCycle.Point5.Volume;
                    inletConnectionSize[i] = CommonCoilCalculation.DistribSizeCalculated(inletHeaderSize[i]);
                    calculatedInletHeaderInsdiameter[i] = CommonCoilCalculation.distribInDiameterFromOutDiameter(inletHeaderSize[i]);
                    actualInletHeaderVelocity[i] = CommonCoilCalculation.actualHeaderVelocity(volFlowInletHeader[i], calculatedInletHeaderInsdiameter[i]);
                    inletHeaderReynoldsNumber[i] = CommonCoilCalculation.GetReynoldsNumber(calculatedInletHeaderInsdiameter[i], actualInletHeaderVelocity[i],
                        koilas.UsageDataFreon.RefrCycle.Point5.Density, koilas.UsageDataFreon.RefrCycle.Point5.DynamicViscosity);
                    distributorDiam[i] = koilas.UsageDataFreon.circuitsPerSteps[i] <= 7 ? 30 : koilas.UsageDataFreon.circuitsPerSteps[i] * 9 / 3.14 + 8;
                    distributorAndCapilDiam[i] = Math.Ceiling(1.5 * distributorDiam[i] / 10) * 10;
                    distributorLength[i] = (0.5 * distributorDiam[i] + 4) / Math.Tan(35 * 0.017453292519943295);
                }
            }
        }

        /// <summary>
        /// Evaporator outlet side. It follows the inlet pattern without distributors, using flow at
        /// cycle Point61, 15 as the limit argument and the header diameter functions.
        /// </summary>
        private void HeaderOutCalc(FreonCoil koilas)
        {
            for (int i = koilas.UsageDataFreon._stepsCount; i < 6; i++)
            {
                volFlowOutletHeader[i] = 0;
                calculatedOutletHeaderMaxSize[i] = 0;
                calculatedOutletHeaderInsdiameter[i] = 0;
                actualOutletHeaderVelocity[i] = 0;
                outletHeaderReynoldsNumber[i] = 0;
                outletHeaderSize[i] = 0;
                OutletConnectionSize[i] = 0;
            }
            
            if (connectionSizeAuto)
            {
                for (int i = 0; i < koilas.UsageDataFreon._stepsCount; i++)
                {
                    volFlowOutletHeader[i] = koilas.UsageDataFreon.FreonoPaskirstymas[i] * koilas.UsageDataFreon.RefrCycle.Point61.Volume;
                    calculatedOutletHeaderMaxSize[i] = CommonCoilCalculation.maxHeaderSize(volFlowOutletHeader[i], 15);
                    calculatedOutletHeaderInsdiameter[i] = CommonCoilCalculation.headerInDiameter(calculatedOutletHeaderMaxSize[i]);
                    actualOutletHeaderVelocity[i] = CommonCoilCalculation.actualHeaderVelocity(volFlowOutletHeader[i], calculatedOutletHeaderInsdiameter[i]);
                    outletHeaderReynoldsNumber[i] = CommonCoilCalculation.GetReynoldsNumber(calculatedOutletHeaderInsdiameter[i], actualOutletHeaderVelocity[i],
                        koilas.UsageDataFreon.RefrCycle.Point61.Density, koilas.UsageDataFreon.RefrCycle.Point61.DynamicViscosity);
                    outletHeaderSize[i] = CommonCoilCalculation.headerOutDiameter(calculatedOutletHeaderInsdiameter[i]);
                    OutletConnectionSize[i] = CommonCoilCalculation.ConnectSizeCalculated(outletHeaderSize[i]);
                }
            } else
            {
                for (int i = 0; i < koilas.UsageDataFreon._stepsCount; i++)
                {
                    volFlowOutletHeader[i] = koilas.UsageDataFreon.FreonoPaskirstymas[i] * koilas.UsageDataFreon.RefrCycle.Point61.Volume;
                    OutletConnectionSize[i] = CommonCoilCalculation.ConnectSizeCalculated(outletHeaderSize[i]);
                    calculatedOutletHeaderInsdiameter[i] = CommonCoilCalculation.headerInFromOutDiameter(outletHeaderSize[i]);
                    actualOutletHeaderVelocity[i] = CommonCoilCalculation.actualHeaderVelocity(volFlowOutletHeader[i], calculatedOutletHeaderInsdiameter[i]);
                    outletHeaderReynoldsNumber[i] = CommonCoilCalculation.GetReynoldsNumber(calculatedOutletHeaderInsdiameter[i], actualOutletHeaderVelocity[i],
                        koilas.UsageDataFreon.RefrCycle.Point61.Density, koilas.UsageDataFreon.RefrCycle.Point61.DynamicViscosity);
                }
            }
        }
        /// <summary>
        /// Builds the evaporator geometry. calculateHeaderEvap must have filled the distributor and
        /// outlet header arrays first, because both setInitialDimensions and the manifold routine
        /// read them.
        /// </summary>
        internal void geometryCalcEvap(FreonCoil koilas)
        {
            setInitialDimensions(koilas);
            LeftRightFlange = 40;
            // With the left-right flange fixed at 40, FlansasKolektorius is the overall length
            // left over after that flange and the finned length.
            FlansasKolektorius = OverallLength - LeftRightFlange - FinnedLength;
            distanceFromBottomToManifold = new double[6]; // kolektoriaus ašies atstumas nuo apvado apacios, mm
            distanceFromBottomToDistributor = new double[6];
            distanceFroLeftToManifold = new double[6];
            distanceFromLeftToDistributor = new double[6];
            double dthickness = 0;
            double assymetricUp = 0;
            // Uses a fixed 15 mm spacing between manifolds; the depth and the vertical offset come
            // back through the ref doubles.
            EvaporatorManifoldDimensions(_preferredCasingDepth, distributorDiam, distributorLength, distributorExternalDiam, outletHeaderSize, koilas.UsageDataFreon.StepsConfiguration, koilas.UsageData.RowsNumber, FinnedHeight, TopBottomFlange, 15, ref dthickness, ref assymetricUp,
            ref distanceFromBottomToManifold, ref distanceFromBottomToDistributor, ref distanceFroLeftToManifold, ref distanceFromLeftToDistributor);
            CasingDepthTotal = (int)dthickness;
            // CDE adds 140 after the catalogue depth has been chosen, so the total need not be a
            // catalogue value.
            if (CoilType == CoilType.H2OM1CDE)
                CasingDepthTotal = CasingDepthTotal + 140; //sujungimas su drenaziniu dezutes pagaliniu
            AssymetricCoefficient = (int)assymetricUp;
            // D22 and D23 are fixed values for evaporators.
            D23 = 70;
            D22 = 15;
            
            // The sketch code joins prefix, model, variant, steps and inspection side; for example
            // H2OM1CWT with one step and IS1 gives dx-m1-cwt-1step-rc-is1. A value that no switch
            // case lists adds nothing to the code.
            StringBuilder sb = new StringBuilder();
            sb.Append("dx");
            sb.Append("-");
            switch (CoilType)
            {
                case CoilType.H2OM1:
                case CoilType.H2OM1CWT:
                case CoilType.H2OM1CDE:
                    sb.Append("m1");
                    break;
                case CoilType.H2OM2:
                    sb.Append("m2");
                    break;
                case CoilType.H2OM3:
                    sb.Append("m3");
                    break;
                case CoilType.H2OM4:
                    sb.Append("m4");
                    break;
                case CoilType.H2OM5:
                    sb.Append("m5");
                    break;
            }
            sb.Append("-");
            switch (CoilType)
            {
                case CoilType.H2OM1CWT:
                    sb.Append("cwt");
                    break;
                case CoilType.H2OM1CDE:
                    sb.Append("cde");
                    break;
                // Every type other than CWT and CDE, including M2 to M5, gets cxx.
                default:
                    sb.Append("cxx");
                    break;
            }
            sb.Append("-");
            switch (koilas.UsageDataFreon.StepsConfiguration)
            {
                case RefrigerantStepsConfiguration.OneStep:
                    sb.Append("1step-rc-");
                    break;
                case RefrigerantStepsConfiguration.TwoStepsIL:
                    sb.Append("2steps-il-");
                    break;
                case RefrigerantStepsConfiguration.TwoStepsFC:
                    sb.Append("2steps-fc-");
                    break;
                case RefrigerantStepsConfiguration.ThreeStepsIL:
                    sb.Append("3steps-il-");
                    break;
                case RefrigerantStepsConfiguration.FourStepsMC:
                    sb.Append("4steps-mc-");
                    break;
                case RefrigerantStepsConfiguration.SixStepsMC:
                    sb.Append("6steps-mc-");
                    break;
            }
            switch (koilas.UsageData.InspectionSide)
            {
                case InspectionSide.IS1:
                    sb.Append("is1");
                    break;
                case InspectionSide.IS2:
                    sb.Append("is2");
                    break;
            }
            SketchCode = sb.ToString();
            // Outlet sizes are written as a new array multiplied by 1000; the inlet connection
            // array is shared by reference, so later resizing shows through it.
            this.OutletHeaderSize = this.outletHeaderSize.Select(o => 1000.00 * o).ToArray();
            this.InletConnectionSize = inletConnectionSize;
        }
        
         /// <summary>
         /// Condenser version of geometryCalcEvap; it reads inletHeaderSize and outletHeaderSize as
         /// set by calculateHeaderCond or the constructor.
         /// </summary>
         internal void geometryCalcCond(FreonCoil koilas)
        {
            setInitialDimensions(koilas);
            LeftRightFlange = 40;
            FlansasKolektorius = OverallLength - LeftRightFlange - FinnedLength;
            // Casing depths and D17, D19 and D21 are computed only for one refrigerant step; with
            // more steps these properties keep their earlier values and only the sketch code and
            // public sizes are rebuilt.
            if (koilas.UsageDataFreon._stepsCount == 1)
            {
                //D17, D19 ir D21 skaiciavimas
                var res = CondenserManifoldDimensions(_preferredCasingDepth, inletHeaderSize, outletHeaderSize, koilas.UsageDataFreon.StepsConfiguration, koilas.UsageData.RowsNumber, koilas.FreonCoilDimensions.CoilType);
                // A nonzero first element is stored as the coil's error code, and the method
                // returns before the sketch code and public sizes are updated.
                if (res[0] != 0)
                {
                    koilas.ErrorInfo.ErrorCode = res[0];
                    return;
                }
                // The result holds h at index 1, C at 4, A at 7 and the casing depth at 8; the
                // other positions are zero.
                CasingDepthA = res[1];
                CasingDepthB = res[2];
                CasingDepthC = res[3];
                CasingDepthD = res[4];
                CasingDepthE = res[5];
                CasingDepthF = res[6];
                CasingDepthG = res[7];
                CasingDepthTotal = res[8];
                // Each distance is the flange minus 2 plus half of the largest header on that
                // side, floored to a whole number.
                D17 = (int)Math.Floor(TopBottomFlange-2 + outletHeaderSize.Max()/2);
                D21 = (int)Math.Floor(TopBottomFlange-2 + inletHeaderSize.Max() /2);
                D19 = OverallHeight - D17 - D21;

            }
            //SketchCode susiskaičiavimas 
            StringBuilder sb = new StringBuilder();
            // Condenser codes have no variant segment; for example H2OM2 with two in-line steps
            // and IS2 gives cd-m2-2steps-il-is2.
            sb.Append("cd");
            sb.Append("-");
            switch (CoilType)
            {
                case CoilType.H2OM1:
                case CoilType.H2OM1CWT:
                case CoilType.H2OM1CDE:
                    sb.Append("m1");
                    break;
                case CoilType.H2OM2:
                    sb.Append("m2");
                    break;
                case CoilType.H2OM3:
                    sb.Append("m3");
                    break;
                case CoilType.H2OM4:
                    sb.Append("m4");
                    break;
                case CoilType.H2OM5:
                    sb.Append("m5");
                    break;
            }
            sb.Append("-");
            switch (koilas.UsageDataFreon.StepsConfiguration)
            {
                case RefrigerantStepsConfiguration.OneStep:
                    sb.Append("1step-rc-");
                    break;
                case RefrigerantStepsConfiguration.TwoStepsIL:
                    sb.Append("2steps-il-");
                    break;
                case RefrigerantStepsConfiguration.TwoStepsFC:
                    sb.Append("2steps-fc-");
                    break;
                case RefrigerantStepsConfiguration.ThreeStepsIL:
                    sb.Append("3steps-il-");
                    break;
                case RefrigerantStepsConfiguration.FourStepsMC:
                    sb.Append("4steps-mc-");
                    break;
                case RefrigerantStepsConfiguration.SixStepsMC:
                    sb.Append("6steps-mc-");
                    break;
            }
            switch (koilas.UsageData.InspectionSide)
            {
                case InspectionSide.IS1:
                    sb.Append("is1");
                    break;
                case InspectionSide.IS2:
                    sb.Append("is2");
                    break;
            }
            SketchCode = sb.ToString();
            // Both header arrays are written as new arrays scaled by 1000.
            this.OutletHeaderSize = this.outletHeaderSize.Select(o => 1000.00 * o).ToArray();
            this.InletHeaderSize = this.inletHeaderSize.Select(o => 1000.00 * o).ToArray();
        }

        /// <summary>
        /// Chooses the condenser casing depth and manifold positions from the first inlet and
        /// outlet header sizes and the row count. It finds an offset angle that lets the headers
        /// fit across the row span and turns it into offsets. It then takes the larger of two depth
        /// requirements, snaps it to a list and splits it into h, C and A.
        /// </summary>
        internal static int[] CondenserManifoldDimensions(int preferredDepth, double[] inHeaderSize, double[] outHeaderSize, RefrigerantStepsConfiguration steps, int noOfRows, CoilType coilType, int spaceBetweenManifold = 15)
        {
            // These are local copies scaled by 1000; Select builds new arrays, so the caller's
            // arrays are left unchanged.
            inHeaderSize = inHeaderSize.Select(s => 1000.00 * s).ToArray();
            outHeaderSize = outHeaderSize.Select(s => 1000.00 * s).ToArray();
            // The row count is capped at 12 for every spacing formula below.
            noOfRows = Math.Min(noOfRows, 12);
            // This list steps by 30 mm and is used when no depth is preferred; the list below
            // steps by 10 mm and serves a preferred depth. Both lists end at 760.
            int[] availableCasingDepth = new[]
                {
                100, 130, 160, 190, 220, 250, 280, 310, 340,
                370, 400, 430, 460, 490, 520, 550, 580, 610,
                640, 670, 700, 730, 760
            };
            int[] preferredCasingDepth = new[]
                {
                100, 110, 120, 130, 140, 150, 160, 170, 180,
                190, 200, 210, 220, 230, 240, 250, 260, 270,
                280, 290, 300, 310, 320, 330, 340, 350, 360,
                370, 380, 390, 400, 410, 420, 430, 440, 450,
                460, 470, 480, 490, 500, 510, 520, 530, 540,
                550, 560, 570, 580, 590, 600, 610, 620, 630,
                640, 650, 660, 670, 680, 690, 700, 710, 720,
                730, 740, 750, 760
            };
            // Span between the first and last row at 25.98 per gap: 4 rows give 77.94.
            double PFull = (noOfRows - 1) * 25.98; //tempsDistance
            int IStempsKolektoriusTemp;
            // Free space left after half of each header and the spacing; it is negative when the
            // headers do not fit side by side.
            double width = PFull - inHeaderSize[0] / 2 - outHeaderSize[0] / 2 - spaceBetweenManifold;
            int? SulinktasKolektorius;

            // Tries angles from 0 to 90 in 15 degree steps and keeps the first that passes
            // SalygaPlus; null means no angle passed. At angle 0 the added term is zero, so any
            // width of 0 or more selects 0.
            if (SalygaPlus(width, inHeaderSize[0] / 2 + outHeaderSize[0], 14.92, 0)) //+0*14.92=0
                SulinktasKolektorius = 0;
            else if (SalygaPlus(width, inHeaderSize[0] / 2 + outHeaderSize[0] / 2, 16.97, 15))
                SulinktasKolektorius = 15;
            else if (SalygaPlus(width, inHeaderSize[0] / 2 + outHeaderSize[0] / 2, 19.02, 30))
                SulinktasKolektorius = 30;
            else if (SalygaPlus(width, inHeaderSize[0] / 2 + outHeaderSize[0] / 2, 21.21, 45))
                SulinktasKolektorius = 45;
            else if (SalygaPlus(width, inHeaderSize[0] / 2 + outHeaderSize[0] / 2, 23.66, 60))
                SulinktasKolektorius = 60;
            else if (SalygaPlus(width, inHeaderSize[0] / 2 + outHeaderSize[0] / 2, 26.49, 75))
                SulinktasKolektorius = 75;
            else if (SalygaPlus(width, inHeaderSize[0] / 2 + outHeaderSize[0] / 2, 30.00, 90))
                SulinktasKolektorius = 90;
            else SulinktasKolektorius = null;
            // Mirror test with SalygaMinus over 0, 15 and 30 degrees, stored as 0, -15 or -30,
            // with -45 as the fallback; at angle 0 it passes for any width of 0 or less.
            if (SalygaMinus(width, inHeaderSize[0] / 2 + outHeaderSize[0], 14.92, 0))
                IStempsKolektoriusTemp = 0;
            else if (SalygaMinus(width, inHeaderSize[0] / 2 + outHeaderSize[0] / 2, 16.97, 15))
                IStempsKolektoriusTemp = -15;
            else if (SalygaMinus(width, inHeaderSize[0] / 2 + outHeaderSize[0] / 2, 19.02, 30) )
                IStempsKolektoriusTemp = -30;
            else IStempsKolektoriusTemp = -45;
            
            int IStempsKolektorius;
            // With no positive angle the negative one is used alone, since the null-coalescing
            // yields it. Otherwise the two are summed, so 0 and -15 give -15, and 30 and 0 give
            // 30.
            if (SulinktasKolektorius == null)
                IStempsKolektorius = SulinktasKolektorius ?? IStempsKolektoriusTemp;
            else
            IStempsKolektorius = IStempsKolektoriusTemp + (int)SulinktasKolektorius;

            // Extra clearance per angle; an angle missing from the table, such as a negative one,
            // leaves bk1 at 0.
            double[,] Bkampas =
            {
            {0, 0 }, {15, 16.97}, {30, 19.02},
            {45, 21.21}, {60, 23.66}, {75, 26.49},
            {90, 30.00}
        };
            double bk1 = 0;



            double IStempsKol1, IStempsKol2;
            for (int i = 0; i < Bkampas.GetLength(0); i++)
                if (Bkampas[i, 0] == IStempsKolektorius)
                {
                    bk1 = Bkampas[i, 1];
                }
            // tan over the square root of tan squared plus 1 equals the sine for angles between
            // -90 and 90. Each offset is therefore (half header + bk1) times that sine, rounded to
            // 0.1 away from zero, and a negative angle gives a negative offset.
            IStempsKol1 = Math.Round((inHeaderSize[0] / 2 + bk1) * Tangens(IStempsKolektorius) / Math.Sqrt(Math.Pow(Tangens(IStempsKolektorius), 2) + 1), 1, MidpointRounding.AwayFromZero);
            IStempsKol2 = Math.Round((outHeaderSize[0] / 2 + bk1) * Tangens(IStempsKolektorius) / Math.Sqrt(Math.Pow(Tangens(IStempsKolektorius), 2) + 1), 1, MidpointRounding.AwayFromZero);

            // Row-based minimum depth: 4 rows give 77.94 + 41.1 = 119.04, and a single row uses
            // 67.08 instead.
            double bk2 = (noOfRows - 1) * 25.98 + 41.1;
            if (noOfRows == 1)
                bk2 = 67.08;


            // Header-based requirement: the inlet header on both sides with its offset counted
            // twice, plus the row span and the fixed margins 6.5, 5 and 1.5.
            double idsd = 6.50 + inHeaderSize[0] / 2 + IStempsKol1 + (noOfRows - 1) * 25.98 + IStempsKol1 + inHeaderSize[0] / 2 + 5 + 1.5;


            // Takes the larger requirement and caps it at 760, so the Where filter always keeps
            // the 760 entry and Min never sees an empty set.
            double dth2 = Math.Max(idsd, bk2);
            if (dth2 > 760) dth2 = 760;
            int dth3;
            // Without a preference the next 30 mm step is used, so 119.04 becomes 130.
            if (preferredDepth == 0)
            {
                dth3 = availableCasingDepth.Where(x => x >= dth2).Min();
            }
            else
            {
                // A preference can only raise the depth; the value is clamped to 100..760 and
                // rounded up to the next 10 mm, so a preference of 145 with a need of 119.04 gives
                // 150.
                dth2 = Math.Max(dth2, preferredDepth);
                if (dth2 > 760) dth2 = 760;
                if (dth2 < 100) dth2 = 100;
                dth3 = preferredCasingDepth.Where(x => x >= dth2).Min();
            }
            
           //h + A = kolektoriu pozicijos
            var h = (int)Math.Round(dth3 / 2.00-(PFull/2.00+IStempsKol2+outHeaderSize[0]/2.00)+outHeaderSize[0]/2.00, 0, MidpointRounding.AwayFromZero);
            // h reduces to dth3/2 - PFull/2 - IStempsKol2, and A is the same with IStempsKol1,
            // each rounded away from zero; C is the remainder. For example, 130 with 4 rows and
            // zero offsets gives 65 - 38.97 = 26.03, so h = A = 26 and C = 78.
            var A = (int)Math.Round(dth3 / 2.00-(PFull/2.00+IStempsKol1+inHeaderSize[0]/2.00)+inHeaderSize[0]/2.00, 0, MidpointRounding.AwayFromZero);
            var C = dth3 - h - A;

            // A first element of 0 means no error; geometryCalcCond maps the other elements to the
            // casing depth properties.
            return new[] { 0, h, 0, 0, C, 0, 0, A, dth3 };
        }

        /// <summary>
        /// True when the width plus value3 (default 2) times the header-and-clearance offset at
        /// angle value2 is at least zero; SalygaMinus subtracts the same term and tests for at most
        /// zero.
        /// </summary>
        private static bool SalygaPlus(double a, double header, double value1, int value2, int value3 = 2)
        {
            return a + value3 *((header / 2.00 + value1) * Tangens(value2) / Math.Sqrt(Math.Pow(Tangens(value2), 2) + 1)) >= 0;
        }
        private static bool SalygaMinus(double a, double header, double value1, int value2, int value3 = 2)
        {
            return a - value3 * ((header / 2.00 + value1) * Tangens(value2) / Math.Sqrt(Math.Pow(Tangens(value2), 2) + 1)) <= 0;
        }

        /// <summary>
        /// Converts degrees to radians with pi/180, then takes the tangent. At 90 degrees the
        /// radian value is not exact, so the tangent is large but finite and the sine expression in
        /// the callers gives nearly 1.
        /// </summary>
        private static double Tangens(int angle)
        {
            return Math.Tan(angle*0.017453292519943295);
        }

        /// <summary>
        /// Works out the evaporator casing depth and the vertical offset between the header stack
        /// and the distributor stack. Stack heights depend on the step configuration, and half
        /// their difference rounded to 10 mm is the offset. The depth is the larger of a
        /// stack-based and a row-based requirement, snapped to a catalogue list.
        /// </summary>
        internal static void EvaporatorManifoldDimensions(int preferredDepth, double[] distribDiameters, double[] distributorLength, double[] distributorExternalDiameter, double[] outHeaderSize, RefrigerantStepsConfiguration steps, int noOfRows,int finnedHeight, int topbottomflange, int spaceBetweenManifold, ref double coilDepth, ref double assymetricUp,
             ref double[] distanceFromBottomToManifold, ref double[] distanceFromBottomToDistributor, ref double[] distanceFroLeftToManifold, ref double[] distanceFromLeftToDistributor)
        { 
            int[] availableCasingDepth = new[]
                {
                100, 130, 160, 190, 220, 250, 280, 310, 340,
                370, 400, 430, 460, 490, 520, 550, 580, 610,
                640, 670, 700, 730, 760
            };
            int[] preferredCasingDepth = new[]
                {
                100, 110, 120, 130, 140, 150, 160, 170, 180,
                190, 200, 210, 220, 230, 240, 250, 260, 270,
                280, 290, 300, 310, 320, 330, 340, 350, 360,
                370, 380, 390, 400, 410, 420, 430, 440, 450,
                460, 470, 480, 490, 500, 510, 520, 530, 540,
                550, 560, 570, 580, 590, 600, 610, 620, 630,
                640, 650, 660, 670, 680, 690, 700, 710, 720,
                730, 740, 750, 760
        };

        
            double[] distributorExternalDiam = new double[distribDiameters.Length];

            // The external size is derived from the diameters as 1.3 times, rounded up to 10: a
            // diameter of 30 gives 39, then 40, and 36.66 gives 47.7, then 50.
            distributorExternalDiam = distribDiameters.Select(d => Math.Ceiling(1.3 * d / 10) * 10).ToArray(); 
            // Header sizes are scaled by 1000 into a new array, so the caller's array is left
            // unchanged.
            outHeaderSize = outHeaderSize.Select(s => 1000.00 * s).ToArray();

            int headerDistance = 0, capDistance=0;
            // In-line (IL) configurations stack every step with the spacing between them, and
            // TwoStepsFC takes the larger of the two. ThreeStepsIL stacks all three headers but
            // sets distributors 0 and 2 against distributor 1 alone. MC pairs steps and uses the
            // larger of each pair per level. The casts truncate, and an unlisted configuration
            // leaves both heights at 0.
            switch (steps)
            {
                case RefrigerantStepsConfiguration.OneStep:
                    headerDistance = (int)outHeaderSize[0];
                    capDistance = (int)distributorExternalDiam[0];
                    break;
                case RefrigerantStepsConfiguration.TwoStepsIL:
                    headerDistance = (int)(outHeaderSize[0] + spaceBetweenManifold + outHeaderSize[1]);
                    capDistance = (int)(distributorExternalDiam[0] + spaceBetweenManifold + distributorExternalDiam[1]);
                    break;
                case RefrigerantStepsConfiguration.TwoStepsFC:
                    headerDistance = (int)Math.Max(outHeaderSize[0], outHeaderSize[1]);
                    capDistance = (int)Math.Max(distributorExternalDiam[0], distributorExternalDiam[1]);
                    break;
                case RefrigerantStepsConfiguration.ThreeStepsIL:
                    headerDistance = (int)(outHeaderSize[0] + spaceBetweenManifold + outHeaderSize[1] + spaceBetweenManifold + outHeaderSize[2]);
                    capDistance = (int)Math.Max(distributorExternalDiam[0] + spaceBetweenManifold + distributorExternalDiam[2], distributorExternalDiam[1]);
                    break;
                case RefrigerantStepsConfiguration.FourStepsMC:
                    headerDistance = (int)(Math.Max(outHeaderSize[0], outHeaderSize[1]) + spaceBetweenManifold + Math.Max(outHeaderSize[2], outHeaderSize[3]));
                    capDistance = (int)(Math.Max(distributorExternalDiam[0], distributorExternalDiam[1]) + spaceBetweenManifold + Math.Max(distributorExternalDiam[2], distributorExternalDiam[3]));
                    break;
                case RefrigerantStepsConfiguration.SixStepsMC:
                    headerDistance = (int)(Math.Max(outHeaderSize[0], outHeaderSize[1]) + spaceBetweenManifold + Math.Max(outHeaderSize[2], outHeaderSize[3]) + spaceBetweenManifold + Math.Max(outHeaderSize[4], outHeaderSize[5]));
                    capDistance = (int)(Math.Max(distributorExternalDiam[0], distributorExternalDiam[1]) + spaceBetweenManifold + Math.Max(distributorExternalDiam[2], distributorExternalDiam[3]) + spaceBetweenManifold + Math.Max(distributorExternalDiam[4], distributorExternalDiam[5]));
                    break;
            }
            // The offset is rounded away from zero to tens: h = 6 gives 10 and h = -6 gives -10.
            double h = 0.5*(headerDistance - capDistance);
            if (h < 0)
                assymetricUp = Math.Floor(h / 10.00)*10.00;
            else if (h > 0)
                assymetricUp = Math.Ceiling(h / 10.00) * 10.00;
            else assymetricUp = 0;

            // Stack requirement: headers of 42 and distributors of 30 give h = 6 and an offset of
            // 10, so 21 + 42 + 15 + 30 + 15 + 6 - 10 = 119.
            double temp1 = 21 + headerDistance + spaceBetweenManifold + capDistance + spaceBetweenManifold + h - assymetricUp;
            // The row requirement grows by twice the offset: 4 rows with an offset of 10 give 18 +
            // 103.92 + 20 = 141.92, which exceeds 119 and becomes 160.
            double temp2 = 18 + noOfRows * 25.98 + 2 * Math.Abs(assymetricUp);
            double coilDepthTemp;
            coilDepth = Math.Max(temp1, temp2);
            coilDepthTemp = coilDepth;

            // The depth is clamped to 100..760 before the lookup, so a matching list entry always
            // exists.
            if (preferredDepth == 0)
            {
                if (coilDepth > 760) { coilDepth = 760;}
                if (coilDepth < 100) { coilDepth = 100; }
                coilDepthTemp = coilDepth;
                coilDepth = availableCasingDepth.Where(x => x >= coilDepthTemp)
                    .Min();
            }
            else
            {
                // A preferred depth can only raise the requirement; the 10 mm list is then used.
                coilDepth = Math.Max(coilDepth, preferredDepth);
                if (coilDepth > 760) { coilDepth = 760; }
                if (coilDepth < 100) { coilDepth = 100; }
                coilDepthTemp = coilDepth;
                coilDepth = preferredCasingDepth.Where(x => x >= coilDepthTemp).Min();
            }
        }

        /// <summary>
        /// Returns the first-column value of the first row whose second column equals the step's
        /// connection size exactly, or 0 when no row matches.
        /// </summary>
        private double GetDistributorExternalDiam(int stepas)
        {
            double inletConnectSize = inletConnectionSize[stepas];
            double distribExternalDiam = 0;
            for (int i = 0; i < Constants.DistribExternalDiametersSizes.GetLength(0); i++)
            {
                if (Constants.DistribExternalDiametersSizes[i, 1] == inletConnectSize)
                {
                    distribExternalDiam = Constants.DistribExternalDiametersSizes[i, 0];
                    break;
                }
            }
            return distribExternalDiam;
        }
    }
}

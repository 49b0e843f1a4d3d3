using CalcCoil.Dimensions;
using CalcCoil.States;
using System;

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
            // Each new input set starts with error code 0, and the setter also loads that code's
            // message.
            this.ErrorInfo = new ErrorInfo { ErrorCode = 0 };
        }

        internal double tSurfaceCalc(double C, double t2, double ha)
        {
            // Starting guess for the root: the positive root of 46·C·f·ts² + (1400·C·f + 1)·ts +
            // C·(10760·f − ha) − t2 = 0, where f is AtmPressureCorrectionFactor. Math.Max(0, …)
            // keeps the square root real when the discriminant goes negative.
            double ts0 = (-(1400.0 * C * UsageData.AtmPressureCorrectionFactor + 1.0) + Math.Sqrt(Math.Max(0.0, Math.Pow(1400.0 * C * UsageData.AtmPressureCorrectionFactor + 1.0, 2.0) - 184.0 * C * UsageData.AtmPressureCorrectionFactor * (C * (10760.0 * UsageData.AtmPressureCorrectionFactor - ha) - t2)))) / 2.0 / 46.0 / C / UsageData.AtmPressureCorrectionFactor;
            // Solves tSurfaceCalcHelper = 0 only within ts0 ± 2 to a tolerance of 1e-5, so a poor
            // starting guess narrows what can be found.
            return NumMethods.RootFinding(x => tSurfaceCalcHelper(C, t2, ha, x), ts0 - 2.0, ts0 + 2.0, 0.00001, false);
        }

        private double tSurfaceCalcHelper(double C, double t2, double ha, double ts)
        {
            // Enthalpy of saturated air (R = 1) per kg of dry air at ts, in J/kg, so ha must be in
            // the same units.
            double db = CoolProp.HAPropsSI("Hda", "T", 273.15 + ts, "R", 1.0, "P", UsageData.AtmPressure);
            // Zero when ts + C·(h_sat(ts) − ha) = t2.
            return ts + C * db - C * ha - t2;
        }
    }
}

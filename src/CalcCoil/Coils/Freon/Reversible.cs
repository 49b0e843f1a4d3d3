/*
 * Couples an evaporator and a condenser that must share one geometry. The evaporator is sized
 * freely, then the condenser is rated on the evaporator's rows, circuits, steps and finned size;
 * if the condenser then lacks reserve, the roles are swapped. The loop raises the evaporator's
 * minimum reserves and repeats while either coil stays short, stopping once the evaporator reaches
 * 12 rows.
 */
using System;
using System.Linq;

namespace CalcCoil.Coils.Freon
{
    public class Reversible
    {
        public Evaporator Evaporator { get; private set; }
        public Condenser Condenser { get; private set; }
        /// <summary>
        /// Step capacities of the coil sized first, rescaled to the other coil's total capacity.
        /// </summary>
        double[] galiosPaskirstymas = new double[0];

        public Reversible(Evaporator evap, Condenser cond)
        {
            this.Evaporator = evap;
            this.Condenser = cond;

            // Inlet air properties are set once here, each at its own coil's atmospheric pressure.
            this.Evaporator.InputData.AirParametersIn.setMainParameters(this.Evaporator.UsageDataFreon.AtmPressure);
            this.Condenser.InputData.AirParametersIn.setMainParameters(this.Condenser.UsageDataFreon.AtmPressure);
        }

        public void Calculation()
        {
            if (this.Evaporator.ErrorInfo.ErrorCode != 0 || this.Condenser.ErrorInfo.ErrorCode != 0)
                return;

            bool tooLowEvaporatorCapacity, tooLowCondenserCapacity;
            bool recalculate;

            do
            {
                recalculate = false;

                EvapCalcCondRecalc();

                // Reserves from this pass are saved so the adjustments below use them even after
                // the recalculation that follows.
                double saveEvaporatorCalculatedReserve = this.Evaporator.UsageData.CalculatedReserveCapacity;
                double saveCondenserCalculatedReserve = this.Condenser.UsageData.CalculatedReserveCapacity;

                CheckCapacity(out tooLowCondenserCapacity, out tooLowEvaporatorCapacity);

                if (tooLowCondenserCapacity)
                {
                    // The new value is the saved reserve capped at 0, plus 0.5: -3 gives -2.5 and
                    // 4 gives 0.5. Here the condenser's reserve is applied to the evaporator.
                    this.Evaporator.UsageData.setMinReserves(Math.Min(saveCondenserCalculatedReserve, 0) + 0.5, 0);
                    CondCalcEvapRecalc();
                    CheckCapacity(out tooLowCondenserCapacity, out tooLowEvaporatorCapacity);
                }

                // If either coil is still short after the swap, the evaporator's minimum is raised
                // from its own saved reserve and the pass repeats.
                if (tooLowEvaporatorCapacity || tooLowCondenserCapacity)
                {
                    this.Evaporator.UsageData.setMinReserves(Math.Min(saveEvaporatorCalculatedReserve, 0) + 0.5, 0);
                    recalculate = true;
                }
            }
            while (recalculate && this.Evaporator.UsageData.RowsNumber < 12);
        }

        private void CheckCapacity(out bool tooLowCondenserCapacity, out bool tooLowEvaporatorCapacity)
        {
            // A coil counts as short when either reserve falls more than 0.1 below its minimum.
            tooLowEvaporatorCapacity = (this.Evaporator.UsageData.CalculatedReserveSurface - this.Evaporator.UsageData.MinReserveSurface < -0.1)
                || (this.Evaporator.UsageData.CalculatedReserveCapacity - this.Evaporator.UsageData.MinReserveCapacity < -0.1);
            tooLowCondenserCapacity = (this.Condenser.UsageData.CalculatedReserveSurface - this.Condenser.UsageData.MinReserveSurface < -0.1)
                || (this.Condenser.UsageData.CalculatedReserveCapacity - this.Condenser.UsageData.MinReserveCapacity < -0.1);
        }

        private void EvapCalcCondRecalc()
        {
            // Error codes are cleared first because Calculate and CalculateFixed return at once on
            // a nonzero code.
            this.Evaporator.ErrorInfo.ErrorCode = 0;

            this.Evaporator.Calculate();

            if (this.Evaporator.ErrorInfo.ErrorCode != 0)
                return;

            // Rescales the steps to the condenser capacity: steps [10, 20] with an evaporator of
            // 30 and a condenser of 36 give [12, 24].
            galiosPaskirstymas = this.Evaporator.UsageDataFreon.StepsCapacities.Select(p => p * this.Condenser.UsageData.CoilCapacity / this.Evaporator.UsageData.CoilCapacity).ToArray();

            this.Condenser.UsageDataFreon.setStepsConfiguration(this.Evaporator.UsageDataFreon.StepsConfiguration, galiosPaskirstymas);
            this.Condenser.UsageData.SetRowsCircuits(this.Evaporator.UsageData.RowsNumber, this.Evaporator.UsageData.CircuitsNumber);
            this.Condenser.UsageDataFreon.circuitsPerSteps = this.Evaporator.UsageDataFreon.circuitsPerSteps;
            this.Condenser.CoilDimensions.setFinnedLength(this.Evaporator.CoilDimensions.FinnedLength);
            this.Condenser.CoilDimensions.setFinnedHeight(this.Evaporator.CoilDimensions.FinnedHeight);

            this.Condenser.ErrorInfo.ErrorCode = 0;
            // The condenser is rated on the copied geometry rather than sized.
            this.Condenser.CalculateFixed();
        }

        /// <summary>
        /// Mirror of EvapCalcCondRecalc with the roles swapped: the condenser is sized and the
        /// evaporator is rated on its geometry.
        /// </summary>
        private void CondCalcEvapRecalc()
        {
            this.Condenser.ErrorInfo.ErrorCode = 0;

            this.Condenser.Calculate();

            if (this.Condenser.ErrorInfo.ErrorCode != 0)
                return;

            galiosPaskirstymas = this.Condenser.UsageDataFreon.StepsCapacities.Select(p => p * this.Evaporator.UsageData.CoilCapacity / this.Condenser.UsageData.CoilCapacity).ToArray();

            this.Evaporator.UsageDataFreon.setStepsConfiguration(this.Condenser.UsageDataFreon.StepsConfiguration, galiosPaskirstymas);
            this.Evaporator.UsageData.SetRowsCircuits(this.Condenser.UsageData.RowsNumber, this.Condenser.UsageData.CircuitsNumber);
            this.Evaporator.UsageDataFreon.circuitsPerSteps = this.Condenser.UsageDataFreon.circuitsPerSteps;
            this.Evaporator.CoilDimensions.setFinnedLength(this.Condenser.CoilDimensions.FinnedLength);
            this.Evaporator.CoilDimensions.setFinnedHeight(this.Condenser.CoilDimensions.FinnedHeight);

            this.Evaporator.ErrorInfo.ErrorCode = 0;
            this.Evaporator.CalculateFixed();
        }
    }
}

using System;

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
            bool needToRepeat = false;
            // Read once before the loop because CoolerCalcHeaterRecalc overwrites the heater's
            // connection size with the cooler's.
            bool doAutoConnectionSize = WaterHeater.WaterCoilDimensions.ConnectionSize == 0;
            do
            {
                needToRepeat = false;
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
                    // The new minimum is the current reserve (never below 0) plus 0.5. For
                    // example, a reserve of -3 gives 0.5 and a reserve of 2 gives 2.5.
                    WaterHeater.UsageData.setMinReserves(Math.Max(heaterCapacity, 0) + 0.5, 0);
                    HeaterCalcCoolerRecalc();
                    if (WaterHeater.ErrorInfo.ErrorCode != 0) return;
                    CheckCapacityAndPressureDrop(out tooLowHeaterCapacity, out tooLowCoolerCapacity, coolerHasPressureDrop, ref tooHighHeaterPressureDrop, ref tooHighCoolerPressureDrop);
                }
                // The cooler minimum is also raised when only the heater still fails, so the next
                // cooler-led pass picks a geometry the heater can share.
                if (tooLowCoolerCapacity || tooHighCoolerPressureDrop || tooLowHeaterCapacity || tooHighHeaterPressureDrop)
                {
                    if (doAutoConnectionSize)
                    {
                        WaterCooler.WaterCoilDimensions.setConnectionSize(0);
                    }
                    WaterCooler.UsageData.setMinReserves(Math.Max(coolerCapacity, 0) + 0.5, 0);
                    needToRepeat = true;
                }

            } while (needToRepeat && WaterCooler.UsageData.RowsNumber < 12);
        }

        private void CheckCapacityAndPressureDrop(out bool tooLowHeaterCapacity, out bool tooLowCoolerCapacity, bool needToCheckPressureDrop, ref bool tooHighHeaterPressureDrop, ref bool tooHighCoolerPressureDrop)
        {
            // A shortfall of up to 0.1 below the minimum reserve still passes.
            tooLowCoolerCapacity = WaterCooler.UsageData.CalculatedReserveSurface - WaterCooler.UsageData.MinReserveSurface < -0.1 || WaterCooler.UsageData.CalculatedReserveCapacity - WaterCooler.UsageData.MinReserveCapacity < -0.1;
            tooLowHeaterCapacity = WaterHeater.UsageData.CalculatedReserveSurface - WaterHeater.UsageData.MinReserveSurface < -0.1 || WaterHeater.UsageData.CalculatedReserveCapacity - WaterHeater.UsageData.MinReserveCapacity < -0.1;
            // When this is skipped, the ref flags keep their earlier values, which start as false.
            if (needToCheckPressureDrop)
            {
                // This allows 15% over the preferred drop, so a preferred drop of 20 is flagged
                // only above 23.
                tooHighCoolerPressureDrop = WaterCooler.WaterResults.CalculatedWaterPressureDrop > 1.15 * WaterCooler.UsageData.PreferredHydraulicPressureDrop;
                tooHighHeaterPressureDrop = WaterHeater.WaterResults.CalculatedWaterPressureDrop > 1.15 * WaterHeater.UsageData.PreferredHydraulicPressureDrop;
            }
        }

        private void CoolerCalcHeaterRecalc()
        {
            WaterCooler.ErrorInfo.ErrorCode = 0;
            WaterCooler.Calculate();
            if (WaterCooler.ErrorInfo.ErrorCode != 0) return;
            // The heater takes the cooler's rows, circuits, finned size and connection, so both
            // coils share one geometry.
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

/*
 * Exposes string-in, string-out entry points that turn semicolon-separated input records into
 * water-coil, refrigerant-coil, air-mixing and PPU calculations, and write a semicolon-separated
 * result record back into the same ref argument. Water entry points fill the static fields through
 * one of three parsers, then parseInputStringToData builds InputData, UsageDataWater and
 * WaterCoilDimensions from them. Refrigerant, mixing and PPU entry points parse into locals
 * instead. Every entry point first calls resetParameters, so values from an earlier call do not
 * carry into the next. Commas and points are both read as the current culture's decimal separator,
 * and output numbers are written in that culture.
 */
using System;
using System.Text;
using System.Globalization;
using System.Linq;

using System.Runtime.InteropServices;    

using CalcCoil.Dimensions;
using CalcCoil.States;
using CalcCoil.Coils.Water;
using CalcCoil.Coils.Glycol;
using CalcCoil.Coils.Freon;

namespace CalcCoil
{
    /// <summary>
    /// All members are static, so the fields below are shared by every call of every entry point.
    /// That is why each entry point resets them and rebuilds the input objects at its start instead
    /// of relying on leftover values.
    /// </summary>
    public class Calculations
    {
        #region Private parameters for WaterCoil

        /// <summary>
        /// Scalar water inputs. One of the three water parsers writes them, and
        /// parseInputStringToData reads them, so a parser must run before that method for each coil
        /// built.
        /// </summary>
        private static double _tAirIn;
        private static double _rhAirIn;
        private static double _tWaterIn;
        private static double _airVolumeFlowRate;
        private static double _finPitch;
        private static double _coilCapacity;
        /// <summary>
        /// Holds a value only when the water selector field picks a flow rate. Otherwise it stays
        /// zero, and in the sizing and fixed layouts _tWaterOut carries the water-side target
        /// instead.
        /// </summary>
        private static double _fluidFlowrate;
        /// <summary>
        /// Set by the sizing and run-around parsers; the fixed layout has no such field, so there
        /// it stays at the reset value of zero. ExtRunAroundCalc also reads it directly after
        /// parsing.
        /// </summary>
        private static double _prefHydrPd;
        private static double _connectSize;
        private static double _glycolRatio;

        /// <summary>
        /// Null means no outlet air temperature was requested. It gets a value only when the
        /// air-out selector is 0, and it reaches UsageDataWater as null in every other case.
        /// </summary>
        private static double? _tAirOut;
        /// <summary>
        /// Null unless the water selector is 0 in the sizing or fixed layout. The run-around parser
        /// never writes it, so there it stays at whatever resetParameters or an earlier parse left.
        /// </summary>
        private static double? _tWaterOut;

        /// <summary>
        /// Each pair carries one measured value. The sizing and run-around parsers put the input
        /// number into either the finned or the overall field, depending on a flag, and zero the
        /// other. parseInputStringFixed fills only the finned ones.
        /// </summary>
        private static int _finnedHeight,_overallHeight;
        private static int _finnedLength, _overallLength;
        /// <summary>
        /// In the sizing layouts this comes from the air-out parameter when the selector is neither
        /// 0 nor 1, and is zero otherwise. In the fixed layout it has its own field.
        /// </summary>
        private static int _rowsNumber;
        private static int _circuitsNumber;
        /// <summary>
        /// These are kept as plain integers and cast to GeometryType, CoilType, GlycolType,
        /// InspectionSide or ReserveType only when the input objects are built. A cast does not
        /// reject an integer outside an enum's defined members.
        /// </summary>
        private static int _geomType;
        private static int _coilType;
        private static int _topbottomFlange;
        private static int _connectLength;
        private static int _prefCasingDepth;
        private static int _flowMode;
        private static int _glycolType;
        private static int _reserveType;
        private static int _typedReserve;
        /// <summary>
        /// Passed as is to UsageDataWater. After resetParameters it is 0 until a parser reads its
        /// field.
        /// </summary>
        private static int _atmPressure;
        private static int _inspSide;
        private static int _foilType;

        /// <summary>
        /// Set from an integer field: "0" gives false and any other integer gives true.
        /// </summary>
        private static bool _freezSensor;

        /// <summary>
        /// Selects what the single air-out parameter field means: 0 is outlet air temperature, 1 is
        /// coil capacity, and other values are a rows count. The refrigerant entry points write it
        /// directly, and ExtRunAroundCalc reads it after parsing.
        /// </summary>
        private static int _airOutParameterType;
        /// <summary>
        /// Only parseInputStringFixed and ExtEvaporatorReCalc set this, from an optional last
        /// field. resetParameters clears it to empty, so every other path passes an empty name.
        /// </summary>
        private static string _productName;

        /// <summary>
        /// parseInputStringToData creates these as new objects on each call. A coil that received
        /// the earlier references therefore keeps its own set after the next parse replaces the
        /// fields.
        /// </summary>
        private static InputData _id;
        private static UsageDataWater _ud;
        private static WaterCoilDimensions _wcd;

        #endregion

        #region Interop Exported Functions

        /// <summary>
        /// Sizes one water coil from the 34-field sizing record, chooses heater or cooler from the
        /// inlet temperatures, and replaces the argument with a 39-field result record. The record
        /// runs from error code and message through dimensions, capacities, air and water states,
        /// hydraulic data and nomenclature parts, and ends with the coil code with no trailing
        /// separator.
        /// </summary>
        public static void ExtWaterCalc([MarshalAs(UnmanagedType.LPWStr)] ref string parametrai)
        {
            // Clears the shared statics, so fields this parser never sets, such as the product
            // name and the nullable targets, start from zero, null or empty rather than from a
            // previous call.
            resetParameters();
            // A record with too few fields throws IndexOutOfRangeException, and a malformed number
            // throws FormatException. Nothing in this method catches either, so both reach the
            // caller.
            parseInputString(parametrai);

            // Must come after the parser, because it reads the statics just written and replaces
            // _id, _ud and _wcd with new objects.
            parseInputStringToData();

            WaterCoil wc;
            // An air inlet temperature strictly below the water inlet temperature selects a
            // heater; equal or higher selects a cooler. For example, air 5 with water 70 gives a
            // heater, air 28 with water 7 gives a cooler, and air 20 with water 20 also gives a
            // cooler.
            if (_id.AirParametersIn.Temperature < _id.WaterParametersIn.Temperature)
            {
                wc = new WaterHeater();
            }
            else
            {
                wc = new WaterCooler();
            }
            // After Calculate, every value written below is read from the coil's own properties,
            // not from the static fields.
            wc.SetInputData(_id, _ud, _wcd);
            // This is the sizing path; ExtWaterReCalc calls CalculateFixed instead. Problems are
            // reported through ErrorInfo, and its code and message become the first two output
            // fields.
            wc.Calculate();

            var sb = new StringBuilder();

            // Append(double) and Append(int) format with the current culture, so decimal
            // separators in the output follow the same culture used to parse the input.
            sb.Append(wc.ErrorInfo.ErrorCode).Append(";");
            sb.Append(wc.ErrorInfo.ErrorMessage).Append(";");

            sb.Append(wc.WaterCoilDimensions.FinnedHeight).Append(";");
            sb.Append(wc.WaterCoilDimensions.FinnedLength).Append(";");
            sb.Append(wc.WaterCoilDimensions.OverallHeight).Append(";");
            sb.Append(wc.WaterCoilDimensions.OverallLength).Append(";");
            sb.Append(wc.WaterCoilDimensions.CasingDepthTotal).Append(";");

            sb.Append(wc.UsageDataWater.AirVolFlowrate).Append(";");
            sb.Append(wc.WaterResults.AirVelocity).Append(";");
            // Capacities are written at a thousandth of the stored value; a stored 25000 comes out
            // as 25. Sensible and latent capacity use the same scale.
            sb.Append(0.001 * wc.UsageDataWater.CoilCapacity).Append(";");
            sb.Append(0.001 * wc.UsageDataWater.CoilSensibleCapacity).Append(";");
            sb.Append(0.001 * wc.UsageDataWater.CoilLatentCapacity).Append(";");
            sb.Append(wc.WaterResults.CalculatedAirDryPressureDrop).Append(";");
            sb.Append(wc.WaterResults.CalculatedAirWetPressureDrop).Append(";");

            sb.Append(wc.InputData.AirParametersIn.Temperature).Append(";");
            sb.Append(wc.InputData.AirParametersIn.RelHumidity).Append(";");
            // Enthalpy is scaled by 0.001 and humidity ratio by 1000, so 45000 is written as 45
            // and 0.0085 as 8.5. The outlet air fields below use the same scaling.
            sb.Append(0.001 * wc.InputData.AirParametersIn.Enthalpy).Append(";");
            sb.Append(1000.0 * wc.InputData.AirParametersIn.HumRatio).Append(";");

            sb.Append(wc.InputData.AirParametersOut.Temperature).Append(";");
            sb.Append(wc.InputData.AirParametersOut.RelHumidity).Append(";");
            sb.Append(0.001 * wc.InputData.AirParametersOut.Enthalpy).Append(";");
            sb.Append(1000.0 * wc.InputData.AirParametersOut.HumRatio).Append(";");

            sb.Append(wc.InputData.WaterParametersIn.Temperature).Append(";");
            sb.Append(wc.InputData.WaterParametersOut.Temperature).Append(";");

            sb.Append(wc.UsageDataWater.FluidVolFlowrate).Append(";");
            sb.Append(wc.WaterResults.CoilInternalVolume).Append(";");
            sb.Append(wc.UsageDataWater.CondensateFlowRate).Append(";");
            sb.Append(wc.WaterResults.CalculatedWaterPressureDrop).Append(";");
            sb.Append(wc.UsageDataWater.RowsNumber).Append(";");
            sb.Append(wc.UsageDataWater.CircuitsNumber).Append(";");

            // Fin pitch is multiplied by 1000 on output, so a stored 0.0025 is written as 2.5.
            sb.Append(1000.0 * wc.WaterCoilDimensions.FinPitch).Append(";");
            sb.Append(wc.WaterCoilDimensions.TotalSurfaceArea).Append(";");

            sb.Append(wc.WaterResults.CoilNomenclature).Append(";");
            sb.Append(wc.WaterResults.CalculatedPrice).Append(";");
            sb.Append(wc.WaterResults.CoilWeight).Append(";");

            // Splits the nomenclature into the text between the last '-' and the last '/', and the
            // text after that '/'. For "AB-2.5/XY", pos1 is 2 and pos2 is 6, giving "2.5" and
            // "XY". With no '-' at all, pos1 is -1 and the first part is everything before the
            // last '/'.
            try
            {
                var pos1 = wc.WaterResults.CoilNomenclature.LastIndexOf('-');
                var pos2 = wc.WaterResults.CoilNomenclature.LastIndexOf('/');
                var fin = wc.WaterResults.CoilNomenclature.Substring(pos1 + 1, pos2 - pos1 - 1);
                var freon = wc.WaterResults.CoilNomenclature.Substring(pos2 + 1,wc.WaterResults.CoilNomenclature.Length - pos2 - 1);

                sb.Append(fin).Append(";");
                sb.Append(freon).Append(";");
            }
            catch(Exception)
            {
                sb.Append("?").Append(";");
                sb.Append("?").Append(";");
            }
            
            // Writes the capacity again, as the thousandth-scaled value multiplied by 860.42065.
            // For a stored 25000 this gives 25 × 860.42065 ≈ 21510.5.
            sb.Append(0.001 * wc.UsageDataWater.CoilCapacity * 860.42065).Append(";");
            // This is the last field, and no separator follows it, unlike every field before it.
            sb.Append(wc.WaterResults.CoilCode);

            // The ref argument is overwritten with the result, so the caller's string carries the
            // input on entry and the output on return.
            parametrai = sb.ToString();
        }

        /// <summary>
        /// Calculates a heater and a cooler joined by ChangeOver. Each string is parsed with the
        /// 34-field sizing layout, and each string is replaced by a 39-field record for its own
        /// coil, in the same order as ExtWaterCalc. Here the heater or cooler role comes from
        /// argument position, not from the temperatures.
        /// </summary>
        public static void ExtChangeOverCalc([MarshalAs(UnmanagedType.LPWStr)] ref string heaterCoilString,[MarshalAs(UnmanagedType.LPWStr)] ref string coolerCoilString)
        {
            // Reset runs only once, before the first parse. The second parse clears its own
            // selector-dependent targets and overwrites the other fields it reads; fields it never
            // reads keep their reset values.
            resetParameters();
            parseInputString(heaterCoilString);

            parseInputStringToData();
            // The first string always becomes the heater, whatever its temperatures.
            var wh = new WaterHeater();
            wh.SetInputData(_id, _ud, _wcd);

            // Parsing the second string replaces the static objects with new ones, so wh keeps the
            // objects built from the first string.
            parseInputString(coolerCoilString);
            parseInputStringToData();
            var wc = new WaterCooler();
            wc.SetInputData(_id, _ud, _wcd);

            // Both coils are calculated through ChangeOver; this method calls neither Calculate
            // nor CalculateFixed on wh or wc. The values read below exist only after this call.
            var changeOver = new ChangeOver(wh, wc);
            changeOver.Calculation();

            var sb = new StringBuilder();

            // Heater record, in the same field order as ExtWaterCalc, including the "?" fallback
            // for the nomenclature parts.
            sb.Append(wh.ErrorInfo.ErrorCode).Append(";");
            sb.Append(wh.ErrorInfo.ErrorMessage).Append(";");

            sb.Append(wh.WaterCoilDimensions.FinnedHeight).Append(";");
            sb.Append(wh.WaterCoilDimensions.FinnedLength).Append(";");
            sb.Append(wh.WaterCoilDimensions.OverallHeight).Append(";");
            sb.Append(wh.WaterCoilDimensions.OverallLength).Append(";");
            sb.Append(wh.WaterCoilDimensions.CasingDepthTotal).Append(";");

            sb.Append(wh.UsageDataWater.AirVolFlowrate).Append(";");
            sb.Append(wh.WaterResults.AirVelocity).Append(";");
            sb.Append(0.001 * wh.UsageDataWater.CoilCapacity).Append(";");
            sb.Append(0.001 * wh.UsageDataWater.CoilSensibleCapacity).Append(";");
            sb.Append(0.001 * wh.UsageDataWater.CoilLatentCapacity).Append(";");
            sb.Append(wh.WaterResults.CalculatedAirDryPressureDrop).Append(";");
            sb.Append(wh.WaterResults.CalculatedAirWetPressureDrop).Append(";");

            sb.Append(wh.InputData.AirParametersIn.Temperature).Append(";");
            sb.Append(wh.InputData.AirParametersIn.RelHumidity).Append(";");
            sb.Append(0.001 * wh.InputData.AirParametersIn.Enthalpy).Append(";");
            sb.Append(1000.0 * wh.InputData.AirParametersIn.HumRatio).Append(";");

            sb.Append(wh.InputData.AirParametersOut.Temperature).Append(";");
            sb.Append(wh.InputData.AirParametersOut.RelHumidity).Append(";");
            sb.Append(0.001 * wh.InputData.AirParametersOut.Enthalpy).Append(";");
            sb.Append(1000.0 * wh.InputData.AirParametersOut.HumRatio).Append(";");

            sb.Append(wh.InputData.WaterParametersIn.Temperature).Append(";");
            sb.Append(wh.InputData.WaterParametersOut.Temperature).Append(";");

            sb.Append(wh.UsageDataWater.FluidVolFlowrate).Append(";");
            sb.Append(wh.WaterResults.CoilInternalVolume).Append(";");
            sb.Append(wh.UsageDataWater.CondensateFlowRate).Append(";");
            sb.Append(wh.WaterResults.CalculatedWaterPressureDrop).Append(";");
            sb.Append(wh.UsageDataWater.RowsNumber).Append(";");
            sb.Append(wh.UsageDataWater.CircuitsNumber).Append(";");

            sb.Append(1000.0 * wh.WaterCoilDimensions.FinPitch).Append(";");
            sb.Append(wh.WaterCoilDimensions.TotalSurfaceArea).Append(";");

            sb.Append(wh.WaterResults.CoilNomenclature).Append(";");
            sb.Append(wh.WaterResults.CalculatedPrice).Append(";");
            sb.Append(wh.WaterResults.CoilWeight).Append(";");

            try
            {
                var pos1 = wh.WaterResults.CoilNomenclature.LastIndexOf('-');
                var pos2 = wh.WaterResults.CoilNomenclature.LastIndexOf('/');
                var fin = wh.WaterResults.CoilNomenclature.Substring(pos1 + 1, pos2 - pos1 - 1);
                var freon = wh.WaterResults.CoilNomenclature.Substring(pos2 + 1, wh.WaterResults.CoilNomenclature.Length - pos2 - 1);

                sb.Append(fin).Append(";");
                sb.Append(freon).Append(";");
            }
            catch (Exception)
            {
                sb.Append("?").Append(";");
                sb.Append("?").Append(";");
            }

            sb.Append(0.001 * wh.UsageDataWater.CoilCapacity * 860.42065).Append(";");
            sb.Append(wh.WaterResults.CoilCode);

            // A second builder holds the cooler record in the same layout, so each coil's output
            // stays separate.
            var sb2 = new StringBuilder();

            sb2.Append(wc.ErrorInfo.ErrorCode).Append(";");
            sb2.Append(wc.ErrorInfo.ErrorMessage).Append(";");

            sb2.Append(wc.WaterCoilDimensions.FinnedHeight).Append(";");
            sb2.Append(wc.WaterCoilDimensions.FinnedLength).Append(";");
            sb2.Append(wc.WaterCoilDimensions.OverallHeight).Append(";");
            sb2.Append(wc.WaterCoilDimensions.OverallLength).Append(";");
            sb2.Append(wc.WaterCoilDimensions.CasingDepthTotal).Append(";");

            sb2.Append(wc.UsageDataWater.AirVolFlowrate).Append(";");
            sb2.Append(wc.WaterResults.AirVelocity).Append(";");
            sb2.Append(0.001 * wc.UsageDataWater.CoilCapacity).Append(";");
            sb2.Append(0.001 * wc.UsageDataWater.CoilSensibleCapacity).Append(";");
            sb2.Append(0.001 * wc.UsageDataWater.CoilLatentCapacity).Append(";");
            sb2.Append(wc.WaterResults.CalculatedAirDryPressureDrop).Append(";");
            sb2.Append(wc.WaterResults.CalculatedAirWetPressureDrop).Append(";");

            sb2.Append(wc.InputData.AirParametersIn.Temperature).Append(";");
            sb2.Append(wc.InputData.AirParametersIn.RelHumidity).Append(";");
            sb2.Append(0.001 * wc.InputData.AirParametersIn.Enthalpy).Append(";");
            sb2.Append(1000.0 * wc.InputData.AirParametersIn.HumRatio).Append(";");

            sb2.Append(wc.InputData.AirParametersOut.Temperature).Append(";");
            sb2.Append(wc.InputData.AirParametersOut.RelHumidity).Append(";");
            sb2.Append(0.001 * wc.InputData.AirParametersOut.Enthalpy).Append(";");
            sb2.Append(1000.0 * wc.InputData.AirParametersOut.HumRatio).Append(";");

            sb2.Append(wc.InputData.WaterParametersIn.Temperature).Append(";");
            sb2.Append(wc.InputData.WaterParametersOut.Temperature).Append(";");

            sb2.Append(wc.UsageDataWater.FluidVolFlowrate).Append(";");
            sb2.Append(wc.WaterResults.CoilInternalVolume).Append(";");
            sb2.Append(wc.UsageDataWater.CondensateFlowRate).Append(";");
            sb2.Append(wc.WaterResults.CalculatedWaterPressureDrop).Append(";");
            sb2.Append(wc.UsageDataWater.RowsNumber).Append(";");
            sb2.Append(wc.UsageDataWater.CircuitsNumber).Append(";");

            sb2.Append(1000.0 * wc.WaterCoilDimensions.FinPitch).Append(";");
            sb2.Append(wc.WaterCoilDimensions.TotalSurfaceArea).Append(";");

            sb2.Append(wc.WaterResults.CoilNomenclature).Append(";");
            sb2.Append(wc.WaterResults.CalculatedPrice).Append(";");
            sb2.Append(wc.WaterResults.CoilWeight).Append(";");

            try
            {
                var pos1 = wc.WaterResults.CoilNomenclature.LastIndexOf('-');
                var pos2 = wc.WaterResults.CoilNomenclature.LastIndexOf('/');
                var fin = wc.WaterResults.CoilNomenclature.Substring(pos1 + 1, pos2 - pos1 - 1);
                var freon = wc.WaterResults.CoilNomenclature.Substring(pos2 + 1, wc.WaterResults.CoilNomenclature.Length - pos2 - 1);

                sb2.Append(fin).Append(";");
                sb2.Append(freon).Append(";");
            }
            catch (Exception)
            {
                sb2.Append("?").Append(";");
                sb2.Append("?").Append(";");
            }

            sb2.Append(0.001 * wc.UsageDataWater.CoilCapacity * 860.42065).Append(";");
            sb2.Append(wc.WaterResults.CoilCode);

            // Each ref argument gets the record of the coil that was built from it: the heater
            // record goes to the first, the cooler record to the second.
            heaterCoilString = sb.ToString();
            coolerCoilString = sb2.ToString();
        }

        /// <summary>
        /// Builds a heater and a cooler from the 26-field run-around layout and passes them, with a
        /// hydraulic pressure drop and the air-out selector, to RunAround. Each string is then
        /// replaced by a 39-field record of its own coil.
        /// </summary>
        public static void ExtRunAroundCalc([MarshalAs(UnmanagedType.LPWStr)] ref string heaterCoilString, [MarshalAs(UnmanagedType.LPWStr)] ref string coolerCoilString)
        {
            resetParameters();
            // The run-around layout has no coil type, freeze sensor or reserve fields, so those
            // stay at their reset values for both coils.
            parseInputStringRunAround(heaterCoilString);

            parseInputStringToData();
            var wh = new WaterHeater();
            wh.SetInputData(_id, _ud, _wcd);

            // This second parse leaves _fluidFlowrate untouched when its flow selector is 0. The
            // cooler then gets the flow rate the heater string set, or zero if the heater string's
            // selector was also 0.
            parseInputStringRunAround(coolerCoilString);
            parseInputStringToData();
            var wc = new WaterCooler();
            wc.SetInputData(_id, _ud, _wcd);

            // At this point the value comes from the cooler string, because that string was parsed
            // last. Zero there is replaced by 160.
            double pd = _prefHydrPd;
            if (pd == 0.0)
            {
                pd = 160.0;
            }

            // RunAround receives both coils, the pressure drop, the selector from the cooler
            // string and a fixed last argument of 12. The records below are read from wh and wc
            // once this constructor has returned.
            var runAround = new RunAround(wh, wc, pd, _airOutParameterType, 12);

            var sb = new StringBuilder();

            // Heater record, in the same 39-field order as ExtWaterCalc.
            sb.Append(wh.ErrorInfo.ErrorCode).Append(";");
            sb.Append(wh.ErrorInfo.ErrorMessage).Append(";");

            sb.Append(wh.WaterCoilDimensions.FinnedHeight).Append(";");
            sb.Append(wh.WaterCoilDimensions.FinnedLength).Append(";");
            sb.Append(wh.WaterCoilDimensions.OverallHeight).Append(";");
            sb.Append(wh.WaterCoilDimensions.OverallLength).Append(";");
            sb.Append(wh.WaterCoilDimensions.CasingDepthTotal).Append(";");

            sb.Append(wh.UsageDataWater.AirVolFlowrate).Append(";");
            sb.Append(wh.WaterResults.AirVelocity).Append(";");
            sb.Append(0.001 * wh.UsageDataWater.CoilCapacity).Append(";");
            sb.Append(0.001 * wh.UsageDataWater.CoilSensibleCapacity).Append(";");
            sb.Append(0.001 * wh.UsageDataWater.CoilLatentCapacity).Append(";");
            sb.Append(wh.WaterResults.CalculatedAirDryPressureDrop).Append(";");
            sb.Append(wh.WaterResults.CalculatedAirWetPressureDrop).Append(";");

            sb.Append(wh.InputData.AirParametersIn.Temperature).Append(";");
            sb.Append(wh.InputData.AirParametersIn.RelHumidity).Append(";");
            sb.Append(0.001 * wh.InputData.AirParametersIn.Enthalpy).Append(";");
            sb.Append(1000.0 * wh.InputData.AirParametersIn.HumRatio).Append(";");

            sb.Append(wh.InputData.AirParametersOut.Temperature).Append(";");
            sb.Append(wh.InputData.AirParametersOut.RelHumidity).Append(";");
            sb.Append(0.001 * wh.InputData.AirParametersOut.Enthalpy).Append(";");
            sb.Append(1000.0 * wh.InputData.AirParametersOut.HumRatio).Append(";");

            sb.Append(wh.InputData.WaterParametersIn.Temperature).Append(";");
            sb.Append(wh.InputData.WaterParametersOut.Temperature).Append(";");

            sb.Append(wh.UsageDataWater.FluidVolFlowrate).Append(";");
            sb.Append(wh.WaterResults.CoilInternalVolume).Append(";");
            sb.Append(wh.UsageDataWater.CondensateFlowRate).Append(";");
            sb.Append(wh.WaterResults.CalculatedWaterPressureDrop).Append(";");
            sb.Append(wh.UsageDataWater.RowsNumber).Append(";");
            sb.Append(wh.UsageDataWater.CircuitsNumber).Append(";");

            sb.Append(1000.0 * wh.WaterCoilDimensions.FinPitch).Append(";");
            sb.Append(wh.WaterCoilDimensions.TotalSurfaceArea).Append(";");

            sb.Append(wh.WaterResults.CoilNomenclature).Append(";");
            sb.Append(wh.WaterResults.CalculatedPrice).Append(";");
            sb.Append(wh.WaterResults.CoilWeight).Append(";");

            try
            {
                var pos1 = wh.WaterResults.CoilNomenclature.LastIndexOf('-');
                var pos2 = wh.WaterResults.CoilNomenclature.LastIndexOf('/');
                var fin = wh.WaterResults.CoilNomenclature.Substring(pos1 + 1, pos2 - pos1 - 1);
                var freon = wh.WaterResults.CoilNomenclature.Substring(pos2 + 1, wh.WaterResults.CoilNomenclature.Length - pos2 - 1);

                sb.Append(fin).Append(";");
                sb.Append(freon).Append(";");
            }
            catch (Exception)
            {
                sb.Append("?").Append(";");
                sb.Append("?").Append(";");
            }

            sb.Append(0.001 * wh.UsageDataWater.CoilCapacity * 860.42065).Append(";");
            sb.Append(wh.WaterResults.CoilCode);

            // Cooler record, built the same way in its own builder.
            var sb2 = new StringBuilder();

            sb2.Append(wc.ErrorInfo.ErrorCode).Append(";");
            sb2.Append(wc.ErrorInfo.ErrorMessage).Append(";");

            sb2.Append(wc.WaterCoilDimensions.FinnedHeight).Append(";");
            sb2.Append(wc.WaterCoilDimensions.FinnedLength).Append(";");
            sb2.Append(wc.WaterCoilDimensions.OverallHeight).Append(";");
            sb2.Append(wc.WaterCoilDimensions.OverallLength).Append(";");
            sb2.Append(wc.WaterCoilDimensions.CasingDepthTotal).Append(";");

            sb2.Append(wc.UsageDataWater.AirVolFlowrate).Append(";");
            sb2.Append(wc.WaterResults.AirVelocity).Append(";");
            sb2.Append(0.001 * wc.UsageDataWater.CoilCapacity).Append(";");
            sb2.Append(0.001 * wc.UsageDataWater.CoilSensibleCapacity).Append(";");
            sb2.Append(0.001 * wc.UsageDataWater.CoilLatentCapacity).Append(";");
            sb2.Append(wc.WaterResults.CalculatedAirDryPressureDrop).Append(";");
            sb2.Append(wc.WaterResults.CalculatedAirWetPressureDrop).Append(";");

            sb2.Append(wc.InputData.AirParametersIn.Temperature).Append(";");
            sb2.Append(wc.InputData.AirParametersIn.RelHumidity).Append(";");
            sb2.Append(0.001 * wc.InputData.AirParametersIn.Enthalpy).Append(";");
            sb2.Append(1000.0 * wc.InputData.AirParametersIn.HumRatio).Append(";");

            sb2.Append(wc.InputData.AirParametersOut.Temperature).Append(";");
            sb2.Append(wc.InputData.AirParametersOut.RelHumidity).Append(";");
            sb2.Append(0.001 * wc.InputData.AirParametersOut.Enthalpy).Append(";");
            sb2.Append(1000.0 * wc.InputData.AirParametersOut.HumRatio).Append(";");

            sb2.Append(wc.InputData.WaterParametersIn.Temperature).Append(";");
            sb2.Append(wc.InputData.WaterParametersOut.Temperature).Append(";");

            sb2.Append(wc.UsageDataWater.FluidVolFlowrate).Append(";");
            sb2.Append(wc.WaterResults.CoilInternalVolume).Append(";");
            sb2.Append(wc.UsageDataWater.CondensateFlowRate).Append(";");
            sb2.Append(wc.WaterResults.CalculatedWaterPressureDrop).Append(";");
            sb2.Append(wc.UsageDataWater.RowsNumber).Append(";");
            sb2.Append(wc.UsageDataWater.CircuitsNumber).Append(";");

            sb2.Append(1000.0 * wc.WaterCoilDimensions.FinPitch).Append(";");
            sb2.Append(wc.WaterCoilDimensions.TotalSurfaceArea).Append(";");

            sb2.Append(wc.WaterResults.CoilNomenclature).Append(";");
            sb2.Append(wc.WaterResults.CalculatedPrice).Append(";");
            sb2.Append(wc.WaterResults.CoilWeight).Append(";");

            

            try
            {
                var pos1 = wc.WaterResults.CoilNomenclature.LastIndexOf('-');
                var pos2 = wc.WaterResults.CoilNomenclature.LastIndexOf('/');
                var fin = wc.WaterResults.CoilNomenclature.Substring(pos1 + 1, pos2 - pos1 - 1);
                var freon = wc.WaterResults.CoilNomenclature.Substring(pos2 + 1, wc.WaterResults.CoilNomenclature.Length - pos2 - 1);

                sb2.Append(fin).Append(";");
                sb2.Append(freon).Append(";");
            }
            catch (Exception)
            {
                sb2.Append("?").Append(";");
                sb2.Append("?").Append(";");
            }

            sb2.Append(0.001 * wc.UsageDataWater.CoilCapacity * 860.42065).Append(";");
            sb2.Append(wc.WaterResults.CoilCode);

            // The heater record goes back into the first argument and the cooler record into the
            // second, matching the strings they were parsed from.
            heaterCoilString = sb.ToString();
            coolerCoilString = sb2.ToString();
        }

        /// <summary>
        /// Recalculates a water coil from the fixed-geometry layout, in which finned height, finned
        /// length, rows and circuits are given. It returns the same 39-field record as
        /// ExtWaterCalc.
        /// </summary>
        public static void ExtWaterReCalc([MarshalAs(UnmanagedType.LPWStr)] ref string parametrai)
        {
            resetParameters();
            // The fixed layout has no finned/overall flags, no preferred hydraulic drop, and an
            // optional product name after field 30.
            parseInputStringFixed(parametrai);

            parseInputStringToData();

            WaterCoil wc;
            // Uses the same heater/cooler rule as ExtWaterCalc, since the fixed layout still
            // carries both inlet temperatures.
            if (_id.AirParametersIn.Temperature < _id.WaterParametersIn.Temperature)
            {
                wc = new WaterHeater();
            }
            else
            {
                wc = new WaterCooler();
            }
            wc.SetInputData(_id, _ud, _wcd);
            // CalculateFixed is called here, where ExtWaterCalc calls Calculate. The input already
            // fixes the finned size, rows and circuits rather than only a performance target.
            wc.CalculateFixed();

            var sb = new StringBuilder();

            sb.Append(wc.ErrorInfo.ErrorCode).Append(";");
            sb.Append(wc.ErrorInfo.ErrorMessage).Append(";");

            sb.Append(wc.WaterCoilDimensions.FinnedHeight).Append(";");
            sb.Append(wc.WaterCoilDimensions.FinnedLength).Append(";");
            sb.Append(wc.WaterCoilDimensions.OverallHeight).Append(";");
            sb.Append(wc.WaterCoilDimensions.OverallLength).Append(";");
            sb.Append(wc.WaterCoilDimensions.CasingDepthTotal).Append(";");

            sb.Append(wc.UsageDataWater.AirVolFlowrate).Append(";");
            sb.Append(wc.WaterResults.AirVelocity).Append(";");
            sb.Append(0.001 * wc.UsageDataWater.CoilCapacity).Append(";");
            sb.Append(0.001 * wc.UsageDataWater.CoilSensibleCapacity).Append(";");
            sb.Append(0.001 * wc.UsageDataWater.CoilLatentCapacity).Append(";");
            sb.Append(wc.WaterResults.CalculatedAirDryPressureDrop).Append(";");
            sb.Append(wc.WaterResults.CalculatedAirWetPressureDrop).Append(";");

            sb.Append(wc.InputData.AirParametersIn.Temperature).Append(";");
            sb.Append(wc.InputData.AirParametersIn.RelHumidity).Append(";");
            sb.Append(0.001 * wc.InputData.AirParametersIn.Enthalpy).Append(";");
            sb.Append(1000.0 * wc.InputData.AirParametersIn.HumRatio).Append(";");

            sb.Append(wc.InputData.AirParametersOut.Temperature).Append(";");
            sb.Append(wc.InputData.AirParametersOut.RelHumidity).Append(";");
            sb.Append(0.001 * wc.InputData.AirParametersOut.Enthalpy).Append(";");
            sb.Append(1000.0 * wc.InputData.AirParametersOut.HumRatio).Append(";");

            sb.Append(wc.InputData.WaterParametersIn.Temperature).Append(";");
            sb.Append(wc.InputData.WaterParametersOut.Temperature).Append(";");

            sb.Append(wc.UsageDataWater.FluidVolFlowrate).Append(";");
            sb.Append(wc.WaterResults.CoilInternalVolume).Append(";");
            sb.Append(wc.UsageDataWater.CondensateFlowRate).Append(";");
            sb.Append(wc.WaterResults.CalculatedWaterPressureDrop).Append(";");
            sb.Append(wc.UsageDataWater.RowsNumber).Append(";");
            sb.Append(wc.UsageDataWater.CircuitsNumber).Append(";");

            sb.Append(1000.0 * wc.WaterCoilDimensions.FinPitch).Append(";");
            sb.Append(wc.WaterCoilDimensions.TotalSurfaceArea).Append(";");

            sb.Append(wc.WaterResults.CoilNomenclature).Append(";");
            sb.Append(wc.WaterResults.CalculatedPrice).Append(";");
            sb.Append(wc.WaterResults.CoilWeight).Append(";");

            try
            {
                var pos1 = wc.WaterResults.CoilNomenclature.LastIndexOf('-');
                var pos2 = wc.WaterResults.CoilNomenclature.LastIndexOf('/');
                var fin = wc.WaterResults.CoilNomenclature.Substring(pos1 + 1, pos2 - pos1 - 1);
                var freon = wc.WaterResults.CoilNomenclature.Substring(pos2 + 1, wc.WaterResults.CoilNomenclature.Length - pos2 - 1);

                sb.Append(fin).Append(";");
                sb.Append(freon).Append(";");
            }
            catch (Exception)
            {
                sb.Append("?").Append(";");
                sb.Append("?").Append(";");
            }

            sb.Append(0.001 * wc.UsageDataWater.CoilCapacity * 860.42065).Append(";");
            sb.Append(wc.WaterResults.CoilCode);

            parametrai = sb.ToString();
        }

        /// <summary>
        /// Parses a 39-field evaporator record into local variables and builds the evaporator
        /// inputs directly, without the static water fields. After Calculate, the argument is
        /// replaced by a record that ends with twelve distributor and manifold position triples.
        /// </summary>
        public static void ExtEvaporatorCalc([MarshalAs(UnmanagedType.LPWStr)] ref string evaporatorCoilString)
        {
            resetParameters();

            // Both ',' and '.' become the current culture's decimal separator, so "12.5" and
            // "12,5" both parse as 12.5 on any machine culture. As a result, neither character can
            // serve as a thousands separator in the input.
            string sep = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            evaporatorCoilString = evaporatorCoilString.Replace(",", sep).Replace(".", sep);

            string[] ss = evaporatorCoilString.Split(';');

            // h and d are size values, and isf and isd are flags that decide whether each size is
            // finned or overall. The flags are applied in the FreonCoilDimensions call below.
            int h = Convert.ToInt32(ss[0]),
                isf = Convert.ToInt32(ss[1]),
                d = Convert.ToInt32(ss[2]),
                isd = Convert.ToInt32(ss[3]);

            double finPitch = Convert.ToDouble(ss[4]);
            Convert.ToInt32(ss[5]);

            double airVolFlowrate = Convert.ToDouble(ss[6]),
                   tAirIn = Convert.ToDouble(ss[7]),
                   rhAirIn = Convert.ToDouble(ss[8]),
                   parameter = Convert.ToDouble(ss[9]);

            // The selector is stored in the shared static field rather than a local, and the calls
            // below read it from there.
            _airOutParameterType = Convert.ToInt32(ss[10]);

            double evaporationTemperature = Convert.ToDouble(ss[11]),
                   condensationTemperature = Convert.ToDouble(ss[12]),
                   subcooling = Convert.ToDouble(ss[13]),
                   superheating = Convert.ToDouble(ss[14]),
                   hydraulicPressureDrop = Convert.ToDouble(ss[15]);

            int circuitsNumber = Convert.ToInt32(ss[16]);

            // The integer is cast straight to the enum; a value outside the enum's defined members
            // is not rejected here.
            RefrigerantStepsConfiguration refrStepsConfiguration = (RefrigerantStepsConfiguration)Convert.ToInt32(ss[17]);

            // Six per-step capacities. If they sum to zero, none were given and the array becomes
            // null. Because the test is on the sum, values such as 5 and -5 also count as none.
            double[] stepsCapacity = new[] { Convert.ToDouble(ss[18]), Convert.ToDouble(ss[19]), Convert.ToDouble(ss[20]), Convert.ToDouble(ss[21]), Convert.ToDouble(ss[22]), Convert.ToDouble(ss[23]) };
            if (stepsCapacity.Sum() == 0.0)
            {
                stepsCapacity = null;
            }
            
            int geomType = Convert.ToInt32(ss[24]),
                coilType = Convert.ToInt32(ss[25]),
                topBottomFlange = Convert.ToInt32(ss[26]),
                connectLength = Convert.ToInt32(ss[27]),
                preferredCasingDepth = Convert.ToInt32(ss[28]);
            Convert.ToInt32(ss[29]);
            int refrigType = Convert.ToInt32(ss[30]);
            Convert.ToInt32(ss[31]);
            Convert.ToInt32(ss[32]);
            Convert.ToInt32(ss[33]);
            int typedReserve = Convert.ToInt32(ss[34]),
                reserveType = Convert.ToInt32(ss[35]),
                atmPressure = Convert.ToInt32(ss[36]),
                inspSide = Convert.ToInt32(ss[37]),
                foilType = Convert.ToInt32(ss[38]);


            // The evaporator gets its inputs through SetInputData below, before Calculate runs.
            var eva = new Evaporator();

            var ai = new AirParameters(rhAirIn, tAirIn);

            // Only the air inlet is known at this point. Outlet air is an empty AirParameters, and
            // both water slots are null.
            var input = new InputData(ai, new AirParameters(), null, null);

            // The single parameter field is routed by the selector. With 0 it is the nullable
            // outlet temperature (null otherwise); with 1 it is the capacity (0.0 otherwise); with
            // 2 it is a rows count truncated to int (0 otherwise), so 3.9 becomes 3. The per-step
            // circuit array is null and the product name is empty.
            var usage = new UsageDataFreon(airVolFlowrate, evaporationTemperature, condensationTemperature, 0.0, subcooling, superheating, (RefrigerantType)refrigType, refrStepsConfiguration, stepsCapacity, hydraulicPressureDrop, _airOutParameterType == 0 ? parameter : null, _airOutParameterType == 1 ? parameter : 0.0, _airOutParameterType == 2 ? (int)parameter : 0, circuitsNumber, null, atmPressure, (InspectionSide)inspSide, (ReserveType)reserveType, typedReserve, "");
            // Flag value 1 puts h or d into the finned argument and 0 puts it into the overall
            // argument, with 0 in the other slot. Any other flag value leaves both slots at 0. In
            // this path the header, distributor and feeder arrays are null; ExtEvaporatorReCalc
            // passes them.
            var dimensions = new FreonCoilDimensions((GeometryType)geomType, isf == 1 ? h : 0, isd == 1 ? d : 0, isf == 0 ? h : 0, isd == 0 ? d : 0, finPitch, foilType, topBottomFlange, connectLength, null, null, null, null, (CoilType)coilType, preferredCasingDepth);

            eva.SetInputData(input, usage, dimensions);
            // From here on, results are read from the coil's own properties. ErrorInfo later
            // decides between real positions and placeholders.
            eva.Calculate();

            var sb = new StringBuilder();

            // If any read in this block throws, for example because StepsCapacities or
            // circuitsPerSteps is null or shorter than six, the empty catch keeps the fields
            // already appended. The record then comes out shorter.
            try
            {
                sb.Append(eva.ErrorInfo.ErrorCode).Append(";");
                sb.Append(eva.ErrorInfo.ErrorMessage).Append(";");

                sb.Append(eva.FreonCoilDimensions.FinnedHeight).Append(";");
                sb.Append(eva.FreonCoilDimensions.FinnedLength).Append(";");
                sb.Append(eva.FreonCoilDimensions.OverallHeight).Append(";");
                sb.Append(eva.FreonCoilDimensions.OverallLength).Append(";");
                sb.Append(eva.FreonCoilDimensions.CasingDepthTotal).Append(";");

                sb.Append(eva.UsageDataFreon.AirVolFlowrate).Append(";");
                sb.Append(eva.FreonResults.AirVelocity).Append(";");
                sb.Append(0.001 * eva.UsageDataFreon.CoilCapacity).Append(";");
                sb.Append(0.001 * eva.UsageDataFreon.CoilSensibleCapacity).Append(";");
                sb.Append(0.001 * eva.UsageDataFreon.CoilLatentCapacity).Append(";");
                // Six step capacities follow the total, sensible and latent capacities, each
                // scaled by 0.001.
                sb.Append(0.001 * eva.UsageDataFreon.StepsCapacities[0]).Append(";");
                sb.Append(0.001 * eva.UsageDataFreon.StepsCapacities[1]).Append(";");
                sb.Append(0.001 * eva.UsageDataFreon.StepsCapacities[2]).Append(";");
                sb.Append(0.001 * eva.UsageDataFreon.StepsCapacities[3]).Append(";");
                sb.Append(0.001 * eva.UsageDataFreon.StepsCapacities[4]).Append(";");
                sb.Append(0.001 * eva.UsageDataFreon.StepsCapacities[5]).Append(";");

                sb.Append(eva.FreonResults.CalculatedAirDryPressureDrop).Append(";");
                sb.Append(eva.FreonResults.CalculatedAirWetPressureDrop).Append(";");

                sb.Append(eva.InputData.AirParametersIn.Temperature).Append(";");
                sb.Append(eva.InputData.AirParametersIn.RelHumidity).Append(";");
                sb.Append(0.001 * eva.InputData.AirParametersIn.Enthalpy).Append(";");
                sb.Append(1000.0 * eva.InputData.AirParametersIn.HumRatio).Append(";");

                sb.Append(eva.InputData.AirParametersOut.Temperature).Append(";");
                sb.Append(eva.InputData.AirParametersOut.RelHumidity).Append(";");
                sb.Append(0.001 * eva.InputData.AirParametersOut.Enthalpy).Append(";");
                sb.Append(1000.0 * eva.InputData.AirParametersOut.HumRatio).Append(";");

                // Evaporation and condensation temperatures, and then the refrigerant mass flow,
                // take the place of the water temperatures in the water record.
                sb.Append(eva.UsageDataFreon.EvaporationTemperature).Append(";");
                sb.Append(eva.UsageDataFreon.CondensationTemperature).Append(";");
                sb.Append(eva.UsageDataFreon.FreonMassFlowRate).Append(";");
                // Internal volume is held as an array and is written as a single summed figure.
                sb.Append(eva.FreonResults.CoilInternalVolume.Sum()).Append(";");
                sb.Append(eva.UsageDataFreon.CondensateFlowRate).Append(";");
                sb.Append(eva.FreonResults.CalculatedFreonPressureDrop).Append(";");
                sb.Append(eva.UsageDataFreon.RowsNumber).Append(";");
                sb.Append(eva.UsageDataFreon.CircuitsNumber).Append(";");
                // Six per-step circuit counts follow the total circuit count.
                sb.Append(eva.UsageDataFreon.circuitsPerSteps[0]).Append(";");
                sb.Append(eva.UsageDataFreon.circuitsPerSteps[1]).Append(";");
                sb.Append(eva.UsageDataFreon.circuitsPerSteps[2]).Append(";");
                sb.Append(eva.UsageDataFreon.circuitsPerSteps[3]).Append(";");
                sb.Append(eva.UsageDataFreon.circuitsPerSteps[4]).Append(";");
                sb.Append(eva.UsageDataFreon.circuitsPerSteps[5]).Append(";");

                sb.Append(1000.0 * eva.FreonCoilDimensions.FinPitch).Append(";");
                sb.Append(eva.FreonCoilDimensions.TotalSurfaceArea).Append(";");

                sb.Append(eva.FreonResults.CoilNomenclature).Append(";");
                sb.Append(eva.FreonResults.CalculatedPrice).Append(";");
                sb.Append(eva.FreonResults.CoilWeight).Append(";");
            }
            catch (Exception)
            {

            }
            

            // This try is kept separate from the block above, so the two nomenclature fields are
            // still attempted, or written as "?", even when that block stopped early.
            try
            {
                var pos1 = eva.FreonResults.CoilNomenclature.LastIndexOf('-');
                var pos2 = eva.FreonResults.CoilNomenclature.LastIndexOf('/');
                var fin = eva.FreonResults.CoilNomenclature.Substring(pos1 + 1, pos2 - pos1 - 1);
                var freon = eva.FreonResults.CoilNomenclature.Substring(pos2 + 1, eva.FreonResults.CoilNomenclature.Length - pos2 - 1);

                sb.Append(fin).Append(";");
                sb.Append(freon).Append(";");
            }
            catch (Exception)
            {
                sb.Append("?").Append(";");
                sb.Append("?").Append(";");
            }

            // The evaporator record ends with the scaled capacity, refrigerant mass, coil code and
            // distributor code. Each has a trailing ';', so the position triples follow directly.
            sb.Append(0.001 * eva.UsageDataFreon.CoilCapacity * 860.42065).Append(";");
            sb.Append(eva.FreonResults.FreonMass).Append(";");
            sb.Append(eva.FreonResults.CoilCode).Append(";");
            sb.Append(eva.FreonResults.DistributorCode).Append(";");

            #region Distributor & Inlet & Outlet
            // Real positions are written only for a successful calculation. Otherwise twelve
            // "0_0_0" placeholders keep the field count the same.
            if (eva.ErrorInfo.ErrorCode == 0)
            {
                // For the Left inspection side, steps are written in index order 0 to 5; for any
                // other side they are reversed, so the first triple is index 5. Each triple is the
                // distance from the left, the distance from the bottom and a size, joined by '_'.
                if (eva.UsageData.InspectionSide == InspectionSide.Left)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        sb.Append(eva.FreonCoilDimensions.distanceFromLeftToDistributor[i]).Append("_").Append(eva.FreonCoilDimensions.distanceFromBottomToDistributor[i]).Append("_").Append(eva.FreonCoilDimensions.inletConnectionSize[i]).Append(";");
                    }
                    for (int i = 0; i < 6; i++)
                    {
                        // The outlet header size is multiplied by 1000 before it is written, while
                        // the inlet connection size above is not; 0.028 becomes 28.
                        sb.Append(eva.FreonCoilDimensions.distanceFroLeftToManifold[i]).Append("_").Append(eva.FreonCoilDimensions.distanceFromBottomToManifold[i]).Append("_").Append(eva.FreonCoilDimensions.outletHeaderSize[i] * 1000).Append(";");
                    }
                }
                else
                {
                    for (int i = 0; i < 6; i++)
                    {
                        // The index 5 - i walks the same arrays backwards, so i = 0 reads step 5
                        // and i = 5 reads step 0.
                        sb.Append(eva.FreonCoilDimensions.distanceFromLeftToDistributor[5 - i]).Append("_").Append(eva.FreonCoilDimensions.distanceFromBottomToDistributor[5 - i]).Append("_").Append(eva.FreonCoilDimensions.inletConnectionSize[5 - i]).Append(";");
                    }
                    for (int i = 0; i < 6; i++)
                    {
                        sb.Append(eva.FreonCoilDimensions.distanceFroLeftToManifold[5 - i]).Append("_").Append(eva.FreonCoilDimensions.distanceFromBottomToManifold[5 - i]).Append("_").Append(eva.FreonCoilDimensions.outletHeaderSize[5 - i] * 1000).Append(";");
                    }
                }
            }
            else
            {
                for (int i = 0; i < 6; i++)
                {
                    sb.Append("0_0_0;");
                }
                for (int i = 0; i < 6; i++)
                {
                    sb.Append("0_0_0;");
                }
            }

            #endregion

            // The returned string ends with a ';' after the last triple, unlike the water records.
            evaporatorCoilString = sb.ToString();
        }

        /// <summary>
        /// Recalculates an evaporator whose layout is fixed. The record adds per-step circuits,
        /// rows, inlet and outlet header sizes, distributor and feeder diameters, and an optional
        /// product name. CalculateFixed runs on these, and the output layout matches
        /// ExtEvaporatorCalc.
        /// </summary>
        public static void ExtEvaporatorReCalc([MarshalAs(UnmanagedType.LPWStr)] ref string evaporatorCoilString)
        {
            resetParameters();

            string sep = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            evaporatorCoilString = evaporatorCoilString.Replace(",", sep).Replace(".", sep);

            string[] ss = evaporatorCoilString.Split(';');

            int h = Convert.ToInt32(ss[0]),
                isf = Convert.ToInt32(ss[1]),
                d = Convert.ToInt32(ss[2]),
                isd = Convert.ToInt32(ss[3]);

            double finPitch = Convert.ToDouble(ss[4]);
            Convert.ToInt32(ss[5]);

            double airVolFlowrate = Convert.ToDouble(ss[6]),
                   tAirIn = Convert.ToDouble(ss[7]),
                   rhAirIn = Convert.ToDouble(ss[8]),
                   parameter = Convert.ToDouble(ss[9]);

            _airOutParameterType = Convert.ToInt32(ss[10]);

            double evaporationTemperature = Convert.ToDouble(ss[11]),
                   condensationTemperature = Convert.ToDouble(ss[12]),
                   subcooling = Convert.ToDouble(ss[13]),
                   superheating = Convert.ToDouble(ss[14]),
                   hydraulicPressureDrop = Convert.ToDouble(ss[15]);

            // Circuits per step. Their sum becomes the total circuit count given to
            // UsageDataFreon, so 4, 4, 0, 0, 0, 0 gives 8.
            int[] circuitsPerSteps = new[] { Convert.ToInt32(ss[16]), Convert.ToInt32(ss[17]), Convert.ToInt32(ss[18]), Convert.ToInt32(ss[19]), Convert.ToInt32(ss[20]), Convert.ToInt32(ss[21]) };

            // Rows have their own field in this layout, so the parameter field is never used as a
            // rows count here.
            int rowsNumber = Convert.ToInt32(ss[22]);

            RefrigerantStepsConfiguration refrStepsConfiguration = (RefrigerantStepsConfiguration)Convert.ToInt32(ss[23]);

            double[] stepsCapacity = new[] { Convert.ToDouble(ss[24]), Convert.ToDouble(ss[25]), Convert.ToDouble(ss[26]), Convert.ToDouble(ss[27]), Convert.ToDouble(ss[28]), Convert.ToDouble(ss[29]) };
            if (stepsCapacity.Sum() == 0.0)
            {
                stepsCapacity = null;
            }

            // Each of these arrays holds six values, aligned by index with the per-step circuit
            // and capacity arrays.
            int[] inletHeaderSize = new[] { Convert.ToInt32(ss[30]), Convert.ToInt32(ss[31]), Convert.ToInt32(ss[32]), Convert.ToInt32(ss[33]), Convert.ToInt32(ss[34]), Convert.ToInt32(ss[35]) };
            int[] outletHeaderSize = new[] { Convert.ToInt32(ss[36]), Convert.ToInt32(ss[37]), Convert.ToInt32(ss[38]), Convert.ToInt32(ss[39]), Convert.ToInt32(ss[40]), Convert.ToInt32(ss[41]) };
            int[] distributorDiameter = new[] { Convert.ToInt32(ss[42]), Convert.ToInt32(ss[43]), Convert.ToInt32(ss[44]), Convert.ToInt32(ss[45]), Convert.ToInt32(ss[46]), Convert.ToInt32(ss[47]) };
            int[] feederDiameter = new[] { Convert.ToInt32(ss[48]), Convert.ToInt32(ss[49]), Convert.ToInt32(ss[50]), Convert.ToInt32(ss[51]), Convert.ToInt32(ss[52]), Convert.ToInt32(ss[53]) };

            int geomType = Convert.ToInt32(ss[54]),
                coilType = Convert.ToInt32(ss[55]),
                topBottomFlange = Convert.ToInt32(ss[56]),
                connectLength = Convert.ToInt32(ss[57]),
                preferredCasingDepth = Convert.ToInt32(ss[58]);
            Convert.ToInt32(ss[59]);
            int refrigType = Convert.ToInt32(ss[60]);
            Convert.ToInt32(ss[61]);
            Convert.ToInt32(ss[62]);
            Convert.ToInt32(ss[63]);
            int typedReserve = Convert.ToInt32(ss[64]),
                reserveType = Convert.ToInt32(ss[65]),
                atmPressure = Convert.ToInt32(ss[66]),
                inspSide = Convert.ToInt32(ss[67]),
                foilType = Convert.ToInt32(ss[68]);

            // The product name is optional: with exactly 69 fields it stays empty from the reset.
            // It is stored in the static field and reaches UsageDataFreon through _productName.
            if (ss.Length > 69)
            {
                _productName = ss[69];
            }

            var eva = new Evaporator();

            var ai = new AirParameters(rhAirIn, tAirIn);

            var input = new InputData(ai, new AirParameters(), null, null);

            // Rows come from field 22 and the circuit total from the per-step sum. Only selectors
            // 0 and 1 route the parameter field; any other selector leaves both outlet temperature
            // and capacity unset.
            var usage = new UsageDataFreon(airVolFlowrate, evaporationTemperature, condensationTemperature, 0.0, subcooling, superheating, (RefrigerantType)refrigType, refrStepsConfiguration, stepsCapacity, hydraulicPressureDrop, _airOutParameterType == 0 ? parameter : null, _airOutParameterType == 1 ? parameter : 0.0, rowsNumber, circuitsPerSteps.Sum(), circuitsPerSteps, atmPressure, (InspectionSide)inspSide, (ReserveType)reserveType, typedReserve, _productName);
            // Unlike the sizing path, all four size arrays are passed through to the dimensions
            // object.
            var dimensions = new FreonCoilDimensions((GeometryType)geomType, isf == 1 ? h : 0, isd == 1 ? d : 0, isf == 0 ? h : 0, isd == 0 ? d : 0, finPitch, foilType, topBottomFlange, connectLength, inletHeaderSize, outletHeaderSize, distributorDiameter, feederDiameter, (CoilType)coilType, preferredCasingDepth);

            eva.SetInputData(input, usage, dimensions);
            // CalculateFixed is used here, where ExtEvaporatorCalc uses Calculate.
            eva.CalculateFixed();

            var sb = new StringBuilder();

            try
            {
                sb.Append(eva.ErrorInfo.ErrorCode).Append(";");
                sb.Append(eva.ErrorInfo.ErrorMessage).Append(";");

                sb.Append(eva.FreonCoilDimensions.FinnedHeight).Append(";");
                sb.Append(eva.FreonCoilDimensions.FinnedLength).Append(";");
                sb.Append(eva.FreonCoilDimensions.OverallHeight).Append(";");
                sb.Append(eva.FreonCoilDimensions.OverallLength).Append(";");
                sb.Append(eva.FreonCoilDimensions.CasingDepthTotal).Append(";");

                sb.Append(eva.UsageDataFreon.AirVolFlowrate).Append(";");
                sb.Append(eva.FreonResults.AirVelocity).Append(";");
                sb.Append(0.001 * eva.UsageDataFreon.CoilCapacity).Append(";");
                sb.Append(0.001 * eva.UsageDataFreon.CoilSensibleCapacity).Append(";");
                sb.Append(0.001 * eva.UsageDataFreon.CoilLatentCapacity).Append(";");
                sb.Append(0.001 * eva.UsageDataFreon.StepsCapacities[0]).Append(";");
                sb.Append(0.001 * eva.UsageDataFreon.StepsCapacities[1]).Append(";");
                sb.Append(0.001 * eva.UsageDataFreon.StepsCapacities[2]).Append(";");
                sb.Append(0.001 * eva.UsageDataFreon.StepsCapacities[3]).Append(";");
                sb.Append(0.001 * eva.UsageDataFreon.StepsCapacities[4]).Append(";");
                sb.Append(0.001 * eva.UsageDataFreon.StepsCapacities[5]).Append(";");

                sb.Append(eva.FreonResults.CalculatedAirDryPressureDrop).Append(";");
                sb.Append(eva.FreonResults.CalculatedAirWetPressureDrop).Append(";");

                sb.Append(eva.InputData.AirParametersIn.Temperature).Append(";");
                sb.Append(eva.InputData.AirParametersIn.RelHumidity).Append(";");
                sb.Append(0.001 * eva.InputData.AirParametersIn.Enthalpy).Append(";");
                sb.Append(1000.0 * eva.InputData.AirParametersIn.HumRatio).Append(";");

                sb.Append(eva.InputData.AirParametersOut.Temperature).Append(";");
                sb.Append(eva.InputData.AirParametersOut.RelHumidity).Append(";");
                sb.Append(0.001 * eva.InputData.AirParametersOut.Enthalpy).Append(";");
                sb.Append(1000.0 * eva.InputData.AirParametersOut.HumRatio).Append(";");

                sb.Append(eva.UsageDataFreon.EvaporationTemperature).Append(";");
                sb.Append(eva.UsageDataFreon.CondensationTemperature).Append(";");
                sb.Append(eva.UsageDataFreon.FreonMassFlowRate).Append(";");
                sb.Append(eva.FreonResults.CoilInternalVolume.Sum()).Append(";");
                sb.Append(eva.UsageDataFreon.CondensateFlowRate).Append(";");
                sb.Append(eva.FreonResults.CalculatedFreonPressureDrop).Append(";");
                sb.Append(eva.UsageDataFreon.RowsNumber).Append(";");
                sb.Append(eva.UsageDataFreon.CircuitsNumber).Append(";");
                sb.Append(eva.UsageDataFreon.circuitsPerSteps[0]).Append(";");
                sb.Append(eva.UsageDataFreon.circuitsPerSteps[1]).Append(";");
                sb.Append(eva.UsageDataFreon.circuitsPerSteps[2]).Append(";");
                sb.Append(eva.UsageDataFreon.circuitsPerSteps[3]).Append(";");
                sb.Append(eva.UsageDataFreon.circuitsPerSteps[4]).Append(";");
                sb.Append(eva.UsageDataFreon.circuitsPerSteps[5]).Append(";");

                sb.Append(1000.0 * eva.FreonCoilDimensions.FinPitch).Append(";");
                sb.Append(eva.FreonCoilDimensions.TotalSurfaceArea).Append(";");

                sb.Append(eva.FreonResults.CoilNomenclature).Append(";");
                sb.Append(eva.FreonResults.CalculatedPrice).Append(";");
                sb.Append(eva.FreonResults.CoilWeight).Append(";");
            }
            catch (Exception)
            {

            }

            try
            {
                var pos1 = eva.FreonResults.CoilNomenclature.LastIndexOf('-');
                var pos2 = eva.FreonResults.CoilNomenclature.LastIndexOf('/');
                var fin = eva.FreonResults.CoilNomenclature.Substring(pos1 + 1, pos2 - pos1 - 1);
                var freon = eva.FreonResults.CoilNomenclature.Substring(pos2 + 1, eva.FreonResults.CoilNomenclature.Length - pos2 - 1);

                sb.Append(fin).Append(";");
                sb.Append(freon).Append(";");
            }
            catch (Exception)
            {
                sb.Append("?").Append(";");
                sb.Append("?").Append(";");
            }

            sb.Append(0.001 * eva.UsageDataFreon.CoilCapacity * 860.42065).Append(";");
            sb.Append(eva.FreonResults.FreonMass).Append(";");
            sb.Append(eva.FreonResults.CoilCode).Append(";");
            sb.Append(eva.FreonResults.DistributorCode).Append(";");

            #region Distributor & Inlet & Outlet
            // Positions are written only when the error code is 0, in the same side-dependent
            // order as ExtEvaporatorCalc.
            if (eva.ErrorInfo.ErrorCode == 0)
            {
                if (eva.UsageData.InspectionSide == InspectionSide.Left)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        sb.Append(eva.FreonCoilDimensions.distanceFromLeftToDistributor[i]).Append("_").Append(eva.FreonCoilDimensions.distanceFromBottomToDistributor[i]).Append("_").Append(eva.FreonCoilDimensions.inletConnectionSize[i]).Append(";");
                    }
                    for (int i = 0; i < 6; i++)
                    {
                        sb.Append(eva.FreonCoilDimensions.distanceFroLeftToManifold[i]).Append("_").Append(eva.FreonCoilDimensions.distanceFromBottomToManifold[i]).Append("_").Append(eva.FreonCoilDimensions.outletHeaderSize[i] * 1000).Append(";");
                    }
                }
                else
                {
                    for (int i = 0; i < 6; i++)
                    {
                        sb.Append(eva.FreonCoilDimensions.distanceFromLeftToDistributor[5 - i]).Append("_").Append(eva.FreonCoilDimensions.distanceFromBottomToDistributor[5 - i]).Append("_").Append(eva.FreonCoilDimensions.inletConnectionSize[5 - i]).Append(";");
                    }
                    for (int i = 0; i < 6; i++)
                    {
                        sb.Append(eva.FreonCoilDimensions.distanceFroLeftToManifold[5 - i]).Append("_").Append(eva.FreonCoilDimensions.distanceFromBottomToManifold[5 - i]).Append("_").Append(eva.FreonCoilDimensions.outletHeaderSize[5 - i] * 1000).Append(";");
                    }
                }
            }
            else
            {
                for (int i = 0; i < 6; i++)
                {
                    sb.Append("0_0_0;");
                }
                for (int i = 0; i < 6; i++)
                {
                    sb.Append("0_0_0;");
                }
            }

            #endregion

            evaporatorCoilString = sb.ToString();
        }

        /// <summary>
        /// Sizes a condenser from a 38-field record. Compared with the evaporator layout, it drops
        /// evaporation temperature and superheating and adds a hot gas temperature at field 13. The
        /// output has no condensate field, distributor code or position triples.
        /// </summary>
        public static void ExtCondenserCalc([MarshalAs(UnmanagedType.LPWStr)] ref string condenserCoilString)
        {
            resetParameters();

            string sep = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            condenserCoilString = condenserCoilString.Replace(",", sep).Replace(".", sep);

            string[] ss = condenserCoilString.Split(';');

            int h = Convert.ToInt32(ss[0]),
                isf = Convert.ToInt32(ss[1]),
                d = Convert.ToInt32(ss[2]),
                isd = Convert.ToInt32(ss[3]);

            double finPitch = Convert.ToDouble(ss[4]);
            Convert.ToInt32(ss[5]);

            double airVolFlowrate = Convert.ToDouble(ss[6]),
                   tAirIn = Convert.ToDouble(ss[7]),
                   rhAirIn = Convert.ToDouble(ss[8]),
                   parameter = Convert.ToDouble(ss[9]);

            _airOutParameterType = Convert.ToInt32(ss[10]);

            // Field 11 is the condensation temperature, 12 subcooling, 13 hot gas temperature and
            // 14 hydraulic pressure drop; every later field sits one index lower than in the
            // evaporator layout.
            double condensationTemperature = Convert.ToDouble(ss[11]),
                   subcooling = Convert.ToDouble(ss[12]),
                   hotGasTemperature = Convert.ToDouble(ss[13]),
                   hydraulicPressureDrop = Convert.ToDouble(ss[14]);

            int circuitsNumber = Convert.ToInt32(ss[15]);

            RefrigerantStepsConfiguration refrStepsConfiguration = (RefrigerantStepsConfiguration)Convert.ToInt32(ss[16]);

            double[] stepsCapacity = new[] { Convert.ToDouble(ss[17]), Convert.ToDouble(ss[18]), Convert.ToDouble(ss[19]), Convert.ToDouble(ss[20]), Convert.ToDouble(ss[21]), Convert.ToDouble(ss[22]) };
            if (stepsCapacity.Sum() == 0.0)
            {
                stepsCapacity = null;
            }

            int geomType = Convert.ToInt32(ss[23]),
                coilType = Convert.ToInt32(ss[24]),
                topBottomFlange = Convert.ToInt32(ss[25]),
                connectLength = Convert.ToInt32(ss[26]),
                preferredCasingDepth = Convert.ToInt32(ss[27]);
            Convert.ToInt32(ss[28]);
            int refrigType = Convert.ToInt32(ss[29]);
            Convert.ToInt32(ss[30]);
            Convert.ToInt32(ss[31]);
            Convert.ToInt32(ss[32]);
            int typedReserve = Convert.ToInt32(ss[33]),
                reserveType = Convert.ToInt32(ss[34]),
                atmPressure = Convert.ToInt32(ss[35]),
                inspSide = Convert.ToInt32(ss[36]),
                foilType = Convert.ToInt32(ss[37]);


            var con = new Condenser();

            var ai = new AirParameters(rhAirIn, tAirIn);

            var input = new InputData(ai, new AirParameters(), null, null);

            // For the condenser, evaporation temperature and superheating are passed as 0.0, and
            // the hot gas temperature fills the slot the evaporator leaves at 0.0. Parameter
            // routing by selector is the same as in the evaporator.
            var usage = new UsageDataFreon(airVolFlowrate, 0.0, condensationTemperature, hotGasTemperature, subcooling, 0.0, (RefrigerantType)refrigType, refrStepsConfiguration, stepsCapacity, hydraulicPressureDrop, _airOutParameterType == 0 ? parameter : null, _airOutParameterType == 1 ? parameter : 0.0, _airOutParameterType == 2 ? (int)parameter : 0, circuitsNumber, null, atmPressure, (InspectionSide)inspSide, (ReserveType)reserveType, typedReserve, "");
            var dimensions = new FreonCoilDimensions((GeometryType)geomType, isf == 1 ? h : 0, isd == 1 ? d : 0, isf == 0 ? h : 0, isd == 0 ? d : 0, finPitch, foilType, topBottomFlange, connectLength, null, null, null, null, (CoilType)coilType, preferredCasingDepth);

            con.SetInputData(input, usage, dimensions);
            // Results are read from the condenser's own properties after this call.
            con.Calculate();

            var sb = new StringBuilder();

            try
            {
                sb.Append(con.ErrorInfo.ErrorCode).Append(";");
                sb.Append(con.ErrorInfo.ErrorMessage).Append(";");

                sb.Append(con.FreonCoilDimensions.FinnedHeight).Append(";");
                sb.Append(con.FreonCoilDimensions.FinnedLength).Append(";");
                sb.Append(con.FreonCoilDimensions.OverallHeight).Append(";");
                sb.Append(con.FreonCoilDimensions.OverallLength).Append(";");
                sb.Append(con.FreonCoilDimensions.CasingDepthTotal).Append(";");

                sb.Append(con.UsageDataFreon.AirVolFlowrate).Append(";");
                sb.Append(con.FreonResults.AirVelocity).Append(";");
                sb.Append(0.001 * con.UsageDataFreon.CoilCapacity).Append(";");
                sb.Append(0.001 * con.UsageDataFreon.CoilSensibleCapacity).Append(";");
                sb.Append(0.001 * con.UsageDataFreon.CoilLatentCapacity).Append(";");
                sb.Append(0.001 * con.UsageDataFreon.StepsCapacities[0]).Append(";");
                sb.Append(0.001 * con.UsageDataFreon.StepsCapacities[1]).Append(";");
                sb.Append(0.001 * con.UsageDataFreon.StepsCapacities[2]).Append(";");
                sb.Append(0.001 * con.UsageDataFreon.StepsCapacities[3]).Append(";");
                sb.Append(0.001 * con.UsageDataFreon.StepsCapacities[4]).Append(";");
                sb.Append(0.001 * con.UsageDataFreon.StepsCapacities[5]).Append(";");

                sb.Append(con.FreonResults.CalculatedAirDryPressureDrop).Append(";");
                sb.Append(con.FreonResults.CalculatedAirWetPressureDrop).Append(";");

                sb.Append(con.InputData.AirParametersIn.Temperature).Append(";");
                sb.Append(con.InputData.AirParametersIn.RelHumidity).Append(";");
                sb.Append(0.001 * con.InputData.AirParametersIn.Enthalpy).Append(";");
                sb.Append(1000.0 * con.InputData.AirParametersIn.HumRatio).Append(";");

                sb.Append(con.InputData.AirParametersOut.Temperature).Append(";");
                sb.Append(con.InputData.AirParametersOut.RelHumidity).Append(";");
                sb.Append(0.001 * con.InputData.AirParametersOut.Enthalpy).Append(";");
                sb.Append(1000.0 * con.InputData.AirParametersOut.HumRatio).Append(";");

                // The hot gas temperature takes the place of the evaporation temperature, and no
                // condensate flow field follows the internal volume.
                sb.Append(con.UsageDataFreon.HotGasTemperature).Append(";");
                sb.Append(con.UsageDataFreon.CondensationTemperature).Append(";");
                sb.Append(con.UsageDataFreon.FreonMassFlowRate).Append(";");
                sb.Append(con.FreonResults.CoilInternalVolume.Sum()).Append(";");
                sb.Append(con.FreonResults.CalculatedFreonPressureDrop).Append(";");
                sb.Append(con.UsageDataFreon.RowsNumber).Append(";");
                sb.Append(con.UsageDataFreon.CircuitsNumber).Append(";");
                sb.Append(con.UsageDataFreon.circuitsPerSteps[0]).Append(";");
                sb.Append(con.UsageDataFreon.circuitsPerSteps[1]).Append(";");
                sb.Append(con.UsageDataFreon.circuitsPerSteps[2]).Append(";");
                sb.Append(con.UsageDataFreon.circuitsPerSteps[3]).Append(";");
                sb.Append(con.UsageDataFreon.circuitsPerSteps[4]).Append(";");
                sb.Append(con.UsageDataFreon.circuitsPerSteps[5]).Append(";");

                sb.Append(1000.0 * con.FreonCoilDimensions.FinPitch).Append(";");
                sb.Append(con.FreonCoilDimensions.TotalSurfaceArea).Append(";");

                sb.Append(con.FreonResults.CoilNomenclature).Append(";");
                sb.Append(con.FreonResults.CalculatedPrice).Append(";");
                sb.Append(con.FreonResults.CoilWeight).Append(";");
            }
            catch (Exception)
            {
                
            }

            try
            {
                var pos1 = con.FreonResults.CoilNomenclature.LastIndexOf('-');
                var pos2 = con.FreonResults.CoilNomenclature.LastIndexOf('/');
                var fin = con.FreonResults.CoilNomenclature.Substring(pos1 + 1, pos2 - pos1 - 1);
                var freon = con.FreonResults.CoilNomenclature.Substring(pos2 + 1, con.FreonResults.CoilNomenclature.Length - pos2 - 1);

                sb.Append(fin).Append(";");
                sb.Append(freon).Append(";");
            }
            catch (Exception)
            {
                sb.Append("?").Append(";");
                sb.Append("?").Append(";");
            }

            sb.Append(0.001 * con.UsageDataFreon.CoilCapacity * 860.42065).Append(";");
            sb.Append(con.FreonResults.FreonMass).Append(";");
            // The last field is the coil code, with no trailing separator.
            sb.Append(con.FreonResults.CoilCode);

            condenserCoilString = sb.ToString();
        }

        /// <summary>
        /// Recalculates a condenser whose layout is fixed, from per-step circuits, rows and inlet
        /// and outlet header sizes. The layout has no distributor or feeder fields, so those go in
        /// as null, and the product name passed is always empty. CalculateFixed runs, and the
        /// output matches ExtCondenserCalc.
        /// </summary>
        public static void ExtCondenserReCalc([MarshalAs(UnmanagedType.LPWStr)] ref string condenserCoilString)
        {
            resetParameters();

            string sep = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            condenserCoilString = condenserCoilString.Replace(",", sep).Replace(".", sep);

            string[] ss = condenserCoilString.Split(';');

            int h = Convert.ToInt32(ss[0]),
                isf = Convert.ToInt32(ss[1]),
                d = Convert.ToInt32(ss[2]),
                isd = Convert.ToInt32(ss[3]);

            double finPitch = Convert.ToDouble(ss[4]);
            Convert.ToInt32(ss[5]);

            double airVolFlowrate = Convert.ToDouble(ss[6]),
                   tAirIn = Convert.ToDouble(ss[7]),
                   rhAirIn = Convert.ToDouble(ss[8]),
                   parameter = Convert.ToDouble(ss[9]);

            _airOutParameterType = Convert.ToInt32(ss[10]);

            double condensationTemperature = Convert.ToDouble(ss[11]),
                   subcooling = Convert.ToDouble(ss[12]),
                   hotGasTemperature = Convert.ToDouble(ss[13]),
                   hydraulicPressureDrop = Convert.ToDouble(ss[14]);

            // The sum of these six counts becomes the total circuit count, as in the evaporator
            // recalculation.
            int[] circuitsPerSteps = new[] { Convert.ToInt32(ss[15]), Convert.ToInt32(ss[16]), Convert.ToInt32(ss[17]), Convert.ToInt32(ss[18]), Convert.ToInt32(ss[19]), Convert.ToInt32(ss[20]) };

            int rowsNumber = Convert.ToInt32(ss[21]);

            RefrigerantStepsConfiguration refrStepsConfiguration = (RefrigerantStepsConfiguration)Convert.ToInt32(ss[22]);

            double[] stepsCapacity = new[] { Convert.ToDouble(ss[23]), Convert.ToDouble(ss[24]), Convert.ToDouble(ss[25]), Convert.ToDouble(ss[26]), Convert.ToDouble(ss[27]), Convert.ToDouble(ss[28]) };
            if (stepsCapacity.Sum() == 0.0)
            {
                stepsCapacity = null;
            }

            int[] inletHeaderSize = new[] { Convert.ToInt32(ss[29]), Convert.ToInt32(ss[30]), Convert.ToInt32(ss[31]), Convert.ToInt32(ss[32]), Convert.ToInt32(ss[33]), Convert.ToInt32(ss[34]) };
            int[] outletHeaderSize = new[] { Convert.ToInt32(ss[35]), Convert.ToInt32(ss[36]), Convert.ToInt32(ss[37]), Convert.ToInt32(ss[38]), Convert.ToInt32(ss[39]), Convert.ToInt32(ss[40]) };

            int geomType = Convert.ToInt32(ss[41]),
                coilType = Convert.ToInt32(ss[42]),
                topBottomFlange = Convert.ToInt32(ss[43]),
                connectLength = Convert.ToInt32(ss[44]),
                preferredCasingDepth = Convert.ToInt32(ss[45]);
            Convert.ToInt32(ss[46]);
            int refrigType = Convert.ToInt32(ss[47]);
            Convert.ToInt32(ss[48]);
            Convert.ToInt32(ss[49]);
            Convert.ToInt32(ss[50]);
            int typedReserve = Convert.ToInt32(ss[51]),
                reserveType = Convert.ToInt32(ss[52]),
                atmPressure = Convert.ToInt32(ss[53]),
                inspSide = Convert.ToInt32(ss[54]),
                foilType = Convert.ToInt32(ss[55]);


            var con = new Condenser();

            var ai = new AirParameters(rhAirIn, tAirIn);

            var input = new InputData(ai, new AirParameters(), null, null);

            // Rows come from field 21. Only selectors 0 and 1 route the parameter field to outlet
            // temperature or capacity.
            var usage = new UsageDataFreon(airVolFlowrate, 0.0, condensationTemperature, hotGasTemperature, subcooling, 0.0, (RefrigerantType)refrigType, refrStepsConfiguration, stepsCapacity, hydraulicPressureDrop, _airOutParameterType == 0 ? parameter : null, _airOutParameterType == 1 ? parameter : 0.0, rowsNumber, circuitsPerSteps.Sum(), circuitsPerSteps, atmPressure, (InspectionSide)inspSide, (ReserveType)reserveType, typedReserve, "");
            var dimensions = new FreonCoilDimensions((GeometryType)geomType, isf == 1 ? h : 0, isd == 1 ? d : 0, isf == 0 ? h : 0, isd == 0 ? d : 0, finPitch, foilType, topBottomFlange, connectLength, inletHeaderSize, outletHeaderSize, null, null, (CoilType)coilType, preferredCasingDepth);

            con.SetInputData(input, usage, dimensions);
            // CalculateFixed is used here, where ExtCondenserCalc uses Calculate.
            con.CalculateFixed();

            var sb = new StringBuilder();

            try
            {
                sb.Append(con.ErrorInfo.ErrorCode).Append(";");
                sb.Append(con.ErrorInfo.ErrorMessage).Append(";");

                sb.Append(con.FreonCoilDimensions.FinnedHeight).Append(";");
                sb.Append(con.FreonCoilDimensions.FinnedLength).Append(";");
                sb.Append(con.FreonCoilDimensions.OverallHeight).Append(";");
                sb.Append(con.FreonCoilDimensions.OverallLength).Append(";");
                sb.Append(con.FreonCoilDimensions.CasingDepthTotal).Append(";");

                sb.Append(con.UsageDataFreon.AirVolFlowrate).Append(";");
                sb.Append(con.FreonResults.AirVelocity).Append(";");
                sb.Append(0.001 * con.UsageDataFreon.CoilCapacity).Append(";");
                sb.Append(0.001 * con.UsageDataFreon.CoilSensibleCapacity).Append(";");
                sb.Append(0.001 * con.UsageDataFreon.CoilLatentCapacity).Append(";");
                sb.Append(0.001 * con.UsageDataFreon.StepsCapacities[0]).Append(";");
                sb.Append(0.001 * con.UsageDataFreon.StepsCapacities[1]).Append(";");
                sb.Append(0.001 * con.UsageDataFreon.StepsCapacities[2]).Append(";");
                sb.Append(0.001 * con.UsageDataFreon.StepsCapacities[3]).Append(";");
                sb.Append(0.001 * con.UsageDataFreon.StepsCapacities[4]).Append(";");
                sb.Append(0.001 * con.UsageDataFreon.StepsCapacities[5]).Append(";");

                sb.Append(con.FreonResults.CalculatedAirDryPressureDrop).Append(";");
                sb.Append(con.FreonResults.CalculatedAirWetPressureDrop).Append(";");

                sb.Append(con.InputData.AirParametersIn.Temperature).Append(";");
                sb.Append(con.InputData.AirParametersIn.RelHumidity).Append(";");
                sb.Append(0.001 * con.InputData.AirParametersIn.Enthalpy).Append(";");
                sb.Append(1000.0 * con.InputData.AirParametersIn.HumRatio).Append(";");

                sb.Append(con.InputData.AirParametersOut.Temperature).Append(";");
                sb.Append(con.InputData.AirParametersOut.RelHumidity).Append(";");
                sb.Append(0.001 * con.InputData.AirParametersOut.Enthalpy).Append(";");
                sb.Append(1000.0 * con.InputData.AirParametersOut.HumRatio).Append(";");

                sb.Append(con.UsageDataFreon.HotGasTemperature).Append(";");
                sb.Append(con.UsageDataFreon.CondensationTemperature).Append(";");
                sb.Append(con.UsageDataFreon.FreonMassFlowRate).Append(";");
                sb.Append(con.FreonResults.CoilInternalVolume.Sum()).Append(";");
                sb.Append(con.FreonResults.CalculatedFreonPressureDrop).Append(";");
                sb.Append(con.UsageDataFreon.RowsNumber).Append(";");
                sb.Append(con.UsageDataFreon.CircuitsNumber).Append(";");
                sb.Append(con.UsageDataFreon.circuitsPerSteps[0]).Append(";");
                sb.Append(con.UsageDataFreon.circuitsPerSteps[1]).Append(";");
                sb.Append(con.UsageDataFreon.circuitsPerSteps[2]).Append(";");
                sb.Append(con.UsageDataFreon.circuitsPerSteps[3]).Append(";");
                sb.Append(con.UsageDataFreon.circuitsPerSteps[4]).Append(";");
                sb.Append(con.UsageDataFreon.circuitsPerSteps[5]).Append(";");

                sb.Append(1000.0 * con.FreonCoilDimensions.FinPitch).Append(";");
                sb.Append(con.FreonCoilDimensions.TotalSurfaceArea).Append(";");

                sb.Append(con.FreonResults.CoilNomenclature).Append(";");
                sb.Append(con.FreonResults.CalculatedPrice).Append(";");
                sb.Append(con.FreonResults.CoilWeight).Append(";");
            }
            catch (Exception)
            {

            }

            try
            {
                var pos1 = con.FreonResults.CoilNomenclature.LastIndexOf('-');
                var pos2 = con.FreonResults.CoilNomenclature.LastIndexOf('/');
                var fin = con.FreonResults.CoilNomenclature.Substring(pos1 + 1, pos2 - pos1 - 1);
                var freon = con.FreonResults.CoilNomenclature.Substring(pos2 + 1, con.FreonResults.CoilNomenclature.Length - pos2 - 1);

                sb.Append(fin).Append(";");
                sb.Append(freon).Append(";");
            }
            catch (Exception)
            {
                sb.Append("?").Append(";");
                sb.Append("?").Append(";");
            }

            sb.Append(0.001 * con.UsageDataFreon.CoilCapacity * 860.42065).Append(";");
            sb.Append(con.FreonResults.FreonMass).Append(";");
            sb.Append(con.FreonResults.CoilCode);

            condenserCoilString = sb.ToString();
        }

        /// <summary>
        /// Calculates one coil that serves as both evaporator and condenser. The evaporator string
        /// gives the geometry, refrigerant, circuits, steps and reserve setup. From the condenser
        /// string, only air flow, the air inlet state, the air-out parameter and the condensing
        /// data are read. Reversible links the two coils, and each string is replaced by its own
        /// coil's record.
        /// </summary>
        public static void ExtReversibleCalc([MarshalAs(UnmanagedType.LPWStr)] ref string condenserCoilString, [MarshalAs(UnmanagedType.LPWStr)] ref string evaporatorCoilString)
        {
            resetParameters();

            string sep = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            // Only the evaporator string is normalised at this point; the condenser string is
            // normalised later, just before it is split.
            evaporatorCoilString = evaporatorCoilString.Replace(",", sep).Replace(".", sep);

            string[] ss = evaporatorCoilString.Split(';');

            int h = Convert.ToInt32(ss[0]),
                isf = Convert.ToInt32(ss[1]),
                d = Convert.ToInt32(ss[2]),
                isd = Convert.ToInt32(ss[3]);

            double finPitch = Convert.ToDouble(ss[4]);
            Convert.ToInt32(ss[5]);

            double airVolFlowrate = Convert.ToDouble(ss[6]),
                   tAirIn = Convert.ToDouble(ss[7]),
                   rhAirIn = Convert.ToDouble(ss[8]),
                   parameter = Convert.ToDouble(ss[9]);

            _airOutParameterType = Convert.ToInt32(ss[10]);

            double evaporationTemperature = Convert.ToDouble(ss[11]),
                   condensationTemperature = Convert.ToDouble(ss[12]),
                   subcooling = Convert.ToDouble(ss[13]),
                   superheating = Convert.ToDouble(ss[14]),
                   hydraulicPressureDrop = Convert.ToDouble(ss[15]);

            // The value parsed from field 15 is replaced by 80 and used for both coils, so the
            // caller's field has no effect in this entry point.
            hydraulicPressureDrop = 80;

            int circuitsNumber = Convert.ToInt32(ss[16]);

            RefrigerantStepsConfiguration refrStepsConfiguration = (RefrigerantStepsConfiguration)Convert.ToInt32(ss[17]);

            double[] stepsCapacity = new[] { Convert.ToDouble(ss[18]), Convert.ToDouble(ss[19]), Convert.ToDouble(ss[20]), Convert.ToDouble(ss[21]), Convert.ToDouble(ss[22]), Convert.ToDouble(ss[23]) };
            if (stepsCapacity.Sum() == 0.0)
            {
                stepsCapacity = null;
            }

            int geomType = Convert.ToInt32(ss[24]),
                coilType = Convert.ToInt32(ss[25]),
                topBottomFlange = Convert.ToInt32(ss[26]),
                connectLength = Convert.ToInt32(ss[27]),
                preferredCasingDepth = Convert.ToInt32(ss[28]);
            Convert.ToInt32(ss[29]);
            int refrigType = Convert.ToInt32(ss[30]);
            Convert.ToInt32(ss[31]);
            Convert.ToInt32(ss[32]);
            Convert.ToInt32(ss[33]);
            int typedReserve = Convert.ToInt32(ss[34]),
                reserveType = Convert.ToInt32(ss[35]),
                atmPressure = Convert.ToInt32(ss[36]),
                inspSide = Convert.ToInt32(ss[37]),
                foilType = Convert.ToInt32(ss[38]);


            var eva = new Evaporator();

            var ai = new AirParameters(rhAirIn, tAirIn);

            var input = new InputData(ai, new AirParameters(), null, null);

            // Built exactly as in ExtEvaporatorCalc, with the evaporator string's steps capacity.
            var usage = new UsageDataFreon(airVolFlowrate, evaporationTemperature, condensationTemperature, 0.0, subcooling, superheating, (RefrigerantType)refrigType, refrStepsConfiguration, stepsCapacity, hydraulicPressureDrop, _airOutParameterType == 0 ? parameter : null, _airOutParameterType == 1 ? parameter : 0.0, _airOutParameterType == 2 ? (int)parameter : 0, circuitsNumber, null, atmPressure, (InspectionSide)inspSide, (ReserveType)reserveType, typedReserve, "");
            var dimensions = new FreonCoilDimensions((GeometryType)geomType, isf == 1 ? h : 0, isd == 1 ? d : 0, isf == 0 ? h : 0, isd == 0 ? d : 0, finPitch, foilType, topBottomFlange, connectLength, null, null, null, null, (CoilType)coilType, preferredCasingDepth);

            eva.SetInputData(input, usage, dimensions);

            // The condenser string is read with the condenser layout of ExtCondenserCalc. Its
            // geometry, refrigerant, circuit and reserve fields are never read, and the
            // evaporator's values apply to both coils.
            condenserCoilString = condenserCoilString.Replace(",", sep).Replace(".", sep);

            ss = condenserCoilString.Split(';');

            // The condenser's air flow and inlet state overwrite the same locals. The evaporator's
            // objects are already built, so it keeps its own values.
            airVolFlowrate = Convert.ToDouble(ss[6]);
            tAirIn = Convert.ToDouble(ss[7]);
            rhAirIn = Convert.ToDouble(ss[8]);

            // With selector 2, the parameter is a rows count kept from the evaporator string, so
            // both coils get the same rows. Field 10 of the condenser string is never read; the
            // evaporator's selector applies to both coils.
            if (_airOutParameterType != 2)
            {
                parameter = Convert.ToDouble(ss[9]);
            }

            // Condensation temperature, subcooling and hot gas temperature come from fields 11 to
            // 13 of the condenser string.
            double condenserCondensationTemperature = Convert.ToDouble(ss[11]),
                   condenserSubcooling = Convert.ToDouble(ss[12]),
                   hotGasTemperature = Convert.ToDouble(ss[13]);

            var con = new Condenser();

            // New input and dimension objects are built for the condenser rather than reusing the
            // evaporator's, so the two coils never share instances.
            input = new InputData(new AirParameters(rhAirIn, tAirIn), new AirParameters(), null, null);

            // Steps capacity is always null for the condenser. The steps configuration, circuit
            // count, refrigerant, the overridden pressure drop and the reserve settings all come
            // from the evaporator string.
            usage = new UsageDataFreon(airVolFlowrate, 0.0, condenserCondensationTemperature, hotGasTemperature, condenserSubcooling, 0.0, (RefrigerantType)refrigType, refrStepsConfiguration, null, hydraulicPressureDrop, _airOutParameterType == 0 ? parameter : null, _airOutParameterType == 1 ? parameter : 0.0, _airOutParameterType == 2 ? (int)parameter : 0, circuitsNumber, null, atmPressure, (InspectionSide)inspSide, (ReserveType)reserveType, typedReserve, "");
            dimensions = new FreonCoilDimensions((GeometryType)geomType, isf == 1 ? h : 0, isd == 1 ? d : 0, isf == 0 ? h : 0, isd == 0 ? d : 0, finPitch, foilType, topBottomFlange, connectLength, null, null, null, null, (CoilType)coilType, preferredCasingDepth);

            con.SetInputData(input, usage, dimensions);

            var rev = new Reversible(eva, con);
            // Every result written below is read through the coils held by Reversible after
            // Calculation.
            rev.Calculation();

            var sb = new StringBuilder();

            try
            {
                
                // Evaporator record, in the same order as ExtEvaporatorCalc up to the distributor
                // code.
                sb.Append(rev.Evaporator.ErrorInfo.ErrorCode).Append(";");
                sb.Append(rev.Evaporator.ErrorInfo.ErrorMessage).Append(";");

                sb.Append(rev.Evaporator.FreonCoilDimensions.FinnedHeight).Append(";");
                sb.Append(rev.Evaporator.FreonCoilDimensions.FinnedLength).Append(";");
                sb.Append(rev.Evaporator.FreonCoilDimensions.OverallHeight).Append(";");
                sb.Append(rev.Evaporator.FreonCoilDimensions.OverallLength).Append(";");
                sb.Append(rev.Evaporator.FreonCoilDimensions.CasingDepthTotal).Append(";");

                sb.Append(rev.Evaporator.UsageDataFreon.AirVolFlowrate).Append(";");
                sb.Append(rev.Evaporator.FreonResults.AirVelocity).Append(";");
                sb.Append(0.001 * rev.Evaporator.UsageDataFreon.CoilCapacity).Append(";");
                sb.Append(0.001 * rev.Evaporator.UsageDataFreon.CoilSensibleCapacity).Append(";");
                sb.Append(0.001 * rev.Evaporator.UsageDataFreon.CoilLatentCapacity).Append(";");
                sb.Append(0.001 * rev.Evaporator.UsageDataFreon.StepsCapacities[0]).Append(";");
                sb.Append(0.001 * rev.Evaporator.UsageDataFreon.StepsCapacities[1]).Append(";");
                sb.Append(0.001 * rev.Evaporator.UsageDataFreon.StepsCapacities[2]).Append(";");
                sb.Append(0.001 * rev.Evaporator.UsageDataFreon.StepsCapacities[3]).Append(";");
                sb.Append(0.001 * rev.Evaporator.UsageDataFreon.StepsCapacities[4]).Append(";");
                sb.Append(0.001 * rev.Evaporator.UsageDataFreon.StepsCapacities[5]).Append(";");

                sb.Append(rev.Evaporator.FreonResults.CalculatedAirDryPressureDrop).Append(";");
                sb.Append(rev.Evaporator.FreonResults.CalculatedAirWetPressureDrop).Append(";");

                sb.Append(rev.Evaporator.InputData.AirParametersIn.Temperature).Append(";");
                sb.Append(rev.Evaporator.InputData.AirParametersIn.RelHumidity).Append(";");
                sb.Append(0.001 * rev.Evaporator.InputData.AirParametersIn.Enthalpy).Append(";");
                sb.Append(1000.0 * rev.Evaporator.InputData.AirParametersIn.HumRatio).Append(";");

                sb.Append(rev.Evaporator.InputData.AirParametersOut.Temperature).Append(";");
                sb.Append(rev.Evaporator.InputData.AirParametersOut.RelHumidity).Append(";");
                sb.Append(0.001 * rev.Evaporator.InputData.AirParametersOut.Enthalpy).Append(";");
                sb.Append(1000.0 * rev.Evaporator.InputData.AirParametersOut.HumRatio).Append(";");

                sb.Append(rev.Evaporator.UsageDataFreon.EvaporationTemperature).Append(";");
                sb.Append(rev.Evaporator.UsageDataFreon.CondensationTemperature).Append(";");
                sb.Append(rev.Evaporator.UsageDataFreon.FreonMassFlowRate).Append(";");
                sb.Append(rev.Evaporator.FreonResults.CoilInternalVolume.Sum()).Append(";");
                sb.Append(rev.Evaporator.UsageDataFreon.CondensateFlowRate).Append(";");
                sb.Append(rev.Evaporator.FreonResults.CalculatedFreonPressureDrop).Append(";");
                sb.Append(rev.Evaporator.UsageDataFreon.RowsNumber).Append(";");
                sb.Append(rev.Evaporator.UsageDataFreon.CircuitsNumber).Append(";");
                sb.Append(rev.Evaporator.UsageDataFreon.circuitsPerSteps[0]).Append(";");
                sb.Append(rev.Evaporator.UsageDataFreon.circuitsPerSteps[1]).Append(";");
                sb.Append(rev.Evaporator.UsageDataFreon.circuitsPerSteps[2]).Append(";");
                sb.Append(rev.Evaporator.UsageDataFreon.circuitsPerSteps[3]).Append(";");
                sb.Append(rev.Evaporator.UsageDataFreon.circuitsPerSteps[4]).Append(";");
                sb.Append(rev.Evaporator.UsageDataFreon.circuitsPerSteps[5]).Append(";");

                sb.Append(1000.0 * rev.Evaporator.FreonCoilDimensions.FinPitch).Append(";");
                sb.Append(rev.Evaporator.FreonCoilDimensions.TotalSurfaceArea).Append(";");

                sb.Append(rev.Evaporator.FreonResults.CoilNomenclature).Append(";");
                sb.Append(rev.Evaporator.FreonResults.CalculatedPrice).Append(";");
                sb.Append(rev.Evaporator.FreonResults.CoilWeight).Append(";");
            }
            catch (Exception)
            {

            }


            try
            {
                var pos1 = rev.Evaporator.FreonResults.CoilNomenclature.LastIndexOf('-');
                var pos2 = rev.Evaporator.FreonResults.CoilNomenclature.LastIndexOf('/');
                var fin = rev.Evaporator.FreonResults.CoilNomenclature.Substring(pos1 + 1, pos2 - pos1 - 1);
                var freon = rev.Evaporator.FreonResults.CoilNomenclature.Substring(pos2 + 1, rev.Evaporator.FreonResults.CoilNomenclature.Length - pos2 - 1);

                sb.Append(fin).Append(";");
                sb.Append(freon).Append(";");
            }
            catch (Exception)
            {
                sb.Append("?").Append(";");
                sb.Append("?").Append(";");
            }

            // The evaporator record here ends with the distributor code and a ';'. No position
            // triples follow, unlike ExtEvaporatorCalc.
            sb.Append(0.001 * rev.Evaporator.UsageDataFreon.CoilCapacity * 860.42065).Append(";");
            sb.Append(rev.Evaporator.FreonResults.FreonMass).Append(";");
            sb.Append(rev.Evaporator.FreonResults.CoilCode).Append(";");
            sb.Append(rev.Evaporator.FreonResults.DistributorCode).Append(";");

            // Condenser record, in its own builder and in the same layout as ExtCondenserCalc.
            var sb2 = new StringBuilder();

            try
            {
                sb2.Append(rev.Condenser.ErrorInfo.ErrorCode).Append(";");
                sb2.Append(rev.Condenser.ErrorInfo.ErrorMessage).Append(";");

                sb2.Append(rev.Condenser.FreonCoilDimensions.FinnedHeight).Append(";");
                sb2.Append(rev.Condenser.FreonCoilDimensions.FinnedLength).Append(";");
                sb2.Append(rev.Condenser.FreonCoilDimensions.OverallHeight).Append(";");
                sb2.Append(rev.Condenser.FreonCoilDimensions.OverallLength).Append(";");
                sb2.Append(rev.Condenser.FreonCoilDimensions.CasingDepthTotal).Append(";");

                sb2.Append(rev.Condenser.UsageDataFreon.AirVolFlowrate).Append(";");
                sb2.Append(rev.Condenser.FreonResults.AirVelocity).Append(";");
                sb2.Append(0.001 * rev.Condenser.UsageDataFreon.CoilCapacity).Append(";");
                sb2.Append(0.001 * rev.Condenser.UsageDataFreon.CoilSensibleCapacity).Append(";");
                sb2.Append(0.001 * rev.Condenser.UsageDataFreon.CoilLatentCapacity).Append(";");
                sb2.Append(0.001 * rev.Condenser.UsageDataFreon.StepsCapacities[0]).Append(";");
                sb2.Append(0.001 * rev.Condenser.UsageDataFreon.StepsCapacities[1]).Append(";");
                sb2.Append(0.001 * rev.Condenser.UsageDataFreon.StepsCapacities[2]).Append(";");
                sb2.Append(0.001 * rev.Condenser.UsageDataFreon.StepsCapacities[3]).Append(";");
                sb2.Append(0.001 * rev.Condenser.UsageDataFreon.StepsCapacities[4]).Append(";");
                sb2.Append(0.001 * rev.Condenser.UsageDataFreon.StepsCapacities[5]).Append(";");

                sb2.Append(rev.Condenser.FreonResults.CalculatedAirDryPressureDrop).Append(";");
                sb2.Append(rev.Condenser.FreonResults.CalculatedAirWetPressureDrop).Append(";");

                sb2.Append(rev.Condenser.InputData.AirParametersIn.Temperature).Append(";");
                sb2.Append(rev.Condenser.InputData.AirParametersIn.RelHumidity).Append(";");
                sb2.Append(0.001 * rev.Condenser.InputData.AirParametersIn.Enthalpy).Append(";");
                sb2.Append(1000.0 * rev.Condenser.InputData.AirParametersIn.HumRatio).Append(";");

                sb2.Append(rev.Condenser.InputData.AirParametersOut.Temperature).Append(";");
                sb2.Append(rev.Condenser.InputData.AirParametersOut.RelHumidity).Append(";");
                sb2.Append(0.001 * rev.Condenser.InputData.AirParametersOut.Enthalpy).Append(";");
                sb2.Append(1000.0 * rev.Condenser.InputData.AirParametersOut.HumRatio).Append(";");

                sb2.Append(rev.Condenser.UsageDataFreon.HotGasTemperature).Append(";");
                sb2.Append(rev.Condenser.UsageDataFreon.CondensationTemperature).Append(";");
                sb2.Append(rev.Condenser.UsageDataFreon.FreonMassFlowRate).Append(";");
                sb2.Append(rev.Condenser.FreonResults.CoilInternalVolume.Sum()).Append(";");
                sb2.Append(rev.Condenser.FreonResults.CalculatedFreonPressureDrop).Append(";");
                sb2.Append(rev.Condenser.UsageDataFreon.RowsNumber).Append(";");
                sb2.Append(rev.Condenser.UsageDataFreon.CircuitsNumber).Append(";");
                sb2.Append(rev.Condenser.UsageDataFreon.circuitsPerSteps[0]).Append(";");
                sb2.Append(rev.Condenser.UsageDataFreon.circuitsPerSteps[1]).Append(";");
                sb2.Append(rev.Condenser.UsageDataFreon.circuitsPerSteps[2]).Append(";");
                sb2.Append(rev.Condenser.UsageDataFreon.circuitsPerSteps[3]).Append(";");
                sb2.Append(rev.Condenser.UsageDataFreon.circuitsPerSteps[4]).Append(";");
                sb2.Append(rev.Condenser.UsageDataFreon.circuitsPerSteps[5]).Append(";");

                sb2.Append(1000.0 * rev.Condenser.FreonCoilDimensions.FinPitch).Append(";");
                sb2.Append(rev.Condenser.FreonCoilDimensions.TotalSurfaceArea).Append(";");

                sb2.Append(rev.Condenser.FreonResults.CoilNomenclature).Append(";");
                sb2.Append(rev.Condenser.FreonResults.CalculatedPrice).Append(";");
                sb2.Append(rev.Condenser.FreonResults.CoilWeight).Append(";");
            }
            catch (Exception)
            {

            }

            try
            {
                var pos1 = rev.Condenser.FreonResults.CoilNomenclature.LastIndexOf('-');
                var pos2 = rev.Condenser.FreonResults.CoilNomenclature.LastIndexOf('/');
                var fin = rev.Condenser.FreonResults.CoilNomenclature.Substring(pos1 + 1, pos2 - pos1 - 1);
                var freon = rev.Condenser.FreonResults.CoilNomenclature.Substring(pos2 + 1, rev.Condenser.FreonResults.CoilNomenclature.Length - pos2 - 1);

                sb2.Append(fin).Append(";");
                sb2.Append(freon).Append(";");
            }
            catch (Exception)
            {
                sb2.Append("?").Append(";");
                sb2.Append("?").Append(";");
            }

            sb2.Append(0.001 * rev.Condenser.UsageDataFreon.CoilCapacity * 860.42065).Append(";");
            sb2.Append(rev.Condenser.FreonResults.FreonMass).Append(";");
            sb2.Append(rev.Condenser.FreonResults.CoilCode);

            // Each ref argument gets the record of the coil built from it: the evaporator record
            // to the second argument and the condenser record to the first.
            evaporatorCoilString = sb.ToString();
            condenserCoilString = sb2.ToString();
        }

        /// <summary>
        /// Mixes two air streams given as six numbers: two flow values, two temperatures and two
        /// relative humidities. It returns "q3;t3;rh3;" with a trailing separator.
        /// </summary>
        public static void AirMixingCalc([MarshalAs(UnmanagedType.LPWStr)] ref string MixingString)
        {
            resetParameters();

            string sep = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            MixingString = MixingString.Replace(",", sep).Replace(".", sep);

            // Only the first six fields are read. Fewer fields throw IndexOutOfRangeException, and
            // any extra fields are ignored.
            string[] ss = MixingString.Split(';');

            double q1 = Convert.ToDouble(ss[0]),
                   q2 = Convert.ToDouble(ss[1]),
                   t1 = Convert.ToDouble(ss[2]),
                   t2 = Convert.ToDouble(ss[3]),
                   rh1 = Convert.ToDouble(ss[4]),
                   rh2 = Convert.ToDouble(ss[5]);
            // The input record has no pressure field, so 101325 Pa is passed as the pressure for
            // every psychrometric step of the mix.
            int p = 101325;

            double q3, h3, x3, t3, rh3;

            // The enthalpy and humidity ratio of the mix are computed but are not part of the
            // returned string.
            AirMixCalc(q1, q2, t1, t2, rh1, rh2, p, out q3, out h3, out x3, out t3, out rh3);

            var sb = new StringBuilder();

            sb.Append(q3).Append(";");
            sb.Append(t3).Append(";");
            sb.Append(rh3).Append(";");

            MixingString = sb.ToString();
        }

        /// <summary>
        /// Public helper. It converts each stream to humidity ratio and enthalpy at pressure p,
        /// takes averages weighted by q, caps the humidity ratio at saturation for the mixed
        /// enthalpy, and converts back to temperature and relative humidity.
        /// </summary>
        public static void AirMixCalc(double q1, double q2, double t1, double t2, double rh1, double rh2, int p, out double q3, out double h3, out double x3, out double t3, out double rh3)
        {
            // Each stream's humidity ratio comes from its temperature and relative humidity, and
            // its enthalpy from its temperature and that ratio, both at the same pressure.
            var x1 = CommonCoilCalculation.GetHumidityRatio(t1, rh1, p);
            var h1 = CommonCoilCalculation.GetEnthalpyFromHumRatio(t1, x1, p);

            var x2 = CommonCoilCalculation.GetHumidityRatio(t2, rh2, p);
            var h2 = CommonCoilCalculation.GetEnthalpyFromHumRatio(t2, x2, p);



            // q3 is the divisor below, so q1 + q2 equal to zero makes h3 and x3 NaN. For example,
            // q1 = 1000 and q2 = 3000 give q3 = 4000 and h3 = 0.25·h1 + 0.75·h2.
            q3 = q1 + q2;
            h3 = (q1 * h1 + q2 * h2) / q3;
            // The weighted humidity ratio is limited by CoolProp's saturated value (R = 1.0) at
            // the mixed enthalpy. A mix that would lie beyond saturation is held on the saturation
            // line, and the excess moisture is dropped from x3.
            x3 = Math.Min((q1 * x1 + q2 * x2)/q3, CoolProp.HAPropsSI("W", "H", h3, "R", 1.0, "P", p));

            // Temperature is recovered from h3 and the possibly capped x3, then relative humidity
            // from that temperature. The order matters because rh3 needs t3.
            t3 = CommonCoilCalculation.GetTempFromHumRatio(h3, x3, p);
            rh3 = CommonCoilCalculation.GetRelHumFromHumRatio(t3, x3, p);
        }

        #endregion

        #region Private helpers

        /// <summary>
        /// Turns the static fields into the three objects the water coils take. Outlet air and
        /// outlet water are empty objects at this point, _tAirOut and _tWaterOut stay null unless
        /// their selectors chose them, and the product name is whatever the parser or the reset
        /// left.
        /// </summary>
        private static void parseInputStringToData()
        {
            // Every AirParameters built from values in this class takes relative humidity first,
            // then temperature.
            var ai = new AirParameters(_rhAirIn, _tAirIn);
            var ao = new AirParameters();

            var wi = new WaterParameters(_tWaterIn);
            var wo = new WaterParameters();

            _id = new InputData(ai, ao, wi, wo);

            // A zero _coilCapacity or zero _rowsNumber is passed as is when its selector did not
            // choose it. _prefHydrPd is also zero for the fixed layout, which has no field for it.
            _ud = new UsageDataWater(_airVolumeFlowRate, _tWaterIn, _prefHydrPd, _tAirOut, _coilCapacity, _rowsNumber, _circuitsNumber, _atmPressure, 250000, _tWaterOut, _fluidFlowrate, (GlycolType)_glycolType, _glycolRatio, _freezSensor, (InspectionSide)_inspSide, (ReserveType)_reserveType, _typedReserve, _productName);
            // Both size pairs go in with the unused member of each pair at 0. The last argument is
            // false for every water entry point.
            _wcd = new WaterCoilDimensions((GeometryType)_geomType, _finPitch, _finnedHeight, _finnedLength, _overallHeight, _overallLength, _foilType, _connectSize, (CoilType)_coilType, _connectLength, _prefCasingDepth, _topbottomFlange, false);
        }

        /// <summary>
        /// Reads the 34-field water sizing layout into the static fields. Fields 0–3 are the size
        /// values and flags, 4 fin pitch, 6–8 air flow and inlet state, 9–10 air-out parameter and
        /// selector, 11–13 water inlet, water parameter and selector, and 14–25 hydraulic,
        /// geometry, connection, sensor, casing and glycol data. Fields 29–33 are reserve,
        /// pressure, inspection side and foil type.
        /// </summary>
        private static void parseInputString(string inputString)
        {
            // The input is normalised before splitting, so every numeric field below parses in the
            // current culture.
            string sep = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            inputString = inputString.Replace(",", sep).Replace(".", sep);

            string[] ss = inputString.Split(';');

            int h = Convert.ToInt32(ss[0]),
                isf = Convert.ToInt32(ss[1]);

            // Both are zeroed first so that exactly one of the pair holds h. Any nonzero flag
            // counts as finned: h = 900 with flag 0 gives overall 900 and finned 0, while flag 2
            // gives finned 900.
            _finnedHeight = 0;
            _overallHeight = 0;
            if (isf == 0)
            {
                _overallHeight = h;
            }
            else
            {
                _finnedHeight = h;
            }

            int d = Convert.ToInt32(ss[2]),
                isd = Convert.ToInt32(ss[3]);

            _finnedLength = 0;
            _overallLength = 0;
            if (isd == 0)
            {
                _overallLength = d;
            }
            else
            {
                _finnedLength = d;
            }


            _finPitch = Convert.ToDouble(ss[4]);

            // Foil type is read here and again from field 33, and the later value is the one kept.
            _foilType = Convert.ToInt32(ss[5]);

            _airVolumeFlowRate = Convert.ToDouble(ss[6]);
            _tAirIn = Convert.ToDouble(ss[7]);
            _rhAirIn = Convert.ToDouble(ss[8]);

            var outParameter = Convert.ToDouble(ss[9]);

            _airOutParameterType = Convert.ToInt32(ss[10]);

            // All three targets are cleared first because only one is set. Selector 0 sets outlet
            // temperature, 1 sets capacity, and any other value sets rows, where the double cast
            // truncates 4.7 to 4.
            _tAirOut = null;
            _coilCapacity = 0.0;
            _rowsNumber = 0;

            if (_airOutParameterType == 0)
            {
                _tAirOut = outParameter;
            }
            else if (_airOutParameterType == 1)
            {
                _coilCapacity = outParameter;
            }
            else
            {
                _rowsNumber = (int)outParameter;
            }
                
            _tWaterIn = Convert.ToDouble(ss[11]);

            var waterParameter = Convert.ToDouble(ss[12]);

            _tWaterOut = null;
            _fluidFlowrate = 0;

            // Water selector 0 means field 12 is an outlet water temperature; any other value
            // means it is a fluid flow rate. The other target stays null or zero.
            if (Convert.ToInt32(ss[13]) == 0)
            {
                _tWaterOut = waterParameter;
            }
            else
            {
                _fluidFlowrate = waterParameter;
            }

            _prefHydrPd = Convert.ToDouble(ss[14]);

            _circuitsNumber = Convert.ToInt32(ss[15]);
            _connectSize = Convert.ToDouble(ss[16]);

            _geomType = Convert.ToInt32(ss[17]);
            _coilType = Convert.ToInt32(ss[18]);
            _topbottomFlange = Convert.ToInt32(ss[19]);
            _connectLength = Convert.ToInt32(ss[20]);

            // Convert.ToBoolean on the parsed integer turns "0" into false and any other integer
            // into true.
            _freezSensor = Convert.ToBoolean(Convert.ToInt32(ss[21]));

            _prefCasingDepth = Convert.ToInt32(ss[22]);
            _flowMode = Convert.ToInt32(ss[23]);

            _glycolType = Convert.ToInt32(ss[24]);
            // The ratio field is parsed as an Int32 string, so only whole numbers are accepted;
            // "35,5" throws FormatException.
            _glycolRatio = Convert.ToInt32(ss[25]);

            var fanType = Convert.ToInt32(ss[26]);
            var manufacturer = Convert.ToInt32(ss[27]);
            var ventSeriesCode = Convert.ToInt32(ss[28]);

            _typedReserve = Convert.ToInt32(ss[29]);
            _reserveType = Convert.ToInt32(ss[30]);
            _atmPressure = Convert.ToInt32(ss[31]);
            _inspSide = Convert.ToInt32(ss[32]);
            _foilType = Convert.ToInt32(ss[33]);
        }

        /// <summary>
        /// Reads the fixed-geometry water layout. Finned height and length come directly from
        /// fields 0 and 1, with no flags and no foil type at field 5. Rows and circuits have their
        /// own fields, fields 26–30 hold reserve, pressure, inspection side and foil type, and an
        /// optional product name may follow at field 31.
        /// </summary>
        private static void parseInputStringFixed(string inputString)
        {
            string sep = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            inputString = inputString.Replace(",", sep).Replace(".", sep);

            string[] ss = inputString.Split(';');

            _finnedHeight = Convert.ToInt32(ss[0]);

            _finnedLength = Convert.ToInt32(ss[1]);

            _finPitch = Convert.ToDouble(ss[2]);

            _airVolumeFlowRate = Convert.ToDouble(ss[3]);
            _tAirIn = Convert.ToDouble(ss[4]);
            _rhAirIn = Convert.ToDouble(ss[5]);

            var outParameter = Convert.ToDouble(ss[6]);

            _airOutParameterType = Convert.ToInt32(ss[7]);

            _tAirOut = null;
            _coilCapacity = 0.0;

            // Only selectors 0 and 1 are routed here. Any other selector leaves both targets
            // cleared, because rows come from field 12 in this layout.
            if (_airOutParameterType == 0)
            {
                _tAirOut = outParameter;
            }
            else if(_airOutParameterType == 1)
            {
                _coilCapacity = outParameter;
            }

            _tWaterIn = Convert.ToDouble(ss[8]);

            var waterParameter = Convert.ToDouble(ss[9]);

            // Neither water target is cleared in this method; both rely on resetParameters having
            // run first, which ExtWaterReCalc does.
            if (Convert.ToInt32(ss[10]) == 0)
            {
                _tWaterOut = waterParameter;
            }
            else
            {
                _fluidFlowrate = waterParameter;
            }

            _circuitsNumber = Convert.ToInt32(ss[11]);

            _rowsNumber = Convert.ToInt32(ss[12]);

            _connectSize = Convert.ToDouble(ss[13]);

            _geomType = Convert.ToInt32(ss[14]);
            _coilType = Convert.ToInt32(ss[15]);
            _topbottomFlange = Convert.ToInt32(ss[16]);
            _connectLength = Convert.ToInt32(ss[17]);

            _freezSensor = Convert.ToBoolean(Convert.ToInt32(ss[18]));

            _prefCasingDepth = Convert.ToInt32(ss[19]);
            _flowMode = Convert.ToInt32(ss[20]);

            _glycolType = Convert.ToInt32(ss[21]);
            _glycolRatio = Convert.ToInt32(ss[22]);

            _typedReserve = Convert.ToInt32(ss[26]);
            _reserveType = Convert.ToInt32(ss[27]);
            _atmPressure = Convert.ToInt32(ss[28]);
            _inspSide = Convert.ToInt32(ss[29]);
            _foilType = Convert.ToInt32(ss[30]);
            // With exactly 31 fields, the name stays empty from the reset. A trailing separator
            // after field 30 makes ss[31] an empty string, and that empty string is stored.
            if (ss.Length > 31)
            {
                _productName = ss[31];
            }
        }

        /// <summary>
        /// Reads the 26-field run-around layout. Compared with parseInputString, it has no coil
        /// type, freeze sensor or reserve fields, and coil type and reserve stay at their reset
        /// values while the freeze sensor stays false. The water parameter can only set a flow
        /// rate, and connection length is fixed rather than read.
        /// </summary>
        private static void parseInputStringRunAround(string inputString)
        {
            string sep = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            inputString = inputString.Replace(",", sep).Replace(".", sep);

            string[] ss = inputString.Split(';');

            int h = Convert.ToInt32(ss[0]),
                isf = Convert.ToInt32(ss[1]);

            _finnedHeight = 0;
            _overallHeight = 0;
            if (isf == 0)
            {
                _overallHeight = h;
            }
            else
            {
                _finnedHeight = h;
            }

            int d = Convert.ToInt32(ss[2]),
                isd = Convert.ToInt32(ss[3]);

            _finnedLength = 0;
            _overallLength = 0;
            if (isd == 0)
            {
                _overallLength = d;
            }
            else
            {
                _finnedLength = d;
            }


            _finPitch = Convert.ToDouble(ss[4]);

            _foilType = Convert.ToInt32(ss[5]);

            _airVolumeFlowRate = Convert.ToDouble(ss[6]);
            _tAirIn = Convert.ToDouble(ss[7]);
            _rhAirIn = Convert.ToDouble(ss[8]);

            var outParameter = Convert.ToDouble(ss[9]);

            _airOutParameterType = Convert.ToInt32(ss[10]);

            // The three targets are cleared on every call, including the second call in
            // ExtRunAroundCalc, so the cooler's selector never inherits the heater's target.
            _tAirOut = null;
            _coilCapacity = 0.0;
            _rowsNumber = 0;

            if (_airOutParameterType == 0)
            {
                _tAirOut = outParameter;
            }
            else if (_airOutParameterType == 1)
            {
                _coilCapacity = outParameter;
            }
            else
            {
                _rowsNumber = (int)outParameter;
            }

            _tWaterIn = Convert.ToDouble(ss[11]);

            var waterParameter = Convert.ToDouble(ss[12]);

            // Only a nonzero selector writes the flow rate. With 0, the water parameter is
            // ignored, and both _tWaterOut and _fluidFlowrate keep their earlier values.
            if (Convert.ToInt32(ss[13]) != 0)
            {
                _fluidFlowrate = waterParameter;
            }

            _prefHydrPd = Convert.ToDouble(ss[14]);

            _circuitsNumber = Convert.ToInt32(ss[15]);
            _connectSize = Convert.ToDouble(ss[16]);

            _geomType = Convert.ToInt32(ss[17]);
            _topbottomFlange = Convert.ToInt32(ss[18]);
            // Connection length is not part of this layout and is set to 150 for both coils.
            _connectLength = 150;

            _prefCasingDepth = Convert.ToInt32(ss[19]);
            _flowMode = Convert.ToInt32(ss[20]);

            _glycolType = Convert.ToInt32(ss[21]);
            _glycolRatio = Convert.ToInt32(ss[22]);

            _atmPressure = Convert.ToInt32(ss[23]);
            _inspSide = Convert.ToInt32(ss[24]);
            _foilType = Convert.ToInt32(ss[25]);
        }

        /// <summary>
        /// Runs the PPU selection from a 12-field record and returns its code, scaled capacity,
        /// Kvs, valve and circuit pressure values, safety pressure, pump code, an EC flag, the
        /// selected valve and actuator, and a warning message. Every field, including the last, is
        /// followed by ';'.
        /// </summary>
        public static void ExtPpuCalc([MarshalAs(UnmanagedType.LPWStr)] ref string PpuString)
        {
            resetParameters();

            string sep = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;
            PpuString = PpuString.Replace(",", sep).Replace(".", sep);

            // Fields past index 11 are ignored, and fewer than twelve throw
            // IndexOutOfRangeException.
            string[] ss = PpuString.Split(';');

            double waterFlowRateCapacity = Convert.ToDouble(ss[0]);
            int flowCapacityType = Convert.ToInt32(ss[1]);
            double tempIn = Convert.ToDouble(ss[2]);
            double tempOut = Convert.ToDouble(ss[3]);
            double coilPressure = Convert.ToDouble(ss[4]);
            double pressDiff = Convert.ToDouble(ss[5]);
            double elevation = Convert.ToDouble(ss[6]);
            double pressLoss = Convert.ToDouble(ss[7]);
            int glycolType = Convert.ToInt32(ss[8]);
            double glycolRatio = Convert.ToDouble(ss[9]);
            int valveType = Convert.ToInt32(ss[10]);
            int operationSide = Convert.ToInt32(ss[11]);
        

            // The twelve parsed values go to the constructor in input order, and all results below
            // are read from its properties.
            var ppu = new DorlaniaPPU(waterFlowRateCapacity, flowCapacityType, tempIn, tempOut, coilPressure, pressDiff, elevation, pressLoss, glycolType, glycolRatio, valveType, operationSide);

            // The EC field is "EC" when the object's ValveType is nonzero and empty otherwise. The
            // field is present in both cases, so the positions of the fields after it do not
            // shift.
            string EC = "";
            if (ppu.ValveType != 0)
            {
                EC = "EC";
            }

            var sb = new StringBuilder();
            // TotalCapacity is scaled by 0.001, like the coil capacities.
            sb.Append(ppu.PPUCode).Append(";").Append(0.001 * ppu.TotalCapacity).Append(";").Append(ppu.Kvs).Append(";").Append(ppu.FinalValvePD).Append(";");
            sb.Append(ppu.Authority).Append(";").Append(ppu.SecCircuitPD).Append(";").Append(ppu.SafetyOnPressure).Append(";").Append(ppu.PrimCircPD);
            sb.Append(";").Append(ppu.PumpFullCode).Append(";").Append(EC).Append(";").Append(ppu.SelectedValve).Append(";").Append(ppu.SelectedActuator).Append(";");
            sb.Append(ppu.WarningMessage).Append(";");

            PpuString = sb.ToString();
        }

        /// <summary>
        /// Restores every static input field to zero, null, false or empty. It leaves _id, _ud and
        /// _wcd as they are, since parseInputStringToData replaces them as a whole.
        /// </summary>
        private static void resetParameters()
        {
            _tAirIn = 0.0;
            _rhAirIn = 0;
            _tWaterIn = 0;
            _airVolumeFlowRate = 0;
            _finPitch = 0;
            _coilCapacity = 0;
            _fluidFlowrate = 0;
            _prefHydrPd = 0;
            _connectSize = 0;
            _glycolRatio = 0;

            // The nullable targets go back to null, meaning not requested, rather than to 0, which
            // would be read as a real temperature.
            _tAirOut = null;
            _tWaterOut = null;

            _finnedHeight= 0;
            _overallHeight = 0;
            _finnedLength = 0;
            _overallLength = 0;
            _rowsNumber = 0;
            _circuitsNumber = 0;
            _geomType = 0;
            _coilType = 0;
            _topbottomFlange = 0;
            _connectLength = 0;
            _prefCasingDepth = 0;
            _flowMode = 0;
            _glycolType = 0;
            _reserveType = 0;
            _typedReserve = 0;
            _atmPressure = 0;
            _inspSide = 0;
            _foilType = 0;

            _freezSensor = false;

            _airOutParameterType = 0;

            // Empty rather than null, so UsageDataWater receives an empty name when no parser sets
            // one.
            _productName = string.Empty;
        }

        #endregion
    }
}

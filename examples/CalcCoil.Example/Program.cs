// The host's part and no more: takes a job's name and its input string(s), calls the library, prints what comes back.
using System;
using System.Globalization;
using System.Linq;
using CalcCoil;
using CalcCoil.Coils.Freon;
using CalcCoil.Coils.Water;
using CalcCoil.Dimensions;
using CalcCoil.States;

// Both the default for new threads and the current thread use the invariant culture. Doubles are
// then parsed and printed with a dot decimal separator whatever the machine locale is.
CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
if (args.Length == 0)
{
    Console.Error.WriteLine("usage: <job> <input...>");
    return 1;
}
// A missing second or third argument becomes an empty string, so every Ext* job gets a non-null
// string. The strings go by ref, and whatever the call leaves in them is what gets printed.
string a = args.Length > 1 ? args[1] : "", b = args.Length > 2 ? args[2] : "";
// The arguments are parsed only when a job calls numbers, and then every argument after the job
// name is parsed. A non-numeric argument throws FormatException at that point, and too few
// arguments throw IndexOutOfRangeException at the first missing index.
Func<double[]> numbers = () => args.Skip(1).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
switch (args[0])
{
    case "ExtWaterCalc": Calculations.ExtWaterCalc(ref a); Console.WriteLine(a); break;
    case "ExtWaterReCalc": Calculations.ExtWaterReCalc(ref a); Console.WriteLine(a); break;
    case "ExtEvaporatorCalc": Calculations.ExtEvaporatorCalc(ref a); Console.WriteLine(a); break;
    case "ExtEvaporatorReCalc": Calculations.ExtEvaporatorReCalc(ref a); Console.WriteLine(a); break;
    case "ExtCondenserCalc": Calculations.ExtCondenserCalc(ref a); Console.WriteLine(a); break;
    case "ExtCondenserReCalc": Calculations.ExtCondenserReCalc(ref a); Console.WriteLine(a); break;
    case "AirMixingCalc": Calculations.AirMixingCalc(ref a); Console.WriteLine(a); break;
    case "ExtPpuCalc": Calculations.ExtPpuCalc(ref a); Console.WriteLine(a); break;
    // The two-string jobs print a and then b, each on its own line.
    case "ExtChangeOverCalc": Calculations.ExtChangeOverCalc(ref a, ref b); Console.WriteLine(a); Console.WriteLine(b); break;
    case "ExtRunAroundCalc": Calculations.ExtRunAroundCalc(ref a, ref b); Console.WriteLine(a); Console.WriteLine(b); break;
    case "ExtReversibleCalc": Calculations.ExtReversibleCalc(ref a, ref b); Console.WriteLine(a); Console.WriteLine(b); break;
    case "AirMixCalc":
        double[] m = numbers();
        // Seven numbers are required; the seventh is truncated by the int cast, so 2.9 becomes 2.
        Calculations.AirMixCalc(m[0], m[1], m[2], m[3], m[4], m[5], (int)m[6], out double q3, out double h3, out double x3, out double t3, out double rh3);
        Console.WriteLine($"q3={q3}; h3={h3}; x3={x3}; t3={t3}; rh3={rh3}");
        break;
    case "WaterPrice":
        // finned height mm, finned length mm, fin pitch mm, rows, circuits, connection size in
        double[] w = numbers();
        var heater = new WaterHeater();
        // Air, water and capacity figures are fixed here; only the geometry, rows, circuits and
        // connection size come from the arguments. The int casts truncate, so a finned height of
        // 600.7 becomes 600 while the fin pitch keeps its fraction.
        heater.SetInputData(new InputData(new AirParameters(80, 0), new AirParameters(), new WaterParameters(70), new WaterParameters()),
            new UsageDataWater(3000, 70, rowsNumber: (int)w[3], circuitsNumber: (int)w[4]),
            new WaterCoilDimensions(GeometryType.G1, w[2], (int)w[0], (int)w[1], connectionSize: w[5]));
        string nomenclature = "";
        double price = 0, productionTime = 0;
        heater.ExtPriceCalculation(ref nomenclature, ref price, ref productionTime);
        Console.WriteLine($"nomenclature={nomenclature}; price={price}; productionTime={productionTime}");
        break;
    case "CondenserPrice":
        // inlet and outlet header outside diameters, mm, of a rated 600 x 1000 mm, 4-row, 10-circuit R410A condenser
        double[] sizes = numbers();
        var condenser = new Condenser();
        condenser.SetInputData(new InputData(new AirParameters(80, 5), new AirParameters(), null, null),
            new UsageDataFreon(3000, 0, 45, 70, 3, 0, RefrigerantType.R410A, hydraulicPressureDrop: 30, airOutTemp: 30, rowsNumber: 4, circuitsNumber: 10,
                _circuitsPerSteps: new[] { 10, 0, 0, 0, 0, 0 }),
            new FreonCoilDimensions(GeometryType.G1, 600, 1000, finPitch: 2.5, inletHeaderSize: new[] { 2, 0, 0, 0, 0, 0 }, outletHeaderSize: new[] { 1, 0, 0, 0, 0, 0 }));
        // CalculateFixed runs before the price call, and its ErrorInfo and FreonResults give the
        // rated line printed first.
        condenser.CalculateFixed();
        string condenserName = "";
        double condenserPrice = 0, condenserTime = 0;
        // The two argument sizes go into slot zero of six-slot arrays, the same layout as the
        // header sizes given to the dimensions.
        condenser.ExtPriceCalculationCond(new[] { sizes[0], 0, 0, 0, 0, 0 }, new[] { sizes[1], 0, 0, 0, 0, 0 }, ref condenserName, ref condenserPrice, ref condenserTime);
        Console.WriteLine($"rated: {condenser.ErrorInfo.ErrorCode}; {condenser.FreonResults.CoilNomenclature}; {condenser.FreonResults.CalculatedPrice}");
        Console.WriteLine($"nomenclature={condenserName}; price={condenserPrice}; productionTime={condenserTime}");
        break;
    case "DorlaniaPPULCHX":
        double[] n = numbers();
        // The first three numbers stay doubles and the last three are truncated to int.
        var lchx = new DorlaniaPPULCHX(n[0], n[1], n[2], (int)n[3], (int)n[4], (int)n[5]);
        Console.WriteLine($"PPUCode={lchx.PPUCode}; Kvs={lchx.Kvs}; Authority={lchx.Authority}; FinalValvePD={lchx.FinalValvePD}; " +
            $"SecCircuitPD={lchx.SecCircuitPD}; SafetyOnPressure={lchx.SafetyOnPressure}; PumpCodeName={lchx.PumpCodeName}; PumpDN={lchx.PumpDN}; " +
            $"ValveDN={lchx.ValveDN}; PrimeCost={lchx.PrimeCost}; ErrorCode={lchx.ErrorCode}; ErrorMessage={lchx.ErrorMessage}");
        break;
    default:
        Console.Error.WriteLine("unknown job " + args[0]);
        return 1;
}
// Every known job ends with exit code 0; a missing or unknown job name gives 1.
return 0;

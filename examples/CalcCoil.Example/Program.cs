// The host's part and no more: takes a job's name and its input string(s), calls the library, prints what comes back.
using System;
using System.Globalization;
using System.Linq;
using CalcCoil;

CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
if (args.Length == 0)
{
    Console.Error.WriteLine("usage: <job> <input...>");
    return 1;
}
string a = args.Length > 1 ? args[1] : "", b = args.Length > 2 ? args[2] : "";
double[] n = args.Skip(1).Select(x => double.Parse(x, CultureInfo.InvariantCulture)).ToArray();
switch (args[0])
{
    case "DorlaniaPPULCHX":
        var lchx = new DorlaniaPPULCHX(n[0], n[1], n[2], (int)n[3], (int)n[4], (int)n[5]);
        Console.WriteLine($"PPUCode={lchx.PPUCode}; Kvs={lchx.Kvs}; Authority={lchx.Authority}; FinalValvePD={lchx.FinalValvePD}; " +
            $"SecCircuitPD={lchx.SecCircuitPD}; SafetyOnPressure={lchx.SafetyOnPressure}; PumpCodeName={lchx.PumpCodeName}; PumpDN={lchx.PumpDN}; " +
            $"ValveDN={lchx.ValveDN}; PrimeCost={lchx.PrimeCost}; ErrorCode={lchx.ErrorCode}; ErrorMessage={lchx.ErrorMessage}");
        break;
    default:
        Console.Error.WriteLine("unknown job " + args[0]);
        return 1;
}
return 0;

// Stand-in for the CoolProp thermophysical property library, which is not served to this project.
// Only the calls CalcCoil makes are here, computed from textbook relations (not CoolProp's code):
// - humid air: ideal-gas mixture, ASHRAE (Hyland-Wexler) saturation pressure over water and ice;
// - water and the glycol/Hycool secondary fluids: correlations fitted to handbook values;
// - refrigerants: Peng-Robinson equation of state with a volume shift set by the liquid density at 25 °C, corresponding-states
//   correlations for transport properties (Letsou-Stiel, Chung, Latini, Eucken, Brock-Bird).
using System;
using System.Collections.Generic;
using System.Globalization;

public static class CoolProp
{
    const double Rda = 287.042, Eps = 0.621945, Ru = 8.314462618;

    #region Humid air
    /// <summary>Humid air property from three inputs in any order (SI units, per kg of dry air)</summary>
    public static double HAPropsSI(string output, string name1, double value1, string name2, double value2, string name3, double value3)
    {
        var inp = new Dictionary<string, double>();
        foreach (var (n, v) in new[] { (name1, value1), (name2, value2), (name3, value3) })
            inp[HaName(n)] = v;
        double p = inp["P"], t, w;
        if (inp.TryGetValue("T", out t))
        {
            if (inp.ContainsKey("W")) w = inp["W"];
            else if (inp.ContainsKey("R")) w = HumRatio(PwsAir(t) * inp["R"], p);
            else if (inp.ContainsKey("Tdp")) w = HumRatio(PwsAir(inp["Tdp"]), p);
            else w = (inp["H"] - 1006 * (t - 273.15)) / (2501000 + 1860 * (t - 273.15));
        }
        else if (inp.ContainsKey("H") && inp.ContainsKey("W"))
        {
            w = inp["W"];
            t = 273.15 + (inp["H"] - 2501000 * w) / (1006 + 1860 * w);
        }
        else if (inp.ContainsKey("H"))
        {
            double h = inp["H"], r = inp["R"];
            t = Bisect(x => Enthalpy(x, HumRatio(PwsAir(x) * r, p)) - h, 150, 500);
            w = HumRatio(PwsAir(t) * r, p);
        }
        else
        {
            w = inp["W"];
            double pw = VapourPressure(w, p), r = inp["R"];
            t = Bisect(x => PwsAir(x) * r - pw, 150, 500);
        }

        // Only these outputs exist here; others that CoolProp offers, such as wet-bulb temperature
        // or entropy, throw ArgumentException.
        switch (HaName(output))
        {
            case "T": return t;
            case "W": return w;
            case "R": return VapourPressure(w, p) / PwsAir(t);
            case "H": return Enthalpy(t, w);
            case "cp": return 1006 + 1860 * w;
            case "Vha": return Rda * t * (1 + w / Eps) / p / (1 + w);
            case "Tdp":
                double pwv = VapourPressure(w, p);
                return Bisect(x => PwsAir(x) - pwv, 150, 500);
            case "M": return 1.458e-6 * Math.Pow(t, 1.5) / (t + 110.4);
            case "K": return 2.64638e-3 * Math.Pow(t, 1.5) / (t + 245.4 * Math.Pow(10, -12 / t));
        }
        throw new ArgumentException("HAPropsSI: unsupported output " + output);
    }

    static string HaName(string n)
    {
        switch (n)
        {
            case "Hda": case "H": return "H";
            case "D": case "Tdp": return "Tdp";
            default: return n;
        }
    }

    /// <summary>
    /// Enthalpy per kg of dry air uses constant ideal-gas heat capacities. CoolProp's humid-air
    /// model is a real-gas one with an enhancement factor and virial terms, so its values differ.
    /// </summary>
    static double Enthalpy(double tk, double w)
    {
        double t = tk - 273.15;
        return 1006 * t + w * (2501000 + 1860 * t);
    }

    static double VapourPressure(double w, double p)
    {
        return p * w / (Eps + w);
    }

    static double HumRatio(double pw, double p)
    {
        pw = Math.Min(pw, 0.99 * p);
        return Eps * pw / (p - pw);
    }

    /// <summary>Saturation pressure of water vapour, Pa, over ice below 0 °C (ASHRAE, Hyland-Wexler)</summary>
    static double PwsAir(double t)
    {
        t = Math.Max(Math.Min(t, 473.15), 150);
        if (t < 273.15)
            return Math.Exp(-5.6745359e3 / t + 6.3925247 - 9.677843e-3 * t + 6.2215701e-7 * t * t + 2.0747825e-9 * t * t * t
                - 9.484024e-13 * t * t * t * t + 4.1635019 * Math.Log(t));
        return Math.Exp(-5.8002206e3 / t + 1.3914993 - 4.8640239e-2 * t + 4.1764768e-5 * t * t - 1.4452093e-8 * t * t * t
            + 6.5459673 * Math.Log(t));
    }

    /// <summary>Root of an increasing or decreasing f on [a, b]; the nearer end when there is none</summary>
    static double Bisect(Func<double, double> f, double a, double b)
    {
        double fa = f(a);
        if (fa * f(b) > 0) return Math.Abs(fa) < Math.Abs(f(b)) ? a : b;
        for (int i = 0; i < 80 && b - a > 1e-9; i++)
        {
            double m = 0.5 * (a + b), fm = f(m);
            if (fa * fm <= 0) b = m;
            else { a = m; fa = fm; }
        }
        return 0.5 * (a + b);
    }
    #endregion

    #region Liquids and refrigerants
    /// <summary>Property of a fluid: liquids from (T, P); refrigerants from (T, Q), (P, Q) or (P, T)</summary>
    public static double PropsSI(string output, string name1, double value1, string name2, double value2, string fluid)
    {
        var inp = new Dictionary<string, double> { [name1] = value1, [name2] = value2 };
        Refrigerant r;
        if (Refrigerants.TryGetValue(fluid, out r))
            return r.Props(output, inp);
        // Every fluid missing from the refrigerant table goes to the liquid correlations with the
        // pressure dropped. Water therefore comes out the same at any pressure, unlike CoolProp's
        // pressure-dependent water.
        return Liquid(output, inp["T"], fluid);
    }

    /// <summary>Constant of a fluid: T_FREEZE (K) of glycol solutions, pcrit (Pa) and molemass (kg/mol) of refrigerants</summary>
    public static double Props1SI(string fluid, string output)
    {
        Refrigerant r;
        if (Refrigerants.TryGetValue(fluid, out r))
        {
            if (output == "pcrit") return r.Pc;
            if (output == "molemass") return r.M;
        }
        else if (output == "T_FREEZE")
        {
            double x = GlycolMass(fluid, out bool ethylene);
            return 273.15 - (ethylene ? x * (28.56 + x * (33.73 + x * 88.11)) : x * (33.90 + x * (-29.60 + x * 191.74)));
        }
        // Other constants that CoolProp gives, such as Tcrit of a refrigerant, throw here.
        throw new ArgumentException("Props1SI: unsupported " + fluid + " " + output);
    }

    static double GlycolMass(string fluid, out bool ethylene)
    {
        ethylene = fluid.Contains("MEG");
        int i = fluid.IndexOf('-') + 1;
        return 0.01 * double.Parse(fluid.Substring(i, fluid.IndexOf('%') - i), CultureInfo.InvariantCulture);
    }

    static double Liquid(string output, double tk, string fluid)
    {
        double t = tk - 273.15;
        double rhoW = 1000 * (1 - (t + 288.9414) / (508929.2 * (t + 68.12963)) * (t - 3.9863) * (t - 3.9863));
        double cpW = 4219.83 + t * (-3.25984 + t * (9.77923e-2 + t * (-1.40943e-3 + t * (1.05616e-5 - t * 3.02885e-8))));
        double muW = 1e-3 * Math.Exp(-3.7188 + 578.919 / (tk - 137.546));
        double kW = -0.5752 + 6.397e-3 * tk - 8.151e-6 * tk * tk;
        if (fluid == "Water")
            return Pick(output, rhoW, cpW, muW, kW);
        if (fluid == "INCOMP::HY30")
            return Pick(output, 1200 - 0.45 * (t - 20), 2980 + 2 * t, 2.2 * muW, 0.53 + 0.0012 * (t - 20));
        double x = GlycolMass(fluid, out bool ethylene);
        if (ethylene)
            return Pick(output, rhoW + x * (133 - 0.2 * (t - 20)), cpW * (1 - x) + x * (2400 + 5 * t),
                muW * Math.Exp(x * (2.92 + 0.45 * x) * (1 + 0.005 * (20 - t))), kW * (1 - 0.72 * x));
        return Pick(output, rhoW + x * (100 - 40 * x - 0.5 * (t - 20)), cpW * (1 - x) + x * (3000 + 5 * t),
            muW * Math.Exp(x * (3.54 + 0.4 * x) * (1 + 0.0085 * (20 - t))), kW * (1 - x * (1.05 - 0.5 * x)));
    }

    static double Pick(string output, double d, double c, double v, double l)
    {
        // Liquids give only D, C, V and L; enthalpy and other outputs that CoolProp returns for
        // them throw here.
        switch (output)
        {
            case "D": return d;
            case "C": return c;
            case "V": return v;
            case "L": return l;
        }
        throw new ArgumentException("PropsSI: unsupported output " + output);
    }

    static readonly Dictionary<string, Refrigerant> Refrigerants = new Dictionary<string, Refrigerant>
    {
        // Tc K, Pc Pa, acentric factor, molar mass kg/mol, ideal-gas cp J/(mol K) = c0 + c1 T, critical volume m3/mol,
        // normal boiling point K, saturated liquid density at 25 °C kg/m3 (sets the volume shift)
        ["R410A"] = new Refrigerant(344.49, 4.9012e6, 0.296, 0.072585, 20.0, 0.130, 1.581e-4, 221.7, 1062),
        ["R407C"] = new Refrigerant(359.345, 4.6317e6, 0.363, 0.086204, 22.0, 0.158, 1.901e-4, 229.5, 1134),
        ["R134a"] = new Refrigerant(374.21, 4.0593e6, 0.3268, 0.10203, 23.0, 0.213, 1.993e-4, 247.08, 1206.7),
        ["R32"] = new Refrigerant(351.255, 5.782e6, 0.2769, 0.052024, 17.0, 0.086, 1.227e-4, 221.5, 961),
    };

    class Refrigerant
    {
        public readonly double Tc, Pc, M;
        readonly double omega, c0, c1, vc, tb, a, b, kappa, shift, hOffset;
        static readonly double Sq2 = Math.Sqrt(2);

        public Refrigerant(double tc, double pc, double omega, double m, double c0, double c1, double vc, double tb, double rho25)
        {
            Tc = tc; Pc = pc; M = m; this.omega = omega; this.c0 = c0; this.c1 = c1; this.vc = vc; this.tb = tb;
            a = 0.45724 * Ru * Ru * tc * tc / pc;
            b = 0.07780 * Ru * tc / pc;
            kappa = 0.37464 + 1.54226 * omega - 0.26992 * omega * omega;
            shift = Z(298.15, Psat(298.15), true) * Ru * 298.15 / Psat(298.15) - m / rho25;
            // IIR reference: saturated liquid at 0 °C has 200 kJ/kg
            hOffset = 200000 - Enthalpy(273.15, Psat(273.15), true);
        }

        public double Props(string output, Dictionary<string, double> inp)
        {
            double t, p;
            bool liquid;
            if (inp.TryGetValue("Q", out double q))
            {
                // Any quality below 0.5 gives saturated liquid and the rest gives saturated
                // vapour. CoolProp instead weights the two phases by quality for H, D and similar
                // outputs.
                liquid = q < 0.5;
                if (inp.TryGetValue("T", out t)) p = Psat(t);
                else { p = inp["P"]; t = Tsat(p); }
            }
            else
            {
                t = inp["T"]; p = inp["P"];
                liquid = t < Tsat(p);
            }
            switch (output)
            {
                case "T": return t;
                case "P": return p;
                case "H": return Enthalpy(t, p, liquid);
                case "D": return M / (Z(t, p, liquid) * Ru * t / p - shift);
                case "C": return Cp(t, p, liquid);
                case "V": return Viscosity(t, liquid);
                case "L": return Conductivity(t, liquid);
                case "I": return SurfaceTension(t);
            }
            throw new ArgumentException("PropsSI: unsupported output " + output);
        }

        double AlphaA(double t, out double dadt)
        {
            double s = 1 + kappa * (1 - Math.Sqrt(t / Tc));
            dadt = -a * kappa * s / Math.Sqrt(t * Tc);
            return a * s * s;
        }

        /// <summary>Compressibility factor: the smallest (liquid) or largest (vapour) root of the Peng-Robinson cubic</summary>
        double Z(double t, double p, bool liquid)
        {
            double A = AlphaA(t, out _) * p / (Ru * Ru * t * t), B = b * p / (Ru * t);
            double c2 = -(1 - B), c1 = A - 3 * B * B - 2 * B, c0 = -(A * B - B * B - B * B * B);
            double qq = (3 * c1 - c2 * c2) / 9, r = (9 * c2 * c1 - 27 * c0 - 2 * c2 * c2 * c2) / 54, disc = qq * qq * qq + r * r;
            if (disc > 0)
            {
                double sd = Math.Sqrt(disc);
                return Math.Max(Cbrt(r + sd) + Cbrt(r - sd) - c2 / 3, B * 1.000001);
            }
            double th = Math.Acos(r / Math.Sqrt(-qq * qq * qq)), m = 2 * Math.Sqrt(-qq);
            double z1 = m * Math.Cos(th / 3) - c2 / 3, z2 = m * Math.Cos((th + 2 * Math.PI) / 3) - c2 / 3, z3 = m * Math.Cos((th + 4 * Math.PI) / 3) - c2 / 3;
            double zmin = Math.Min(z1, Math.Min(z2, z3)), zmax = Math.Max(z1, Math.Max(z2, z3));
            return liquid ? Math.Max(zmin, B * 1.000001) : zmax;
        }

        static double Cbrt(double x)
        {
            return Math.Sign(x) * Math.Pow(Math.Abs(x), 1.0 / 3);
        }

        double LogTerm(double z, double B)
        {
            return Math.Log((z + (1 + Sq2) * B) / (z + (1 - Sq2) * B));
        }

        double LnPhi(double t, double p, bool liquid)
        {
            double z = Z(t, p, liquid), A = AlphaA(t, out _) * p / (Ru * Ru * t * t), B = b * p / (Ru * t);
            return z - 1 - Math.Log(z - B) - A / (2 * Sq2 * B) * LogTerm(z, B);
        }

        public double Psat(double t)
        {
            // At or above the critical temperature this returns Pc, where CoolProp rejects a
            // saturation state.
            if (t >= Tc) return Pc;
            double p = Pc * Math.Exp(5.373 * (1 + omega) * (1 - Tc / t));
            for (int i = 0; i < 200; i++)
            {
                double d = LnPhi(t, p, true) - LnPhi(t, p, false);
                p *= Math.Exp(d);
                if (Math.Abs(d) < 1e-10) break;
            }
            return p;
        }

        double Tsat(double p)
        {
            if (p >= Pc) return Tc;
            double x0 = (1 - Math.Log(p / Pc) / (5.373 * (1 + omega))) / Tc, x1 = x0 * 1.01;
            double f0 = Math.Log(Psat(1 / x0) / p), f1 = Math.Log(Psat(1 / x1) / p);
            for (int i = 0; i < 50 && Math.Abs(f1) > 1e-11 && f1 != f0; i++)
            {
                double x2 = x1 - f1 * (x1 - x0) / (f1 - f0);
                x0 = x1; f0 = f1; x1 = x2;
                f1 = Math.Log(Psat(1 / x1) / p);
            }
            return 1 / x1;
        }

        double Enthalpy(double t, double p, bool liquid)
        {
            double aa = AlphaA(t, out double dadt), z = Z(t, p, liquid), B = b * p / (Ru * t);
            double hig = c0 * (t - 273.15) + 0.5 * c1 * (t * t - 273.15 * 273.15);
            double hdep = Ru * t * (z - 1) + (t * dadt - aa) / (2 * Sq2 * b) * LogTerm(z, B);
            return (hig + hdep) / M + hOffset;
        }

        double Cp(double t, double p, bool liquid)
        {
            return (Enthalpy(t + 0.01, p, liquid) - Enthalpy(t - 0.01, p, liquid)) / 0.02;
        }

        /// <summary>Liquid: Letsou-Stiel; vapour: Chung (low pressure, non-polar); Pa s</summary>
        double Viscosity(double t, bool liquid)
        {
            double tr = t / Tc;
            if (liquid)
            {
                double xi = Math.Pow(Tc, 1.0 / 6) / (Math.Sqrt(1000 * M) * Math.Pow(Pc / 101325, 2.0 / 3));
                double e = 0.015174 - 0.02135 * tr + 0.0075 * tr * tr + omega * (0.042552 - 0.07674 * tr + 0.0340 * tr * tr);
                return 1e-3 * e / xi;
            }
            double ts = 1.2593 * tr;
            double om = 1.16145 * Math.Pow(ts, -0.14874) + 0.52487 * Math.Exp(-0.77320 * ts) + 2.16178 * Math.Exp(-2.43787 * ts);
            return 1e-7 * 40.785 * (1 - 0.2756 * omega) * Math.Sqrt(1000 * M * t) / (Math.Pow(vc * 1e6, 2.0 / 3) * om);
        }

        /// <summary>Liquid: Latini (refrigerants); vapour: modified Eucken; W/(m K)</summary>
        double Conductivity(double t, bool liquid)
        {
            double tr = t / Tc;
            if (liquid)
                return 0.494 * Math.Pow(Tc, 1.0 / 6) / Math.Sqrt(1000 * M) * Math.Pow(1 - Math.Min(tr, 0.999), 0.38) / Math.Pow(tr, 1.0 / 6);
            double cv = c0 + c1 * t - Ru;
            return Viscosity(t, false) * cv / M * (1.32 + 1.77 * Ru / cv);
        }

        /// <summary>Brock-Bird corresponding states, N/m</summary>
        double SurfaceTension(double t)
        {
            double pcBar = Pc / 1e5, tbr = tb / Tc;
            double qf = 0.1196 * (1 + tbr * Math.Log(pcBar / 1.01325) / (1 - tbr)) - 0.279;
            return 1e-3 * Math.Pow(pcBar, 2.0 / 3) * Math.Pow(Tc, 1.0 / 3) * qf * Math.Pow(Math.Max(1 - t / Tc, 0), 11.0 / 9);
        }
    }
    #endregion
}

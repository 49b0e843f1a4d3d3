/*
 * Provides Brent root finding, adaptive Simpson integration and a five-point central derivative,
 * each taking the function as a delegate. The root finder first makes sure the interval brackets a
 * sign change, in a way set by fixedInterval, and then runs Brent's iteration. Integrate makes one
 * Simpson estimate and hands it to a recursive helper that reuses already computed function
 * values. The methods share no state and can be called in any order.
 */
using System;

namespace CalcCoil
{
    /// <summary>
    /// Skaitiniai metodai: šaknies paieška, integravimas ir išvestinė
    /// </summary>
    public static class NumMethods
    {
        /// <summary>
        /// Brent'o metodu randa f(x) = 0 intervale [a, b] (x tikslumu tol).
        /// fixedInterval = true: intervalas yra pirmas spėjimas; jei ženklas nesikeičia, ieškoma už galo su mažesniu |f| keliais plečiančiais žingsniais, o neradus grąžinamas tas galas.
        /// fixedInterval = false: intervalas yra siauras spėjimas; jis plečiamas, kol ženklas pasikeičia, o jei taip ir neranda - grąžina -100.
        /// </summary>
        public static double RootFinding(Func<double, double> f, double a, double b, double tol = 0.001, bool fixedInterval = true)
        {
            double fa = f(a), fb = f(b);
            if (!fixedInterval)
            {
                double center = 0.5 * (a + b), half = 0.5 * Math.Abs(b - a);
                // The midpoint stays fixed while the half-width doubles, up to 12 times. For
                // example [9, 11] grows to [8, 12], then [6, 14], and so on. A NaN product also
                // counts as no sign change, so expansion continues.
                for (int i = 0; i < 12 && !(fa * fb <= 0); i++)
                {
                    half *= 2;
                    a = center - half;
                    b = center + half;
                    fa = f(a);
                    fb = f(b);
                }
                // -100 is the failure value, so a caller cannot tell it from a true root at -100.
                if (!(fa * fb <= 0)) return -100;
            }
            else if (!(fa * fb <= 0))
            {
                // The end with smaller |f|, or the non-NaN end, becomes b so the search walks
                // outward past it.
                if (double.IsNaN(fb) || Math.Abs(fa) < Math.Abs(fb))
                    (a, fa, b, fb) = (b, fb, a, fa);
                double near = b, step = b - a;
                // Each step doubles. From a = 0, b = 1 with step 1, b visits 2, 4, 8, 16, 32 and
                // 64, and the walk stops early if f turns NaN.
                for (int i = 0; i < 6 && !(fa * fb <= 0) && !double.IsNaN(fb); i++, step *= 2)
                {
                    a = b; fa = fb;
                    b += step; fb = f(b);
                }
                // With no sign change found, the better original end is returned rather than a
                // failure value.
                if (!(fa * fb <= 0)) return near;
            }
            if (fa == 0) return a;
            if (fb == 0) return b;

            // c is the contrapoint, whose f has the opposite sign to f(b); d is the last step and
            // e the step before it.
            double c = a, fc = fa, d = b - a, e = d;
            for (int i = 0; i < 200; i++)
            {
                // When b and c share a sign, the previous point a becomes the contrapoint again
                // and the step history resets to the full bracket.
                if (fb * fc > 0)
                {
                    c = a; fc = fa; d = b - a; e = d;
                }
                // b is kept as the end with the smaller |f|, so it is always the returned
                // estimate.
                if (Math.Abs(fc) < Math.Abs(fb))
                {
                    a = b; b = c; c = a;
                    fa = fb; fb = fc; fc = fa;
                }
                double tol1 = 0.5 * tol, m = 0.5 * (c - b);
                // With tol 0.001, tol1 is 0.0005, so the search stops once |c − b| ≤ 0.001.
                if (Math.Abs(m) <= tol1 || fb == 0) return b;
                if (Math.Abs(e) >= tol1 && Math.Abs(fa) > Math.Abs(fb))
                {
                    double s = fb / fa, p, q;
                    // With only two distinct points the step is a secant; with three it uses
                    // inverse quadratic interpolation.
                    if (a == c)
                    {
                        p = 2 * m * s;
                        q = 1 - s;
                    }
                    else
                    {
                        double r = fb / fc;
                        q = fa / fc;
                        p = s * (2 * m * q * (q - r) - (b - a) * (r - 1));
                        q = (q - 1) * (r - 1) * (s - 1);
                    }
                    if (p > 0) q = -q; else p = -p;
                    // The interpolated step is kept only if it stays inside three quarters of the
                    // bracket and is smaller than half the step before last; otherwise the method
                    // bisects.
                    if (2 * p < Math.Min(3 * m * q - Math.Abs(tol1 * q), Math.Abs(e * q)))
                    {
                        e = d;
                        d = p / q;
                    }
                    else
                    {
                        d = m; e = m;
                    }
                }
                else
                {
                    d = m; e = m;
                }
                a = b; fa = fb;
                // A step is never shorter than tol/2, so progress cannot stall on tiny
                // interpolated steps.
                b += Math.Abs(d) > tol1 ? d : (m > 0 ? tol1 : -tol1);
                fb = f(b);
            }
            // After 200 iterations the latest estimate is returned without any non-convergence
            // signal.
            return b;
        }

        /// <summary>
        /// Integralas nuo a iki b (ženklas pagal kryptį), adaptyviu Simpsono metodu, santykiniu tikslumu tol
        /// </summary>
        public static double Integrate(Func<double, double> f, double a, double b, double tol)
        {
            if (a == b) return 0;
            double fa = f(a), fm = f(0.5 * (a + b)), fb = f(b);
            double whole = (b - a) / 6 * (fa + 4 * fm + fb);
            // The absolute target is tol times the first estimate, floored at 1e-12 so that a
            // zero-valued integral still gets a finite target. Recursion is capped at 16 halvings.
            // For a > b the width is negative, which gives the sign.
            return Simpson(f, a, b, fa, fm, fb, whole, tol * Math.Max(Math.Abs(whole), 1e-12), 16);
        }

        /// <summary>
        /// Each call evaluates f only at its two quarter points and receives its endpoint and
        /// midpoint values from the caller.
        /// </summary>
        private static double Simpson(Func<double, double> f, double a, double b, double fa, double fm, double fb, double whole, double eps, int depth)
        {
            double m = 0.5 * (a + b), lm = 0.5 * (a + m), rm = 0.5 * (m + b);
            double flm = f(lm), frm = f(rm);
            double left = (m - a) / 6 * (fa + 4 * flm + fm), right = (b - m) / 6 * (fm + 4 * frm + fb);
            double delta = left + right - whole;
            if (depth <= 0 || Math.Abs(delta) <= 15 * eps)
                return left + right + delta / 15;
            // Each half gets half the tolerance, so the two halves' targets sum to the parent's.
            return Simpson(f, a, m, fa, flm, fm, left, 0.5 * eps, depth - 1) + Simpson(f, m, b, fm, frm, fb, right, 0.5 * eps, depth - 1);
        }

        /// <summary>
        /// Pirmoji išvestinė, centrinė 5 taškų formulė, paklaida O(h^4)
        /// </summary>
        public static double DerivativeOh4Central1(Func<double, double> f, double x, double h = 0.01)
        {
            // f(x) itself is not used. For f = x² at x = 1 with h = 0.01, the bracket gives 0.9604
            // − 7.8408 + 8.1608 − 1.0404 = 0.24, and 0.24 / 0.12 gives 2.
            return (f(x - 2 * h) - 8 * f(x - h) + 8 * f(x + h) - f(x + 2 * h)) / (12 * h);
        }
    }
}

/*
 * Sizes and prices a refrigerant coil used either as an evaporator (boiling) or as a condenser
 * (condensing). It splits the refrigerant flow into steps, computes per-step refrigerant, header
 * and air-side pressure drops and inside heat-transfer coefficients, and builds a product code, a
 * distributor designation, a price, a mass, a production time and a refrigerant charge.
 * SetInputData must run first, because every later method reads the usage data and dimensions it
 * stores. Step data lives in six-slot arrays on UsageDataFreon and FreonCoilDimensions: flow
 * split, circuits per step, and header and feeder sizes. The circuit-splitting methods rewrite
 * these arrays before the pressure-drop and costing loops read them, and the header methods leave
 * _headerLength for the price methods. Errors set ErrorInfo.ErrorCode and return early.
 */
using System;
using System.Linq;
using System.Text;
using CalcCoil.Dimensions;
using CalcCoil.States;

namespace CalcCoil.Coils.Freon
{
	/// <summary>
	/// Base for both coil kinds. SetInputData builds its state, and the step, header and dimension
	/// methods then change that state in place, so the order of calls on one instance matters.
	/// </summary>
	public abstract class FreonCoil : GenericCoil
	{
		/// <summary>
		/// The mean of the two saturation pressures divided by the refrigerant's critical pressure.
		/// It is written by HiSkaiciavimasEvap or HiSkaiciavimasCond, and twoPhaseHiCond reads it
		/// for every quality sample, so the matching Hi method must run before that integrand.
		/// </summary>
		private double _reducedPressure;
		/// <summary>
		/// Exponent of the viscosity-ratio term in twoPhaseHiCond, equal to 0.0058 + 0.557 ×
		/// reduced pressure. A reduced pressure of 0.2 gives 0.1172.
		/// </summary>
		private double _nCoefficient;
		/// <summary>
		/// The molar mass from CoolProp times 1000. Only the evaporator pool-boiling coefficient
		/// uses it, raised to the power −0.5.
		/// </summary>
		private double _refrMoleMass;
		/// <summary>
		/// The enthalpy difference between Point6ss and Point5, times 1000. It is the divisor in
		/// the boiling number.
		/// </summary>
		private double _phaseChangeEnthalpy;
		/// <summary>
		/// The header friction drop summed over all steps. headerEvapPD or headerCondPD rebuilds it
		/// from zero, and the full sum is then added to every step's total rather than being split
		/// per step.
		/// </summary>
		private double _headerFrictionalPD;
		/// <summary>
		/// Shared by the header pressure-drop methods and the price methods, which multiply it by
		/// collector mass per metre. Its value is whatever headerEvapPD, headerCondPD or
		/// ExtPriceCalculationCond wrote last.
		/// </summary>
		private double _headerLength;

		/// <summary>
		/// Assigned from the dimensions passed to SetInputData only when both input checks pass.
		/// </summary>
		public FreonCoilDimensions FreonCoilDimensions { get; private set; }

		/// <summary>
		/// Replaced by a fresh result object on every SetInputData call, before the checks run.
		/// </summary>
		public FreonCoilResults FreonResults { get; private set; }

		/// <summary>
		/// The usage object passed to SetInputData, cast to this type. Its step arrays are later
		/// rewritten by the circuit and flow-split methods.
		/// </summary>
		public UsageDataFreon UsageDataFreon { get; private set; }

		/// <summary>
		/// Stores the inputs and validates the step split and hot gas temperature. usageData must
		/// be a UsageDataFreon, or the explicit cast throws InvalidCastException. Both checks
		/// return early, so when an error code is set FreonCoilDimensions keeps its earlier value,
		/// which is null on a first call.
		/// </summary>
		public override void SetInputData(InputData inputData, UsageData usageData, CoilDimensions coilDimensions)
		{
			base.SetInputData(inputData, usageData, coilDimensions);
			UsageDataFreon = (UsageDataFreon) usageData;
			FreonResults = new FreonCoilResults();
			// If the step capacities sum to zero or less, this check is skipped. Otherwise they
			// must match CoilCapacity within 0.0001. For example, steps of 10 and 15 against a
			// capacity of 25.0002 differ by 0.0002 and set code 237.
			if ((UsageDataFreon.StepsCapacities.Sum() > 0) && ((Math.Abs(UsageDataFreon.StepsCapacities.Sum() - UsageDataFreon.CoilCapacity)) > 0.0001))
			{
				ErrorInfo.ErrorCode = 237;
				return;
			}
			// A hot gas temperature of exactly zero turns this check off. Otherwise it must be at
			// least 3 above the condensation temperature: 43 against 40 passes, while 42.5 against
			// 40 sets code 248.
			if ((UsageDataFreon.HotGasTemperature != 0) && ((UsageDataFreon.HotGasTemperature - UsageDataFreon.CondensationTemperature) < 3))
			{
				ErrorInfo.ErrorCode = 248;
				return;
			}
			FreonCoilDimensions = (FreonCoilDimensions) coilDimensions;
		}

		/// <summary>
		/// Returns the largest total refrigerant pressure drop among the steps. It first rebalances
		/// steps and circuits, which can overwrite the step count, flow split and header sizes, and
		/// then rebuilds the header drop, so the loop reads the updated values. Error codes set
		/// during rebalancing do not stop the loop, so the caller must check ErrorInfo.ErrorCode
		/// itself.
		/// </summary>
		internal double calculateEvapDp()
		{
			// Six slots cover the largest step count. Slots past _stepsCount stay 0 and still take
			// part in the final Max.
			double[] evapDpTotal = new double[6];
			// Radius used for the bend losses in this method. twoPhaseBendsPdEvap uses its own
			// fixed 0.015 in its diameter ratio instead of reading this variable.
			double bendRadius = 0.015;
			// A coefficient followed by four exponents for the two-phase bend correlation, read by
			// index in the bend integrand.
			double[] TP2convCorrelationConst = { 0.0065, 0.54, 0.21, 0.34, -0.67 };
			double[] evapFrictPdOutConn = new double[6];
			double[] evapFrictPdInConn = new double[6];
			double[] evapPdTPBends = new double[6];
			double[] evapPdDistribInlet = new double[6];
			double[] evapPdDistribOutlet = new double[6];
			double[] evapPdDist = new double[6];

			// The order matters: the circuit split must exist before headerEvapPD reads the header
			// arrays, and before the loop divides by circuitsPerSteps.
			circuitsStepsCalculation();
			headerEvapPD();

			for (int step = 0; step < UsageDataFreon._stepsCount; step++)
			{
				// Mass flow per circuit in this step. Because these are doubles, a step with zero
				// circuits yields infinity or NaN instead of throwing.
				double massFlow = UsageDataFreon.FreonoPaskirstymas[step]/UsageDataFreon.circuitsPerSteps[step];
				// Mass flux is the flow divided by the bore area πd²/4, written here as 4m/(πd²).
				var massFlux = (4*massFlow)/(Math.PI*CoilDimensions._tubesInnerDiameter*CoilDimensions._tubesInnerDiameter);
				// Reynolds number using the Point5s properties as if the whole flow were liquid.
				// Point6ss below gives the vapour-only counterpart at the same mass flux.
				var reynoldsNumber5s = massFlux*CoilDimensions._tubesInnerDiameter/UsageDataFreon.RefrCycle.Point5s.DynamicViscosity;
				double frictionFactor1;
				// Friction factor in three Reynolds ranges: 64/Re up to 2000, an explicit
				// turbulent fit from 3000, and a straight line in between that meets 64/Re at 2000
				// (0.032). For example, Re 1000 gives 0.064 and Re 2500 gives
				// (1.1525×2500+895)×1e-5 ≈ 0.0378.
				if (reynoldsNumber5s <= 2000) frictionFactor1 = 64/reynoldsNumber5s;
				else if (reynoldsNumber5s >= 3000) frictionFactor1 = 0.25*Math.Pow(Math.Log10(150.39/Math.Pow(reynoldsNumber5s, 0.98865) - 152.66/reynoldsNumber5s), -2);
				else frictionFactor1 = (1.1525*reynoldsNumber5s + 895)*0.00001;
				// Single-phase gradient G²f/(2dρ) with the liquid density.
				double dPdL1 = massFlux*massFlux/(2*CoilDimensions._tubesInnerDiameter*UsageDataFreon.RefrCycle.Point5s.Density)*frictionFactor1;

				var reynoldsNumber6ss = massFlux*CoilDimensions._tubesInnerDiameter/UsageDataFreon.RefrCycle.Point6ss.DynamicViscosity;
				double frictionFactor2;
				if (reynoldsNumber6ss <= 2000) frictionFactor2 = 64/reynoldsNumber6ss;
				else if (reynoldsNumber6ss >= 3000) frictionFactor2 = 0.25*Math.Pow(Math.Log10(150.39/Math.Pow(reynoldsNumber6ss, 0.98865) - 152.66/reynoldsNumber6ss), -2);
				else frictionFactor2 = (1.1525*reynoldsNumber6ss + 895)*0.00001;
				double dPdL2 = massFlux*massFlux/(2*CoilDimensions._tubesInnerDiameter*UsageDataFreon.RefrCycle.Point6ss.Density)*frictionFactor2;

				// Square root of the vapour-only gradient over the liquid-only gradient. At
				// quality 1 the two-phase multiplier reduces to Y², which turns the liquid
				// gradient into the vapour gradient.
				double Ycoeficcient = Math.Sqrt(dPdL2/dPdL1);

				// Averages the two-phase gradient over quality. It integrates from the actual
				// inlet quality to 0.999 in steps of 0.001 and then divides by the span, so an
				// inlet quality of 0.199 gives a span of 0.8.
				double dPdLTp = NumMethods.Integrate(x => twoPhaseFrictPdEvap(dPdL1, Ycoeficcient, x),
					UsageDataFreon.RefrCycle.xActualQuality, 0.999, 0.001);
				dPdLTp = dPdLTp/(0.999 - UsageDataFreon.RefrCycle.xActualQuality);

				// Every per-step term in this loop carries the same 0.001 scaling.
				evapFrictPdOutConn[step] = 0.001*dPdLTp;

				//Gazo dalies slegiamasis
				var reynoldsNumber61 = massFlux*CoilDimensions._tubesInnerDiameter/
				                       UsageDataFreon.RefrCycle.Point61.DynamicViscosity;
				double frictionFactor61;
				if (reynoldsNumber61 <= 2000) frictionFactor61 = 64/reynoldsNumber61;
				else if (reynoldsNumber61 >= 3000) frictionFactor61 = 0.25*Math.Pow(Math.Log10(150.39/Math.Pow(reynoldsNumber61, 0.98865) - 152.66/reynoldsNumber61), -2);
				else frictionFactor61 = (1.1525*reynoldsNumber61 + 895)*0.00001;

				// Vapour gradient at Point61. It is averaged with the Point6ss vapour gradient to
				// stand for the whole vapour section.
				var dPdL61 = massFlux*massFlux/(2*CoilDimensions._tubesInnerDiameter*UsageDataFreon.RefrCycle.Point61.Density)
					*frictionFactor61;
				var dPdL6ss = 0.5*(dPdL61 + dPdL2);

				evapFrictPdInConn[step] = 0.001*dPdL6ss;

				// Straight-tube friction: the vapour and two-phase gradients are weighted by the
				// capacity shares of Point6ss and Point5. The result is multiplied by rows × tubes
				// per height / circuits (the tubes per circuit) and by FinnedLength × 0.001.
				var evapFrictPdOneStep = (UsageDataFreon.RefrCycle.Point6ss.CapacityPart*evapFrictPdInConn[step] +
				                           UsageDataFreon.RefrCycle.Point5.CapacityPart*evapFrictPdOutConn[step])*
				                          UsageData.RowsNumber*CoilDimensions.FinnedLength*0.001*
				                          CoilDimensions.TubesNumberPerHeight/UsageData.CircuitsNumber;

				//2f sankirtos slegiamas
				double dpTot = NumMethods.Integrate(x => twoPhaseBendsPdEvap(dPdL1, dPdL2, TP2convCorrelationConst, massFlux, x),
					UsageDataFreon.RefrCycle.xActualQuality, 0.999, 0.001);
				// Divided by the span for the same reason as the friction average above, with the
				// same quality bounds.
				dpTot = dpTot/(0.999 - UsageDataFreon.RefrCycle.xActualQuality);

				// Each bend contributes 2 × bendRadius of the averaged gradient, so a radius of
				// 0.015 gives 0.03 × dpTot per bend. That value is multiplied by the bend count
				// from BendsNumber.
				double onePassPd = 2*bendRadius*dpTot;
				var passesNumber = CommonCoilCalculation.BendsNumber(CoilDimensions.TubesNumberPerHeight,
					UsageData.RowsNumber, UsageData.CircuitsNumber);
				double totalPass = onePassPd*passesNumber;
				evapPdTPBends[step] = 0.001*totalPass;

				// Vapour-only counterpart over the same number of bends, using the averaged vapour
				// gradient dPdL6ss.
				double onePassPdSuperHeatedVapor = 2*bendRadius*passesNumber*dPdL6ss;
				evapPdDistribInlet[step] = 0.001*onePassPdSuperHeatedVapor;

				// The bend losses are mixed by the same capacity shares as the straight-tube
				// friction.
				evapPdDistribOutlet[step] = UsageDataFreon.RefrCycle.Point6ss.CapacityPart*
				                             evapPdDistribInlet[step] +
				                             UsageDataFreon.RefrCycle.Point5.CapacityPart*
				                             evapPdTPBends[step];
				// Kept at zero, so the evaporator total contains no distributor term.
				evapPdDist[step] = 0;

				// The full header drop of all steps is added to every step's total.
				evapDpTotal[step] = evapFrictPdOneStep + evapPdDistribOutlet[step] + evapPdDist[step] +
				                     _headerFrictionalPD;
			}
			return evapDpTotal.Max();
		}

		/// <summary>
		/// Rebuilds _headerLength and _headerFrictionalPD from the per-step outlet header
		/// diameters, Reynolds numbers and velocities held in FreonCoilDimensions, using the
		/// Point61 density. Single-step and IL layouts count the header length twice. For example,
		/// a FinnedHeight of 1000 with a ConnectionLength of 100 gives 2.2, against 1.1 for the
		/// other layouts.
		/// </summary>
		private void headerEvapPD()
		{
			if (UsageDataFreon.StepsConfiguration == RefrigerantStepsConfiguration.OneStep ||
			    UsageDataFreon.StepsConfiguration == RefrigerantStepsConfiguration.TwoStepsIL ||
			    UsageDataFreon.StepsConfiguration == RefrigerantStepsConfiguration.ThreeStepsIL)
			{
				_headerLength = 0.002*(CoilDimensions.FinnedHeight + CoilDimensions.ConnectionLength);
			}
			else
			{
				_headerLength = 0.001*(CoilDimensions.FinnedHeight + CoilDimensions.ConnectionLength);
			}

			// Reset before summing; without this a second call would add onto the previous total.
			_headerFrictionalPD = 0;

			for (int step = 0; step < UsageDataFreon._stepsCount; step++)
			{
				// The header friction factor uses a fixed roughness of 0.0000025 with the header's
				// inner diameter.
				var frictionFactor =
					CommonCoilCalculation.FrictionFactor(FreonCoilDimensions.calculatedOutletHeaderInsdiameter[step],
						FreonCoilDimensions.outletHeaderReynoldsNumber[step], 0.0000025);
				// Length × friction factor / diameter is the loss coefficient that the head-loss
				// helper combines with the header velocity.
				var onePassFrictionalHeadLoss = CommonCoilCalculation.FrictionalHeadLoss(
					_headerLength*frictionFactor/FreonCoilDimensions.calculatedOutletHeaderInsdiameter[step],
					FreonCoilDimensions.actualOutletHeaderVelocity[step]);
				_headerFrictionalPD += CommonCoilCalculation.frictionalPressureDrop(UsageDataFreon.RefrCycle.Point61.Density,
					onePassFrictionalHeadLoss);
			}
		}

		/// <summary>
		/// Same layout rule as headerEvapPD. Here each step contributes both an inlet header drop
		/// using the Point23 density and an outlet header drop using the Point4 density.
		/// </summary>
		private void headerCondPD()
		{
			if (UsageDataFreon.StepsConfiguration == RefrigerantStepsConfiguration.OneStep ||
			    UsageDataFreon.StepsConfiguration == RefrigerantStepsConfiguration.TwoStepsIL ||
			    UsageDataFreon.StepsConfiguration == RefrigerantStepsConfiguration.ThreeStepsIL)
			{
				_headerLength = 0.002*(CoilDimensions.FinnedHeight + CoilDimensions.ConnectionLength);
			}
			else
			{
				_headerLength = 0.001*(CoilDimensions.FinnedHeight + CoilDimensions.ConnectionLength);
			}

			_headerFrictionalPD = 0;

			for (int i = 0; i < UsageDataFreon._stepsCount; i++)
			{
				//inlet
				var frictionFactor =
					CommonCoilCalculation.FrictionFactor(FreonCoilDimensions.calculatedInletHeaderInsdiameter[i],
						FreonCoilDimensions.inletHeaderReynoldsNumber[i], 0.0000025);
				var onePassFrictionalHeadLoss = CommonCoilCalculation.FrictionalHeadLoss(
					_headerLength*frictionFactor/FreonCoilDimensions.calculatedInletHeaderInsdiameter[i],
					FreonCoilDimensions.actualInletHeaderVelocity[i]);
				_headerFrictionalPD += CommonCoilCalculation.frictionalPressureDrop(UsageDataFreon.RefrCycle.Point23.Density,
					onePassFrictionalHeadLoss);

				//outlet
				frictionFactor =
					CommonCoilCalculation.FrictionFactor(FreonCoilDimensions.calculatedOutletHeaderInsdiameter[i],
						FreonCoilDimensions.outletHeaderReynoldsNumber[i], 0.0000025);
				onePassFrictionalHeadLoss = CommonCoilCalculation.FrictionalHeadLoss(
					_headerLength*frictionFactor/FreonCoilDimensions.calculatedOutletHeaderInsdiameter[i],
					FreonCoilDimensions.actualOutletHeaderVelocity[i]);
				_headerFrictionalPD += CommonCoilCalculation.frictionalPressureDrop(UsageDataFreon.RefrCycle.Point4.Density,
					onePassFrictionalHeadLoss);
			}
		}

		/// <summary>
		/// Integrand for the evaporator friction average: the liquid-only gradient times a
		/// two-phase multiplier at quality x. At x = 1 the first factor becomes Y² and the
		/// square-root term vanishes, so the result is the vapour gradient. At x = 0 it is the
		/// liquid gradient times 1 + 1.54 × surfTension^1.47.
		/// </summary>
		private double twoPhaseFrictPdEvap(double dPdLlo5s, double Ycoeficcient, double x)
		{
			// A dimensionless length: the square root of the quality-weighted harmonic mean of the
			// two surface tensions, divided by 9.80665 times the density difference, all over the
			// tube diameter.
			double surfTension = Math.Sqrt(
				1/((1 - x)/UsageDataFreon.RefrCycle.Point5s.SurfTension + x/UsageDataFreon.RefrCycle.Point6ss.SurfTension)
				/(9.80665*(UsageDataFreon.RefrCycle.Point5s.Density - UsageDataFreon.RefrCycle.Point6ss.Density)))/
							   CoilDimensions._tubesInnerDiameter;
			double twoPhaseFrictionConvCorrFactor = (Ycoeficcient*Ycoeficcient*
				                                         Math.Pow(x, 3) + Math.Pow(1 - x, 1.0/3)*(1 + 2*x*(Ycoeficcient*Ycoeficcient - 1)))
			                                        *(1 + 1.54*Math.Pow(1 - x, 0.5)*Math.Pow(surfTension, 1.47));
			return dPdLlo5s*twoPhaseFrictionConvCorrFactor;
		}

		/// <summary>
		/// Integrand for the evaporator bend loss. It is a product of the vapour Reynolds number,
		/// (1/x − 1), the liquid-to-vapour density ratio and 2d/0.015, each raised to an entry of
		/// TP2convCorrelationConst, times a blend of the single-phase gradients. x must be above 0
		/// because of 1/x, and at x = 1 the factor (1/x − 1)^0.21 is zero, so the loss vanishes
		/// there.
		/// </summary>
		private double twoPhaseBendsPdEvap(double dPdLlo5s, double dPdLgo6ss, double[] TP2convCorrelationConst,
			double massFlux, double x)
		{
			// This blend equals the liquid gradient at x = 0 and the vapour gradient at x = 1.
			var TP2Term4 = (dPdLlo5s + 2*x*(dPdLgo6ss - dPdLlo5s))*Math.Pow(1 - x, 1.0/3) + dPdLgo6ss*Math.Pow(x, 3);
			return TP2convCorrelationConst[0]*Math.Pow(
				massFlux*x*CoilDimensions._tubesInnerDiameter/UsageDataFreon.RefrCycle.Point6ss.DynamicViscosity,
				TP2convCorrelationConst[1])
				*Math.Pow(1/x - 1, TP2convCorrelationConst[2])*
				Math.Pow(UsageDataFreon.RefrCycle.Point5s.Density/UsageDataFreon.RefrCycle.Point6ss.Density,
					TP2convCorrelationConst[3])
				*Math.Pow(2*CoilDimensions._tubesInnerDiameter/0.015, TP2convCorrelationConst[4])*TP2Term4;
		}

		/// <summary>
		/// Chooses the step count from the circuit count: up to 32 circuits → 1 step, 33–64 → 2,
		/// 65–96 → 3, 97–128 → 4, 129–192 → 6. In automatic mode, a mismatch resets the count, the
		/// configuration and an equal flow split. In manual mode, a count below the band's value
		/// sets code 236 and returns. Counts above 192 change nothing here. Any step that ends up
		/// with more than 32 circuits also sets 236.
		/// </summary>
		internal void circuitsStepsCalculation()
		{
			// Set only when this method changed the step count; it triggers the header resizing
			// further down.
			bool stepsPrice = false;
			// With 32 circuits or fewer, a manual multi-step choice is left unchanged and raises
			// no error.
			if (UsageData.CircuitsNumber <= 32 && UsageDataFreon._stepsCount != 1)
			{
				if (!UsageDataFreon.manualRezimas)
				{
					UsageDataFreon._stepsCount = 1;
					UsageDataFreon.setStepsConfiguration(RefrigerantStepsConfiguration.OneStep);
					DidinamStepusFreonoPaskirstymas();
					stepsPrice = true;
				}
			}
			else if (UsageData.CircuitsNumber > 32 && UsageData.CircuitsNumber <= 64 && UsageDataFreon._stepsCount != 2)
			{
				// Manual mode with one step cannot take 33–64 circuits. More steps than the band's
				// value are accepted.
				if (UsageDataFreon.manualRezimas && UsageDataFreon._stepsCount == 1)
				{
					ErrorInfo.ErrorCode = 236;
					return;
				}
				if (!UsageDataFreon.manualRezimas)
				{
					UsageDataFreon._stepsCount = 2;
					UsageDataFreon.setStepsConfiguration(RefrigerantStepsConfiguration.TwoStepsIL);
					DidinamStepusFreonoPaskirstymas();
					stepsPrice = true;
				}
			}
			else if (UsageData.CircuitsNumber > 64 && UsageData.CircuitsNumber <= 96 && UsageDataFreon._stepsCount != 3)
			{
				if (UsageDataFreon.manualRezimas && UsageDataFreon._stepsCount < 3)
				{
					ErrorInfo.ErrorCode = 236;
					return;
				}
				if (!UsageDataFreon.manualRezimas)
				{
					UsageDataFreon._stepsCount = 3;
					UsageDataFreon.setStepsConfiguration(RefrigerantStepsConfiguration.ThreeStepsIL);
					DidinamStepusFreonoPaskirstymas();
					stepsPrice = true;
				}
			}
			else if (UsageData.CircuitsNumber > 96 && UsageData.CircuitsNumber <= 128 && UsageDataFreon._stepsCount != 4)
			{
				if (UsageDataFreon.manualRezimas && UsageDataFreon._stepsCount < 4)
				{
					ErrorInfo.ErrorCode = 236;
					return;
				}
				if (!UsageDataFreon.manualRezimas)
				{
					UsageDataFreon._stepsCount = 4;
					UsageDataFreon.setStepsConfiguration(RefrigerantStepsConfiguration.FourStepsMC);
					DidinamStepusFreonoPaskirstymas();
					stepsPrice = true;
				}
			}
			else if (UsageData.CircuitsNumber > 128 && UsageData.CircuitsNumber <= 192 && UsageDataFreon._stepsCount != 6)
			{
				if (UsageDataFreon.manualRezimas && UsageDataFreon._stepsCount < 6)
				{
					ErrorInfo.ErrorCode = 236;
					return;
				}
				if (!UsageDataFreon.manualRezimas)
				{
					UsageDataFreon._stepsCount = 6;
					UsageDataFreon.setStepsConfiguration(RefrigerantStepsConfiguration.SixStepsMC);
					DidinamStepusFreonoPaskirstymas();
					stepsPrice = true;
				}
			}

			// Runs on every path that does not return early, including when the step count was
			// already correct.
			circuitsStepsCalculationPart();

			if (stepsPrice)
			{
				// The `as` cast yields null when this object is not an Evaporator, and that null
				// is what the dimensions method receives.
				FreonCoilDimensions.calculateHeaderEvap(this as Evaporator);
			}

			// Max runs over all six slots; the unused slots are zero and do not raise it.
			if (UsageDataFreon.circuitsPerSteps.Max() > 32)
			{
				ErrorInfo.ErrorCode = 236;
				return;
			}
		}

		/// <summary>
		/// Distributes CircuitsNumber over the active steps in proportion to each step's flow
		/// share. If _autoCircuitsPerSteps is set, the existing array is kept unchanged. Otherwise
		/// each step first gets 2 to 32 circuits, any shortfall is added back, and the sum is then
		/// trimmed one circuit at a time until it no longer exceeds CircuitsNumber.
		/// </summary>
		internal void circuitsStepsCalculationPart()
		{
			if (UsageDataFreon._autoCircuitsPerSteps)
			{
				return;
			}
			// A fresh six-slot array, so the slots past _stepsCount are zero.
			UsageDataFreon.circuitsPerSteps = new[] {0, 0, 0, 0, 0, 0};
			for (int i = 0; i < UsageDataFreon._stepsCount; i++)
			{
				// For example, 41 circuits over three equal steps gives ceil(41/3) = 14 for each
				// step, then clamped to the range 2..32.
				UsageDataFreon.circuitsPerSteps[i] =
					(int) Math.Min(32, Math.Max(Math.Ceiling(UsageData.CircuitsNumber*UsageDataFreon.FreonoPaskirstymas[i]/
					                                         UsageDataFreon.FreonMassFlowRate), 2));
			}
			// Shortfall pass: every step not already at 32 gets at least 2 more circuits, in
			// proportion to its share. This can overshoot the total, and it can push a step past
			// 32, which circuitsStepsCalculation reports as code 236.
			if (UsageDataFreon.circuitsPerSteps.Sum() < UsageData.CircuitsNumber)
			{
				var nePaskirsta = UsageData.CircuitsNumber - UsageDataFreon.circuitsPerSteps.Sum();
				for (int i = 0; i < UsageDataFreon._stepsCount; i++)
				{
					if (UsageDataFreon.circuitsPerSteps[i] != 32)
						UsageDataFreon.circuitsPerSteps[i] += (int) Math.Max(Math.Ceiling(nePaskirsta*UsageDataFreon.FreonoPaskirstymas[i]/
						                                                                 UsageDataFreon.FreonMassFlowRate),
							2);
				}
			}
			// Trim pass: among the steps holding the current maximum, the first one with the
			// smallest flow share loses one circuit. In the 41-circuit example, 14, 14, 14 becomes
			// 13, 14, 14.
			while (UsageDataFreon.circuitsPerSteps.Sum() > UsageData.CircuitsNumber)
			{
				var indexesOfMax = UsageDataFreon.circuitsPerSteps.Select((s, i) => new {i, s})
					.Where(t => t.s == UsageDataFreon.circuitsPerSteps.Max())
					.Select(t => t.i)
					.ToList();
				for (int i = 0; i < UsageDataFreon._stepsCount; i++)
				{
					if (indexesOfMax.Contains(i))
					{
						if (
							UsageDataFreon.FreonoPaskirstymas[i] ==
							UsageDataFreon.FreonoPaskirstymas.Where((m, index) => indexesOfMax.Contains(index)).Min())
						{
							UsageDataFreon.circuitsPerSteps[i] -= 1;
							break;
						}
					}
				}
			}
		}

		/// <summary>
		/// Splits the total flow equally over _stepsCount and gives each step CoilCapacity times
		/// its flow share, so the capacities sum to CoilCapacity and pass the SetInputData check.
		/// For example, a flow of 0.9 and a capacity of 30 over three steps give 0.3 and 10 per
		/// step; the new arrays zero the unused slots.
		/// </summary>
		private void DidinamStepusFreonoPaskirstymas()
		{
			UsageDataFreon.FreonoPaskirstymas = new[] {0d, 0d, 0d, 0d, 0d, 0d};
			UsageDataFreon.StepsCapacities = new[] {0d, 0d, 0d, 0d, 0d, 0d};
			for (int i = 0; i < UsageDataFreon._stepsCount; i++)
			{
				UsageDataFreon.FreonoPaskirstymas[i] = UsageDataFreon.FreonMassFlowRate/UsageDataFreon._stepsCount;
				UsageDataFreon.StepsCapacities[i] = UsageData.CoilCapacity*UsageDataFreon.FreonoPaskirstymas[i]/
				                                     UsageDataFreon.FreonMassFlowRate;
			}
		}

		/// <summary>
		/// Condenser counterpart of calculateEvapDp, with three sections per step. These are vapour
		/// (Point23/Point3ss), two-phase, and liquid (Point4s/Point4), each weighted by its
		/// capacity share, plus a distributor contraction loss. It reruns only the circuit split,
		/// not the step-count switching, and returns the largest step total.
		/// </summary>
		internal double calculateCondDp()
		{
			double[] condDpTotal = new double[6];
			double bendRadius = 0.015;
			double[] TP2convCorrelationConst = { 0.0065, 0.54, 0.21, 0.34, -0.67 };
			double[] condFrictPdOutConn = new double[6];
			double[] condFrictPdInConn = new double[6];
			double[] condFrictPdPostCondLiquid = new double[6];
			double[] condenserPdGoodMassDistribution = new double[6];
			double[] condPdTPBends = new double[6];
			double[] condPdSuperHeatedGasInConn = new double[6];
			double[] condPdLiquidOutConn = new double[6];
			double[] condPdTotal = new double[6];
			double[] condPdDist = new double[6];

			circuitsStepsCalculationPart();
			headerCondPD();
			for (int step = 0; step < UsageDataFreon._stepsCount; step++)
			{
				var m = UsageDataFreon.FreonoPaskirstymas[step]/UsageDataFreon.circuitsPerSteps[step];
				double massFlux = (4*m)/(Math.PI*FreonCoilDimensions._tubesInnerDiameter*FreonCoilDimensions._tubesInnerDiameter);
				var reynoldsNumber4s = FreonCoilDimensions._tubesInnerDiameter*massFlux/UsageDataFreon.RefrCycle.Point4s.DynamicViscosity;
				double frictionFactor1;
				if (reynoldsNumber4s <= 2000) frictionFactor1 = 64/reynoldsNumber4s;
				else if (reynoldsNumber4s >= 3000) frictionFactor1 = 0.25*Math.Pow(Math.Log10(150.39/Math.Pow(reynoldsNumber4s, 0.98865) - 152.66/reynoldsNumber4s), -2);
				else frictionFactor1 = (1.1525*reynoldsNumber4s + 895)*0.00001;
				double dPdL1 = massFlux*massFlux/(2*FreonCoilDimensions._tubesInnerDiameter*UsageDataFreon.RefrCycle.Point4s.Density)*frictionFactor1;

				var reynoldsNumber3ss = FreonCoilDimensions._tubesInnerDiameter*massFlux/UsageDataFreon.RefrCycle.Point3ss.DynamicViscosity;
				double frictionFactor2;
				if (reynoldsNumber3ss <= 2000) frictionFactor2 = 64/reynoldsNumber3ss;
				else if (reynoldsNumber3ss >= 3000) frictionFactor2 = 0.25*Math.Pow(Math.Log10(150.39/Math.Pow(reynoldsNumber3ss, 0.98865) - 152.66/reynoldsNumber3ss), -2);
				else frictionFactor2 = (1.1525*reynoldsNumber3ss + 895)*0.00001;
				double dPdL2 = massFlux*massFlux/(2*FreonCoilDimensions._tubesInnerDiameter*UsageDataFreon.RefrCycle.Point3ss.Density)*frictionFactor2;

				var Ycoeficcient = Math.Sqrt(dPdL2/dPdL1);

				// Unlike the evaporator, this integral over 0.001..0.999 is not divided by its
				// span of 0.998.
				var dPdLTp = NumMethods.Integrate(x => twoPhaseFrictPdCond(massFlux, Ycoeficcient, dPdL1, x), 0.001, 0.999, 0.001);
				condFrictPdOutConn[step] = 0.001*dPdLTp;

				//Gazo dalies slegiamasis
				var reynoldsNumber23 = massFlux*FreonCoilDimensions._tubesInnerDiameter/
				                       UsageDataFreon.RefrCycle.Point23.DynamicViscosity;
				double frictionFactor23;
				if (reynoldsNumber23 <= 2000) frictionFactor23 = 64/reynoldsNumber23;
				else if (reynoldsNumber23 >= 3000) frictionFactor23 = 0.25*Math.Pow(Math.Log10(150.39/Math.Pow(reynoldsNumber23, 0.98865) - 152.66/reynoldsNumber23), -2);
				else frictionFactor23 = (1.1525*reynoldsNumber23 + 895)*0.00001;

				var dPdL23 = massFlux*massFlux/(2*FreonCoilDimensions._tubesInnerDiameter*UsageDataFreon.RefrCycle.Point23.Density)
					*frictionFactor23;
				var dPdL3ss = 0.5*(dPdL23 + dPdL2);

				condFrictPdInConn[step] = 0.001*dPdL3ss;

				//Skyscio slegiamas
				var reynoldsNumber4 = massFlux*FreonCoilDimensions._tubesInnerDiameter/UsageDataFreon.RefrCycle.Point4.DynamicViscosity;
				double frictionFactor4;
				// The comparisons here are strict, so Reynolds numbers of exactly 2000 or 3000
				// take the linear middle formula. At 2000 the result is still 0.032.
				if (reynoldsNumber4 < 2000) frictionFactor4 = 64/reynoldsNumber4;
				else if (reynoldsNumber4 > 3000) frictionFactor4 = 0.25*Math.Pow(Math.Log10(150.39/Math.Pow(reynoldsNumber4, 0.98865) - 152.66/reynoldsNumber4), -2);
				else frictionFactor4 = (1.1525*reynoldsNumber4 + 895)*0.00001;

				var dPdL4 = massFlux*massFlux/(2*FreonCoilDimensions._tubesInnerDiameter*UsageDataFreon.RefrCycle.Point4.Density)
					*frictionFactor4;
				// Liquid gradient averaged between the Point4s and Point4 states.
				var dPdL1s = 0.5*(dPdL1 + dPdL4);
				condFrictPdPostCondLiquid[step] = 0.001*dPdL1s;

				// Straight-tube friction: the three section gradients are weighted by the capacity
				// shares of Point23, Point3ss and Point4s, then multiplied by the tube length per
				// circuit as in the evaporator.
				condenserPdGoodMassDistribution[step] = (
					UsageDataFreon.RefrCycle.Point23.CapacityPart*condFrictPdInConn[step] +
					UsageDataFreon.RefrCycle.Point3ss.CapacityPart*condFrictPdOutConn[step] +
					UsageDataFreon.RefrCycle.Point4s.CapacityPart*condFrictPdPostCondLiquid[step]
					)*UsageDataFreon.RowsNumber*FreonCoilDimensions.FinnedLength*0.001*FreonCoilDimensions.TubesNumberPerHeight/
				                                  UsageDataFreon.CircuitsNumber;

				//2f sankirtos slegiamas
				double dpTot = NumMethods.Integrate(x => twoPhaseBendsPdCond(dPdL1, dPdL2, TP2convCorrelationConst, massFlux, bendRadius, x), 0.001, 0.999, 0.001);
				// The bend integral above passes bendRadius into the diameter ratio, and like the
				// friction term it is not divided by the quality span.
				double onePassPd = 2*bendRadius*dpTot;
				var passesNumber = CommonCoilCalculation.BendsNumber(FreonCoilDimensions.TubesNumberPerHeight,
					UsageDataFreon.RowsNumber,
					UsageDataFreon.CircuitsNumber);
				double totalPass = onePassPd*passesNumber;
				condPdTPBends[step] = 0.001*totalPass;

				//superheated gas inlet
				double onePassPdSuperHeatedInletGas = 2*bendRadius*passesNumber*dPdL3ss;
				condPdSuperHeatedGasInConn[step] = 0.001*onePassPdSuperHeatedInletGas;

				//liquid outlet
				double onePassPdLiquidOutlet = 2*bendRadius*passesNumber*dPdL1s;
				condPdLiquidOutConn[step] = 0.001*onePassPdLiquidOutlet;

				// The bend losses of the three sections are mixed by the same capacity shares.
				condPdTotal[step] = UsageDataFreon.RefrCycle.Point23.CapacityPart*
					condPdSuperHeatedGasInConn[step]
					+ UsageDataFreon.RefrCycle.Point3ss.CapacityPart*
					condPdTPBends[step]
					+ UsageDataFreon.RefrCycle.Point4s.CapacityPart*
					condPdLiquidOutConn[step];

				//distributor
				var inletVelocity = UsageDataFreon.FreonoPaskirstymas[step]/UsageDataFreon.RefrCycle.Point23.Density/
				                    (Math.PI*Math.Pow(FreonCoilDimensions._tubesInnerDiameter, 2)/4*UsageDataFreon.circuitsPerSteps[step]);
				// The inlet velocity above is mass flow ÷ Point23 density ÷ the total bore area of
				// this step's circuits.
				var diameterRatio = FreonCoilDimensions._tubesInnerDiameter/FreonCoilDimensions.calculatedInletHeaderInsdiameter[step];
				// The contraction coefficient rises with the diameter ratio. A ratio of 0.1 gives
				// 0.582 + 0.0418/1.0 = 0.6238, and a ratio of 1.1 would divide by zero.
				var contractionCoefficient = 0.582 + 0.0418/(1.1 - diameterRatio);
				// 19.6133 is twice the 9.80665 used next, so the pressure drop works out to
				// ρv²(1/Cc − 1)²/2. For Cc = 0.6238 the factor is 0.6031² ≈ 0.364.
				var headLoss = Math.Pow(1/contractionCoefficient - 1, 2)*Math.Pow(inletVelocity, 2)/19.6133;
				var distPd = UsageDataFreon.RefrCycle.Point23.Density*9.80665*headLoss;
				condPdDist[step] = 0.001*distPd;

				// As in the evaporator, the full header drop is added to every step.
				condDpTotal[step] = condenserPdGoodMassDistribution[step] +
				                     condPdTotal[step]
				                     +
				                     condPdDist[step] + _headerFrictionalPD;
			}
			return condDpTotal.Max();
		}

		/// <summary>
		/// Integrand for condenser friction: the liquid-only gradient times a multiplier made of
		/// Y², powers of x, and a term using two groups built from homogeneous density and
		/// quality-weighted surface tension. At x = 1 the second product is zero, leaving Y² times
		/// the liquid gradient, which is the vapour gradient. x must be above 0 because of
		/// x^-0.475.
		/// </summary>
		private double twoPhaseFrictPdCond(double massFlux, double Ycoeficcient, double dPdLlo4, double x)
		{
			// Homogeneous density: the harmonic mean of the Point4s and Point3ss densities,
			// weighted by quality.
			double density2f = 1/((1 - x)/UsageDataFreon.RefrCycle.Point4s.Density + x/UsageDataFreon.RefrCycle.Point3ss.Density);
			double surfaceTension2f = 1/((1 - x)/UsageDataFreon.RefrCycle.Point4s.SurfTension +
							  x/UsageDataFreon.RefrCycle.Point3ss.SurfTension);
			double term5 = massFlux*massFlux/(9.80665*FreonCoilDimensions._tubesInnerDiameter*density2f*density2f);
			double term6 = massFlux*massFlux*FreonCoilDimensions._tubesInnerDiameter/(surfaceTension2f*density2f);
			return dPdLlo4*(Ycoeficcient*Ycoeficcient*Math.Pow(x, 3)
						 + Math.Pow(1 - Math.Pow(x, 2.59), 0.632)
						 *
						 (1 + 2*Math.Pow(x, 1.17)*(Ycoeficcient*Ycoeficcient - 1)
						  + 0.00775*Math.Pow(x, -0.475)*Math.Pow(term5, 0.535)*Math.Pow(term6, 0.188)));
		}

		/// <summary>
		/// Same bend correlation as twoPhaseBendsPdEvap, with Point4s as liquid, Point3ss as
		/// vapour, and the bend radius passed in as a parameter.
		/// </summary>
		private double twoPhaseBendsPdCond(double dPdLlo4, double dPdLgo3, double[] TP2convCorrelationConst, double massFlux, double bendRadius, double x)
		{
			var TP2Term4 = (dPdLlo4 + 2*x*(dPdLgo3 - dPdLlo4))*Math.Pow(1 - x, 1.0/3) + dPdLgo3*Math.Pow(x, 3);
			return TP2convCorrelationConst[0]*
						 Math.Pow(massFlux*x*FreonCoilDimensions._tubesInnerDiameter/UsageDataFreon.RefrCycle.Point3ss.DynamicViscosity,
							 TP2convCorrelationConst[1])
						 *Math.Pow(1/x - 1, TP2convCorrelationConst[2])*
						 Math.Pow(UsageDataFreon.RefrCycle.Point4s.Density/UsageDataFreon.RefrCycle.Point3ss.Density,
							 TP2convCorrelationConst[3])
						 *Math.Pow(2*FreonCoilDimensions._tubesInnerDiameter/bendRadius, TP2convCorrelationConst[4])*TP2Term4;
		}

		/// <summary>
		/// Computes the dry and wet air-side drops and returns them through the ref arguments. Both
		/// use mass flow over free area, a friction term scaled by surface area, and a term for the
		/// density change across the coil. The wet drop blends dry and wet friction by adryratio,
		/// so 1 gives the dry value and 0 gives the wet formula alone. CDE coils then add the same
		/// casing drop to both.
		/// </summary>
		internal void calculateAirDp(double adryratio, ref double _dryAirPressureDrop, ref double _wetAirPressureDrop)
		{
			var dynamicViscosityAvg = 0.5*(InputData.AirParametersIn.DynamicViscosity + InputData.AirParametersOut.DynamicViscosity);
			var airDensityAvg = 0.5*(InputData.AirParametersIn.Density + InputData.AirParametersOut.Density);
			// Face area in m², from millimetres via × 0.000001; it is used only for the ratio
			// sigma.
			var casingArea = FreonCoilDimensions.FinnedHeight*FreonCoilDimensions.FinnedLength*0.000001;
			// Free area: finned length minus the thickness of all fins, times finned height minus
			// the outer tube size of all tubes across the height.
			var actualArea = (0.001*FreonCoilDimensions.FinnedLength -
							 FreonCoilDimensions.FinThickeness*FreonCoilDimensions.FinsNumberPerCoil)
							 *(0.001*FreonCoilDimensions.FinnedHeight -
							  FreonCoilDimensions.TubesNumberPerHeight*FreonCoilDimensions._tubesOuterDiameterAnd2Foil);
			// This is mass flow over free area; the formulas below square it and divide by
			// density.
			var airVelocityInFace = UsageDataFreon.AirMassFlowrate/actualArea;

			// The flux is divided by the fixed 1.19935927676075 before the Reynolds helper
			// combines it with the mean density and viscosity.
			var reFreonCondAir = CommonCoilCalculation.GetReynoldsNumber(FreonCoilDimensions._tubesOuterDiameterAnd2Foil,
				airVelocityInFace/1.19935927676075, airDensityAvg, dynamicViscosityAvg);

			// The dry correlation switches form at Re 1000; the wet one is a single power law.
			var coeffCorr1 = reFreonCondAir < 1000 ? 88.23944*Math.Pow(reFreonCondAir, -1.02307) : 0.24352*Math.Pow(reFreonCondAir, -0.17505);
			var coeffCorr2 = 0.66099*Math.Pow(reFreonCondAir, -0.29084);
			var sigma = actualArea/casingArea;

			_dryAirPressureDrop = (Math.Pow(airVelocityInFace, 2)/(2*InputData.AirParametersIn.Density))*
								  (coeffCorr1*(FreonCoilDimensions.TotalSurfaceArea*InputData.AirParametersIn.Density/(actualArea*airDensityAvg)) +
								   (1 + sigma*sigma)*(InputData.AirParametersIn.Density/InputData.AirParametersOut.Density - 1));

			var wetAirPSch = (Math.Pow(airVelocityInFace, 2)/(2*InputData.AirParametersIn.Density))*
			                 (coeffCorr2*(FreonCoilDimensions.TotalSurfaceArea*InputData.AirParametersIn.Density/(actualArea*airDensityAvg)) +
			                  (1 + sigma*sigma)*(InputData.AirParametersIn.Density/InputData.AirParametersOut.Density - 1));
			_wetAirPressureDrop = adryratio*_dryAirPressureDrop + (1 - adryratio)*wetAirPSch;
			if (CoilDimensions.CoilType == CoilType.H2OM1CDE)
			{
				var faceVelocity = CommonCoilCalculation.GetAirVelocity(UsageData.AirMassFlowrate,
					(double) InputData.AirParametersIn.Temperature,
					(double) InputData.AirParametersIn.RelHumidity, UsageData.AtmPressure, CoilDimensions.FinnedLength,
					CoilDimensions.FinnedHeight);
				// The casing drop grows with face velocity to the power 2.218246. A velocity of 2
				// gives 2.8152 × 4.653 ≈ 13.1.
				var casingPd = 2.8152*Math.Pow(faceVelocity, 2.218246);
				_dryAirPressureDrop += casingPd;
				_wetAirPressureDrop += casingPd;
			}
		}

		/// <summary>
		/// Builds the evaporator product code as dash-separated fields. The fields are mode,
		/// geometry with foil, rows, finned length, finned height, casing depth with asymmetry,
		/// circuit groups, fin pitch, M type, casing option, inspection side, step layout, and
		/// finally inlet and outlet sizes. An enum value not listed in a switch leaves its field
		/// empty but keeps its dashes.
		/// </summary>
		internal string nomenclatureEvap(CommonCoilCalculation.KoiloRezimas kr)
		{
			// Inlet sizes are matched to these five values by exact double equality. Any other
			// size leaves the label empty, so only the count and × appear for it.
			object[,] inletSizeLabels = {{0.5, "½"}, {0.625, "⅝"}, {0.75, "¾"}, {0.875, "⅞"}, {1.125, "1⅛"}};
			var nomenclature = new StringBuilder();
			nomenclature.Append(kr);
			nomenclature.Append("-");
			if (CoilDimensions.GeometryType == GeometryType.G1)
			{
				nomenclature.Append("G1");
			}
			else
			{
				nomenclature.Append("G2");
			}
			nomenclature.Append(CoilDimensions.FoilType);
			nomenclature.Append("-");

			// Fields are zero-padded: 4 rows give 04R and a finned length of 800 gives 0800.
			nomenclature.Append(UsageData.RowsNumber.ToString("00") + "R");
			nomenclature.Append("-");
			nomenclature.Append(CoilDimensions.FinnedLength.ToString("0000"));
			nomenclature.Append("-");
			nomenclature.Append(CoilDimensions.FinnedHeight.ToString("0000"));
			nomenclature.Append("-");
			nomenclature.Append(CoilDimensions.CasingDepthTotal.ToString("000"));
			nomenclature.Append("/");
			nomenclature.Append(FreonCoilDimensions.AssymetricCoefficient.ToString());
			nomenclature.Append("-");
			// Groups equal non-zero circuit counts, so 14, 14, 13 becomes 2×14C_1×13C.
			int[] skirtingiKonturai = UsageDataFreon.circuitsPerSteps.Where(x => x != 0).Distinct().ToArray();
			for (int i = 0; i < skirtingiKonturai.Length; i++)
			{
				if (i > 0)
				{
					nomenclature.Append("_");
				}
				nomenclature.Append(UsageDataFreon.circuitsPerSteps.Where(x => x == skirtingiKonturai[i]).Count().ToString());
				nomenclature.Append("×");
				nomenclature.Append(skirtingiKonturai[i].ToString("00"));
				nomenclature.Append("C");
			}
			nomenclature.Append("-");
			// Fin pitch is printed times 10000, so 0.0025 gives 25F.
			nomenclature.Append((10000*CoilDimensions.FinPitch).ToString("00") + "F");
			nomenclature.Append("-");
			switch (CoilDimensions.CoilType)
			{
				case CoilType.H2OM1:
				case CoilType.H2OM1CWT:
				case CoilType.H2OM1CDE:
					nomenclature.Append("M1");
					break;
				case CoilType.H2OM2:
					nomenclature.Append("M2");
					break;
				case CoilType.H2OM3:
					nomenclature.Append("M3");
					break;
				case CoilType.H2OM4:
					nomenclature.Append("M4");
					break;
				case CoilType.H2OM5:
					nomenclature.Append("M5");
					break;
			}
			nomenclature.Append("-");
			switch (CoilDimensions.CoilType)
			{
				case CoilType.H2OM1CWT:
					nomenclature.Append("CWT");
					break;
				case CoilType.H2OM1CDE:
					nomenclature.Append("CDE");
					break;
				default:
					nomenclature.Append("C" + CoilDimensions.TopBottomFlange);
					break;
			}
			nomenclature.Append("-");
			switch (UsageData.InspectionSide)
			{
				case InspectionSide.IS1:
					nomenclature.Append("IS1");
					break;
				case InspectionSide.IS2:
					nomenclature.Append("IS2");
					break;
				case InspectionSide.IS5:
					nomenclature.Append("IS5");
					break;
			}
			nomenclature.Append("-");
			// Step layouts map to RC, IL or MC; TwoStepsFC also prints RC.
			switch (UsageDataFreon.StepsConfiguration)
			{
				case RefrigerantStepsConfiguration.OneStep:
					nomenclature.Append("RC");
					break;
				case RefrigerantStepsConfiguration.TwoStepsIL:
					nomenclature.Append("IL");
					break;
				case RefrigerantStepsConfiguration.TwoStepsFC:
					nomenclature.Append("RC");
					break;
				case RefrigerantStepsConfiguration.ThreeStepsIL:
					nomenclature.Append("IL");
					break;
				case RefrigerantStepsConfiguration.FourStepsMC:
					nomenclature.Append("MC");
					break;
				case RefrigerantStepsConfiguration.SixStepsMC:
					nomenclature.Append("MC");
					break;
			}
			nomenclature.Append("-");
			//Inlets
			var skirtingiInletai =
				FreonCoilDimensions.inletConnectionSize.Where(x => x != 0).Distinct().ToArray();
			// Inlet connection sizes are grouped the same way as the circuits. Two steps at 0.625
			// and one at 0.5 give 2×⅝_1×½.
			for (int i = 0; i < skirtingiInletai.Length; i++)
			{
				string collFed = string.Empty;
				if (i > 0)
				{
					nomenclature.Append("_");
				}
				nomenclature.Append(FreonCoilDimensions.inletConnectionSize.Where(x => x == skirtingiInletai[i]).Count().ToString());
				nomenclature.Append("×");
				for (int j = 0; j < 5; j++)
				{
					if ((double) inletSizeLabels[j, 0] == skirtingiInletai[i])
					{
						collFed = (string) inletSizeLabels[j, 1];
						break;
					}
				}
				nomenclature.Append(collFed);
			}
			nomenclature.Append("/");
			//Outlets
			var skirtingiOutletai =
				FreonCoilDimensions.outletHeaderSize.Where(x => x != 0).Distinct().ToArray();
			for (int i = 0; i < skirtingiOutletai.Length; i++)
			{
				if (i > 0)
				{
					nomenclature.Append("_");
				}
				nomenclature.Append(FreonCoilDimensions.outletHeaderSize.Where(x => x == skirtingiOutletai[i]).Count().ToString());
				nomenclature.Append("×");
				// Outlet sizes are printed times 1000 using the default double-to-string
				// conversion of the current culture.
				nomenclature.Append(1000.0*skirtingiOutletai[i]);
			}
			return nomenclature.ToString();
		}

		/// <summary>
		/// Same layout as nomenclatureEvap, without the asymmetry field after casing depth. Inlet
		/// header sizes are printed times 1000 like the outlets, instead of using fraction labels.
		/// </summary>
		internal string nomenclatureCond(CommonCoilCalculation.KoiloRezimas kr)
		{
			var nomenclatureBuilder = new StringBuilder();
			nomenclatureBuilder.Append(kr.ToString());
			nomenclatureBuilder.Append("-");
			if (CoilDimensions.GeometryType == GeometryType.G1)
			{
				nomenclatureBuilder.Append("G1");
			}
			else
			{
				nomenclatureBuilder.Append("G2");
			}
			nomenclatureBuilder.Append(CoilDimensions.FoilType);
			nomenclatureBuilder.Append("-");

			nomenclatureBuilder.Append(UsageData.RowsNumber.ToString("00") + "R");
			nomenclatureBuilder.Append("-");
			nomenclatureBuilder.Append(CoilDimensions.FinnedLength.ToString("0000"));
			nomenclatureBuilder.Append("-");
			nomenclatureBuilder.Append(CoilDimensions.FinnedHeight.ToString("0000"));
			nomenclatureBuilder.Append("-");
			nomenclatureBuilder.Append(CoilDimensions.CasingDepthTotal.ToString("000"));
			nomenclatureBuilder.Append("-");
			int[] skirtingiKonturai = UsageDataFreon.circuitsPerSteps.Where(x => x != 0).Distinct().ToArray();
			for (int i = 0; i < skirtingiKonturai.Length; i++)
			{
				if (i > 0)
				{
					nomenclatureBuilder.Append("_");
				}
				nomenclatureBuilder.Append(UsageDataFreon.circuitsPerSteps.Where(x => x == skirtingiKonturai[i]).Count().ToString());
				nomenclatureBuilder.Append("×");
				nomenclatureBuilder.Append(skirtingiKonturai[i].ToString("00"));
				nomenclatureBuilder.Append("C");
			}
			nomenclatureBuilder.Append("-");
			nomenclatureBuilder.Append((10000*CoilDimensions.FinPitch).ToString("00") + "F");
			nomenclatureBuilder.Append("-");
			switch (CoilDimensions.CoilType)
			{
				case CoilType.H2OM1:
				case CoilType.H2OM1CWT:
				case CoilType.H2OM1CDE:
					nomenclatureBuilder.Append("M1");
					break;
				case CoilType.H2OM2:
					nomenclatureBuilder.Append("M2");
					break;
				case CoilType.H2OM3:
					nomenclatureBuilder.Append("M3");
					break;
				case CoilType.H2OM4:
					nomenclatureBuilder.Append("M4");
					break;
				case CoilType.H2OM5:
					nomenclatureBuilder.Append("M5");
					break;
			}
			nomenclatureBuilder.Append("-");
			switch (CoilDimensions.CoilType)
			{
				case CoilType.H2OM1CWT:
					nomenclatureBuilder.Append("CWT");
					break;
				case CoilType.H2OM1CDE:
					nomenclatureBuilder.Append("CDE");
					break;
				default:
					nomenclatureBuilder.Append("C" + CoilDimensions.TopBottomFlange);
					break;
			}
			nomenclatureBuilder.Append("-");
			switch (UsageData.InspectionSide)
			{
				case InspectionSide.IS1:
					nomenclatureBuilder.Append("IS1");
					break;
				case InspectionSide.IS2:
					nomenclatureBuilder.Append("IS2");
					break;
				case InspectionSide.IS5:
					nomenclatureBuilder.Append("IS5");
					break;
			}
			nomenclatureBuilder.Append("-");
			switch (UsageDataFreon.StepsConfiguration)
			{
				case RefrigerantStepsConfiguration.OneStep:
					nomenclatureBuilder.Append("RC");
					break;
				case RefrigerantStepsConfiguration.TwoStepsIL:
					nomenclatureBuilder.Append("IL");
					break;
				case RefrigerantStepsConfiguration.TwoStepsFC:
					nomenclatureBuilder.Append("RC");
					break;
				case RefrigerantStepsConfiguration.ThreeStepsIL:
					nomenclatureBuilder.Append("IL");
					break;
				case RefrigerantStepsConfiguration.FourStepsMC:
					nomenclatureBuilder.Append("MC");
					break;
				case RefrigerantStepsConfiguration.SixStepsMC:
					nomenclatureBuilder.Append("MC");
					break;
			}
			nomenclatureBuilder.Append("-");
			//Inlets
			var skirtingiInletai =
				FreonCoilDimensions.inletHeaderSize.Where(x => x != 0).Distinct().ToArray();
			for (int i = 0; i < skirtingiInletai.Length; i++)
			{
				if (i > 0)
				{
					nomenclatureBuilder.Append("_");
				}
				nomenclatureBuilder.Append(FreonCoilDimensions.inletHeaderSize.Where(x => x == skirtingiInletai[i]).Count().ToString());
				nomenclatureBuilder.Append("×");
				nomenclatureBuilder.Append(1000.0*skirtingiInletai[i]);
			}
			nomenclatureBuilder.Append("/");
			//Outlets
			var skirtingiOutletai =
				FreonCoilDimensions.outletHeaderSize.Where(x => x != 0).Distinct().ToArray();
			for (int i = 0; i < skirtingiOutletai.Length; i++)
			{
				if (i > 0)
				{
					nomenclatureBuilder.Append("_");
				}
				nomenclatureBuilder.Append(FreonCoilDimensions.outletHeaderSize.Where(x => x == skirtingiOutletai[i]).Count().ToString());
				nomenclatureBuilder.Append("×");
				nomenclatureBuilder.Append(1000.0*skirtingiOutletai[i]);
			}
			return nomenclatureBuilder.ToString();
		}

		/// <summary>
		/// Computes mass, price, production time, per-step internal volume and refrigerant charge
		/// for the evaporator from the dimensions and step arrays. Collector mass uses
		/// _headerLength, and feeder mass uses capLength from distributorPd, so both must be set
		/// beforehand. _freonMass is added to rather than assigned, so the caller starts it at 0,
		/// and _internalVolume needs at least _stepsCount slots.
		/// </summary>
		internal void priceAndWeightAndVolumeEvap(ref double _price, ref double _weight, ref double _productionTime,
			ref double[] _internalVolume, ref double _freonMass)
		{
			//Svoris
			var totalFinsArea = FreonCoilDimensions.FinnedHeight*
			                     27.56833333333333*
			                     UsageDataFreon.RowsNumber*
			                     FreonCoilDimensions.FinsNumberPerCoil*0.000001;
			//tubes
			double tubesQuantPCoil = CommonCoilCalculation.TubesQuantPCoil(
				FreonCoilDimensions.TubesNumberPerHeight,
				UsageDataFreon.RowsNumber);
			// Tube length per tube is (finned length + 61) × 1.015, rounded up, times 0.001. A
			// finned length of 1000 gives ceil(1076.915) = 1077, so 1.077 per tube.
			var tubesLengthInside = Math.Ceiling((25 + FreonCoilDimensions.FinnedLength + 10 + 26)*1.015)*0.001*tubesQuantPCoil;
			var inletHeaderLength = UsageDataFreon.CircuitsNumber*55*0.001;

			// There is one bend fewer than tubes per circuit, so 48 tubes in 8 circuits give 40
			// bends.
			var bendsNumber = tubesQuantPCoil - UsageDataFreon.CircuitsNumber;
			var connectionsNumber = tubesQuantPCoil*2;

			var casingArea = 0D;
			// Only CDE and CWT types have a casing sheet area; other types add no casing-sheet
			// mass or price.
			if (FreonCoilDimensions.CoilType == CoilType.H2OM1CDE || FreonCoilDimensions.CoilType == CoilType.H2OM1CWT)
			{
				casingArea = (FreonCoilDimensions.CasingDepthTotal*FreonCoilDimensions.FinnedLength +
							 40*(FreonCoilDimensions.FinnedLength + FreonCoilDimensions.CasingDepthTotal)*2)*0.000001;
			}

			var casingHumidifierArea = 0D;
			if (FreonCoilDimensions.CoilType == CoilType.H2OM1CDE)
			{
				casingHumidifierArea = FreonCoilDimensions.FinnedHeight*FreonCoilDimensions.FinnedLength*0.000001;
			}

			var feederLength = (150 + FreonCoilDimensions.ConnectionLength)*0.001;

			var finsMass = (totalFinsArea*FreonCoilDimensions.FinThickeness*2720);
			var cuTubesMass = 7037.167544041136*tubesLengthInside*
							  (Math.Pow(FreonCoilDimensions._tubesOuterDiameter, 2) -
							   Math.Pow(FreonCoilDimensions._tubesInnerDiameter, 2));
			var casingMass = 0.00002358*((FreonCoilDimensions.FinnedHeight + 2*FreonCoilDimensions.TopBottomFlange)*
										 (40 + FreonCoilDimensions.CasingDepthTotal + 40) +
										 FreonCoilDimensions.FinnedLength*
										 (FreonCoilDimensions.CasingDepthTotal + 2*FreonCoilDimensions.TopBottomFlange));

			//Kaina
			double[,] collector = {
				{0.022, 0.59, 0.152, 2.24},
				{0.028, 1.116, 0.202, 2.54},
				{0.035, 1.411, 0.263, 3.47},
				{0.042, 1.706, 0.341, 3.67},
				{0.054, 2.921, 0.393, 4.28},
				{0.064, 3.482, 0.5, 4.39},
				{0.0761, 4.162, 0.642, 5.59},
				{0.0889, 4.881, 0.756, 7.82}
			};

			double[,] pressureStep = {
				{0.0127, 0.0107, 0.007, 0.329339441061125},
				{0.015875, 0.0138, 0.0092, 0.418711468870448},
				{0.01905, 0.0168, 0.0117, 0.508083496679771},
				{0.022225, 0.0198, 0.0135, 0.597455524489093},
				{0.028575, 0.025, 0.0172, 0.776199580107738}
			};

			double[,] feeder = { { 4.35, 0.15059538544248 }, { 2.9625, 0.097851814699892 } };

			// The lookups below match header and feeder sizes to table rows by exact equality. A
			// size missing from a table adds nothing to volume, mass or price.
			double collectorMassPerMeter = 0, pressureStepVolume = 0, inletsMass = 0, feedersMass = 0;
			for (int i = 0; i < UsageDataFreon._stepsCount; i++)
			{
				for (int j = 0; j < 5; j++)
				{
					if (pressureStep[j, 0] == FreonCoilDimensions.inletHeaderSize[i])
					{
						// 0.2617993877991494 is π/12. The terms combine the table diameters with
						// the step's distributor length and diameter as sums of the form D·D + D·d
						// + d·d.
						pressureStepVolume += 0.2617993877991494*
											 (pressureStep[j, 1]*pressureStep[j, 1]*pressureStep[j, 2]*3 +
											  (FreonCoilDimensions.distributorLength[i] - pressureStep[j, 2] - 5.6)*
											  (pressureStep[j, 1]*pressureStep[j, 1] + pressureStep[j, 1]*FreonCoilDimensions.distributorDiam[i] +
											   FreonCoilDimensions.distributorDiam[i]*FreonCoilDimensions.distributorDiam[i]) +
											  5.6*(FreonCoilDimensions.distributorDiam[i]*FreonCoilDimensions.distributorDiam[i] +
												   FreonCoilDimensions.distributorDiam[i]*(FreonCoilDimensions.distributorDiam[i] - 16) +
												   (FreonCoilDimensions.distributorDiam[i] - 16)*(FreonCoilDimensions.distributorDiam[i] - 16)));
						// Inlet mass is feeder length times the last column of the matched row.
						inletsMass += feederLength*pressureStep[j, 3];
						break;
					}
				}
				for (int j = 0; j < 8; j++)
				{
					if (collector[j, 0] == FreonCoilDimensions.outletHeaderSize[i])
					{
						collectorMassPerMeter += collector[j, 1];
						break;
					}
				}
				for (int j = 0; j < 2; j++)
				{
					if (feeder[j, 0] == FreonCoilDimensions.feederInDiameter[i])
					{
						// Feeder mass scales with the step's cap length and circuit count;
						// capLength is filled by distributorPd.
						feedersMass += FreonCoilDimensions.capLength[i]*UsageDataFreon.circuitsPerSteps[i]*feeder[j, 1];
						break;
					}
				}
			}

			var pressureStepMass = pressureStepVolume*8700/1000000000;
			// Reads the _headerLength left by headerEvapPD or another header routine.
			var collectorsMass = _headerLength*collectorMassPerMeter;
			var tubeCrossSection = 0.7853981633974483*
			                       (Math.Pow(CommonCoilCalculation.GetOutsideCopperTubeDiameter(FreonCoilDimensions.GeometryType), 2) -
			                        Math.Pow(CommonCoilCalculation.GetInsideCopperTubeDiameter(FreonCoilDimensions.GeometryType), 2));
			var inletTubesMass = 8960*inletHeaderLength*tubeCrossSection;
			var bendsMass = bendsNumber*0.00985;
			var tubesLengthOutside = connectionsNumber*0.001;
			var mechanicalSteelCasingMass = casingArea*0.001*1.5*8030;
			var aluminiumFoilTubeInserAreaMass = casingHumidifierArea*10.5;

			// Purchase masses add factors from 1.05 to 1.3 on top of the net masses. Prices use
			// the purchase masses, while _weight below sums the net ones.
			var aluminiumFinsMass = finsMass*1.05;
			var cuTubesLengthInsideMass = cuTubesMass*1.12;
			var mechanicalSteelCasingTubeMass = casingMass*1.3;

			var mechanicalSteelDistributors = 0D;
			for (int step = 0; step < UsageDataFreon._stepsCount; step++)
			{
				// The distributor diameter is rounded up to a multiple of 5, so 22 becomes 25.
				var roundedDistributorDiam = Math.Ceiling(FreonCoilDimensions.distributorDiam[step]/5)*5;
				mechanicalSteelDistributors += 0.7853981633974483*roundedDistributorDiam*roundedDistributorDiam*
											   FreonCoilDimensions.distributorLength[step]*8700/1000000000;
			}

			var inletsPurchaseMass = inletsMass*1.1;
			var feedersPurchaseMass = feedersMass*1.05;
			var collectorsPurchaseMass = collectorsMass*1.12;
			var inletTubesPurchaseMass = inletTubesMass*1.1;
			var mechanicalSteelCasingPurchaseMass = mechanicalSteelCasingMass*1.3;

			var finsPricePerKg = 2.68;
			// Foil types 1 and 2 use the higher price per kg. Types 3 and 4 add a surcharge per
			// unit of TotalSurfaceArea instead.
			if (FreonCoilDimensions.FoilType == 1 || FreonCoilDimensions.FoilType == 2)
			{
				finsPricePerKg = 3.95;
			}
			var finsPrice = aluminiumFinsMass*finsPricePerKg;
			if (FreonCoilDimensions.FoilType == 3)
			{
				finsPrice += FreonCoilDimensions.TotalSurfaceArea*1.85;
			}
			else if (FreonCoilDimensions.FoilType == 4)
			{
				finsPrice += FreonCoilDimensions.TotalSurfaceArea*0.75;
			}
			var cuTubesPrice = cuTubesLengthInsideMass*7.75;
			var casingPrice = mechanicalSteelCasingTubeMass*0.7;
			var distributorsPrice = mechanicalSteelDistributors*8.3;
			var inletsPrice = inletsPurchaseMass*2.68;
			var feedersPrice = feedersPurchaseMass*1.5;
			var collectorsPrice = collectorsPurchaseMass*7.75;
			var inletTubesPrice = inletTubesPurchaseMass*7.75;
			var bendsPrice = bendsNumber*0.2;
			var tubePartPrice = 0D;
			switch (FreonCoilDimensions.GeometryType)
			{
				case GeometryType.G1:
					tubePartPrice = 0.0608;
					break;
				case GeometryType.G2:
					tubePartPrice = 0.0898;
					break;
			}
			var tubesOutsidePrice = connectionsNumber*tubePartPrice;
			var mechanicalSteelCasingPrice = mechanicalSteelCasingPurchaseMass*2.49;
			var humidifierPrice = casingHumidifierArea*42;

			// Labour terms: each one is multiplied by secondCost for the price and also summed
			// unscaled into _productionTime.
			var tubesActualLength = 360 + FreonCoilDimensions.FinsNumberPerCoil*tubesQuantPCoil/12;
			var actualFinLength = 270 + tubesLengthInside*5;
			var tubesOutside = 132 + 0.00012*FreonCoilDimensions.FinnedHeight*FreonCoilDimensions.FinnedLength + 10*tubesQuantPCoil;
			var distributors = 195 + 3*tubesQuantPCoil + 5*tubesLengthInside;
			var controlSystem = 1264*UsageDataFreon._stepsCount + 12*UsageDataFreon.CircuitsNumber;
			var time = 388*UsageDataFreon._stepsCount + 50*UsageDataFreon.CircuitsNumber;
			var forming = 82*bendsNumber;
			var cappingTime = 0D;
			if (FreonCoilDimensions.CoilType == CoilType.H2OM1CDE || FreonCoilDimensions.CoilType == CoilType.H2OM1CWT)
			{
				cappingTime = 180;
			}
			var aluminiumFoilInsertion = 180D;
			var maketTime = 900D;
			var pressureTest = 180D;
			var vacuum = 0D;
			var airTest = 0D;
			if (FreonCoilDimensions.CoilType == CoilType.H2OM1CDE)
			{
				airTest = 180;
			}
			var tubingAndBundling = (UsageDataFreon.CircuitsNumber + 4*UsageDataFreon._stepsCount)*60d;
			var fans = 0d;
			// Each step's term depends on its circuit band and is scaled by the inlet connection
			// size. For example, 14 circuits with a 0.625 connection give (45 + 21) × 1.4 = 92.4;
			// sizes other than the four listed, including 1.125, are multiplied by 2.
			for (int step = 0; step < UsageDataFreon._stepsCount; step++)
			{
				var stepFans = 0d;
				if (UsageDataFreon.circuitsPerSteps[step] < 10)
				{
					stepFans = 40 + UsageDataFreon.circuitsPerSteps[step];
				}
				else if (UsageDataFreon.circuitsPerSteps[step] < 20)
				{
					stepFans = 45 + UsageDataFreon.circuitsPerSteps[step]*1.5;
				}
				else
				{
					stepFans = 50 + UsageDataFreon.circuitsPerSteps[step]*2;
				}

				if (FreonCoilDimensions.inletConnectionSize[step] == 0.5)
				{
					stepFans *= 1.1;
				}
				else if (FreonCoilDimensions.inletConnectionSize[step] == 0.625)
				{
					stepFans *= 1.4;
				}
				else if (FreonCoilDimensions.inletConnectionSize[step] == 0.75)
				{
					stepFans *= 1.55;
				}
				else if (FreonCoilDimensions.inletConnectionSize[step] == 0.875)
				{
					stepFans *= 1.65;
				}
				else
				{
					stepFans *= 2;
				}
				fans += stepFans;
			}
			// The summed step terms are multiplied by 60 before costing.
			fans *= 60;

			var secondCost = 0.002638888888888889;
			var tubesActualLengthKaina = tubesActualLength*secondCost;
			var actualFinLengthKaina = actualFinLength*secondCost;
			var tubesOutsideKaina = tubesOutside*secondCost;
			var distributorsKaina = distributors*secondCost;
			var controlSystemKaina = controlSystem*secondCost;
			var timeKaina = time*secondCost;
			var formingKaina = forming*secondCost;
			var cappingTimeKaina = cappingTime*secondCost;
			var aluminiumFoilInsertionKaina = aluminiumFoilInsertion*secondCost;
			var maketTimeKaina = maketTime*secondCost;
			var pressureTestKaina = pressureTest*secondCost;
			var vacuumKaina = vacuum*secondCost;
			var airTestKaina = airTest*secondCost;
			var tubingAndBundlingKaina = tubingAndBundling*secondCost;
			var fansKaina = fans*secondCost;

			//Svoris
			_weight = finsMass + cuTubesMass + casingMass + pressureStepMass + inletsMass + feedersMass + collectorsMass +
			          inletTubesMass + bendsMass + tubesLengthOutside + mechanicalSteelCasingMass + aluminiumFoilTubeInserAreaMass;

			//Kaina
			_price = finsPrice + cuTubesPrice + casingPrice + distributorsPrice + inletsPrice + feedersPrice + collectorsPrice +
			         inletTubesPrice + bendsPrice + tubesOutsidePrice + mechanicalSteelCasingPrice + humidifierPrice;
			_price = _price + tubesActualLengthKaina + actualFinLengthKaina + tubesOutsideKaina + distributorsKaina +
			         controlSystemKaina + timeKaina + formingKaina + cappingTimeKaina + aluminiumFoilInsertionKaina +
			         maketTimeKaina + pressureTestKaina + vacuumKaina + airTestKaina + tubingAndBundlingKaina + fansKaina;
			// A final factor of 1.13 applies to the combined material and labour total.
			_price = _price*1.13;

			//PMietas
			_productionTime = tubesActualLength + actualFinLength + tubesOutside + distributors + controlSystem + time + forming +
			                  cappingTime + aluminiumFoilInsertion + maketTime + pressureTest + vacuum + airTest +
			                  tubingAndBundling + fans;

			for (int step = 0; step < UsageDataFreon._stepsCount; step++)
			{
				// Per-step internal volume: straight tubes and bends are shared out by
				// circuitsPerSteps/CircuitsNumber, and the step's inlet and outlet headers are
				// added over FinnedHeight + ConnectionLength.
				_internalVolume[step] = 0.7853981633974483*Math.Pow(FreonCoilDimensions._tubesInnerDiameter, 2) *
					tubesQuantPCoil * UsageDataFreon.circuitsPerSteps[step]/UsageDataFreon.CircuitsNumber*
					(0.001*FreonCoilDimensions.FinnedLength + 0.055 + 0.025) +
					1.5707963267948966*FreonCoilDimensions._tubesInnerDiameter*bendsNumber *
					UsageDataFreon.circuitsPerSteps[step]/UsageDataFreon.CircuitsNumber*
					(0.7853981633974483*Math.Pow(FreonCoilDimensions._tubesInnerDiameter,2)) +
					(FreonCoilDimensions.FinnedHeight + FreonCoilDimensions.ConnectionLength)*0.001*Math.PI*0.25*
					(Math.Pow(0.001*FreonCoilDimensions.calculatedInletHeaderInsdiameter[step],2) +
					Math.Pow(FreonCoilDimensions.calculatedOutletHeaderInsdiameter[step],2));
				// Scaled by 1000 here; the charge below multiplies by 0.001 again.
				_internalVolume[step] = 1000*_internalVolume[step];

				// den1 equals (ρ6ss/ρ5s)^(2/3). Densities of 40 and 1200 give (1/30)^(2/3) ≈
				// 0.104.
				var den1 = UsageDataFreon.RefrCycle.Point6ss.Density*
				Math.Pow(UsageDataFreon.RefrCycle.Point5s.Density/UsageDataFreon.RefrCycle.Point6ss.Density, 1.0/3)/
				UsageDataFreon.RefrCycle.Point5s.Density;
				// Mean void fraction over quality from xActualQuality to 1. The log argument
				// reduces to den1(1 − x) + x, which is positive for x between 0 and 1, and an
				// xActualQuality of 1 divides by zero.
				var voidFrRatio = ((UsageDataFreon.RefrCycle.xActualQuality - 1)*(den1 - 1) +
				                    den1*Math.Log((den1*UsageDataFreon.RefrCycle.xActualQuality - den1 - UsageDataFreon.RefrCycle.xActualQuality)/-1))
				                   /Math.Pow(den1 - 1, 2)/(1 - UsageDataFreon.RefrCycle.xActualQuality);
				// Mixture density: the void fraction at the Point6ss density and the remainder at
				// the Point5s density.
				var freonDensity = UsageDataFreon.RefrCycle.Point6ss.Density*voidFrRatio + UsageDataFreon.RefrCycle.Point5s.Density*
									(1 - voidFrRatio);
				_freonMass += 0.001*_internalVolume[step]*
							  freonDensity;
			}
		}

		/// <summary>
		/// Prices a condenser from given inlet and outlet connection sizes. It stores them times
		/// 0.001 as header sizes, rebuilds the dimensions and product code, sets _headerLength the
		/// way the header routines do, and prices with gas, two-phase and liquid shares of 0.1, 0.8
		/// and 0.1. Only the code, the price and the production time reach the caller.
		/// </summary>
		public void ExtPriceCalculationCond(double[] pajungimaiIn, double[] pajungimaiOut, ref string _nomenclature, ref double _price,
											ref double _productionTime)
		{
			for (int i = 0; i < UsageDataFreon._stepsCount; i++)
			{
				FreonCoilDimensions.inletHeaderSize[i] = 0.001*pajungimaiIn[i];
				FreonCoilDimensions.outletHeaderSize[i] = 0.001*pajungimaiOut[i];
			}
			// The product code is built only after these three dimension calls have run.
			FreonCoilDimensions.setInitialDimensions(this);
			FreonCoilDimensions.calculateFinsAreas();
			FreonCoilDimensions.geometryCalcCond(this);
			_nomenclature = nomenclatureCond(CommonCoilCalculation.KoiloRezimas.CD);
			
			if (UsageDataFreon.StepsConfiguration == RefrigerantStepsConfiguration.OneStep ||
			    UsageDataFreon.StepsConfiguration == RefrigerantStepsConfiguration.TwoStepsIL ||
			    UsageDataFreon.StepsConfiguration == RefrigerantStepsConfiguration.ThreeStepsIL)
			{
				// Needed because priceAndWeightAndVolumeCond multiplies collector mass by
				// _headerLength, and no header pressure-drop routine runs on this path.
				_headerLength = 0.002*(CoilDimensions.FinnedHeight + CoilDimensions.ConnectionLength);
			}
			else
			{
				_headerLength = 0.001*(CoilDimensions.FinnedHeight + CoilDimensions.ConnectionLength);
			}
			
			double weight = 0, freonMass=0;
			double[] internalVolume = new double[6];
			priceAndWeightAndVolumeCond(0.1, 0.8, 0.1, ref _price, ref weight, ref _productionTime, ref internalVolume, ref freonMass);
		}

		/// <summary>
		/// Condenser variant of the evaporator costing. It uses twice the inlet tube length per
		/// circuit, prices both inlet and outlet headers from the collector table, and includes no
		/// distributor, feeder or pressure-step material and no fan or bundling labour. The charge
		/// mixes liquid, two-phase and vapour densities by the three part arguments;
		/// ExtPriceCalculationCond passes 0.1, 0.8 and 0.1, which sum to 1.
		/// </summary>
		internal void priceAndWeightAndVolumeCond(double gasPart, double twoPhasePart, double liquidPart, ref double _price, ref double _weight,
			ref double _productionTime, ref double[] _internalVolume, ref double _freonMass)
		{
			//Svoris
			var totalFinsArea = FreonCoilDimensions.FinnedHeight*
								 27.56833333333333*
								 UsageDataFreon.RowsNumber*
								 FreonCoilDimensions.FinsNumberPerCoil * 0.000001;
			//tubes
			double tubesQuantPCoil = CommonCoilCalculation.TubesQuantPCoil(
				FreonCoilDimensions.TubesNumberPerHeight,
				UsageDataFreon.RowsNumber);
			var tubesLengthInside = Math.Ceiling((25 + FreonCoilDimensions.FinnedLength + 10 + 26) * 1.015) * 0.001 * tubesQuantPCoil;
			// Twice the evaporator value: CircuitsNumber × 2 × 55 × 0.001, so 10 circuits give
			// 1.1.
			var inletHeaderLength = UsageDataFreon.CircuitsNumber * 2 * 55 * 0.001;

			var bendsNumber = tubesQuantPCoil - UsageDataFreon.CircuitsNumber;
			var connectionsNumber = tubesQuantPCoil * 2;

			var casingArea = 0D;
			if (FreonCoilDimensions.CoilType == CoilType.H2OM1CDE || FreonCoilDimensions.CoilType == CoilType.H2OM1CWT)
			{
				casingArea = (FreonCoilDimensions.CasingDepthTotal * FreonCoilDimensions.FinnedLength +
							  40 * (FreonCoilDimensions.FinnedLength + FreonCoilDimensions.CasingDepthTotal) * 2) * 0.000001;
			}

			var casingHumidifierArea = 0D;
			if (FreonCoilDimensions.CoilType == CoilType.H2OM1CDE)
			{
				casingHumidifierArea = FreonCoilDimensions.FinnedHeight * FreonCoilDimensions.FinnedLength * 0.000001;
			}

			var finsMass = (totalFinsArea * FreonCoilDimensions.FinThickeness * 2720);
			var cuTubesMass = 7037.167544041136 * tubesLengthInside *
							  (Math.Pow(FreonCoilDimensions._tubesOuterDiameter, 2) -
							   Math.Pow(FreonCoilDimensions._tubesInnerDiameter, 2));
			var casingMass = 0.00002358 * ((FreonCoilDimensions.FinnedHeight + 2 * FreonCoilDimensions.TopBottomFlange) *
										   (40 + FreonCoilDimensions.CasingDepthTotal + 40) +
										   FreonCoilDimensions.FinnedLength *
										   (FreonCoilDimensions.CasingDepthTotal + 2 * FreonCoilDimensions.TopBottomFlange));

			//Kaina
			double[,] collector = {
			    {0.022, 0.59, 0.152, 2.24},
			    {0.028, 1.116, 0.202, 2.54},
			    {0.035, 1.411, 0.263, 3.47},
			    {0.042, 1.706, 0.341, 3.67},
			    {0.054, 2.921, 0.393, 4.28},
			    {0.064, 3.482, 0.5, 4.39},
			    {0.0761, 4.162, 0.642, 5.59},
			    {0.0889, 4.881, 0.756, 7.82}
			};

			// Both header sizes of each step are looked up in the collector table, and sizes not
			// listed add nothing.
			double collectorMassPerMeter = 0;
			for (int i = 0; i < UsageDataFreon._stepsCount; i++)
			{
				for (int j = 0; j < 8; j++)
				{
					if (collector[j, 0] == FreonCoilDimensions.inletHeaderSize[i])
					{
						collectorMassPerMeter += collector[j, 1];
						break;
					}
				}
				for (int j = 0; j < 8; j++)
				{
					if (collector[j, 0] == FreonCoilDimensions.outletHeaderSize[i])
					{
						collectorMassPerMeter += collector[j, 1];
						break;
					}
				}
			}

			var collectorsMass = _headerLength*collectorMassPerMeter;
			var tubeCrossSection = 0.7853981633974483*
			                       (Math.Pow(CommonCoilCalculation.GetOutsideCopperTubeDiameter(FreonCoilDimensions.GeometryType), 2) -
			                        Math.Pow(CommonCoilCalculation.GetInsideCopperTubeDiameter(FreonCoilDimensions.GeometryType), 2));
			var inletTubesMass = 8960*inletHeaderLength*tubeCrossSection;
			var bendsMass = bendsNumber*0.00985;
			var tubesLengthOutside = connectionsNumber*0.001;
			var mechanicalSteelCasingMass = casingArea * 0.001 * 1.5 * 8030;
			var aluminiumFoilTubeInserAreaMass = casingHumidifierArea * 10.5;

			var aluminiumFinsMass = finsMass * 1.05;
			var cuTubesLengthInsideMass = cuTubesMass * 1.12;
			var mechanicalSteelCasingTubeMass = casingMass * 1.3;
			var collectorsPurchaseMass = collectorsMass * 1.12;
			var inletTubesPurchaseMass = inletTubesMass * 1.1;
			var mechanicalSteelCasingPurchaseMass = mechanicalSteelCasingMass * 1.3;

			var finsPricePerKg = 2.68;
			if (FreonCoilDimensions.FoilType == 1 || FreonCoilDimensions.FoilType == 2)
			{
				finsPricePerKg = 3.95;
			}
			var finsPrice = aluminiumFinsMass*finsPricePerKg;
			if (FreonCoilDimensions.FoilType == 3)
			{
				finsPrice += FreonCoilDimensions.TotalSurfaceArea*1.85;
			}
			else if (FreonCoilDimensions.FoilType == 4)
			{
				finsPrice += FreonCoilDimensions.TotalSurfaceArea*0.75;
			}
			var cuTubesPrice = cuTubesLengthInsideMass*7.75;
			var casingPrice = mechanicalSteelCasingTubeMass*0.7;
			var collectorsPrice = collectorsPurchaseMass*7.75;
			var inletTubesPrice = inletTubesPurchaseMass*7.75;
			var bendsPrice = bendsNumber*0.2;
			var tubePartPrice = 0D;
			switch (FreonCoilDimensions.GeometryType)
			{
				case GeometryType.G1:
					tubePartPrice = 0.0608;
					break;
				case GeometryType.G2:
					tubePartPrice = 0.0898;
					break;
			}
			var tubesOutsidePrice = connectionsNumber*tubePartPrice;
			var mechanicalSteelCasingPrice = mechanicalSteelCasingPurchaseMass*2.49;
			var humidifierPrice = casingHumidifierArea*42;

			var tubesActualLength = 360 + FreonCoilDimensions.FinsNumberPerCoil * tubesQuantPCoil / 12;
			var actualFinLength = 270 + tubesLengthInside * 5;
			var tubesOutside = 132 + 0.00012 * FreonCoilDimensions.FinnedHeight * FreonCoilDimensions.FinnedLength + 10 * tubesQuantPCoil;
			var distributors = 195 + 3 * tubesQuantPCoil + 5 * tubesLengthInside;
			var controlSystem = 1264 * UsageDataFreon._stepsCount + 12 * UsageDataFreon.CircuitsNumber;
			var time = 388 * UsageDataFreon._stepsCount + 50 * UsageDataFreon.CircuitsNumber;
			var forming = 82 * bendsNumber;
			var cappingTime = 0D;
			if (FreonCoilDimensions.CoilType == CoilType.H2OM1CDE || FreonCoilDimensions.CoilType == CoilType.H2OM1CWT)
			{
				cappingTime = 180;
			}
			var aluminiumFoilInsertion = 180D;
			var maketTime = 900D;
			var pressureTest = 180D;
			var vacuum = 0D;
			var airTest = 0D;
			if (FreonCoilDimensions.CoilType == CoilType.H2OM1CDE)
			{
				airTest = 180;
			}

			var secondCost = 0.002638888888888889;
			var tubesActualLengthKaina = tubesActualLength * secondCost;
			var actualFinLengthKaina = actualFinLength * secondCost;
			var tubesOutsideKaina = tubesOutside * secondCost;
			var distributorsKaina = distributors * secondCost;
			var controlSystemKaina = controlSystem * secondCost;
			var timeKaina = time * secondCost;
			var formingKaina = forming * secondCost;
			var cappingTimeKaina = cappingTime * secondCost;
			var aluminiumFoilInsertionKaina = aluminiumFoilInsertion * secondCost;
			var maketTimeKaina = maketTime * secondCost;
			var pressureTestKaina = pressureTest * secondCost;
			var vacuumKaina = vacuum * secondCost;
			var airTestKaina = airTest * secondCost;

			//Svoris
			_weight = finsMass + cuTubesMass + casingMass + collectorsMass + inletTubesMass + bendsMass +
					  tubesLengthOutside + mechanicalSteelCasingMass + aluminiumFoilTubeInserAreaMass;

			//Kaina
			_price = finsPrice + cuTubesPrice + casingPrice + collectorsPrice + inletTubesPrice + bendsPrice +
					 tubesOutsidePrice + mechanicalSteelCasingPrice + humidifierPrice;
			_price = _price + tubesActualLengthKaina + actualFinLengthKaina + tubesOutsideKaina + distributorsKaina +
					 controlSystemKaina + timeKaina + formingKaina + cappingTimeKaina + aluminiumFoilInsertionKaina +
					 maketTimeKaina + pressureTestKaina + vacuumKaina + airTestKaina;

			_price = (_price*1.13);

			//PMietas
			_productionTime = tubesActualLength + actualFinLength + tubesOutside + distributors + controlSystem + time + forming +
							  cappingTime + aluminiumFoilInsertion + maketTime + pressureTest + vacuum + airTest;

			for (int step = 0; step < UsageDataFreon._stepsCount; step++)
			{
				_internalVolume[step] = 0.7853981633974483*Math.Pow(FreonCoilDimensions._tubesInnerDiameter, 2) *
					tubesQuantPCoil * UsageDataFreon.circuitsPerSteps[step] / UsageDataFreon.CircuitsNumber*
					(0.001*FreonCoilDimensions.FinnedLength + 0.055 + 0.025) +
					1.5707963267948966 * FreonCoilDimensions._tubesInnerDiameter * bendsNumber*
					UsageDataFreon.circuitsPerSteps[step] / UsageDataFreon.CircuitsNumber*
					(0.7853981633974483*Math.Pow(FreonCoilDimensions._tubesInnerDiameter, 2)) +
					(FreonCoilDimensions.FinnedHeight + FreonCoilDimensions.ConnectionLength)*Math.PI*0.25*0.001*
					(Math.Pow(FreonCoilDimensions.calculatedInletHeaderInsdiameter[step], 2) +
					 Math.Pow(FreonCoilDimensions.calculatedOutletHeaderInsdiameter[step], 2));
				_internalVolume[step] = 1000*_internalVolume[step];
				// den equals (ρ3ss/ρ4s)^(2/3), the evaporator expression applied to the condenser
				// points.
				var den = UsageDataFreon.RefrCycle.Point3ss.Density*
						   Math.Pow(UsageDataFreon.RefrCycle.Point4s.Density/UsageDataFreon.RefrCycle.Point3ss.Density,
							   1.0/3)/
						   UsageDataFreon.RefrCycle.Point4s.Density;
				// Math.Log(-den/-1) is ln(den). This is the evaporator void fraction with quality
				// 0, so it averages over the whole range 0..1, and a den of exactly 1 divides by
				// zero.
				var voidFrRatio = ((-1*(den - 1) + den*Math.Log(-den/-1))/Math.Pow(den - 1, 2));
				var freonDensity = UsageDataFreon.RefrCycle.Point3ss.Density*voidFrRatio + UsageDataFreon.RefrCycle.Point4s.Density*
									(1 - voidFrRatio);
				// Charge per step: the liquid density is the mean of Point4 and Point4s, the
				// vapour density is the mean of Point3ss and Point23, and each is weighted by its
				// part argument.
				_freonMass += 0.001*_internalVolume[step]*(0.5*(UsageDataFreon.RefrCycle.Point4.Density + UsageDataFreon.RefrCycle.Point4s.Density) * liquidPart + freonDensity * twoPhasePart + 0.5*(UsageDataFreon.RefrCycle.Point3ss.Density + UsageDataFreon.RefrCycle.Point23.Density) * gasPart);
			}
		}

		/// <summary>
		/// Sets capillary lengths per step, sets the feeder diameters to 2.9625 when sizing is
		/// automatic (pdCapcDist may raise them), and returns one designation per step joined by
		/// three spaces. For example, a 0.625 inlet with distributor diameter 10, 12 circuits and
		/// the 2.9625 feeder gives D58-10-12×3_16.
		/// </summary>
		internal string distributorPd()
		{
			string pressurePD = string.Empty;
			FreonCoilDimensions.capLength = new double[] {0, 0, 0, 0, 0, 0};
			for (int step = 0; step < UsageDataFreon._stepsCount; step++)
			{
				switch (UsageDataFreon.StepsConfiguration)
				{
					case RefrigerantStepsConfiguration.OneStep:
					case RefrigerantStepsConfiguration.TwoStepsIL:
					case RefrigerantStepsConfiguration.ThreeStepsIL:
						// Single-step and IL layouts use 0.85 × OverallHeight × 0.001. FC and MC
						// layouts scale that by circuit share × step count / 2, so 24 of 96
						// circuits over four steps gives 0.25 × 4 / 2 = 0.5 of it.
						FreonCoilDimensions.capLength[step] = 0.85*FreonCoilDimensions.OverallHeight*0.001;
						break;
					case RefrigerantStepsConfiguration.TwoStepsFC:
					case RefrigerantStepsConfiguration.FourStepsMC:
					case RefrigerantStepsConfiguration.SixStepsMC:
						FreonCoilDimensions.capLength[step] = (UsageDataFreon.circuitsPerSteps[step]/
															   (double) UsageDataFreon.CircuitsNumber)*UsageDataFreon._stepsCount*(1d/2d)*0.85*
															  FreonCoilDimensions.OverallHeight*0.001;
						break;
				}
			}
			if (FreonCoilDimensions.connectionSizeAuto)
			{
				FreonCoilDimensions.feederInDiameter = new[] {2.9625, 2.9625, 2.9625, 2.9625, 2.9625, 2.9625};
			} //Be kaiso jie visada 3/16
			pdCapcDist(false);
			string[] distributorDesignation = {"", "", "", "", "", ""};
			// Digits-only inlet labels for the designation, matched by exact equality. An
			// unmatched size adds nothing after the D.
			object[,] inletSizeLabels = {{0.5, "12"}, {0.625, "58"}, {0.75, "34"}, {0.875, "78"}, {1.125, "118"}};

			for (int step = 0; step < UsageDataFreon._stepsCount; step++)
			{
				distributorDesignation[step] = "D";
				for (int j = 0; j < 5; j++)
				{
					if ((double) inletSizeLabels[j, 0] == FreonCoilDimensions.inletConnectionSize[step])
					{
						distributorDesignation[step] += (string) inletSizeLabels[j, 1];
						break;
					}
				}
				distributorDesignation[step] += "-";
				distributorDesignation[step] += FreonCoilDimensions.distribInDiameter[step];
				distributorDesignation[step] += "-";
				distributorDesignation[step] += UsageDataFreon.circuitsPerSteps[step];
				distributorDesignation[step] += "×";
				// Any feeder size other than 2.9625 is labelled 1_4.
				distributorDesignation[step] += FreonCoilDimensions.feederInDiameter[step] == 2.9625 ? "3_16" : "1_4";

				pressurePD = pressurePD + distributorDesignation[step] + "   ";
			}
			// Removes the trailing separator. With no steps the string is empty, and Remove throws
			// ArgumentOutOfRangeException.
			pressurePD = pressurePD.Remove(pressurePD.Length - 3, 3);
			return pressurePD;
		}

		/// <summary>
		/// Estimates each step's feeder and distributor drop at the actual inlet quality only,
		/// without integrating over quality. When a step's sum exceeds 80 and sizing is automatic,
		/// that step's feeder is set to 4.35. The whole calculation then runs once more with
		/// perskaiciavimas true, which blocks any further increase.
		/// </summary>
		private void pdCapcDist(bool perskaiciavimas)
		{
			bool feederIncr = false;
			var feederPd = new double[6];
			var distribPd = new double[6];
			var distributorPressurePD = new double[6];
			for (int step = 0; step < UsageDataFreon._stepsCount; step++)
			{
				// Flow through one feeder. Feeder diameters are stored in mm and converted with
				// 0.001 wherever they are used.
				var m = (UsageDataFreon.FreonoPaskirstymas[step] /UsageDataFreon.circuitsPerSteps[step]);
				var massFlux = 4*m/(Math.PI*
									 FreonCoilDimensions.feederInDiameter[step]*0.001*FreonCoilDimensions.feederInDiameter[step]*0.001);
				var reynoldsNumber5s = massFlux*FreonCoilDimensions.feederInDiameter[step]*
										0.001/UsageDataFreon.RefrCycle.Point5s.DynamicViscosity;
				double frictionFactor1;
				if (reynoldsNumber5s <= 2000) frictionFactor1 = 64/reynoldsNumber5s;
				else if (reynoldsNumber5s >= 3000) frictionFactor1 = 0.25*Math.Pow(Math.Log10(150.39/Math.Pow(reynoldsNumber5s, 0.98865) - 152.66/reynoldsNumber5s), -2);
				else frictionFactor1 = (1.1525*reynoldsNumber5s + 895)*0.00001;

				var reynoldsNumber6ss = massFlux*FreonCoilDimensions.feederInDiameter[step]*
										0.001/UsageDataFreon.RefrCycle.Point6ss.DynamicViscosity;
				double frictionFactor2;
				if (reynoldsNumber6ss <= 2000) frictionFactor2 = 64/reynoldsNumber6ss;
				else if (reynoldsNumber6ss >= 3000) frictionFactor2 = 0.25*Math.Pow(Math.Log10(150.39/Math.Pow(reynoldsNumber6ss, 0.98865) - 152.66/reynoldsNumber6ss), -2);
				else frictionFactor2 = (1.1525*reynoldsNumber6ss + 895)*0.00001;

				var dPdL1 = massFlux*massFlux/(2*
												FreonCoilDimensions.feederInDiameter[step]*
												0.001*UsageDataFreon.RefrCycle.Point5s.Density)*frictionFactor1;
				var dPdL2 = massFlux*massFlux/(2*
												FreonCoilDimensions.feederInDiameter[step]*0.001*
												UsageDataFreon.RefrCycle.Point6ss.Density)*frictionFactor2;

				// Starts from the liquid-only gradient. The multiplier below has the same form as
				// twoPhaseFrictPdEvap, evaluated at xActualQuality.
				var dPdLTp = dPdL1;

				var Ycoeficcient = Math.Sqrt(dPdL2/dPdL1);
				var Econtr = Math.Sqrt(
					1/((1 - UsageDataFreon.RefrCycle.xActualQuality)/UsageDataFreon.RefrCycle.Point5s.SurfTension
					+ UsageDataFreon.RefrCycle.xActualQuality/UsageDataFreon.RefrCycle.Point6ss.SurfTension)/(9.80665*
																												(
																													UsageDataFreon.
																														RefrCycle
																														.Point5s
																														.Density -
																													UsageDataFreon.
																														RefrCycle
																														.Point6ss
																														.Density)))/
									 (FreonCoilDimensions.feederInDiameter[step]*0.001);
				var twoPhaseFrictionFactor = (Ycoeficcient*Ycoeficcient*
					Math.Pow(UsageDataFreon.RefrCycle.xActualQuality, 3) + Math.Pow(1 - UsageDataFreon.RefrCycle.xActualQuality, 1.0/3)*
					(1 + 2*UsageDataFreon.RefrCycle.xActualQuality*(Ycoeficcient*Ycoeficcient - 1)))*
											(1 + 1.54*Math.Pow(1 - UsageDataFreon.RefrCycle.xActualQuality, 0.5)*Math.Pow(Econtr, 1.47));
				var dpTot = dPdLTp*twoPhaseFrictionFactor*0.001;

				// Feeder drop is the gradient times the cap length, so distributorPd must fill
				// capLength first.
				feederPd[step] = dpTot*FreonCoilDimensions.capLength[step];

				double areaInlet = 0.7853981633974483*Math.Pow(0.001*FreonCoilDimensions.calculatedInletHeaderInsdiameter[step], 2),
					   areaDistrib = 0.7853981633974483*Math.Pow(0.001*FreonCoilDimensions.distribInDiameter[step], 2),
					   areaFeeder = 0.7853981633974483*Math.Pow(0.001*FreonCoilDimensions.feederInDiameter[step], 2);

				var distribToInletCoefficient = areaDistrib/areaInlet;
				var feederToDistribCoefficient = areaFeeder/areaDistrib;

				// Loss coefficient 0.5(1 − r²)² for area ratio r. A ratio of 0.5 gives 0.5 × 0.75²
				// ≈ 0.281.
				var fCoeffInletDistrSum = 0.5*Math.Pow(1 - distribToInletCoefficient*distribToInletCoefficient, 2);
				var fCoeffInletFeederSum = 0.5*Math.Pow(1 - feederToDistribCoefficient*feederToDistribCoefficient, 2);
				// The header velocity is divided by the area ratio, then split across feeders by
				// the feeder-to-distributor ratio and the circuit count.
				var headerFlowMassFlux = FreonCoilDimensions.actualInletHeaderVelocity[step]/distribToInletCoefficient;
				var feederFlowMassFlux = headerFlowMassFlux/feederToDistribCoefficient/UsageDataFreon.circuitsPerSteps[step];
				// Homogeneous two-phase density at xActualQuality, used for both local losses.
				var twoPhaseKGamma = 1/((1 - UsageDataFreon.RefrCycle.xActualQuality)/UsageDataFreon.RefrCycle.Point5s.Density +
									UsageDataFreon.RefrCycle.xActualQuality/UsageDataFreon.RefrCycle.Point6ss.Density);
				var pdLocInletToDistr = twoPhaseKGamma*0.5*fCoeffInletDistrSum*headerFlowMassFlux*headerFlowMassFlux;
				var pdLocFeederInlet = twoPhaseKGamma*0.5*fCoeffInletFeederSum*feederFlowMassFlux*feederFlowMassFlux;
				distribPd[step] = 0.001*(pdLocInletToDistr + pdLocFeederInlet);

				// The threshold of 80 applies to the 0.001-scaled sum. Because the rerun passes
				// true, the bump happens at most once per top-level call.
				if ((feederPd[step] + distribPd[step]) > 80 && !perskaiciavimas && FreonCoilDimensions.connectionSizeAuto)
				{
					FreonCoilDimensions.feederInDiameter[step] = 4.35;
					feederIncr = true;
				}
				distributorPressurePD[step] = feederPd[step] + distribPd[step];
			}

			if (feederIncr)
			{
				pdCapcDist(true);
				return;
			}
		}

		/// <summary>
		/// Computes flow-share-weighted inside coefficients for the evaporator: HiTP for boiling,
		/// averaged over quality, and HiG for vapour, both stored on UsageDataFreon. Both are reset
		/// first, then each step adds its value times its share of FreonMassFlowRate, so with equal
		/// shares over three steps each step contributes one third.
		/// </summary>
		internal void HiSkaiciavimasEvap()
		{
			UsageDataFreon.HiTP = 0;
			UsageDataFreon.HiG = 0;
			// Reduced pressure: the mean of the Point5 and Point61 pressures, times 100000, over
			// the critical pressure from CoolProp.
			var Pcrefr = (0.5*(UsageDataFreon.RefrCycle.Point5.Pressure + UsageDataFreon.RefrCycle.Point61.Pressure))*100000/
						  CoolProp.Props1SI(UsageDataFreon.RefrigerantType.ToString(), "pcrit");
			_reducedPressure = Pcrefr;
			_refrMoleMass = 1000*CoolProp.Props1SI(UsageDataFreon.RefrigerantType.ToString(), "molemass");
			_phaseChangeEnthalpy = (UsageDataFreon.RefrCycle.Point6ss.Enthalpy - UsageDataFreon.RefrCycle.Point5.Enthalpy)*1000;
			double massFlux, boilingNumberEvap, massFluxEvap;
			double froudNumber, corrFactE, corrFactS;
			// Heat flux is coil capacity over the internal surface of all rows, and it is shared
			// by every step.
			double qBoiling = UsageData.CoilCapacity /(CoilDimensions._oneRowInternalSurfaceArea*UsageData.RowsNumber);
			// Pool-boiling value from reduced pressure, molar mass and heat flux, with a fixed
			// log10(1.5) term and a factor of 1.7. It does not vary with step or quality.
			double heatTransferCoefOnFinnedSideBoiling = 55*Math.Pow(
				_reducedPressure, 0.12 - 0.2*Math.Log10(1.5))
				*Math.Pow(-Math.Log10(_reducedPressure), -0.55)*Math.Pow(_refrMoleMass, -0.5)*
				Math.Pow(qBoiling, 0.67)*1.7;
			var heatTransferCoefficientEvap = new double[6];
			for (int step = 0; step < UsageDataFreon._stepsCount; step++)
			{
				massFlux = (UsageDataFreon.FreonoPaskirstymas[step] /UsageDataFreon.circuitsPerSteps[step]);
				massFluxEvap = (4 * massFlux) / (Math.PI * CoilDimensions._tubesInnerDiameter * CoilDimensions._tubesInnerDiameter);
				boilingNumberEvap = qBoiling /
				                    (massFluxEvap * _phaseChangeEnthalpy);
				froudNumber = (massFluxEvap * massFluxEvap) / (UsageDataFreon.RefrCycle.Point5s.Density *
				                                        UsageDataFreon.RefrCycle.Point5s.Density * 9.80665 * CoilDimensions._tubesInnerDiameter);
				// A liquid Froude number below 0.05 switches the integrand to the branches that
				// multiply by these factors. For Fr = 0.04, corrFactE = 0.04^0.02 ≈ 0.938 and
				// corrFactS = 0.2.
				corrFactE = Math.Pow(froudNumber, 0.1 - 2 * froudNumber);
				corrFactS = Math.Sqrt(froudNumber);
				// Averaged over quality from xActualQuality to 0.999 and divided by the span, as
				// in the evaporator friction calculation.
				double heatTransferCoefContToBubbleCycle = NumMethods.Integrate(x => twoPhaseHiEvap(froudNumber, corrFactE, corrFactS, massFluxEvap,
					heatTransferCoefOnFinnedSideBoiling, boilingNumberEvap, x), UsageDataFreon.RefrCycle.xActualQuality, 0.999, 0.001);
				heatTransferCoefContToBubbleCycle = heatTransferCoefContToBubbleCycle / (0.999 - UsageDataFreon.RefrCycle.xActualQuality);

				//Gazas
				var reynoldsNumberEvap6ss = massFluxEvap * CoilDimensions._tubesInnerDiameter / UsageDataFreon.RefrCycle.Point6ss.DynamicViscosity;
				var reynoldsNumberEvap61 = massFluxEvap * CoilDimensions._tubesInnerDiameter / UsageDataFreon.RefrCycle.Point61.DynamicViscosity;
				const double nusseltFraction = 0.023;
				// Vapour coefficients 0.023 Re^0.8 Pr^0.4 k/d at Point6ss and Point61, then
				// averaged.
				var HiEvap6ss = nusseltFraction * Math.Pow(reynoldsNumberEvap6ss, 0.8) * Math.Pow(UsageDataFreon.RefrCycle.Point6ss.PrandtlNumber, 0.4) *
								UsageDataFreon.RefrCycle.Point6ss.ThermalConductivity / CoilDimensions._tubesInnerDiameter;
				var HiEvap61 = nusseltFraction * Math.Pow(reynoldsNumberEvap61, 0.8) * Math.Pow(UsageDataFreon.RefrCycle.Point61.PrandtlNumber, 0.4) *
							   UsageDataFreon.RefrCycle.Point61.ThermalConductivity / CoilDimensions._tubesInnerDiameter;
				var HiEvapG = 0.5 * (HiEvap6ss + HiEvap61);

				UsageDataFreon.HiTP += heatTransferCoefContToBubbleCycle * UsageDataFreon.FreonoPaskirstymas[step] / UsageDataFreon.FreonMassFlowRate;
				UsageDataFreon.HiG += HiEvapG * UsageDataFreon.FreonoPaskirstymas[step] / UsageDataFreon.FreonMassFlowRate;
			}
		}

		/// <summary>
		/// Boiling coefficient at quality x: a suppression factor times the pool-boiling value,
		/// plus an enhancement factor times a convective value for the liquid part. G1 geometry
		/// multiplies the result by 2.2. x must lie strictly between 0 and 1 because of (1 − x)/x.
		/// </summary>
		private double twoPhaseHiEvap(double froudNumber, double corrFactE, double corrFactS, double massFlux,
			double boilingHncb, double boilingNumber, double x)
		{
			const double finUpdateModificationConstant = 2.2;
			// This falls as x rises, and the enhancement uses its reciprocal, so convective
			// enhancement grows with quality.
			double cFactorBubbleCycle = Math.Pow(UsageDataFreon.RefrCycle.Point6ss.Density/UsageDataFreon.RefrCycle.Point5s.Density, 0.5)
											* Math.Pow(UsageDataFreon.RefrCycle.Point5s.DynamicViscosity/UsageDataFreon.RefrCycle.Point6ss.DynamicViscosity, 0.1)
											* Math.Pow((1 - x)/x, 0.9);
			double enhFactBubbleCycle = (froudNumber < 0.05)
											? corrFactE*(1 + 24000*Math.Pow(boilingNumber, 1.16) + 1.37*Math.Pow(1/cFactorBubbleCycle, 0.86))
											: (1 + 24000*Math.Pow(boilingNumber, 1.16) + 1.37*Math.Pow(1/cFactorBubbleCycle, 0.86));
			// Reynolds number of the liquid part only, G(1 − x)d/μ, used by both the suppression
			// factor and the convective term.
			double reNoVapSiegelTermBubbleCycle = massFlux*(1 - x)*CoilDimensions._tubesInnerDiameter/
				UsageDataFreon.RefrCycle.Point5s.DynamicViscosity;
			double supprFactTermBubbleCycle = (froudNumber < 0.05)
												  ? corrFactS*
													(1/
													 (1 + 1.15e-6*Math.Pow(enhFactBubbleCycle, 2)*
													  Math.Pow(reNoVapSiegelTermBubbleCycle, 1.17)))
												  : (1/
													 (1 + 1.15e-6*Math.Pow(enhFactBubbleCycle, 2)*
													  Math.Pow(reNoVapSiegelTermBubbleCycle, 1.17)));
			var nusseltNumberOfVapour = 0.023 * Math.Pow(reNoVapSiegelTermBubbleCycle, 0.8) * Math.Pow(UsageDataFreon.RefrCycle.Point5s.PrandtlNumber, 0.4) *
										UsageDataFreon.RefrCycle.Point5s.ThermalConductivity / CoilDimensions._tubesInnerDiameter;
			var heatTransferCoefContToBubbleCycle = supprFactTermBubbleCycle*boilingHncb + enhFactBubbleCycle*nusseltNumberOfVapour;
			if (CoilDimensions.GeometryType == GeometryType.G1)
			{
				heatTransferCoefContToBubbleCycle *= finUpdateModificationConstant;
			}
			return heatTransferCoefContToBubbleCycle;
		}

		/// <summary>
		/// Condenser counterpart. It resets HiTP, HiG and HiL, sets _reducedPressure and
		/// _nCoefficient for twoPhaseHiCond, and adds each step's two-phase, vapour and liquid
		/// coefficients weighted by its flow share.
		/// </summary>
		internal void HiSkaiciavimasCond()
		{
			UsageDataFreon.HiTP = 0;
			UsageDataFreon.HiG = 0;
			UsageDataFreon.HiL = 0;
			var Pcrefr = (0.5*(UsageDataFreon.RefrCycle.Point3ss.Pressure + UsageDataFreon.RefrCycle.Point4s.Pressure))*100000/
						  CoolProp.Props1SI(UsageDataFreon.RefrigerantType.ToString(), "pcrit");
			_reducedPressure = Pcrefr;
			_nCoefficient = 0.0058 + 0.557*_reducedPressure;
			double heatTransferCoefficientCond = 0, massFlux , massFluxCond;
			var heatTransferCoefPhaseChange = new double[6];
			double reynoldsNumberCond4s, HiLt4;
			for (int i = 0; i < UsageDataFreon._stepsCount; i++)
			{
				massFlux = (UsageDataFreon.FreonoPaskirstymas[i]/UsageDataFreon.circuitsPerSteps[i]);
				massFluxCond = (4*massFlux)/(Math.PI*FreonCoilDimensions._tubesInnerDiameter*FreonCoilDimensions._tubesInnerDiameter);
				reynoldsNumberCond4s = FreonCoilDimensions._tubesInnerDiameter*massFluxCond/
									   UsageDataFreon.RefrCycle.Point4s.DynamicViscosity;
				HiLt4 = 0.023*Math.Pow(reynoldsNumberCond4s, 0.8)*Math.Pow(UsageDataFreon.RefrCycle.Point4s.PrandtlNumber, 0.4)*
						UsageDataFreon.RefrCycle.Point4s.ThermalConductivity/FreonCoilDimensions._tubesInnerDiameter;
				// Integrated over 0.001..0.999 without dividing by the span, as in
				// calculateCondDp.
				heatTransferCoefficientCond = NumMethods.Integrate(x => twoPhaseHiCond(massFluxCond, HiLt4, x), 0.001, 0.999, 0.001);

				//EA Super heated gas
				var reynoldsNumberCondFC23 = massFluxCond*FreonCoilDimensions._tubesInnerDiameter/
											 UsageDataFreon.RefrCycle.Point23.DynamicViscosity;
				var reynoldsNumberCondFC4 = massFluxCond*FreonCoilDimensions._tubesInnerDiameter/UsageDataFreon.RefrCycle.Point4.DynamicViscosity;

				// The vapour and Point4 coefficients use Pr^0.3, while HiLt4 uses Pr^0.4; HiL
				// averages HiCL with HiLt4.
				var HiFC23 = 0.023*Math.Pow(reynoldsNumberCondFC23, 0.8)*Math.Pow(UsageDataFreon.RefrCycle.Point23.PrandtlNumber, 0.3)*
							 UsageDataFreon.RefrCycle.Point23.ThermalConductivity/FreonCoilDimensions._tubesInnerDiameter;
				var HiFC3ss = 0.023*
							  Math.Pow((massFluxCond*FreonCoilDimensions._tubesInnerDiameter/UsageDataFreon.RefrCycle.Point3ss.DynamicViscosity),
								  0.8)*Math.Pow(UsageDataFreon.RefrCycle.Point3ss.PrandtlNumber, 0.3)*UsageDataFreon.RefrCycle.Point3ss.ThermalConductivity/FreonCoilDimensions._tubesInnerDiameter;
				var HiFCG = 0.5*(HiFC23 + HiFC3ss);

				var HiCL =
					0.023*Math.Pow(reynoldsNumberCondFC4, 0.8)*Math.Pow(UsageDataFreon.RefrCycle.Point4.PrandtlNumber, 0.3)*
					UsageDataFreon.RefrCycle.Point4.ThermalConductivity/FreonCoilDimensions._tubesInnerDiameter;
				var HiL = 0.5*(HiCL + HiLt4);

				UsageDataFreon.HiTP += heatTransferCoefficientCond*UsageDataFreon.FreonoPaskirstymas[i]/UsageDataFreon.FreonMassFlowRate;
				UsageDataFreon.HiG += HiFCG*UsageDataFreon.FreonoPaskirstymas[i]/UsageDataFreon.FreonMassFlowRate;
				UsageDataFreon.HiL += HiL*UsageDataFreon.FreonoPaskirstymas[i]/UsageDataFreon.FreonMassFlowRate;
			}
		}

		/// <summary>
		/// Condensing coefficient at quality x: a liquid-based value scaled by a viscosity ratio
		/// and a factor in quality and reduced pressure. When the dimensionless vapour velocity is
		/// at or below turbNumber, uptonNumber is added to it.
		/// </summary>
		private double twoPhaseHiCond(double massFlux, double HiLt4, double x)
		{
			// This falls toward zero as x nears 1. With x = 0.5 and a reduced pressure of 0.2 it
			// is 0.2^0.4 ≈ 0.525, which gives turbNumber = 0.98 × 0.788^-0.62 ≈ 1.14.
			double lockhartParam = Math.Pow(1/x - 1, 0.8)*Math.Pow(_reducedPressure, 0.4);
			double turbNumber = 0.98*Math.Pow(lockhartParam + 0.263, -0.62);
			int goodPart;
			if (x*massFlux/
					Math.Sqrt(9.80665*FreonCoilDimensions._tubesInnerDiameter*(
						UsageDataFreon.RefrCycle.Point3ss.Density)
						*(UsageDataFreon.RefrCycle.Point4s.Density - UsageDataFreon.RefrCycle.Point3ss.Density)) > turbNumber)
			{ goodPart = 1; } else { goodPart = 2; }
			// Reynolds number of the liquid part, used only in the added term.
			double reynoldsNumberCondFC4s = FreonCoilDimensions._tubesInnerDiameter * massFlux * (1 - x) /
											UsageDataFreon.RefrCycle.Point4s.DynamicViscosity;
			double uptonNumber = 1.32 * Math.Pow(reynoldsNumberCondFC4s, -1.0/3) *
								 Math.Pow(UsageDataFreon.RefrCycle.Point4s.Density*
								 (UsageDataFreon.RefrCycle.Point4s.Density - UsageDataFreon.RefrCycle.Point3ss.Density)*9.80665*
								 Math.Pow(UsageDataFreon.RefrCycle.Point4s.ThermalConductivity, 3) /Math.Pow(UsageDataFreon.RefrCycle.Point4s.DynamicViscosity, 2),
								 1.0/3);
			// The factor (1 − x)^0.8 + 3.8 x^0.76 (1 − x)^0.04 / pr^0.38 leaves only its second
			// part as x nears 1.
			double heatCoeffCond = HiLt4 * Math.Pow(UsageDataFreon.RefrCycle.Point4s.DynamicViscosity /(14*UsageDataFreon.RefrCycle.Point3ss.DynamicViscosity), _nCoefficient) *
								   (Math.Pow(1 - x, 0.8) + 3.8 * Math.Pow(x, 0.76) *  Math.Pow(1 - x, 0.04) / Math.Pow(_reducedPressure, 0.38));
			if (goodPart == 1)
			{ return heatCoeffCond; }
			else { return heatCoeffCond + uptonNumber; }
		}
	}
}

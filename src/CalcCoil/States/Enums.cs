/*
 * Declares the shared choices of the States namespace as enums with fixed integer values, plus
 * ErrorCodes, which names integer result codes. Any value stored or exchanged as a number depends
 * on these assignments.
 */
namespace CalcCoil.States
{
    public enum GeometryType { G0 = 0, G1 = 1, G2 = 2 }

    public enum CoilType { H2OM1 = 0, H2OM1CDE = 1, H2OM1CWT = 2, H2OM2 = 3, H2OM3 = 4, H2OM4 = 5, H2OM5 = 6, H2OUpBot = 7 }

    public enum InspectionSide { IS1 = 0, IS2 = 1, IS5 = 2, Left = 3 }

    public enum ReserveType { CapacityReserve = 0, SurfaceReserve = 1 }

    public enum GlycolType { NoGlycol = 0, WaterEthyleneVolume = 1, WaterEthyleneMass = 2, WaterPropyleneVolume = 3, WaterPropyleneMass = 4, Hycool30 = 5 }

    public enum RefrigerantStepsConfiguration { OneStep = 0, TwoStepsIL = 1, TwoStepsFC = 2, ThreeStepsIL = 3, FourStepsMC = 4, SixStepsMC = 5 }

    /// <summary>
    /// Freono tipas; pavadinimai - tokie, kokiais jie klausiami iš CoolProp
    /// </summary>
    public enum RefrigerantType { R410A = 0, R407C = 1, R134a = 2, R32 = 3 }

    /// <summary>
    /// FluidType and InputtedParameterType have no explicit values, so they number from 0 in
    /// declaration order, and reordering them changes their integers.
    /// </summary>
    public enum FluidType { CleanWater, WaterEthylene, WaterPropylene, WaterHycool }

    public enum InputtedParameterType { AirTemperature, Capacity, RowsNumber, WaterFlow, WaterTemperature }

    /// <summary>
    /// FoilTypeEnum starts at 2, so default(FoilTypeEnum), which is 0, matches no named member.
    /// </summary>
    public enum FoilTypeEnum { Copper_Plasma = 2, AlCopper_Plasma = 3, AlCopper_Hydrophilic = 4 }

    public static class ErrorCodes
    {
        public const int NoError = 0;
        public const int AirSpeedExceedValue = 217;
        public const int PreferredReserveNotReached = 228;
        public const int ProductiveSolutionNotFound = 242;
    }
}

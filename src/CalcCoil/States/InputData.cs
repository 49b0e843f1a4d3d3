/*
 * Bundles inlet and outlet air and water parameters into one object; the properties are given only
 * through the constructor and have no public setters.
 */
namespace CalcCoil.States
{
    public class InputData
    {
        public AirParameters AirParametersIn { get; private set; }

        public AirParameters AirParametersOut { get; private set; }

        public WaterParameters WaterParametersIn { get; private set; }

        public WaterParameters WaterParametersOut { get; private set; }


        public InputData(AirParameters airParametersIn, AirParameters airParametersOut, WaterParameters waterParametersIn, WaterParameters waterParametersOut)
        {
            AirParametersIn = airParametersIn;
            AirParametersOut = airParametersOut;
            WaterParametersIn = waterParametersIn;
            WaterParametersOut = waterParametersOut;
        }
    }
}

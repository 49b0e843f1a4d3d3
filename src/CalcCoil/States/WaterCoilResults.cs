namespace CalcCoil.States
{
    public class WaterCoilResults
    {
        public void SetResults(double _calculatedHydrPd, double _dryAirPressureDrop, double _wetAirPressureDrop, string _coilNomenclature, double _price, double _weight, double _internalVolume, double _productionTime,
            double airVelocity, double fluidVelocity, string _coilCode)
        {
            this.CalculatedWaterPressureDrop = _calculatedHydrPd;
            this.CalculatedAirDryPressureDrop = _dryAirPressureDrop;
            this.CalculatedAirWetPressureDrop = _wetAirPressureDrop;
            this.CoilNomenclature = _coilNomenclature;
            this.CalculatedPrice = _price;
            this.CoilWeight = _weight;
            this.CoilInternalVolume = _internalVolume;
            this.CoilProductionTime = _productionTime;
            this.AirVelocity = airVelocity;
            this.FluidVelocity = fluidVelocity;
            this.CoilCode = _coilCode;
        }
        public double CalculatedAirDryPressureDrop { get; private set; }
        public double CalculatedAirWetPressureDrop { get; private set; }
        public double CalculatedWaterPressureDrop { get; private set; }
        public double CalculatedPrice { get; private set; }
        public string CoilNomenclature { get; private set; }
        public double CoilWeight { get; private set; }
        public double CoilProductionTime { get; private set; }
        public double CoilInternalVolume { get; private set; }
        public double AirVelocity { get; private set; }
        public double FluidVelocity { get; private set; }
        public string CoilCode { get; private set; }
    }
}

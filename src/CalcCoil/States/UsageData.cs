namespace CalcCoil.States
{
    public class UsageData
    {
        public double CondensateFlowRate { get; private set; }

        public double PreferredHydraulicPressureDrop { get; private set; }

        public double? AirOutTemp { get; private set; }

        public double CoilCapacity { get; private set; }
        public double CoilLatentCapacity { get; private set; }
        public double CoilSensibleCapacity { get; private set; }
        public double CoilSHR { get; private set; }

        public int RowsNumber { get; private set; }
        public int CircuitsNumber { get; private set; }
        private double airVolFlowrate;
        public double AirVolFlowrate
        {
            get { return airVolFlowrate; }
            private set
            {
                airVolFlowrate = value;
                // Mass flow is updated on every volume-flow assignment: 3600 gives 1.19936.
                AirMassFlowrate = AirVolFlowrate * 1.19935927676075 / 3600;
            }
        }
        public double AirMassFlowrate { get; private set; }     // without water in it
        public int AtmPressure { get; private set; }            // atmosferos slegis [Pa]
        public double AtmPressureCorrectionFactor { get; private set; }
        public InspectionSide InspectionSide { get; private set; }

        public ReserveType ReserveType { get; private set; }
        public double MinReserveSurface { get; private set; }
        public double MinReserveCapacity { get; private set; }
        public double CalculatedReserveSurface { get; private set; }
        public double CalculatedReserveCapacity { get; private set; }

        public string ProductName { get; private set; }
        public UsageData(double airVolFlowRate,
                         double hydraulicPressureDrop,
                         double? airOutTemp,
                         double coilCapacity,
                         int rowsNumber,
                         int circuitsNumber,
                         int atmPressure,
                         InspectionSide inspSide,
                         ReserveType reserveType,
                         double reserve,
                         string productName)
        {
            AirVolFlowrate = airVolFlowRate;
            PreferredHydraulicPressureDrop = hydraulicPressureDrop;
            AirOutTemp = airOutTemp;
            // The constructor scales the input by 1000, but setCapacity stores its argument
            // unscaled.
            CoilCapacity = coilCapacity * 1000;
            RowsNumber = rowsNumber;
            CircuitsNumber = circuitsNumber;
            AtmPressure = atmPressure;
            // Equals 1 at 101325 Pa. At 90000 Pa: 1 + 2/3·(1.12583 − 1) ≈ 1.0839.
            AtmPressureCorrectionFactor = 1 + 2.0 / 3.0 * (101325.0 / AtmPressure - 1);
            this.InspectionSide = inspSide;
            this.MinReserveCapacity = 0;
            this.MinReserveSurface = 0;

            this.ReserveType = reserveType;
            // Only the minimum matching the reserve type receives the value; the other stays 0.
            if (this.ReserveType == ReserveType.CapacityReserve)
                this.MinReserveCapacity = reserve;
            if (this.ReserveType == ReserveType.SurfaceReserve)
                this.MinReserveSurface = reserve;
            this.ProductName = productName;
        }

        internal void setCapacity(double coilCapacity)
        {
            this.CoilCapacity = coilCapacity;
        }
        public void SetRowsCircuits(int rowsNumber, int circuitsNumber)
        {
            this.RowsNumber = rowsNumber;
            this.CircuitsNumber = circuitsNumber;
        }

        internal void setReserves(double capacityReserve, double surfaceReserve)
        {
            this.CalculatedReserveCapacity = capacityReserve;
            this.CalculatedReserveSurface = surfaceReserve;
        }

        internal void setMinReserves(double capacityReserve, double surfaceReserve)
        {
            this.MinReserveCapacity = capacityReserve;
            this.MinReserveSurface = surfaceReserve;
        }

        internal void setCapacities(double sensibleCapacity)
        {
            CoilSensibleCapacity = sensibleCapacity;
            // Must follow the final CoilCapacity, since latent capacity and SHR derive from it. A
            // CoilCapacity of 0 makes SHR non-finite.
            CoilLatentCapacity = CoilCapacity - CoilSensibleCapacity;
            CoilSHR = CoilSensibleCapacity / CoilCapacity;
        }

        internal void setCondensate(double condensate)
        {
            this.CondensateFlowRate = condensate;
        }
    }
}

/*
 * Pairs a signed scaler with a unit; the constructor sets both public fields together.
 */
using DRATEVEX.Common.Units;

namespace DRATEVEX.Metering.Sml.ComplexTypes
{
	public class CosemScalerUnit // COSEM-scaler-unit
	{
		public sbyte Scaler;
		public Unit Unit;

		public CosemScalerUnit(sbyte scaler, Unit unit)
		{
			Scaler = scaler;
			Unit = unit;
		}
	}
}

/*
 * Holds nullable double, DateTime and enum fields in three groups: those set by the constructor,
 * those left null, and those set to a zero value.
 */
using System;

namespace TestClasses
{
    public class PrimitiveNullables
    {
        protected double? nullableDouble;
        protected DateTime? nullableDate;
        protected Enumerated? nullableEnum;

        protected double? nullDouble = null;
        protected DateTime? nullDate = null;
        /// <summary>
        /// These hold a zero value, so HasValue is true, unlike the null fields beside them.
        /// </summary>
        protected double? nullableZeroDouble = (double?)0.0D;
        protected Enumerated? nullEnum = null;
        protected Enumerated? nullableZeroEnum = (Enumerated?)Enumerated.Zero;

        /// <summary>
        /// This constructor also leaves the three constructor-set fields null.
        /// </summary>
        public PrimitiveNullables() { }
        public PrimitiveNullables(double nnd, DateTime nndt, Enumerated ne)
        {
            nullableDouble = nnd;
            nullableDate = nndt;
            nullableEnum = ne;
        }

        public double? NullDouble { get { return nullDouble; } }
        public double? NullableDouble { get { return nullableDouble; } }
        public DateTime? NullDate { get { return nullDate; } }
        public DateTime? NullableDate { get { return nullableDate; } }
        public double? NullableZeroDouble { get { return nullableZeroDouble; } }
        public Enumerated? NullEnum { get { return nullEnum; } }
        public Enumerated? NullableZeroEnum { get { return nullableZeroEnum; } }
        public Enumerated? NullableEnum { get { return nullableEnum; } }

    }
}

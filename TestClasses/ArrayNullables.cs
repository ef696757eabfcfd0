/*
 * Holds three pairs of nullable-element arrays: rectangular double? and DateTime? matrices and a
 * jagged Enumerated? array. In each pair one field stays null and the other is set by the
 * three-argument constructor. Read-only properties expose all six fields, and the parameterless
 * constructor leaves every field null.
 */
using System;

namespace TestClasses
{
    public class ArrayNullables
    {
        protected double?[,] nullDoubleMatrix = null;
        protected double?[,] nullableDoubleMatrix;
        protected DateTime?[,] nullDateMatrix = null;
        protected DateTime?[,] nullableDateMatrix;
        protected Enumerated?[][] nullEnumMatrix = null;
        protected Enumerated?[][] nullableEnumMatrix;

        public ArrayNullables() { }
        /// <summary>
        /// The arrays are stored by reference, so later changes to the caller's arrays show through
        /// the properties.
        /// </summary>
        public ArrayNullables(double?[,] nnm, DateTime?[,] ndm, Enumerated?[][] nem) {
            nullableDoubleMatrix = nnm;
            nullableDateMatrix = ndm;
            nullableEnumMatrix = nem;
        }

        public double?[,] NullDoubleMatrix { get { return nullDoubleMatrix; } }
        public double?[,] NullableDoubleMatrix { get { return nullableDoubleMatrix; } }
        public DateTime?[,] NullDateMatrix { get { return nullDateMatrix; } }
        public DateTime?[,] NullableDateMatrix { get { return nullableDateMatrix; } }
        public Enumerated?[][] NullEnumMatrix { get { return nullEnumMatrix; } }
        public Enumerated?[][] NullableEnumMatrix { get { return nullableEnumMatrix; } }
    }
}

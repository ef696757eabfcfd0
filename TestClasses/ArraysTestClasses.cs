/*
 * Builds two-dimensional double, string, DateTime and object arrays filled with random or fixed
 * content. Regular2D and Irregular2D are abstract bases whose sized constructors call the
 * overridden CreateArray, which allocates the subclass's data field; Data exposes it. Rectangular
 * variants fill every m×n cell, while jagged variants choose each row's length by its index and
 * leave later rows null. The parameterless constructors skip CreateArray, so Data stays null.
 */
using System;

namespace TestClasses
{
    public abstract class Regular2D
    {
        protected abstract void CreateArray(int m, int n);
        /// <summary>
        /// CreateArray runs here, before the derived constructor body, so that body must not
        /// reassign data or the generated array would be lost.
        /// </summary>
        public Regular2D(int m, int n) { CreateArray(m, n); }
        public Regular2D() {}
    }

    public abstract class Irregular2D
    {
        protected abstract void CreateArray(int m);
        public Irregular2D(int m) { CreateArray(m); }
        public Irregular2D() { }
    }

    public class Regular2DDouble : Regular2D
    {
        protected double[,] data;

        protected override void CreateArray(int m, int n)
        {
            // A fresh Random per call makes the cell values differ between runs; each is
            // NextDouble scaled into the range [-1, 1).
            Random r = new Random();
            data = new double[m, n];

            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                    data[i, j] = r.NextDouble() * 2.0 - 1.0;
        }

        public Regular2DDouble(int m, int n) : base(m, n) { }
        public Regular2DDouble() { }

        public double[,] Data { get { return data; } }
    }

    public class Irregular2DDouble : Irregular2D
    {
        protected double[][] data;

        protected override void CreateArray(int m)
        {
            Random r = new Random();
            data = new double[m][];
            for (int i = 0; i < m; i++)
            {
                int n;
                // Row lengths by index are 3, 0 (an empty row, not null) and 2. Any later row gets
                // -1, so it stays null and the fill loop below does not run. With m = 4, Data
                // holds rows of length 3, 0 and 2, then a null row.
                switch (i)
                {
                    case 0: n = 3; break;
                    case 1: n = 0; break;
                    case 2: n = 2; break;
                    default: n = -1; break;
                }

                if (n >= 0) data[i] = new double[n];

                for (int j = 0; j < n; j++)
                {
                    data[i][j] = r.NextDouble() * 2.0 - 1.0;
                }
            }
        }

        public Irregular2DDouble(int m) : base(m) { }
        public Irregular2DDouble() { }

        public double[][] Data { get { return data; } }
    }

    public class Regular2DString : Regular2D
    {
        protected string[,] data;

        protected override void CreateArray(int m, int n)
        {
            Random r = new Random();
            data = new string[m, n];

            // Each cell is "str{" plus a random double plus "}", with the number formatted by
            // ToString in the current culture.
            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                    data[i, j] = "str{" + r.NextDouble().ToString() + "}";
        }

        public Regular2DString(int m, int n) : base(m, n) { }
        public Regular2DString() { }

        public string[,] Data { get { return data; } }
    }

    public class Irregular2DString : Irregular2D
    {
        protected string[][] data;

        protected override void CreateArray(int m)
        {
            Random r = new Random();
            data = new string[m][];
            for (int i = 0; i < m; i++)
            {
                int n;
                // Here row 0 and every row past index 2 stay null, while rows 1 and 2 get 2 and 3
                // random strings. With m = 2, Data is a null row followed by a row of two.
                switch (i)
                {
                    case 0: n = -1; break;
                    case 1: n = 2; break;
                    case 2: n = 3; break;
                    default: n = -1; break;
                }

                if (n >= 0) data[i] = new string[n];

                for (int j = 0; j < n; j++)
                {
                    data[i][j] = "str{" + r.NextDouble().ToString() + "}";
                }
            }
        }

        public Irregular2DString(int m) : base(m) { }
        public Irregular2DString() { }

        public string[][] Data { get { return data; } }
    }

    public class Regular2DDate : Regular2D
    {
        protected DateTime[,] data;

        protected override void CreateArray(int m, int n)
        {
            Random r = new Random();
            data = new DateTime[m, n];

            // Dates fall in 2012. Random.Next excludes its upper bound, so months run 1 to 11 and
            // days 1 to 27, which every month has.
            for (int i = 0; i < m; i++)
                for (int j = 0; j < n; j++)
                    data[i, j] = new DateTime(2012, r.Next(1, 12), r.Next(1, 28));
        }

        public Regular2DDate(int m, int n) : base(m, n) { }
        public Regular2DDate() { }

        public DateTime[,] Data { get { return data; } }
    }

    public class Irregular2DDate : Irregular2D
    {
        protected DateTime[][] data;

        protected override void CreateArray(int m)
        {
            Random r = new Random();
            data = new DateTime[m][];
            for (int i = 0; i < m; i++)
            {
                int n;
                // Lengths are 3, 4, null and 3, then null for every row past index 3.
                switch (i)
                {
                    case 0: n = 3; break;
                    case 1: n = 4; break;
                    case 2: n = -1; break;
                    case 3: n = 3; break;
                    default: n = -1; break;
                }

                if (n >= 0) data[i] = new DateTime[n];

                for (int j = 0; j < n; j++)
                    data[i][j] = new DateTime(2012, r.Next(1, 12), r.Next(1, 28));
            }
        }

        public Irregular2DDate(int m) : base(m) { }
        public Irregular2DDate() { }

        public DateTime[][] Data { get { return data; } }
    }

    public class Regular2DObject : Regular2D
    {
        protected object[,] data;

        protected override void CreateArray(int m, int n)
        {
            // Only three cells get values, so m and n must each be at least 2 or the writes throw
            // IndexOutOfRangeException. Every other cell stays null, and the set cells mix a
            // string, a Primitive and a boxed DateTime.
            data = new object[m, n];
            data[0, 1] = "data[0,1]";
            data[1, 0] = new Primitive(1, 0.0);
            data[1, 1] = new DateTime(2012, 1, 1);
        }

        public Regular2DObject(int m, int n): base(m, n) { }
        public Regular2DObject() { }

        public object[,] Data { get { return data; } }
    }
}

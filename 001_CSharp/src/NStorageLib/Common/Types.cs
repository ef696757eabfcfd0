namespace NStorage
{
	using System;
	using System.Collections.Generic;

    public static class Types
    {
        public static readonly List<Type> Primitives = new List<Type>();
    }
}

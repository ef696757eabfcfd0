/*
 * Hands out sequential unsigned IDs; the first call returns 0.
 */
namespace NStorage
{
	using System;

	public class ID64Provider
	{
		private UInt64 id;

		public UInt64 GetNextID()
		{
			return id++;
		}

		public ID64Provider()
		{
			id = 0;
		}
	}
}

/*
 * Creates objects during deserialization. A table of Creator factories, keyed by exact type, is
 * tried first, and any other type is built with Activator.CreateInstance, which also accepts
 * non-public parameterless constructors. Each new Instantiator loads the creators from
 * StreamCreators. AddCreator refuses a type that is already present, while SetCreator replaces it.
 */
namespace NStorage
{
	using System;
	using System.Collections.Generic;

	public class Creator
	{
		protected Type classType;
		protected Create create;

		public Creator(Type type, Create func)
		{
			classType = type;
			create = func;
		}

		public Create Create
		{
			get { return create; }
		}

		public Type ClassType
		{
			get { return classType; }
		}
	}

	/// <summary>
	/// Creates instances for special cases
	/// </summary>
	public class Instantiator
	{
		protected Dictionary<Type, Creator> creators;
		private static Instantiator global = new Instantiator();

		/// <summary>
		/// A failing add, such as a second creator for a type already present, is ignored, so the
		/// first creator for each type is kept.
		/// </summary>
		protected virtual void AddCreators(List<Creator> list)
		{
			for (int i = 0; i < list.Count; i++)
			{
				try
				{
					AddCreator(list[i]);
				}
				catch (Exception)
				{
				}
			}
		}

		protected virtual void AddStandardCreators()
		{
			List<Creator> creators = StreamCreators.GetCreators();
			AddCreators(creators);
		}

		public Instantiator()
		{
			creators = new Dictionary<Type, Creator>();
			AddStandardCreators();
		}

		/// <summary>
		/// Never throws: any failure, including a null descriptor or a constructor exception,
		/// returns false with instance null.
		/// </summary>
		public virtual bool Instantiate(TypeDescriptor t, out object instance)
		{
			instance = null;
			bool done = false;
			try
			{
				if (creators.ContainsKey(t.TargetType))
				{
					Creator creator = creators[t.TargetType];
					instance = creator.Create();
					done = true;
				}
				else
				{
					instance = Activator.CreateInstance(t.TargetType, true);
					done = true;
				}
			}
			catch (Exception)
			{
			}
			return done;
		}

		public virtual bool ContainsCreator(Type t)
		{
			if (creators == null) return false;
			return creators.ContainsKey(t);
		}

		public virtual void AddCreator(Creator aCreator)
		{
			if (creators.ContainsKey(aCreator.ClassType))
			{
				throw new ArgumentException("Creator type");
			}

			creators.Add(aCreator.ClassType, aCreator);
		}

		public virtual void SetCreator(Creator aCreator)
		{
			if (creators.ContainsKey(aCreator.ClassType))
			{
				creators.Remove(aCreator.ClassType);
			}
			AddCreator(aCreator);
		}

		public static Instantiator Global
		{
			get { return global; }
		}
	}
}

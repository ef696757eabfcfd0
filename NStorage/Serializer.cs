/*
 * Drives reading and writing through the stream pair supplied by a subclass. Writing:
 * PrepareSerialization builds a WriteStructure and information attributes from root. Serialize
 * then writes the format, information, optional types and objects blocks in that order. Reading:
 * PrepareDeserialization opens the reader, reads the format and information blocks and the types,
 * and keeps the reader in currentReader. Deserialize reads the objects, reconstructs them and sets
 * root. Each Prepare call must come before its matching run. TypeProvider carries this class's
 * type and storer lookups, which go to TypeRepository.Global.
 */
namespace NStorage
{
	using System;
	using System.Collections.Generic;
	using System.IO;

	public abstract class Serializer
	{
		protected object root;
		protected FormatAttributes formatAttributes;
		protected InformationAttributes infoAttributes;
		protected StoreOptions options;
		protected WriteStructure writeStructure;
		protected ReadStructure readStructure;
		protected StreamReader currentReader;

		protected abstract StreamWriter GetOutStream();
		protected abstract StreamReader GetInStream();

		protected Serializer(object data, FormatAttributes fa, StoreOptions opt)
		{
			throw new ArgumentException("DEMO version does NOT support data storing");
		}

		protected Serializer(FormatAttributes fa)
		{
			formatAttributes = fa;
		}

		#region Serialization block
		/// <summary>
		/// Clears the earlier results first, so a false return leaves writeStructure and
		/// infoAttributes null. Options are defaulted before options.UseTypeBlock is read.
		/// </summary>
		public virtual bool PrepareSerialization()
		{
			writeStructure = null;
			infoAttributes = null;
			UpdateOptions();

			bool done = false;
			if (root != null)
			{
				TypeRepository.Global.UpdateDomainTypes();
				TypeProvider tp = new TypeProvider(GetType, GetGeneric, GetStorer);
				writeStructure = new WriteStructure();
				writeStructure.CreateStructure(root, tp, options.UseTypeBlock);
				infoAttributes = new InformationAttributes(writeStructure.RootTypeName, writeStructure.ItemCount, writeStructure.TypeCount);
				done = true;
			}
			return done;
		}

		/// <summary>
		/// The writer is disposed after use. Any exception, including one from running before
		/// PrepareSerialization, gives false.
		/// </summary>
		public bool Serialize()
		{
			bool done = false;
			try
			{
				using (StreamWriter r = GetOutStream())
				{
					done = DoSerialize(r);
				}
			}
			catch (Exception)
			{
				done = false;
			}
			return done;
		}
		#endregion

		#region Deserialization block
		/// <summary>
		/// The types block is read even when the format or information block failed, but in that
		/// case the reader is then closed. On success it stays open for Deserialize.
		/// </summary>
		public virtual bool PrepareDeserialization()
		{
			bool rl = false;
			root = null;
			try
			{
				currentReader = GetInStream();
				if (currentReader != null)
				{
					rl = ReadFormat(currentReader);
					if (rl)
					{
						rl = ReadInformation(currentReader);
					}

					TypeRepository.Global.UpdateDomainTypes();
					TypeProvider tp = new TypeProvider(GetType, GetGeneric, GetStorer);
					readStructure = new ReadStructure(tp);
					readStructure.ReadBlockBegin = readStructure.ReadTypes(currentReader);
					if (!rl) currentReader.Close();
				}
			}
			catch (Exception)
			{
				if (currentReader != null) currentReader.Close();
				rl = false;
			}
			return rl;
		}

		/// <summary>
		/// Disposes currentReader, so each PrepareDeserialization supports one Deserialize.
		/// Reconstruction runs even when reading the objects failed; the result is true only if
		/// both succeed.
		/// </summary>
		public bool Deserialize()
		{
			bool done = false;
			try
			{
				using (StreamReader r = currentReader)
				{
					bool rl = DoDeserialize(r);
					bool sd = ReconstructData();
					done = rl && sd;
				}
			}
			catch (Exception)
			{
				done = false;
			}
			return done;
		}
		#endregion

		#region Common Serializer and Deserializer
		protected virtual void UpdateOptions()
		{
			if (options == null)
			{
				options = StoreOptions.Default();
			}
		}

		/// <summary>
		/// Matches each record to a stored property by name and ignores names with no match.
		/// Returns true if at least one value was set.
		/// </summary>
		protected virtual bool SetBlockAttributeValues(SimpleBlockDataRecord blockdata, Attributes block)
		{
			bool found = false;
			if (blockdata != null && blockdata.Records != null && blockdata.Records.Count > 0)
			{
				List<System.Reflection.PropertyInfo> ps;
				Utilities.GetStoredProperties(block, out ps);
				for (int i = blockdata.Records.Count, j = 0; j < i; j++)
				{
					SimplePropertyDataRecord spd = blockdata.Records[j] as SimplePropertyDataRecord;
					if (spd != null)
					{
						System.Reflection.PropertyInfo pinfo = Utilities.FindProperty(ps, spd.Name);
						if (pinfo != null)
						{
							bool b = Utilities.SetPrimitivePropertyValue(block, pinfo, spd.Value);
							if (b)
							{
								found = true;
							}
						}
					}
				}
			}
			return found;
		}

		/// <summary>
		/// Finds the block, reads its values and applies them to the attributes. A missing block, a
		/// read failure or an exception gives false.
		/// </summary>
		protected virtual bool ReadBlockAttributes(StreamReader reader, SimpleBlockDataRecord blockdata, Attributes block)
		{
			bool found = false;
			try
			{
				found = blockdata.Find(reader);
				if (found)
				{
					found = blockdata.ReadPropertyValues(reader);
					if (found)
					{
						found = SetBlockAttributeValues(blockdata, block);
					}
				}
			}
			catch (Exception)
			{
				found = false;
			}
			return found;
		}

		protected virtual bool ReadFormat(StreamReader reader)
		{
			FormatDataRecord formdata = new FormatDataRecord();
			return ReadBlockAttributes(reader, formdata, formatAttributes);
		}

		protected virtual bool ReadInformation(StreamReader reader)
		{
			InformationDataRecord infodata = new InformationDataRecord();
			// A fresh attributes object replaces any earlier one on every read.
			infoAttributes = new InformationAttributes();
			return ReadBlockAttributes(reader, infodata, infoAttributes);
		}

		protected virtual bool GetType(string name, out Type type)
		{
			type = TypeRepository.Global.FindType(name);
			return type != null;
		}

		protected virtual bool GetGeneric(string name, out Type type)
		{
			type = TypeRepository.Global.FindGenericType(name);
			return type != null;
		}

		protected virtual bool GetStorer(Type target, out Type storer)
		{
			storer = null;
			Storers.StorerReg sd = TypeRepository.Global.FindStorer(target);
			bool found = sd != null;
			if (found)
			{
				storer = sd.DataClass;
			}
			return found;
		}
		#endregion

		#region Serialize doing
		/// <summary>
		/// Returns true once every block is written; exceptions propagate to Serialize, which turns
		/// them into false.
		/// </summary>
		protected virtual bool DoSerialize(StreamWriter w)
		{
			writeStructure.CreateDataRecords();
			List<BaseObjectDataRecord> lst = writeStructure.GetRecords();

			AttributeItem fItem = new AttributeItem(formatAttributes);
			FormatDataRecord fdata = new FormatDataRecord(fItem.PropertyRecords);
			fdata.Write(w);

			AttributeItem iItem = new AttributeItem(infoAttributes);
			InformationDataRecord idata = new InformationDataRecord(iItem.PropertyRecords);
			idata.Write(w);

			if (options.UseTypeBlock)
			{
				TypesDataRecord ts = new TypesDataRecord(writeStructure.ReferenceTypes);
				ts.Write(w);
			}

			ObjectsDataRecord oa = new ObjectsDataRecord(lst);
			oa.Write(w);
			w.Flush();
			return true;
		}
		#endregion

		#region Deserialize doing
		protected virtual bool DoDeserialize(StreamReader r)
		{	
			return ReadObjectBlock(r);
		}

		protected virtual bool ReadObjectBlock(StreamReader reader)
		{
			return readStructure.Read(reader, Instantiator.Global);
		}

		protected virtual bool ReconstructData()
		{
			bool done = readStructure.Reconstruct();
			root = readStructure.RootObject;
			return done;
		}
		#endregion

		#region Properties
		public WriteStructure WriteStructure
		{
			get { return writeStructure; }
		}

		public ReadStructure ReadStructure
		{
			get { return readStructure; }
		}

		public object Root
		{
			get { return root; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// The read structure is checked first, so after a deserialization the write-side errors
		/// are not reported. Returns null when neither structure exists.
		/// </summary>
		public List<BaseObjectDataItem> GetErrorInformation()
		{
			List<BaseObjectDataItem> lst = null;
			if (readStructure != null)
			{
				lst = readStructure.GetErrorItems();
			}
			else if (writeStructure != null)
			{
				lst = writeStructure.GetErrorItems();
			}
			return lst;
		}
		#endregion
	}

	/// <summary>
	/// Bundles the three lookup delegates that the read and write structures use to resolve types
	/// and storers.
	/// </summary>
	public class TypeProvider
	{
		protected TypeGetter standardGetter;
		protected TypeGetter genericGetter;
		protected StorerGetter storerGetter;

		public TypeGetter Standard
		{
			get { return standardGetter; }
		}

		public TypeGetter Generic
		{
			get { return genericGetter; }
		}

		public StorerGetter Storer
		{
			get { return storerGetter; }
		}

		public TypeProvider(TypeGetter standard, TypeGetter generic, StorerGetter storer)
		{
			standardGetter = standard;
			genericGetter = generic;
			storerGetter = storer;
		}
	}
}

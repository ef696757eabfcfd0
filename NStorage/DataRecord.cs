using System.Collections.Generic;
using System.IO;
using NStorage.Storers;

// Записи данных: каждая отвечает за своё поле информации, даже "содержательные" записи (например, блок имён)

namespace NStorage
{
    /// <summary>
    /// Абстрактный тип записи данных - запись, записываемая в блоке данных, перед разделителем "конец строки".
    /// </summary>
    public abstract class DataRecord
    {
        public abstract void Write(StreamWriter target);
    }

    /// <summary>
    /// Структурированный DataRecord - тот, который сам отвечает за свои разделители.
    /// </summary>
    public abstract class StructuredDataRecord : DataRecord
    {
        /// <summary>
        /// Write always runs BeginWrite, WriteData and EndWrite in that order, so subclasses
        /// provide only the pieces.
        /// </summary>
        protected abstract void BeginWrite(StreamWriter target);
        public override void Write(StreamWriter target)
        {
            BeginWrite(target);
            WriteData(target);
            EndWrite(target);
        }
        protected abstract void EndWrite(StreamWriter target);
        protected abstract void WriteData(StreamWriter target);
    }

    /// <summary>
    /// Структурированный DataRecord, представители которого записываются в строку.
    /// </summary>
    public abstract class ListDataRecord : StructuredDataRecord
    {
        protected List<DataRecord> records;
        /// <summary>
        /// Child records are written in list order. A null list writes nothing between the markers.
        /// </summary>
        protected override void WriteData(StreamWriter target)
        {
            if (records != null)
            {
                int s = records.Count;
                for (int i = 0; i < s; i++)
                {
                    records[i].Write(target);
                }
            }
        }
        public List<DataRecord> Records
        {
            get
            {
                if (records == null)
                {
                    records = new List<DataRecord>();
                }

                return records;
            }
        }
    }

    /// <summary>
    /// Абстрактный блок данных. Может содержать SimplePropertyDataRecords, DataRecord.
    /// </summary>
    public abstract class BlockDataRecord : ListDataRecord
    {
        protected abstract bool SeparateLine();
        protected override void BeginWrite(StreamWriter target)
        {
            if (SeparateLine())
            {
                target.WriteLine();
            }
            // Example: a blank line when SeparateLine is true, then "[BLOCK:TYPES]".
            target.WriteLine('[' + "BLOCK" + ':' +
                GetName() + ']');
        }
        protected override void EndWrite(StreamWriter target)
        {
            // Example: "[BLOCKEND:TYPES]". The name must match the opening marker for
            // ReadPropertyValues to succeed.
            target.WriteLine('[' + "BLOCKEND" + ':' +
                GetName() + ']');
        }
        protected abstract string GetName();
        /// <summary>
        /// Ищет и читает блок с текущим именем из потока. На выходе - поток установлен на первой строке после конца блока или остановлен где происходит ошибка.
        /// </summary>
        /// <param name="reader">Поток для чтения</param>
        /// <returns>Найден ли нужный блок</returns>
        public bool Find(StreamReader reader)
        {
            return Utilities.FindBlock(reader, Name);
        }

        public string Name
        {
            get { return GetName(); }
        }
    }

    /// <summary>
    /// Простой блок данных - пара параметр - значение в одной строке.
    /// </summary>
    public abstract class SimpleBlockDataRecord : BlockDataRecord
    {
        public SimpleBlockDataRecord(List<SimplePropertyDataRecord> properties)
            :base()
        {
            // The list is copied, so later changes to properties do not affect the block. A null
            // list throws here.
            records = new List<DataRecord>(properties);
        }

        public SimpleBlockDataRecord()
        {
        }
        /// <summary>
        /// Reads property lines after the block header, which must already be consumed, for example
        /// by Find. Records are replaced even on failure. Returns true only when
        /// "[BLOCKEND:&lt;Name&gt;]" is reached. Any other marker, an unrecognised line, or the end
        /// of the stream returns false.
        /// </summary>
        public bool ReadPropertyValues(StreamReader reader)
        {
            bool sres = false;
            records = new List<DataRecord>();
            string sngLine = null;
            while ((sngLine = reader.ReadLine()) != null)
            {
                if (!Utilities.IsEmptyLine(sngLine)) // Пустая строка не является причиной остановить чтение
                {
                    string key, val;
                    if (Utilities.IsBlockConstraint(sngLine, out key, out val))
                    {
                        // Determine if this is the end block sequence
                        if (Utilities.IsBlockEnd(key))
                        {
                            if (val == Name)
                            {
                                sres = true;
                            }
                        }

                        // Any block marker stops reading, including a nested block start or the
                        // end of another block.
                        break; // Всё - строка просмотрена, информация прочитана
                    }
                    else if (Utilities.IsValueString(sngLine, out key, out val))
                    {
                        SimplePropertyDataRecord ppr = new SimplePropertyDataRecord(key, val);
                        records.Add(ppr);
                    }
                    else
                    {
                        sres = false;
                        break; 
                    }
                }
            }

            return sres;
        }
    }

    public class FormatDataRecord : SimpleBlockDataRecord
    {
        protected override bool SeparateLine()
        {
            return false;
        }
        protected override string GetName()
        {
            return "FORMAT";
        }
        public FormatDataRecord(List<SimplePropertyDataRecord> properties)
            : base(properties)
        {
        }

        public FormatDataRecord()
        {

        }
    }

    public class InformationDataRecord : SimpleBlockDataRecord
    {
        protected override bool SeparateLine()
        {
            return true;
        }
        protected override string GetName()
        {
            return "INFORMATION";
        }
        public InformationDataRecord(List<SimplePropertyDataRecord> properties)
            : base(properties)
        {
        }
        public InformationDataRecord()
        {

        }
    }

    /// <summary>
    /// Блок данных с типами.
    /// </summary>
    public class TypesDataRecord : BlockDataRecord
    {
        protected override bool SeparateLine()
        {
            return true;
        }

        protected override string GetName()
        {
            return "TYPES";
        }

        /// <summary>
        /// A null list gives an empty block. Types whose reference is an ErrorTypeDescriptor are
        /// left out, which matches WriteStructure never giving them ids.
        /// </summary>
        public TypesDataRecord(List<ReferenceTypeDescriptor> types)
        {
            records = new List<DataRecord>();
            if (types == null)
            {
                return;
            }

            int size = types.Count;
            for (int i = 0; i < size; i++)
            {
                ReferenceTypeDescriptor td = types[i];
                if (!(td.Reference is ErrorTypeDescriptor))
                {
                    TypeItemRecord tir = new TypeItemRecord(td.TypeID, td.FullName);
                    records.Add(tir);
                }
            }
        }
        public TypesDataRecord()
        {
        }
    }

    public class ObjectsDataRecord : BlockDataRecord
    {
        public ObjectsDataRecord(List<BaseObjectDataRecord> objects)
        {
            // objects must not be null. The List constructor throws on null.
            records = new List<DataRecord>(objects);
        }

        public ObjectsDataRecord()
        {
            
        }
        protected override bool SeparateLine()
        {
            return true;
        }
        protected override string GetName()
        {
            return "OBJECTS";
        }

        /// <summary>
        /// A blank line follows the header and precedes the end marker, so objects are set apart
        /// from the markers.
        /// </summary>
        protected override void BeginWrite(StreamWriter target)
        {
            base.BeginWrite(target);
            target.WriteLine(); // Separate to contents
        }
        protected override void EndWrite(StreamWriter target)
        {
            target.WriteLine(); // Separate to contents

            base.EndWrite(target);   
        }
    }
}

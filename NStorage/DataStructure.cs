/*
 * Builds the in-memory model that an object graph is written from: type descriptors, optional
 * numbered reference descriptors, and one data item per stored object, string or boxed primitive.
 * DataStructure holds those lists and their lookups. WriteStructure fills them by walking the
 * graph from a root with reflection, giving each new item an ID from dataIDs and reusing the item
 * for a non-struct object it has already met, so shared and cyclic references are stored once.
 * Calls run in order: CreateStructure, then CreateDataRecords, then WriteDataRecords or
 * GetRecords.
 */
using System;
using System.Collections.Generic;
using NStorage.Storers;
using System.IO;
using System.Reflection;

namespace NStorage
{
    public class DataStructure
    {
        protected List<TypeDescriptor> types;
        protected List<ReferenceTypeDescriptor> referenceTypes;
        protected List<BaseObjectDataItem> items;
        protected TypeProvider typeProvider;

        /// <summary>
        /// Replaces all lists with empty ones; WriteStructure extends this to reset its reference
        /// table and ID counters.
        /// </summary>
        protected virtual void ClearStructure()
        {
            this.types = new List<TypeDescriptor>();
            this.referenceTypes = new List<ReferenceTypeDescriptor>();
            this.items = new List<BaseObjectDataItem>();
        }

        /// <summary>
        /// Linear search by exact System.Type; returns null when the list has not been created or
        /// nothing matches.
        /// </summary>
        protected virtual TypeDescriptor FindTypeDescriptor(System.Type type)
        {
            if (this.types == null)
            {
                return null;
            }

            return this.types.Find(new Predicate<TypeDescriptor>(delegate(TypeDescriptor x)
            {
                return (x.TargetType == type);
            }));
        }

        protected virtual TypeDescriptor FindTypeDescriptor(string type)
        {
            if (this.types == null)
            {
                return null;
            }

            return this.types.Find(new Predicate<TypeDescriptor>(delegate(TypeDescriptor x)
            {
                return (x.FullName == type);
            }));
        }

        protected virtual ReferenceTypeDescriptor FindReferenceDescriptor(ulong id)
        {
            if (this.referenceTypes == null)
            {
                return null;
            }

            return this.referenceTypes.Find(new Predicate<ReferenceTypeDescriptor>(delegate(ReferenceTypeDescriptor x)
            {
                return (x.TypeID.ID == id);
            }));
        }

        /// <summary>
        /// Adds the descriptor and, recursively, any internal types it reports that
        /// FindTypeDescriptor does not already know, so each type is added once. The check goes
        /// through the overridable lookup, so in WriteStructure with type references on it searches
        /// referenceTypes.
        /// </summary>
        protected virtual void AddTypeDescriptor(TypeDescriptor type)
        {
            this.types.Add(type);

            if (type.HasInternalTypes())
            {
                List<TypeDescriptor> tmp = type.GetInternalTypes();

                if ((tmp != null) && (tmp.Count > 0))
                {
                    for (int i = 0; i < tmp.Count; i++)
                    {
                        TypeDescriptor et = this.FindTypeDescriptor(tmp[i].TargetType);
                        if (et == null)
                        {
                            this.AddTypeDescriptor(tmp[i]);
                        }
                    }
                }
            }

        }


        protected virtual TypeDescriptor CreateTypeDescriptor(System.Type type)
        {
            return TypeDescriptor.CreateTypeDescriptor(type);
        }

        /// <summary>
        /// Find-or-create. The second lookup after adding is needed because a derived
        /// FindTypeDescriptor can return a different object than the one created, such as the
        /// ReferenceTypeDescriptor wrapper WriteStructure adds when type references are on.
        /// </summary>
        protected TypeDescriptor GetTypeDescriptor(System.Type type)
        {
            TypeDescriptor t = this.FindTypeDescriptor(type);
            if (t == null)
            {
                t = this.CreateTypeDescriptor(type);
                this.AddTypeDescriptor(t);
                t = this.FindTypeDescriptor(type);
            }

            return t;
        }

        public ulong TypeCount
        {
            get { return (this.types == null)?0:(ulong)this.types.Count; }
        }
        
        public ulong ItemCount
        {
            get { return (this.items == null)?0:(ulong)this.items.Count; }
        }

        public List<TypeDescriptor> Types
        {
            get { return this.types; }
        }

        public List<ReferenceTypeDescriptor> ReferenceTypes
        {
            get { return this.referenceTypes; }
        }

        public List<BaseObjectDataItem> Items
        {
            get { return this.items; }
        }

        /// <summary>
        /// Collects error items as they are. For objects with error fields it builds a new
        /// ObjectDataItem with the same ID and type holding only those fields. Returns null, not an
        /// empty list, when there are no errors.
        /// </summary>
        public List<BaseObjectDataItem> GetErrorItems()
        {
            List<BaseObjectDataItem> result = null;
            if (this.items != null)
            {
                int maxi = this.items.Count;
                for (int i = 0; i < maxi; i++)
                {                    
                    BaseObjectDataItem tmp = null;
                    if (this.items[i] is ErrorObjectDataItem)
                    {
                        tmp = this.items[i];
                    }
                    else
                    {
                        ObjectDataItem obj = this.items[i] as ObjectDataItem;
                        if ((obj != null) && (obj.HasErrorFields))
                        {
                            List<FieldDataItem> ff = obj.GetErrorFields();
                            ObjectDataItem tmp2 = new ObjectDataItem(obj.ID64, obj.Type);
                            tmp2.Fields.AddRange(ff);
                            tmp = tmp2;
                        }
                    }

                    if (tmp != null)
                    {
                        if (result == null)
                        {
                            result = new List<BaseObjectDataItem>();
                        }
                        result.Add(tmp);
                    }
                }
            }

            return result;
        }

    

    }

    public class WriteStructure : DataStructure
    {
        /// <summary>
        /// Separate counters: dataIDs numbers data items and typeIDs numbers reference type
        /// descriptors; ClearStructure recreates both.
        /// </summary>
        protected ID64Provider dataIDs;
        protected ID64Provider typeIDs;
        /// <summary>
        /// Maps each non-struct object already visited to its item. Lookups use the dictionary's
        /// default key comparison, so one object, or objects its type's Equals calls equal, map to
        /// a single item.
        /// </summary>
        protected Dictionary<Object, ObjectDataItem> references;
        protected bool useTypeReferences;

        protected override void ClearStructure()
        {
            base.ClearStructure();
            this.references = new Dictionary<object, ObjectDataItem>();
            this.dataIDs = new ID64Provider();
            this.typeIDs = new ID64Provider();
        }

        protected override void AddTypeDescriptor(TypeDescriptor type)
        {
            base.AddTypeDescriptor(type);

            // With type references on, each non-error descriptor also gets a
            // ReferenceTypeDescriptor with the next type ID; error descriptors are kept only in
            // the plain list.
            if (useTypeReferences)
            {
                if (type is ErrorTypeDescriptor)
                {
                    return;
                }
                ulong id = typeIDs.GetNextID();
                ReferenceTypeDescriptor tmp = new ReferenceTypeDescriptor(type, new ID64(id));
                this.referenceTypes.Add(tmp);
            }
        }

        protected override TypeDescriptor FindTypeDescriptor(System.Type type)
        {
            TypeDescriptor result;

            // With type references on, lookups return the reference wrapper instead of the plain
            // descriptor.
            if ((useTypeReferences) && (referenceTypes != null))
            {
                result = this.referenceTypes.Find(delegate(ReferenceTypeDescriptor x)
                {
                    return (x.TargetType == type);
                });
            }
            else
            {
                result=base.FindTypeDescriptor(type);
            }

            return result;
        }

        protected ObjectDataItem FindReference(Object value)
        {

            ObjectDataItem result = null;

            if (this.references.ContainsKey(value))
            {
                result = this.references[value];
            }

            return result;
        }

        /// <summary>
        /// Returns the descriptor of the declared field or property type; any other member kind,
        /// including a null info, gives null.
        /// </summary>
        protected TypeDescriptor GetTypeByInfo(System.Reflection.MemberInfo info)
        {
            TypeDescriptor result = null;

            if (info is System.Reflection.FieldInfo)
            {
                result = 
                    this.GetTypeDescriptor((info as System.Reflection.FieldInfo).FieldType);
            }
            else if (info is System.Reflection.PropertyInfo)
            {
                result =
                    this.GetTypeDescriptor((info as System.Reflection.PropertyInfo).PropertyType);
            }
            return result;
        }

        /// <summary>
        /// Wraps value in a field or property member item named after info; other member kinds give
        /// null.
        /// </summary>
        protected MemberDataItem GetMemberByInfo(System.Reflection.MemberInfo info, MemberValueDataItem value)
        {
            MemberDataItem item = null;
            TypeDescriptor itemtype = this.GetTypeByInfo(info);

            if (info is System.Reflection.FieldInfo)
            {
                item = new FieldDataItem(Utilities.GetMemberName(info), itemtype, value);
            }
            else if (info is System.Reflection.PropertyInfo)
            {
                item = new PropertyDataItem(Utilities.GetMemberName(info), itemtype, value);
            }
            return item;
        }

        /// <summary>
        /// Unwraps a ReferenceTypeDescriptor to reach the array descriptor; the result is null if t
        /// is not an array descriptor either way.
        /// </summary>
        protected ArrayTypeDescriptor GetArrayDescriptor(TypeDescriptor t)
        {
            if (t is ReferenceTypeDescriptor)
            {
                return (t as ReferenceTypeDescriptor).Reference as ArrayTypeDescriptor;
            }

            return t as ArrayTypeDescriptor;
                
        }

        /// <summary>
        /// Returns true only when a new item was created, which tells the caller to walk the
        /// object's fields; a repeat visit returns false, so cycles stop here. Values whose type is
        /// a struct are never looked up or added to references, so each occurrence gets its own
        /// item. When root is given, a member pointing at item (null for a null node) is added to
        /// it.
        /// </summary>
        protected bool AddReference(object node, TypeDescriptor t, System.Reflection.MemberInfo info, ObjectDataItem root, out ObjectDataItem item)
        {
            item = null;
            bool result = false;

            if (node != null)
            {
                // find referenced data only for non data struct items
                bool searchreference = !(Utilities.IsStruct(t.TargetType));

                if (searchreference)
                    item = this.FindReference(node);

                // If data is not found create and store it into collection
                if (item == null)
                {
                    item = new ObjectDataItem(this.dataIDs.GetNextID(), node, t);
                    this.items.Add(item);
                    result = true;

                    if (searchreference)
                        this.references.Add(node, item);
                }
            }

            // if data has a parent member attach a reference to it
            if (root != null)
            {
                MemberValueReference mvr = new MemberValueReference(t, item);
                MemberDataItem fitem = this.GetMemberByInfo(info, mvr);
                root.Fields.Add(fitem);
            }


            return result;
        }

        /// <summary>
        /// Records node according to the storage kind of type, its runtime type; dtype is the
        /// declared type of the member holding it. info and root name that member and its owning
        /// item, and both are null for the root object and for array elements. Returns the created
        /// or reused item, or null where the value is kept inline or not stored as an item.
        /// </summary>
        protected BaseObjectDataItem AddStructureElement(object node, System.Type type, System.Type dtype, System.Reflection.MemberInfo info, ObjectDataItem root)
        {
            BaseObjectDataItem result = null;

             // get type info - type
            TypeDescriptor t = GetTypeDescriptor(type);
           
            // get type info - member type
            TypeDescriptor mt = GetTypeDescriptor(dtype);
 
            switch (t.StorageType)
            {

                #region node_Structured

                case Stored.Structured:
                    {

                        ObjectDataItem item = null;

                        // added is false for an object already seen, so each object's fields are
                        // walked only once.
                        bool  added= AddReference(node, t, info,root, out item);
                        result = item;

                        if (added && node!=null)
                        {                        
                           
                            // process all fields
                            List<System.Reflection.FieldInfo> fields;

                            #region ObjectStorer
                                Type nodetype = t.TargetType;
                                Object nnode = node;
                                System.Type storerType;
                                NStorage.Storers.Storer storer;

                                // If the type provider names a storer type, an instance built with
                                // node as its constructor argument is walked in place of node, so
                                // the storer's fields are what get stored.
                                if ((typeProvider != null) && (typeProvider.Storer!=null) && 
                                (typeProvider.Storer(nodetype,out storerType)))
                                {
                                    storer = Activator.CreateInstance(storerType, new object[] { node }) as NStorage.Storers.Storer;
                                    nnode = storer;
                                    nodetype = storerType;
                                }

                            #endregion ObjectStorer

                            int count = Utilities.GetAllFields(nodetype, out fields);                                      

                            
                            if (count > 0)
                            {
                                for (int i = 0; i < fields.Count; i++)
                                {


                                    try
                                    {
                                        System.Type ttype; // member type
                                        System.Type dttype; // declared member type

                                        Object fieldvalue = fields[i].GetValue(nnode);
                                        // The runtime type of a non-null value decides how it is
                                        // stored; for null the declared type is used instead.
                                        dttype = fields[i].FieldType;
                                        
                                        if (fieldvalue != null)
                                        {
                                            ttype = fieldvalue.GetType();
                                        }
                                        else
                                        {
                                            ttype = dttype;
                                        }

                                        if (Utilities.TypeNotStored(ttype))
                                        {
                                            continue;
                                        }

                                        // Check if type is supported
                                        if (Utilities.TypeNotSupported(ttype))
                                        {
                                            // An unsupported type becomes an error field carrying
                                            // the descriptor's text, and the walk continues.
                                            TypeDescriptor dtypedesc = GetTypeDescriptor(ttype);
                                            FieldDataItem errfield = new FieldDataItemUnsupportedTypeError(Utilities.GetMemberName(fields[i]), dtypedesc, dtypedesc.ToString());
                                            item.Fields.Add(errfield);
                                            continue;
                                        }

                                        // Fields marked with the NonSerialized attribute are
                                        // skipped; the rest are added with this object's item as
                                        // their parent.
                                        if (!fields[i].IsNotSerialized)
                                        {                                      
                                            AddStructureElement(fieldvalue, ttype,dttype, fields[i], item);    
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure reading or storing one field is recorded as an
                                        // exception error field on this object, and the loop
                                        // continues with the next field.
                                        if (item != null)
                                        {
                                           FieldDataItem exfield=new FieldDataItemExceptionError(ex);
                                           item.Fields.Add(exfield);
                                        }
                                    }

                                }
                            }
                                

                        }

                    }
                    break;

                #endregion node_Structured

                #region node_Stream

                case Stored.Stream:

                    // Streams get no item of their own; the member holds the stream directly, and
                    // is added only when there is a parent.
                    if (root != null)
                    {
                        MemberValueStream mvs = new MemberValueStream(t, node as System.IO.Stream);
                       MemberDataItem mitem= this.GetMemberByInfo(info,mvs);                       
                        root.Fields.Add(mitem);
                    }

                    break;

                #endregion node_Stream

                #region node_Array

                case Stored.Array:
                    {
                        ArrayTypeDescriptor tmp = GetArrayDescriptor(t);
                        

                        // Arrays are recorded only as a member of a parent. With root null, as for
                        // the root object or an element of another array, this case adds nothing.
                        if (root != null)
                        {
                            Array arr = node as Array;
                            
                            MemberValueArray mva = new MemberValueArray(tmp, arr);
                            MemberDataItem mitem = GetMemberByInfo(info, mva);
                            root.Fields.Add(mitem);

                            // When the array value keeps a container for its elements, every index
                            // is visited in order. Each element's result from AddStructureElement
                            // is stored at the same position in that container. The LongLength
                            // check skips the walk for an empty container.
                            if (mva.ReferencesContainer != null)
                            {
                                int[] indexes = mva.Dimension.CreateIndexes();
                                bool exist = mva.ReferencesContainer.LongLength > 0;
                                
                                Type elementtype=tmp.ElementTypeDescriptor.TargetType;

                                while (exist)
                                {
                                    object item;

                                    if (mva.Dimension.GetItem(arr, indexes, out item))
                                    {
                                        Type itemtype;
                                        if (item == null)
                                        {
                                            // A null element is typed by the array's declared
                                            // element type.
                                            itemtype = elementtype;
                                        }
                                        else
                                        {
                                            itemtype = item.GetType();
                                        }

                                        BaseObjectDataItem obj = this.AddStructureElement(item, itemtype, elementtype, 
                                            null, null);                                        



                                        mva.Dimension.SetItem(mva.ReferencesContainer, indexes, obj);
                                    }                                    

                                    exist = mva.Dimension.IncreaseIndex(ref indexes);
                                }
                                
                                



                            }

                        }

                    }
                    break;

                #endregion node_Array

                #region node_String

                case Stored.String:
                    {

                        
                        // Strings are not shared: every non-null string gets a new StringDataItem,
                        // and the member points at it or at null.
                        StringDataItem item = null;

                        if (node != null)
                        {
                            item = new StringDataItem(this.dataIDs.GetNextID(), node as string,t);
                            result = item;
                            items.Add(item);                            
                        }

                        if (root != null)
                        {
                            MemberValueReference mvr = new MemberValueReference(t, item);
                            MemberDataItem fitem = GetMemberByInfo(info, mvr);
                            root.Fields.Add(fitem);
                        }

                    }
                    break;

                #endregion node_String

                #region node_Primitive

                case Stored.Primitive:
                    {
                        MemberValueDataItem mv=null;
                        // A primitive held in a member whose declared type is Structured, such as
                        // a boxed value, gets its own PrimitiveObjectDataItem, and the member
                        // refers to it under the declared type. Otherwise the value is stored
                        // inline in the member.
                        if ((mt != null) && (mt.StorageType == Stored.Structured))
                        {                
                            BaseObjectDataItem psdi = new PrimitiveObjectDataItem(this.dataIDs.GetNextID(), node, t);
                            result=psdi;
                            items.Add(psdi);
                            mv = new MemberValueReference(mt, psdi);
                        }
                        else
                        {
                            mv = new MemberValueValue(t, node);
                        }

                        if (root != null)
                        {                            
                            MemberDataItem mdi=GetMemberByInfo(info, mv);
                            root.Fields.Add(mdi);
                        }
                    }

                    break;

                #endregion node_Primitive

            }

            return result;
        }

        /// <summary>
        /// Sets the flag before ClearStructure so the new lists are used in the chosen mode, and a
        /// null root leaves an empty structure. The root has no parent, so when it is a structured
        /// object or a string it becomes the first item.
        /// </summary>
        public void CreateStructure(object root,TypeProvider tp, bool usetypes)
        {
            this.useTypeReferences = usetypes;
            this.ClearStructure();
            if (root == null) return;

            this.typeProvider = tp;
            Type rtype = root.GetType();

            this.AddStructureElement(root, rtype, rtype, null, null);            
        }


        /// <summary>
        /// Builds a data record for each item, skipping error items.
        /// </summary>
        public void CreateDataRecords()
        {
            if (this.ItemCount == 0ul) return;

            for (int i = 0; i < this.items.Count; i++)
            {
                if (items[i] is ErrorObjectDataItem) continue;
                this.items[i].CreateDataRecord();
            }            
        }

        /// <summary>
        /// Writes each non-error item's ItemDataRecord in list order; this expects
        /// CreateDataRecords to have been called first.
        /// </summary>
        public void WriteDataRecords(StreamWriter target)
        {
            if (this.ItemCount == 0ul) return ;

            for (int i = 0; i < this.items.Count; i++)
            {
                if (items[i] is ErrorObjectDataItem) continue;
                this.items[i].ItemDataRecord.Write(target);
            }
        }

        /// <summary>
        /// Returns null, not an empty list, when there are no items.
        /// </summary>
        public List<BaseObjectDataRecord> GetRecords()
        {
            List<BaseObjectDataRecord> result = null;

            if (this.ItemCount != 0ul)
            {
                result = new List<BaseObjectDataRecord>();

                for (int i = 0; i < this.items.Count; i++)
                {
                    if (items[i] is ErrorObjectDataItem) continue;
                    result.Add(this.items[i].ItemDataRecord as BaseObjectDataRecord);
                }
            } 

            return result;
        }

        /// <summary>
        /// Name of the first item's type, which is the root's type when the root produced an item;
        /// NULL when there are no items.
        /// </summary>
        public string RootTypeName
        {
            get 
            {
                if ((this.items == null) || (this.items.Count==0)) return "NULL";
                return this.items[0].Type.Name;
            }
        }



    }
}

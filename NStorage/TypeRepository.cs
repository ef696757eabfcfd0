/*
 * Indexes serializable types from loaded assemblies by name. UpdateDomainTypes scans each assembly
 * of the current AppDomain that has not been scanned before. UpdateAssemblyTypes sorts an
 * assembly's types by short name, then files each qualifying type under Utilities.ExtractTypeName
 * into standardTypes or genericTypes, keeping the first type for any name. FindType and
 * FindGenericType look up those names, while storer registrations are kept separately, keyed by
 * stored class. A global instance is built and filled by the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using NStorage.Storers;
using NStorage;

namespace NStorage
{
    public class TypeRepository
    {
        protected Dictionary<string, Type> standardTypes;
        protected Dictionary<string, Type> genericTypes;
        /// <summary>
        /// Storers keyed by the class they store; filled only through SetStorer, never by the
        /// assembly scan.
        /// </summary>
        protected Dictionary<Type, StorerReg> storerTypes;
        private static TypeRepository global;
        /// <summary>
        /// Assemblies already scanned, so that repeated updates skip them.
        /// </summary>
        protected List<Assembly> usedAssemblies;

        /// <summary>
        /// Primitive and structured types qualify only if they are neither nullable nor generic.
        /// Strings and streams always qualify. Arrays and every other category never do.
        /// </summary>
        private bool IsTypeStandard(Type t)
        {
            bool isvalid = false;

            Stored s = Utilities.GetStorageType(t);
            switch (s)
            {
                case Stored.Primitive:
                    Type t1;
                    isvalid = !Utilities.IsNullable(t, out t1) && !IsTypeGeneric(t);
                    break;
                case Stored.String:
                    isvalid = true;
                    break;
                case Stored.Structured:
                    Type t2;
                    isvalid = !Utilities.IsNullable(t, out t2) && !IsTypeGeneric(t);
                    break;
                case Stored.Stream:
                    isvalid = true;
                    break;
            }

            return isvalid;
        }

        /// <summary>
        /// A type counts as generic if it, or any type it is nested in, reports IsGenericType.
        /// </summary>
        private bool IsTypeGeneric(Type t)
        {
            bool isGeneric = t.IsGenericType;
            if (!isGeneric)
            {
                if (t.IsNested)
                {
                    Type parent = t.DeclaringType;
                    if (parent != null)
                    {
                        isGeneric = IsTypeGeneric(parent);
                    }
                }
            }

            return isGeneric;
        }

        private static int CompareTypeNames(Type t1, Type t2)
        {
            // The sort uses culture-sensitive comparison of the short Name only. This order
            // decides which of two types yielding the same registered name is added first; the
            // order of types with identical short names is not defined.
            return string.Compare(t1.Name, t2.Name);
        }

        /// <summary>
        /// Returns how many new entries were added across both dictionaries.
        /// </summary>
        protected int UpdateAssemblyTypes(Assembly a)
        {
            int res = 0;
            try
            {
                // If GetTypes throws, the outer catch returns the count so far, which is 0 because
                // nothing has been added yet.
                Type[] ts = a.GetTypes();
                if (ts != null)
                {
                    Array.Sort<Type>(ts, CompareTypeNames);
                    int size = ts.Length;
                    for (int i = 0; i < size; i++)
                    {
                        // The inner catch means a type that fails any check is skipped alone, and
                        // the loop continues.
                        try
                        {
                            Type t = ts[i];
                            if (t != null)
                            {
                                // IsSubclassOf is false for StorerReg itself, so only classes
                                // derived from it are excluded here.
                                if (t.IsSubclassOf(typeof(StorerReg)))
                                {
                                    // Сериализаторы не регистрируются как сохраняемые типы
                                }
                                else if (Utilities.NeededForSerialization(t))
                                {
                                    bool bstandard = IsTypeStandard(t);
                                    if (bstandard)
                                    {
                                        string name = Utilities.ExtractTypeName(t);

                                        // The first type registered under a name wins. Across
                                        // assemblies, the one scanned earlier keeps the name.
                                        if (!standardTypes.ContainsKey(name))
                                        {
                                            standardTypes.Add(name, t);
                                            res += 1;
                                        }
                                    }
                                    else
                                    {
                                        // Types that are neither standard nor generic are not
                                        // registered at all.
                                        bool bGeneric = IsTypeGeneric(t);
                                        if (bGeneric)
                                        {
                                            string gname = Utilities.ExtractTypeName(t);

                                            if (!genericTypes.ContainsKey(gname))
                                            {
                                                genericTypes.Add(gname, t);
                                                res += 1;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
            catch (Exception)
            {
            }

            return res;
        }
        /// <summary>
        /// Runs once, the first time TypeRepository is used. Assemblies loaded later need another
        /// UpdateDomainTypes call.
        /// </summary>
        static TypeRepository()
        {
            global = new TypeRepository();
            global.UpdateDomainTypes();
        }

        public static TypeRepository Global
        {
            get { return global; }
        }

        public int UpdateDomainTypes()
        {
            int res = 0;
            Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
            if (asms != null)
            {
                int size = asms.Length;
                for (int i = 0; i < size; i++)
                {
                    // Skips assemblies already scanned, so repeated calls add only assemblies
                    // loaded since the previous call.
                    if (usedAssemblies.IndexOf(asms[i]) < 0)
                    {
                        res += UpdateAssemblyTypes(asms[i]);
                        // The assembly is marked as scanned even if it added nothing or its scan
                        // threw, so it is not scanned again.
                        usedAssemblies.Add(asms[i]);
                    }
                }
            }

            return res;
        }

        public Type FindType(string type)
        {
            Type t = null;
            // TryGetValue leaves t null when the name is absent. A null name throws
            // ArgumentNullException from the dictionary.
            standardTypes.TryGetValue(type, out t);
            return t;
        }

        public Type FindGenericType(string type)
        {
            Type t = null;
            genericTypes.TryGetValue(type, out t);
            return t;
        }

        public StorerReg FindStorer(Type target)
        {
            StorerReg ret = null;
            storerTypes.TryGetValue(target, out ret);
            return ret;
        }

        /// <summary>
        /// Replaces any storer already registered for the same StoredClass, so the last call wins.
        /// storer must not be null.
        /// </summary>
        public void SetStorer(StorerReg storer)
        {
            Type t = storer.StoredClass;
            if (storerTypes.ContainsKey(t))
            {
                storerTypes.Remove(t);
            }
            storerTypes.Add(t, storer);
        }

        public TypeRepository()
        {
            // Instances other than Global start empty until UpdateDomainTypes is called on them.
            standardTypes = new Dictionary<string, Type>();
            genericTypes = new Dictionary<string, Type>();
            storerTypes = new Dictionary<Type, StorerReg>();
            usedAssemblies = new List<Assembly>();
        }
    }
}

/*
 * Rebuilds an object graph from a line-based text format in two reading steps and one rebuilding
 * step. ReadTypes parses a types block that maps numeric IDs to type names into referenceTypes.
 * Read then parses an objects block: each object header resolves a type descriptor, and a reader
 * chosen by the descriptor's storage kind fills the items list, where the index equals the object
 * ID. Reconstruct instantiates every structured item through the Instantiator, optionally with a
 * storer object, assigns plain fields, and then resolves references by ID against items. Read must
 * run before Reconstruct, because Read stores the instantiator that Reconstruct uses.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace NStorage
{
	public class ReadStructure : DataStructure
	{
		/// <summary>
		/// Maps an object ID to an item. It is filled only through AddReference and recreated by
		/// ClearStructure. AssignField checks it first for structured references: when an ID is
		/// present here, that field is neither looked up in items nor assigned.
		/// </summary>
		protected Dictionary<UInt64, ObjectDataItem> references;
		
		/// <summary>
		/// Set by Read and used later by ReadStream and InstantiateObjects, so streams and
		/// Reconstruct depend on a Read call with a usable instantiator.
		/// </summary>
		protected Instantiator instantiator;
		
		protected bool[] usedItems;
		
		/// <summary>
		/// Extends the base reset with an empty references map. The constructor calls this so the
		/// map exists before any read.
		/// </summary>
		protected override void ClearStructure ()
		{
			base.ClearStructure ();
			references = new Dictionary<ulong, ObjectDataItem> ();
		}

		/// <summary>
		/// When true, Read first searches for the objects block header. When false, the reader must
		/// already be positioned inside the block.
		/// </summary>
		public bool ReadBlockBegin{ get; set; }

		/// <summary>
		/// The provider is stored before ClearStructure runs. GetTypeDescriptor,
		/// GenerateParametricDescriptor and InstantiateObjects all use it for standard, generic and
		/// storer type lookups.
		/// </summary>
		public ReadStructure (TypeProvider tp)
		{
			typeProvider = tp;
			ClearStructure();
		}
		

		/// <summary>
		/// Returns true only if the types header is found and the loop reaches a block end whose
		/// name matches that header. End of stream, or any other block constraint, returns false.
		/// Each type line holds an ID and a name. A malformed line or a non-numeric ID registers an
		/// ErrorFormatTypeDescriptor and reading continues. A name that GetTypeDescriptor cannot
		/// resolve is left out of referenceTypes.
		/// </summary>
		public bool ReadTypes (StreamReader reader)
		{
			TypesDataRecord tdr = new TypesDataRecord ();
			bool result = tdr.Find (reader);
			if (result) {
				bool cres = false;
				string line;
				// Reaching end of stream here leaves cres false, so a block without its end marker
				// fails.
				while ((line = reader.ReadLine ()) != null) {
					if (Utilities.IsEmptyLine (line)) {
						continue;
					}
					string blockConstraint;
					string blockName;
					if (Utilities.IsBlockConstraint(line, out blockConstraint, out blockName)) {	//we have read one line of type but we see block constraint.
						if (!Utilities.IsBlockEnd(blockConstraint) || blockName != tdr.Name) {		//if it is not type end exit reading.
							break;
						}
						cres = true;
						break;
					}
					String typeIDString;
					string typeName;
					ErrorTypeDescriptor di = null;
					if (Utilities.IsTypeString(line, out typeIDString, out typeName)) {
						ulong typeID;
						TypeDescriptor td;
						if (ulong.TryParse(typeIDString, out typeID)) {
							if (GetTypeDescriptor(typeName, out td)) {
								// Pairs the resolved descriptor with its numeric ID, so that later
								// type references by ID can be found through
								// FindReferenceDescriptor in GetReferenceDescriptor.
								ReferenceTypeDescriptor rtd = new ReferenceTypeDescriptor(td, new ID64(typeID));
								referenceTypes.Add(rtd);
							} 
						} else {
							di = new ErrorFormatTypeDescriptor("Element is not of Number format '" + typeIDString + "'.");
						}
					} else {
						di = new ErrorFormatTypeDescriptor("Line is not of Type format '" + line + "'.");
					}
					if (di != null) {
						AddTypeDescriptor(di);
					}
				}
				result = cres;
			}
			return result;
		} 
        
		/// <summary>
		/// Each header line carries an object ID and a type string, and ReadObject consumes the
		/// object's body below it. A header that fails to parse ends the loop without changing
		/// result, so result then holds the last ReadObject outcome, or the initial value if there
		/// was none. A failed ReadObject does not stop the loop. AnalyzeUnassignedItems runs only
		/// while result is true.
		/// </summary>
		public bool Read (StreamReader reader, Instantiator i)
		{
			instantiator = i;

			bool result = true;
			ObjectsDataRecord odr = new ObjectsDataRecord ();
			// Without this search, the first line read must already be an object header or the
			// block end.
			if (ReadBlockBegin) {
				result = odr.Find (reader);
			}
			if (result) {
				string line;
				while ((line = reader.ReadLine()) != null) {
					if (Utilities.IsEmptyLine (line)) {
						continue;
					}
					string blockConstraint;
					string blockName;
					if (Utilities.IsBlockConstraint(line, out blockConstraint, out blockName)) {	//we have read one line of type but we see block constraint.
						if (!Utilities.IsBlockEnd(blockConstraint) || blockName != odr.Name) {		//if it is not type end exit reading.
							break;
						}
						// Only the end marker of the block opened above sets success explicitly.
						// Any other constraint leaves result as it was.
						result = true;
						break;
					}
					String objectIDString;
					string objectType;
					if (Utilities.IsObjectString (line, out objectIDString, out objectType)) {
						ulong objectID;
						if (ulong.TryParse (objectIDString, out objectID)) {
							if (Utilities.IsValidTypeString(objectType)) {
								result = ReadObject (reader, objectID, objectType);
							} else {
								break;
							}
						} else {
							break;
						}
					} else {
						break;
					}
				}
			}
			if (result) {
				result = AnalyzeUnassignedItems();
			}
			return result;
		}
		
		/// <summary>
		/// Base hook that accepts everything. Derived classes can inspect the
		/// UnassignedErrorObjectDataItem placeholders that SetItemsLength leaves for IDs that never
		/// appeared.
		/// </summary>
		protected virtual bool AnalyzeUnassignedItems ()
		{
			return true;
		}

		/// <summary>
		/// Resolves in a fixed order. First the provider's standard types, then an
		/// already-registered descriptor (success unless it is an ErrorTypeDescriptor), then array
		/// or generic names through GenerateParametricDescriptor. If all of these fail, a
		/// TypeNotFoundDescriptor with Stored.Unknown is registered and false is returned. On every
		/// path except the standard one, descriptor is left non-null even on failure.
		/// </summary>
		protected bool GetTypeDescriptor (string type, out TypeDescriptor descriptor)
		{
			descriptor = null;
			Type storedType;
			bool result = typeProvider.Standard (type, out storedType);
			if (!result) {
				descriptor = FindTypeDescriptor(type);
				if(descriptor != null) {
					result = !(descriptor is ErrorTypeDescriptor);
				} else {
					//Not Csharp system type. we must more analyze it.
					descriptor = GenerateParametricDescriptor(type);
	                result = (descriptor != null);
					if (!result) {
						descriptor = new TypeNotFoundDescriptor(type, Stored.Unknown);
						AddTypeDescriptor(descriptor);
					}
				}
	        } else {
				descriptor = GetTypeDescriptor(storedType);
	        }
			return result;
		}
		
		/// <summary>
		/// Parses the ID and looks it up among the pairs that ReadTypes built. An unknown ID yields
		/// a TypeNotFoundDescriptor named "TYPE~" plus the ID, and unparsable text yields an
		/// ErrorFormatTypeDescriptor. Both failures return false with a non-null descriptor, so
		/// callers can still read the body as an error item. Only ErrorTypeDescriptor instances are
		/// registered.
		/// </summary>
		protected bool GetReferenceDescriptor (string id, out TypeDescriptor descriptor)
		{
			descriptor = null;
			UInt64 intd;
			bool result = UInt64.TryParse (id, out intd);
			if (result) {
				ReferenceTypeDescriptor rd = FindReferenceDescriptor(intd);
				result = (rd != null);
				if (result) {
					descriptor = rd.Reference;
				} else {
					descriptor = new TypeNotFoundDescriptor ("TYPE" + '~' + id, Stored.Unknown);
				}
			} else {
				descriptor = new ErrorFormatTypeDescriptor ("Element is not of Number format '" + id + "'.");
			}
			if (descriptor is ErrorTypeDescriptor) {
				AddTypeDescriptor (descriptor);
            }
			return result;
		}

		/// <summary>
		/// Array names are tried first. The element name is resolved recursively through
		/// GetTypeDescriptor, so its own array or generic form is handled the same way, and the
		/// rank and array kind come from the index text. For generic names, every parameter is
		/// resolved recursively, and the loop continues past failures so that each bad parameter
		/// gets registered. The generic type is built only if all parameters resolve. Exceptions
		/// from MakeGenericType become a TypeExceptionDescriptor. Any non-null result is registered
		/// so later lookups of the same name find it.
		/// </summary>
		protected virtual TypeDescriptor GenerateParametricDescriptor (string type)
		{
			TypeDescriptor result = null;
			string sourceType;
			string indexString;
			//find all array types first:
			if (Utilities.ExtractArrayIndexes (type, out sourceType, out indexString)) {
				TypeDescriptor elementType;
				int rank;
				ArrayType arrayType;
				if (GetTypeDescriptor (sourceType, out elementType) && Utilities.GetArrayType (indexString, out rank, out arrayType)) {
					Type arrayStoredType = Utilities.GenerateArrayType(rank, arrayType, elementType.TargetType);
	                if (arrayStoredType != null) {
						result = new ArrayTypeDescriptor(arrayStoredType);
					} else {
						result = new TypeNotFoundDescriptor(type, Stored.Array);
					}
				}
			} else {
				//divide to name and parameters:
				string typeName;
				string[] parameters;
				if (Utilities.IsGenericType (type, out typeName, out parameters)) {
					int count = parameters.Length;
					Type[] paramsTypes = new Type[count];
					bool stored = true;
					for (int i = 0; i < count; i++) {
						TypeDescriptor elementType;
						if (GetTypeDescriptor (parameters [i], out elementType)) {
							paramsTypes[i] = elementType.TargetType;
						} else {
							stored = false;
						}
					}

					// If any parameter failed, result stays null and the caller registers the
					// whole name as not found.
					if (stored) { //if all parameters are of type known
						Type genericSourceType;
						stored = typeProvider.Generic (typeName, out genericSourceType);
						if (stored) {
							try {
								
								//if type is not nested we should use it's reflected type:
								if(!genericSourceType.IsNested && genericSourceType.ReflectedType != null){
									genericSourceType = genericSourceType.ReflectedType;
								}
								
								Type genericType = genericSourceType.MakeGenericType (paramsTypes); 
								result = TypeDescriptor.CreateTypeDescriptor (genericType);
							} catch (Exception exp) {
								result = new TypeExceptionDescriptor (type, exp);
							}
						} 
					}
				}
			}
			if (result != null) {
				AddTypeDescriptor (result);
			}
			return result;
		}
		
		/// <summary>
		/// A type string is either a reference to an ID from the types block or a plain type name.
		/// Both paths set descriptor even when they return false.
		/// </summary>
		protected bool GetType (string type, out TypeDescriptor descriptor)
		{
			bool result;
			string referenceID;
			if(Utilities.IsTypeReference(type, out referenceID)) {
				result = GetReferenceDescriptor(referenceID, out descriptor);
			} else {
				result = GetTypeDescriptor(type, out descriptor);
			}
			return result;
		}


		/// <summary>
		/// The body is read whether or not the type resolved, so the reader ends after this object
		/// and the next header can be parsed. A failed lookup normally supplies a not-found
		/// descriptor created with Stored.Unknown, which ReadObjectItem routes to the
		/// error-tolerant structured reader.
		/// </summary>
		protected bool ReadObject (StreamReader reader, ulong id, string type)
		{
			TypeDescriptor descriptor;
			BaseObjectDataItem di;
			bool result = GetType (type, out descriptor);
			if (result) {
				result = ReadObjectItem (reader, id, descriptor, out di);
				SetObjectItem (di);
				return result; //type found...so we finish our work.
			} 
			result = ReadObjectItem (reader, id, descriptor, out di);
			SetObjectItem (di);			
			return result; //type not found: we error di.
		}

		/// <summary>
		/// Strings, structured objects and primitives each have their own body layout. Unknown
		/// types use the structured layout but build an error item. Any other storage kind produces
		/// an UnsupportedErrorObjectDataItem without consuming any lines.
		/// </summary>
		protected bool ReadObjectItem (StreamReader reader, ulong id, TypeDescriptor type, out BaseObjectDataItem item)
		{
			bool result = false;
			item = null;
			switch (type.StorageType) {
				case Stored.String:
					result = ReadStringItem (reader, id, type, out item);
					break;
				case Stored.Structured:
					result = ReadStructuredItem (reader, id, type, out item);
					break;
				case Stored.Primitive:
					result = ReadPrimitiveItem (reader, id, type, out item);
					break;
				case Stored.Unknown:
					result = ReadStructuredItem (reader, id, type, out item, true);
					break;
				default:
					//Set Error Item for now that item cannot be read because of unsupportation.
					item  = new UnsupportedErrorObjectDataItem (id, type);
					result = false;
					break;
			}
			return result;
		}

		/// <summary>
		/// Expects a '{' line. If it is missing, false is returned with item null, which
		/// SetObjectItem ignores. Member lines are read until '}' or end of stream. Each member
		/// must be a field with a valid type string. A field whose value fails to parse is kept if
		/// a partial item exists, and the reader skips to that member's end so the next field can
		/// still be read. When error is true, non-member lines do not stop reading and only the
		/// first one is recorded.
		/// </summary>
		protected bool ReadStructuredItem (StreamReader reader, ulong id, TypeDescriptor type, out BaseObjectDataItem item, bool error = false)
		{
			item = null;
			string line = reader.ReadLine (); //Read '{'
			bool result = Utilities.IsObjectBegin (line);
			bool firstFieldError = true;
			if (result) {
				if(error) {
					item = new ErrorObjectDataItem(id, type);
				} else {
					item = new ObjectDataItem(id, type);
				}
				ObjectDataItem odi = item as ObjectDataItem;
				while ((line = reader.ReadLine ()) != null) {
					bool isEnd = Utilities.IsObjectEnd (line); //Read '}'
					if (isEnd) {
						break;
					}
					MemberType mtype;
					String fieldName;
					String typeName;
					if (Utilities.IsMemberString (line, out mtype, out fieldName, out typeName)) {
						//conformance: every member must be of field type.
						if(mtype == MemberType.Field) {
							if(Utilities.IsValidTypeString(typeName)) {
								TypeDescriptor mtd;
								FieldDataItem di;
								// An unresolved field type does not end the object:
								// ReadOutFieldItem still consumes the value and keeps it as a
								// FieldDataItemError.
								bool typeFound = GetType(typeName, out mtd);
								try {
									if(typeFound) {
										if(ReadFieldItem (reader, fieldName, mtd, out di)) {
											odi.Fields.Add(di);
									    } else {
											if(di != null)
												{
													odi.Fields.Add(di);
												}
											// Resynchronizes at the member end line. Only if no
											// member end is found does the whole object stop.
											result = ReadOutFieldData(reader);
											if(result) {
												continue;
											}
											break;
										}
									
								    } else {
								    	if(ReadOutFieldItem(reader, fieldName, mtd, out di)) {
											odi.Fields.Add(di);
								    	} else {
								    		result = false;
								    		break;
								    	}
								    }
								} catch (Exception exp) {
									// Exceptions from the value readers, such as the
									// NotImplementedException from external values, are recorded
									// with the field name, and the reader then skips to the member
									// end.
									result = ReadOutFieldData(reader);
									di = new FieldDataItemError(fieldName, mtd, exp.ToString());
									odi.Fields.Add(di);
									if(!result) {
										break;
									}
									continue;
								}
							} else {
								result = false;
								break;
							}
							
						} else {
							result = false;
							break;
						}
					} else {
						// In normal mode, a line that is not a member ends the object with a
						// format error. In error mode, scanning continues toward '}' so the reader
						// stays aligned.
						if(!error) {
							FieldDataItem di = new FieldDataItemFormatError("", null, line);
							odi.Fields.Add(di);
							result = false;
							break;
						} else {
							if (firstFieldError)
							{
								FieldDataItem di = new FieldDataItemError("", null, line);
								odi.Fields.Add(di);
								firstFieldError = false;
							}
						}
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Layout: '{', then a value line whose value is empty and whose parameter is the character
		/// count, then the text, then '}'. For example, a count of 5 reads five characters, then
		/// one extra ReadLine finishes that text line, then '}' is checked. A count of 0 reads no
		/// extra line. On any failure item is still null, so an ErrorObjectDataItem is returned.
		/// </summary>
		protected bool ReadStringItem (System.IO.StreamReader reader, UInt64 id, TypeDescriptor type, out BaseObjectDataItem item)
		{
			bool result;
			item = null;
			//use ReadLine() instead of Read() since SkipEmptyEntries may break the parsing.
			string line = reader.ReadLine (); //Read '{'
			result = Utilities.IsObjectBegin (line);
			if (result) {
				line = reader.ReadLine ();
				ValueType vt;
				string parameters;
				string value;
				Int32 strCnt = 0;
				result = Utilities.IsMemberValueLine (line, out vt, out parameters, out value);
				if (result) {
					// A non-empty value or a non-integer count rejects the string.
					result = (vt == ValueType.Value && string.IsNullOrEmpty (value) && Int32.TryParse (parameters, out strCnt));
					if (result) {
						string str;
						Utilities.ReadStringValue (reader, strCnt, out str);
						//Read till one line after EOF:
						if (strCnt > 0) {
							reader.ReadLine ();
						}
						line = reader.ReadLine ();
						result = Utilities.IsObjectEnd (line);
						if (result) {
							item = new StringDataItem (id, str, type);
						}
					}
				}
			}
			if (!result && item == null) {
				item = new ErrorObjectDataItem (id, type);
			}
			return result;
		}
		
		/// <summary>
		/// Layout: '{', a value line with a non-empty value and no parameters, then '}'. Conversion
		/// happens only after '}' is confirmed, so the reader is already past the object when
		/// StringToPrimitive throws. That exception becomes an ExceptionErrorObjectDataItem while
		/// result stays true. For example, "42" with an Int32 target stores a boxed 42.
		/// </summary>
		protected bool ReadPrimitiveItem (System.IO.StreamReader reader, UInt64 id, TypeDescriptor type, out BaseObjectDataItem item)
		{
			bool result;
			item = null;
			//use ReadLine() instead of Read() since SkipEmptyEntries may break the parsing.
			string line = reader.ReadLine (); //Read '{'
			result = Utilities.IsObjectBegin (line);
			if (result) {
				line = reader.ReadLine ();
				ValueType vt;
				string parameters;
				string value;
				result = Utilities.IsMemberValueLine (line, out vt, out parameters, out value);
				if (result) {
					result = (vt == ValueType.Value && !string.IsNullOrEmpty (value) && string.IsNullOrEmpty (parameters));
					if (result) {
						object po = null;
						line = reader.ReadLine ();
						result = Utilities.IsObjectEnd (line);
						if (result) {
							try {
							    po = Utilities.StringToPrimitive (value, type.TargetType);
								item = new PrimitiveObjectDataItem (id, po, type);
							} catch (Exception exp) {
								item = new ExceptionErrorObjectDataItem (id, type, exp);
							}
						}
					}
				}
			}
			if (!result && item == null) {
				item = new ErrorObjectDataItem (id, type);
			}
			return result;
		}
		
		/// <summary>
		/// Reads the member-begin line and the value line. The value kind selects a reader that
		/// consumes up to the member end. A FieldDataItem is built whenever a value item exists,
		/// even on failure, so syntax or conversion errors are kept with the field name. Only when
		/// no value item exists is a FieldDataItemFormatError returned instead. A value kind
		/// outside the listed cases counts as a failure.
		/// </summary>
		protected bool ReadFieldItem (System.IO.StreamReader reader, string name, TypeDescriptor descriptor, out FieldDataItem mitem)
		{
			mitem = null;
			bool result = false;
			string line = reader.ReadLine ();
			result = Utilities.IsMemberBegin (line);
			if (result) {
				line = reader.ReadLine ();
				ValueType vt;
				string valueParameters;
				string value;
				result = Utilities.IsMemberValueLine (line, out vt, out valueParameters, out value);
				if (result) {
					MemberValueDataItem mvdi = null;
					switch (vt) {
						case ValueType.Value:
							result = ReadMemberValueValue (reader, descriptor, valueParameters, value, out mvdi);
							break;
						case ValueType.Reference:
							result = ReadMemberValueReference (reader, descriptor, valueParameters, value, out mvdi);
							break;
						case ValueType.List:
							result = ReadMemberValueArray (reader, descriptor, valueParameters, value, out mvdi);
							break;
						case ValueType.ReferenceList:
							result = ReadMemberValueReferenceArray (reader, descriptor, valueParameters, value, out mvdi);
							break;
						case ValueType.Binary:
							result = ReadMemberValueBinary (reader, descriptor, valueParameters, value, out mvdi);
							break;
						case ValueType.External:
							result = ReadMemberValueExternal (reader, descriptor, valueParameters, value, out mvdi);
							break;
						default:
							result = false;
							break;
					}
					//Order is important: returning item but set result.  
					if (result || mvdi != null) {
					    mitem = new FieldDataItem(name, descriptor, mvdi);
					} else {
						mitem = new FieldDataItemFormatError(name, descriptor, line);
				    }
				} else {
					mitem = new FieldDataItemFormatError(name, descriptor, line);
				}
			} else {
				mitem = new FieldDataItemFormatError(name, descriptor, line);
			}
			return result;
		}

		/// <summary>
		/// Used when the field's type could not be resolved. Reference values are still parsed,
		/// because they carry only an ID. Every other kind is skipped up to the member end. On
		/// success the field becomes a FieldDataItemError. If the begin or value line is wrong,
		/// false is returned with mitem null, and ReadStructuredItem then stops the object.
		/// </summary>
		protected bool ReadOutFieldItem (System.IO.StreamReader reader, string name, TypeDescriptor descriptor, out FieldDataItem mitem)
		{
			mitem = null;
			bool result = false;
			string line = reader.ReadLine ();
			result = Utilities.IsMemberBegin (line);
			if (result) {
				line = reader.ReadLine ();
				ValueType vt;
				string valueParameters;
				string value;
				result = Utilities.IsMemberValueLine (line, out vt, out valueParameters, out value);
				if (result) {
					MemberValueDataItem mvdi = null;
					switch (vt) {
						case ValueType.Reference:
							result = ReadMemberValueReference (reader, descriptor, valueParameters, value, out mvdi);
							break;
						default:
							result = ReadOutFieldData(reader);
							break;
					}
					//Order is important: returning item but set result.  
					if (result) {
						if (mvdi != null) {
						    mitem = new FieldDataItemError(name, descriptor, mvdi);
						} else {
							mitem = new FieldDataItemError(name, descriptor, line);
					    }
					} else {
						return result;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Skips lines up to and including the member end, returning true there. An empty line, a
		/// member begin, an object begin or end, or end of stream returns false, and the line that
		/// caused it has already been consumed.
		/// </summary>
		private bool ReadOutFieldData (System.IO.StreamReader reader)
		{
			bool result = false;
			string line;
			while ((line = reader.ReadLine ()) != null) {
				if (Utilities.IsMemberEnd (line)) {
					result = true;
					break;
				}
				if (Utilities.IsEmptyLine (line) || Utilities.IsMemberBegin (line) || Utilities.IsObjectBegin (line) || Utilities.IsObjectEnd (line)) {
					break;
				}
			}
			return result;
		}
		
		/// <summary>
		/// The value text is already parsed, so only the member end remains to be read. A
		/// conversion exception becomes a MemberValueException while result stays true. A missing
		/// end yields a MemberValueSyntaxError and false.
		/// </summary>
		private bool ReadMemberValueValue (System.IO.StreamReader reader, TypeDescriptor descriptor, string parameters, string value, out MemberValueDataItem x)
		{
			x = null;
			string line = reader.ReadLine ();
			bool result = Utilities.IsMemberEnd (line);
			if (result) {
			    try {
					object ov = Utilities.StringToPrimitive(value, descriptor.TargetType);
					x = new MemberValueValue(descriptor, ov);
				} catch (Exception exp) {
					x = new MemberValueException(exp);
				}
			} else {
				x = new MemberValueSyntaxError(line);
			}
			return result;
		}
		
		
		/// <summary>
		/// "NULL" returns null, so the field has no value item at all. Otherwise the ID is parsed
		/// with the invariant culture, and a placeholder item carrying only that ID and the type is
		/// built for the storage kind. RestoreObjectReferenceData or AssignField later replaces the
		/// placeholder with the real item. Other kinds, as well as bad or overflowing ID text,
		/// throw, and the caller records the exception.
		/// </summary>
		private MemberValueReference GetMemberValueReference (TypeDescriptor descriptor, string value)
		{
			if (value == "NULL") {
				return null;
			}
			UInt64 id = UInt64.Parse (value, CultureInfo.InvariantCulture);
			switch (descriptor.StorageType) {
				case Stored.String:
					StringDataItem sdi = new StringDataItem (id, descriptor);
					return new MemberValueReference (descriptor, sdi);
				case Stored.Structured:
					ObjectDataItem odi = new ObjectDataItem (id, descriptor);
					return new MemberValueReference (descriptor, odi);
				case Stored.Unknown:
					ErrorObjectDataItem eodi = new ErrorObjectDataItem(id, descriptor);
					return new MemberValueReference (descriptor, eodi);
				default:
					throw new NotImplementedException ("reference " + descriptor.StorageType.ToString ());
			}
		}
		
		/// <summary>
		/// The member end is checked before the value is interpreted. Without it, result is false
		/// and x stays null.
		/// </summary>
		private bool ReadMemberValueReference (System.IO.StreamReader reader, TypeDescriptor descriptor, string parameters, string value, out MemberValueDataItem x)
		{
			x = null;
			string line = reader.ReadLine ();
			bool result = Utilities.IsMemberEnd (line);
			if (result) {
			    try {
					x = GetMemberValueReference(descriptor, value);
				} catch (Exception exp) {
					result = false;
					x = new MemberValueException(exp);
				}
			}
			return result;
		}
		
		/// <summary>
		/// Values are separated by spaces and may span any number of lines. They fill the array in
		/// the order IncreaseIndex gives, until the total from CalculateTotalItemCount is reached.
		/// Success requires the member end to arrive exactly when every slot is filled. For
		/// example, a 2x3 array needs six values, such as "1 2 3" and "4 5 6", before the end line.
		/// A seventh value, or an earlier end, fails. With zero items, an immediate end succeeds.
		/// </summary>
		private bool ReadArrayData(StreamReader reader, Type type, StringToObjectConverter converter, ArrayDimension dimension, ref Array target)
		{
			bool result = true;
			Int32[] indexes = dimension.CreateIndexes();
			String line;
			string[] values;
			Char[] seps = new Char[]{' '};
			UInt64 itemCount = dimension.CalculateTotalItemCount();
			bool isFinished = (itemCount == 0);

			while ((line = reader.ReadLine ()) != null) {
				if(Utilities.IsEmptyLine(line)) {
					continue;
				}
				if (Utilities.IsMemberEnd (line)) {
					result = isFinished;
					break;
				}
				if (Utilities.IsMemberBegin (line) || Utilities.IsObjectBegin (line) || Utilities.IsObjectEnd (line)) {
					result = false;
					break;
				}
				//Read Entire line and parse it.
				values = line.Split(seps, StringSplitOptions.RemoveEmptyEntries);
				int valuesCount = values.Length;
				for (int i = 0; i < valuesCount; i++) {
					if (isFinished) {
						result = false;
						break;
					}
					object valueObject = converter (values [i], type);
					result = dimension.SetItem(target, indexes, valueObject); 
					if(!result) {
						break;
					}
					// When IncreaseIndex reports no further index, the array is full, and any
					// later value fails the read.
					isFinished = !dimension.IncreaseIndex(ref indexes);
				}
				if (!result) {
					break;
				}

			}
			return result;
		}

		/// <summary>
		/// Two forms are accepted. With no parameters and a "NULL" value, the array is null and
		/// only the member end is read. With parameters and any other value, the dimensions are
		/// parsed against the descriptor's array kind and rank, and a container for the target
		/// element type is created and filled. A mixed form returns false without consuming lines.
		/// </summary>
		private bool ReadArray (System.IO.StreamReader reader, ArrayTypeDescriptor ad, Type target, StringToObjectConverter converter, string parameters, string value, out Array data, out ArrayDimension dimension)
		{
			data = null;
			dimension = null;
			
			bool result = false;
			
			if(string.IsNullOrEmpty(parameters) && value == "NULL") {
			    string line = reader.ReadLine ();
			    result = Utilities.IsMemberEnd (line);
			} else if (!string.IsNullOrEmpty(parameters) && value != "NULL") {
				result = ArrayDimension.ParseParameters(parameters, ad.ArrayType, ad.ArrayRank, out dimension);
				if(result) {
				    data = dimension.CreateCopyContainer(target);
					result = ReadArrayData(reader, target, converter, dimension, ref data);
				}
			}
			return result;
		}
		
		/// <summary>
		/// Elements are converted by StringToPrimitive to the descriptor's element type. If the
		/// descriptor is not an ArrayTypeDescriptor, the resulting exception is stored as a
		/// MemberValueException.
		/// </summary>
		private bool ReadMemberValueArray (System.IO.StreamReader reader, TypeDescriptor descriptor, string parameters, string value, out MemberValueDataItem x)
		{
			x = null;
			ArrayTypeDescriptor ad = descriptor as ArrayTypeDescriptor;
			Array arr;
			ArrayDimension dimension;
			bool result;
			try {
				result = ReadArray(reader, ad, ad.ElementTypeDescriptor.TargetType, Utilities.StringToPrimitive, parameters, value, out arr, out dimension);
				if (result) {
					x = new MemberValueArray (ad, dimension, arr, false);
				}
			} catch (Exception exp) {
				result = false;
				x = new MemberValueException(exp);
			}
			return result;
		}
		
		
		/// <summary>
		/// Only ID64 values are read here. RestoreReferenceArray later swaps each ID for the
		/// referenced object, and the true flag marks this array as one of references.
		/// </summary>
		private bool ReadMemberValueReferenceArray (System.IO.StreamReader reader, TypeDescriptor descriptor, string parameters, string value, out MemberValueDataItem x)
		{
			x = null;
			ArrayTypeDescriptor ad = descriptor as ArrayTypeDescriptor;
			Array idarray;
			ArrayDimension dimension;
			bool result;
			try {
				result = ReadArray(reader, ad, typeof(ID64), ID64.StringConverter, parameters, value, out idarray, out dimension);
				if (result) {
					x = new MemberValueArray (ad, dimension, idarray, true);
				}
			} catch (Exception exp) {
				result = false;
				x = new MemberValueException(exp);
			}
			return result;
		}

		/// <summary>
		/// Uses the same "NULL" versus parameters rule as ReadArray. Parameters give a length and a
		/// position. The stream object comes from the instantiator and must actually be a Stream.
		/// After its data is copied, the member end line must follow.
		/// </summary>
		private bool ReadStream (System.IO.StreamReader reader, StreamTypeDescriptor sd, string parameters, string value, out Stream data)
		{
			data = null;
			
			bool result = false;
			if(string.IsNullOrEmpty(parameters) && value == "NULL") {
			    string line = reader.ReadLine ();
			    result = Utilities.IsMemberEnd (line);
			} else if (!string.IsNullOrEmpty(parameters) && value != "NULL") {
				UInt64 length, pos;
				result = Utilities.ParseStreamParameters(parameters, out length, out pos);
				if(result) {
					Object instance;
					result = instantiator.Instantiate(sd, out instance);
					if(result) {
						data = instance as Stream;
						result = data != null;
						if(result) {
						    result = ReadStreamData(reader, length, pos, ref data);
							if(result) {
								string line = reader.ReadLine ();
								result = Utilities.IsMemberEnd (line);
							}
						}
					}
				}
			}
			return result;
		}

		/// <summary>
		/// A zero length copies nothing and reads no extra line. Otherwise, the ReadLine after the
		/// copy finishes the current line, so the caller's member end check sees the right line.
		/// </summary>
		private bool ReadStreamData(System.IO.StreamReader reader, UInt64 length, UInt64 pos, ref Stream data)
		{
			if (length == 0) {
				return true;
			}
			Utilities.CopyValueToStream (reader, length, pos, data);

			// Read possibly already read EOF.
			reader.ReadLine ();
			
			return true;
		}
		
		/// <summary>
		/// A descriptor that is not a StreamTypeDescriptor leaves std null, and any exception that
		/// causes is stored as a MemberValueException.
		/// </summary>
		private bool ReadMemberValueBinary (System.IO.StreamReader reader, TypeDescriptor descriptor, string parameters, string value, out MemberValueDataItem x)
		{
			x = null;
			StreamTypeDescriptor std = descriptor as StreamTypeDescriptor;
			Stream stream;
			bool result;
			try {
				result = ReadStream(reader, std, parameters, value, out stream);
				if (result) {
					x = new MemberValueStream(std, stream);
				}
			} catch (Exception exp) {
				result = false;
				x = new MemberValueException(exp);
			}
			return result;
		}
		
		/// <summary>
		/// This throw reaches ReadStructuredItem's catch, which skips the member and records the
		/// field as an error.
		/// </summary>
		private bool ReadMemberValueExternal (System.IO.StreamReader reader, TypeDescriptor descriptor, string parameters, string value, out MemberValueDataItem x)
		{
			throw new NotImplementedException("ReadMemberValueExternal");
		}

		/****************************************** Read Object Items **************/

		protected bool SetItemsLength(ulong id)
		{
			// Makes index id exist by appending UnassignedErrorObjectDataItem placeholders, each
			// carrying its own index. For example, with two items and id 5, indexes 2 to 5 are
			// added. Returns true if the list was created or grown.
			bool result = false;
			if (items == null)
			{
				items = new List<BaseObjectDataItem>();
				result = true;
			}
			ulong itemsCount = (ulong)items.Count;
			if (id >= itemsCount)
			{
				result = true;
				//use an initialized Unassigned item.
				for (ulong i= itemsCount; i <= id; i++) {
					BaseObjectDataItem itm = new UnassignedErrorObjectDataItem(i, null);
					items.Add(itm);
				}
			}
			return result;
		}
		
		/// <summary>
		/// Stores the item at the index equal to its ID, replacing a placeholder. A later object
		/// with a duplicate ID overwrites the earlier one.
		/// </summary>
		protected void SetObjectItem(BaseObjectDataItem item)
		{
			if (item == null)
			{
				//nothing to do.
				return;
			}
			SetItemsLength(item.ID64);
			items[(int)item.ID64] = item;
		}
		/****************************************************************/        

		public bool Reconstruct ()
		{
			// The passes run in a fixed order: create objects, assign plain fields, then resolve
			// references, so that every referenced object already exists when it is linked. The
			// result is false only when there are no items or nothing could be instantiated. How
			// many fields or references succeed does not affect it.
			bool result = (ItemCount != 0);
			if (result) {
				ulong instantiated = InstantiateObjects ();
				result = (instantiated != 0);
				if (result) {
					ReconstructObjects ();
					RestoreReferenceData ();
				}
			}
			return result;
		}

		/// <summary>
		/// Skips items that are not ObjectDataItem, error items, and items whose type is an error
		/// descriptor. Each remaining item gets its object from the instantiator, stored in Source.
		/// If instantiation fails, the item is replaced by a NotInstantiatedErrorObjectDataItem,
		/// which later passes no longer treat as a plain item.
		/// </summary>
		protected virtual ulong InstantiateObjects ()
		{
			ulong count = 0;
			int itemsCount = (int)ItemCount;
			for (int i = 0; i < itemsCount; i++) {
				ObjectDataItem odi = items [i] as ObjectDataItem;
				if (odi == null || odi is ErrorObjectDataItem) {
					continue;
				}
				TypeDescriptor descriptor = odi.Type;
				if (descriptor is ErrorTypeDescriptor) {
					continue;
				}
				bool hasStorer = false;
				Type storerType = null;
				TypeDescriptor storerDescriptor = null;
				Storers.Storer storer = null;
				// The provider's Storer lookup is optional. When it maps the target type to a
				// storer type, that storer is instantiated too, and fields are later assigned to
				// it instead of the source object.
				if (typeProvider != null && typeProvider.Storer != null) {
					hasStorer = typeProvider.Storer (descriptor.TargetType, out storerType);
					if (hasStorer) {
						storerDescriptor = GetTypeDescriptor (storerType);
						hasStorer = (storerDescriptor != null);
						if (hasStorer) {
							object storerObject;
							hasStorer = instantiator.Instantiate (storerDescriptor, out storerObject);
							if (hasStorer) {
								storer = storerObject as Storers.Storer;
								hasStorer = (storerObject != null);
							}
						}
					}
				}
				object source;
				if (instantiator.Instantiate (descriptor, out source)) {
					odi.Source = source;
					if (hasStorer) {
						odi.Storer = storer;
						odi.StorerType = storerDescriptor;
					}
					count++;
				} else {
					items [i] = new NotInstantiatedErrorObjectDataItem (odi);
				}
			}
			return count;
		}

		/// <summary>
		/// Counts items for which at least one field was assigned.
		/// </summary>
		protected virtual ulong ReconstructObjects ()
		{
			ulong count = 0;
			int itemsCount = (int)ItemCount;
			for (int i = 0; i < itemsCount; i++) {
				ObjectDataItem odi = items [i] as ObjectDataItem;
				if (odi != null && ReconstructObjectData (odi)) {
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// ReferencesRestored is set before any field is processed, so a cycle such as A to B to A
		/// stops at the second visit. Referenced items are restored first, so a wrapped referenced
		/// object has already run Storer.ToObject and replaced its Source before that Source is
		/// assigned. A reference missing from items becomes a ReferenceNotFoundErrorObjectDataItem,
		/// and the field is left unassigned.
		/// </summary>
		protected virtual ulong RestoreObjectReferenceData (ObjectDataItem item)
		{
			if (item == null || item.ReferencesRestored) {
				return 0;
			}
			ulong count = 0;
			item.ReferencesRestored = true;
			StructuredTypeDescriptor descriptor;
			object target;
			// Wrapped items had their fields assigned to the storer, so references must go to the
			// same target.
			if (item.IsWrapped) {
				target = item.Storer;
				descriptor = item.StorerType as StructuredTypeDescriptor;
			} else {
				target = item.Source;
				descriptor = item.Type as StructuredTypeDescriptor;
			}
			if (descriptor != null && target != null) {
				int fieldsCount = item.Fields.Count;
				if (fieldsCount > 0 && descriptor.FieldCount > 0) {
					for (int i = 0; i < fieldsCount; i++) {
						try {
							MemberValueReference mvr = item.Fields [i].MemberValue as MemberValueReference;
							if (mvr != null) {
								bool assignable = true;
								if (mvr.MemberReference != null) {
									BaseObjectDataItem found = FindDataItem (mvr.MemberReference.ID64);
									if (found != null) {
										// Replaces the ID-only placeholder from
										// GetMemberValueReference with the real item from items.
										mvr.MemberReference = found;
										ObjectDataItem odi = found as ObjectDataItem;
										if (odi != null && !(odi is ErrorObjectDataItem) && !odi.ReferencesRestored) {
											count += RestoreObjectReferenceData (odi);
										}
										assignable = !(odi is ErrorObjectDataItem);
									} else {
										assignable = false;
										mvr.MemberReference = new ReferenceNotFoundErrorObjectDataItem (mvr.MemberReference.ID64, mvr.MemberReference.Type);
									}
								}
								if (assignable) {
									FieldInfo field;
									if (FindField (item.Fields [i].MemberName, descriptor, out field)) {
										if (AssignField (target, item.Fields [i], field)) {
											count++;
										}
									} else {
										item.Fields [i] = new FieldDataItemNotFoundError (item.Fields [i] as FieldDataItem);
									}
								}
							}
							MemberValueArray mva = item.Fields [i].MemberValue as MemberValueArray;
							if (mva != null && mva.ElementType == ElementType.Reference) {
								count += RestoreReferenceArray (mva);
							}
						} catch (Exception exp) {
							item.Fields [i] = new FieldDataItemExceptionError (exp);
						}
					}
				}
				// Runs after all references are in place. ToObject may replace the source instance
				// through the ref argument, and the new instance is kept.
				if (item.IsWrapped) {
					object source = item.Source;
					item.Storer.ToObject (ref source);
					if (item.Source != source) {
						item.Source = source;
					}
				}
			}
			return count;
		}

		protected virtual ulong RestoreReferenceData ()
		{
			ulong count = 0;
			if (items != null) {
				foreach (BaseObjectDataItem item in items) {
					ObjectDataItem odi = item as ObjectDataItem;
					if (odi != null) {
						count += RestoreObjectReferenceData (odi);
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Looks up the field by its serialized member name in the descriptor's field map.
		/// </summary>
		protected virtual bool FindField (string name, StructuredTypeDescriptor type, out FieldInfo field)
		{
			field = null;
			bool result = type.Fields.ContainsKey (name);
			if (result) {
				field = type.Fields [name];
			}
			return result;
		}

		/// <summary>
		/// Assigns every field that is neither an error nor a reference. A name missing from the
		/// descriptor turns the field into a FieldDataItemNotFoundError, and an exception turns it
		/// into a FieldDataItemExceptionError, so one bad field does not stop the others. Returns
		/// true if any field was assigned.
		/// </summary>
		protected virtual bool ReconstructObjectData (ObjectDataItem item)
		{
			bool result = false;
			StructuredTypeDescriptor descriptor;
			object target;
			if (item.IsWrapped) {
				descriptor = item.StorerType as StructuredTypeDescriptor;
				target = item.Storer;
			} else {
				descriptor = item.Type as StructuredTypeDescriptor;
				target = item.Source;
			}
			if (descriptor != null && target != null) {
				int fieldsCount = item.Fields.Count;
				if (fieldsCount > 0 && descriptor.FieldCount > 0) {
					for (int i = 0; i < fieldsCount; i++) {
						try {
							//references are restored after all objects are reconstructed.
							if (!(item.Fields [i] is FieldDataItemError) && !(item.Fields [i].MemberValue is MemberValueReference)) {
								FieldInfo field;
								if (FindField (item.Fields [i].MemberName, descriptor, out field)) {
									if (AssignField (target, item.Fields [i], field)) {
										result = true;
									}
								} else {
									item.Fields [i] = new FieldDataItemNotFoundError (item.Fields [i] as FieldDataItem);
								}
							}
						} catch (Exception exp) {
							item.Fields [i] = new FieldDataItemExceptionError (exp);
						}
					}
				}
			}
			return result;
		}

		protected ObjectDataItem FindReference (ulong id)
		{
			ObjectDataItem result = null;
			if (references.ContainsKey (id)) {
				result = references [id];
			}
			return result;
		}

		/// <summary>
		/// Direct index lookup into items. An out-of-range ID gives null, while an ID inside the
		/// range may return a placeholder.
		/// </summary>
		protected BaseObjectDataItem FindDataItem (ulong id)
		{
			BaseObjectDataItem result = null;
			if (id < ItemCount) {
				result = items [(int)id];
			}
			return result;
		}

		/// <summary>
		/// Dictionary.Add throws if the ID is already present.
		/// </summary>
		protected void AddReference (ObjectDataItem reference)
		{
			references.Add (reference.ID64, reference);
		}

		/// <summary>
		/// Walks every index of the ID container. For each ID, it restores the referenced item's
		/// own references first, then writes that item's Source into the same index of SourceArray.
		/// A null ID or a missing item leaves that slot unset. For example, a 2x2 container holding
		/// IDs 3, 4, 7 and 9 performs four lookups. SourceArray must already have been created by
		/// AssignField, otherwise nothing is written.
		/// </summary>
		protected virtual ulong RestoreReferenceArray (MemberValueArray refArray)
		{
			ulong count = 0;
			if (refArray.Dimension != null && refArray.ReferencesContainer != null) {
				Array target = refArray.SourceArray;
				if (target != null) {
					int[] indexes = refArray.Dimension.CreateIndexes ();
					bool hasItem = refArray.ReferencesContainer.LongLength > 0;
					while (hasItem) {
						object value;
						if (refArray.Dimension.GetItem (refArray.ReferencesContainer, indexes, out value)) {
							ID64 id = value as ID64;
							value = null;
							bool found = false;
							if (id != null) {
								BaseObjectDataItem item = FindDataItem (id.ID);
								if (item != null && item != BaseObjectDataItem.Unassigned) {
									ObjectDataItem odi = item as ObjectDataItem;
									if (odi != null && !(odi is ErrorObjectDataItem) && !odi.ReferencesRestored) {
										count += RestoreObjectReferenceData (odi);
									}
									value = item.Source;
									found = true;
								}
							}
							if (found && refArray.Dimension.SetItem (target, indexes, value)) {
								count++;
							}
						}
						hasItem = refArray.Dimension.IncreaseIndex (ref indexes);
					}
				}
			}
			return count;
		}

		/// <summary>
		/// Works from the storage kind of the field's declared type. Reference-valued strings and
		/// structured fields are skipped by ReconstructObjectData, so they are assigned here only
		/// during RestoreObjectReferenceData. Reference arrays get an empty container of the
		/// element type now, which RestoreReferenceArray fills later. Unsupported kinds throw, and
		/// the callers record the exception as a FieldDataItemExceptionError.
		/// </summary>
		protected virtual bool AssignField (object target, MemberDataItem fieldData, FieldInfo field)
		{
			bool result = false;
			switch (fieldData.Type.StorageType) {
				case Stored.Primitive: {
					MemberValueValue mvv = fieldData.MemberValue as MemberValueValue;
					result = (mvv != null);
					if (result) {
						result = AssignPrimitiveField (target, mvv, field);
					}
					break;
				}
				case Stored.String: {
					MemberValueReference mvr = fieldData.MemberValue as MemberValueReference;
					if (mvr != null) {
						StringDataItem sdi = mvr.MemberReference as StringDataItem;
						if (sdi == null) {
							AssignNullFieldValue (target, field);
							result = true;
						} else {
							BaseObjectDataItem found = FindDataItem (sdi.ID64);
							if (found != null) {
								result = true;
								mvr.MemberReference = found;
								if (found != BaseObjectDataItem.Unassigned) {
									// This cast throws if the item at that ID is not a
									// StringDataItem, and the caller's catch records that
									// exception.
									result = AssignStringField (target, (StringDataItem)found, field);
								}
							}
						}
					}
					break;
				}
				case Stored.Structured: {
					MemberValueReference mvr = fieldData.MemberValue as MemberValueReference;
					if (mvr != null) {
						BaseObjectDataItem reference = mvr.MemberReference;
						if (reference == null) {
							AssignNullFieldValue (target, field);
							result = true;
						} else {
							BaseObjectDataItem found = FindReference (reference.ID64);
							if (found == null) {
								found = FindDataItem (reference.ID64);
								if (found != null) {
									mvr.MemberReference = found;
									if (found != BaseObjectDataItem.Unassigned && !(found is ErrorObjectDataItem)) {
										result = AssignReferenceField (target, found, field);
									}
								}
							}
						}
					}
					break;
				}
				case Stored.Array: {
					MemberValueArray mva = fieldData.MemberValue as MemberValueArray;
					if (mva != null) {
						switch (mva.ElementType) {
							case ElementType.Reference:
								//references are filled in later, so only the container is created here.
								if (mva.Dimension != null) {
									Type elementType = (mva.Type as ArrayTypeDescriptor).ElementTypeDescriptor.TargetType;
									mva.SourceArray = mva.Dimension.CreateCopyContainer (elementType);
								}
								result = AssignArrayField (target, mva, field);
								break;
							case ElementType.Value:
								result = AssignArrayField (target, mva, field);
								break;
							default:
								throw new NotImplementedException ("Array element type = " + mva.ElementType.ToString ());
						}
					}
					break;
				}
				case Stored.Stream: {
					MemberValueStream mvs = fieldData.MemberValue as MemberValueStream;
					if (mvs != null) {
						result = AssignStreamField (target, mvs, field);
					}
					break;
				}
				default:
					throw new NotImplementedException ("Assign field: storage type = " + fieldData.Type.StorageType.ToString ());
			}
			return result;
		}

		/// <summary>
		/// The assignment hooks below write through FieldInfo.SetValue. Derived classes can
		/// override them to change how a resolved value reaches the target.
		/// </summary>
		protected virtual bool AssignPrimitiveField (object target, MemberValueValue memberValue, FieldInfo field)
		{
			field.SetValue (target, memberValue.MemberValue);
			return true;
		}

		protected virtual void DisposeFieldValue (object target, FieldInfo field)
		{
			object value = field.GetValue (target);
			if (value != null) {
				IDisposable disposable = value as IDisposable;
				if (disposable != null) {
					disposable.Dispose ();
				}
			}
		}

		protected virtual void AssignNullFieldValue (object target, FieldInfo field)
		{
			field.SetValue (target, null);
		}

		protected virtual bool AssignStringField (object target, StringDataItem sref, FieldInfo field)
		{
			field.SetValue (target, sref.SourceString);
			return true;
		}

		protected virtual bool AssignReferenceField (object target, BaseObjectDataItem reference, FieldInfo field)
		{
			field.SetValue (target, reference.Source);
			return true;
		}

		protected virtual bool AssignArrayField (object target, MemberValueArray memberArray, FieldInfo field)
		{
			field.SetValue (target, memberArray.SourceArray);
			return true;
		}

		protected virtual bool AssignStreamField (object target, MemberValueStream memberStream, FieldInfo field)
		{
			field.SetValue (target, memberStream.MemberStream);
			return true;
		}

		/// <summary>
		/// The item at index 0, which has ID 0, is taken as the root. Its Source is set only after
		/// Reconstruct, and the result is null when nothing was read.
		/// </summary>
		public object RootObject {
			get {
				if (items == null || items.Count == 0) {
					return null;
				}
				return (items [0] as ObjectDataItem).Source;
			}
		}
	}
}

/*
 * Holds a variable's name, type name and metadata, and keeps its value in two forms: a cached live
 * object, and a persistable copy. For ordinary types the persistable copy is XML text in ObjText;
 * for Unity objects it is UObject or UObjectArray. GetObject rebuilds the live object from those
 * stored forms, and SetObject writes a new value back into them. Both resolve and cache the Type
 * and share one XmlSerializer, which ResetXML drops. Type-typed and SubTypeOf<> variables bypass
 * XML and store only a type name, while the static NFUNCTION methods are array and null helpers.
 */
using UnityEngine;
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Linq;

namespace Nodus
{
    /*
    Global variables that are owned by the Blueprints.
    
    Variables are serialisable - you can get the skeleton of them, which is the name and type,
    without having to serialise the actual object that they contain.
    
    Some types (currently) have to directly serialise the contained object (Unity objects etc), so that gets serialised aswell
    */
    [Serializable]
    public sealed class Variable
    {
        /// <summary>
        /// Used by DeepCopy, which copies every field itself.
        /// </summary>
        private Variable() { }

        public Variable(Type Type, string VarName = "", bool pIsArray = false)
        {
            VarType = Type.AssemblyQualifiedName;
            VarTypeDisplayName = Type.Name;
            Name = VarName;
            IsArray = pIsArray;
        }

        /// <summary>
        /// Copies the persisted fields and the Unity references, giving the array a new array that
        /// holds the same element references. The cache, serializer, resolved type and hash are not
        /// copied, so the copy rebuilds its value on its first GetObject.
        /// </summary>
        public Variable DeepCopy()
        {
            Variable NewVar = new Variable();

            NewVar.IsPublic = IsPublic;
            NewVar.Name = Name;
            NewVar.Category = Category;
            NewVar.Tooltip = Tooltip;
            NewVar.VarType = VarType;
            NewVar.VarTypeDisplayName = VarTypeDisplayName;
            NewVar.IsArray = IsArray;
            NewVar.ObjText = ObjText;
            NewVar.IsSubGraphInner = IsSubGraphInner;
            NewVar.IsSubGraphOuter = IsSubGraphOuter;

            NewVar.UObject = UObject;
            if (UObjectArray != null)
            {
                NewVar.UObjectArray = new UnityEngine.Object[UObjectArray.Length];
                for (int Index = 0; Index < UObjectArray.Length; Index++)
                {
                    NewVar.UObjectArray[Index] = UObjectArray[Index];
                }
            }
            else
            {
                UObjectArray = null;
            }

            return NewVar;
        }

        /// <summary>
        /// Drops the cached serializer so the next XML read or write creates one for the current
        /// TypeToUse.
        /// </summary>
        public void ResetXML()
        {
            serializer = null;
        }

        /// <summary>
        /// Brings VarType in line with IsArray after IsArray has changed: with IsArray true,
        /// System.Int32 becomes System.Int32[], and with IsArray false an array type becomes its
        /// element type. TypeToUse is not cleared, so later reads and writes need Force to see the
        /// new type.
        /// </summary>
        public void ToggleArrayType()
        {
            if (IsArray == true)
            {
                Type DeferencedType = Type.GetType(VarType);
                if (DeferencedType.IsArray == false)
                {
                    VarType = DeferencedType.MakeArrayType().AssemblyQualifiedName;
                }
            }
            else
            {
                Type DeferencedType = Type.GetType(VarType);
                if (DeferencedType.IsArray)
                {
                    VarType = DeferencedType.GetElementType().AssemblyQualifiedName;
                }
            }
        }

        /// <summary>
        /// Cached live value, which GetObject rebuilds from ObjText or the Unity references when it
        /// is null or Force is set.
        /// </summary>
        [NonSerialized]
        private object _Obj;

        /// <summary>
        /// Set by SetObject when a new value differs from the cache; a forced GetObject skips
        /// deserialising only while it is false.
        /// </summary>
        [NonSerialized]
        private bool bIsDifferent;
        /// <summary>
        /// Hash of the ObjText last read or written, -1 until the first read or write.
        /// </summary>
        [NonSerialized]
        private int LastHash = -1;

        public string Name = "New Variable";
        public string Category = string.Empty;
        public string Tooltip = string.Empty;
        public bool IsPublic;
        public string VarType = string.Empty;
        public string VarTypeDisplayName = string.Empty; // The name to display as the type of the variable

        public string ObjText = string.Empty; // The XML data of the Object that is being serialised
        public bool IsArray;
        public bool IsSubGraphInner;
        public bool IsSubGraphOuter;

        public object GetObject(bool Force = false)
        {
            // Resolve the type once and reuse it, with Force re-resolving it, e.g. after VarType
            // changed.
            if (TypeToUse == null || Force)
            {
                TypeToUse = Type.GetType(VarType);
            }

            // special case for Designer to use the variables as the type itself, so no need to load it in
            if (TypeToUse == typeof(Type))
            {
                // A Type variable is never cached: each call resolves the name held in ObjText,
                // giving null for an unknown name.
                LastHash = ObjText.GetHashCode();

                return Type.GetType(ObjText);
            }

            // A SubTypeOf<> value is always rebuilt as a new instance and given the sub type named
            // in ObjText; with no name stored, that new instance is what the call returns.
            if (TypeToUse != null && TypeToUse.IsGenericType &&
                            TypeToUse.GetGenericTypeDefinition() == typeof(SubTypeOf<>))
            {
                _Obj = Activator.CreateInstance(TypeToUse);
                if ((_Obj != null) && (ObjText != null) && (ObjText != string.Empty))
                {
                    _Obj.SetSubType(TypeToUse, Type.GetType(ObjText));
                    LastHash = ObjText.GetHashCode();
                    return _Obj;
                }
            }





            // The stored forms are read only when nothing is cached or Force is set; otherwise the
            // cached object is returned as it is.
            if (_Obj == null || Force)
            {
                if (TypeToUse == null)
                {
                    LastHash = 0;
                    return null;
                }

                // Unity object types, single or array, are not XML-serialised; the value comes
                // from UObject or UObjectArray, chosen by the IsArray flag rather than by the
                // type.
                if (TypeToUse == typeof(UnityEngine.Object) ||
                    TypeToUse.IsSubclassOf(typeof(UnityEngine.Object)) ||
                    TypeToUse == typeof(UnityEngine.Object[]) ||
                    TypeToUse.IsSubclassOf(typeof(UnityEngine.Object[])) ||
                    (
                    TypeToUse.IsArray &&
                    (
                        TypeToUse.GetElementType() == typeof(UnityEngine.Object) ||
                        TypeToUse.GetElementType().IsSubclassOf(typeof(UnityEngine.Object))
                    )))
                {
                    if (IsArray == true)
                    {
                        if ((UObjectArray == null))
                        {
                            _Obj = null;
                        }
                        else
                        {
                            _Obj = UObjectArray;
                        }
                    }
                    else
                    {
                        if (UObject == null)
                        {
                            _Obj = null;
                        }
                        else
                        {
                            _Obj = UObject;
                        }
                    }
                }
                else
                {
                    // On a forced read, an unchanged cache whose ObjText hash still matches is
                    // kept instead of being deserialised again.
                    if (Force && bIsDifferent == false && _Obj != null
                        && LastHash == ObjText.GetHashCode())
                    {
                        return _Obj;
                    }

                    // Empty text, or text containing dbnull in any letter case, leaves the cache
                    // as it is; a failed deserialise does the same, because its exception is
                    // swallowed.
                    if (ObjText != null && ObjText != string.Empty && ObjText.ToLower().Contains("dbnull") == false)
                    {
                        try
                        {
                            if (serializer == null)
                            {
                                serializer = new XmlSerializer(TypeToUse);
                            }

                            using (TextReader reader = new StringReader(ObjText))
                            {
                                _Obj = serializer.Deserialize(reader);
                            }
                        }
                        catch { }
                    }
                }
            }

            // Recording the hash of the current ObjText lets a later forced read see that nothing
            // changed.
            bIsDifferent = false;
            LastHash = ObjText.GetHashCode();

            return _Obj;
        }

        public UnityEngine.Object UObject; // Exists only for serialsiation
        public UnityEngine.Object[] UObjectArray; // Exists only for serialsiation

        /// <summary>
        /// When the reference differs from the cache, a forced GetObject runs first, which
        /// re-resolves TypeToUse and resets bIsDifferent and LastHash; the reference is then cached
        /// directly.
        /// </summary>
        public void SetUObject(UnityEngine.Object value)
        {
            UObject = value;

            if (_Obj != UObject)
            {
                GetObject(true);
            }

            _Obj = UObject;

        }

        /// <summary>
        /// Array counterpart of SetUObject, with the same forced reload when the reference changes.
        /// </summary>
        public void SetUObjectArray(UnityEngine.Object[] value)
        {
            UObjectArray = value;

            if (_Obj != UObjectArray)
            {
                GetObject(true);
            }

            _Obj = UObjectArray;
        }

        /// <summary>
        /// Type and SubTypeOf&lt;&gt; variables keep only a type name in ObjText, and Unity objects
        /// go to UObject or UObjectArray. Any other value is cached and, outside play mode or when
        /// forced, written to ObjText as XML only if it differs from the cache.
        /// </summary>
        public void SetObject(object value, bool Force = false)
        {
            if (TypeToUse == null || Force)
            {
                TypeToUse = Type.GetType(VarType);
            }

            // special case for Designer to use the variables as the type itself, so no need to load it in
            if (TypeToUse == typeof(Type))
            {
                // The value is expected to be a string type name here.
                ObjText = (string)value;

                LastHash = ObjText.GetHashCode();

                return;
            }

            if (TypeToUse.IsGenericType &&
                TypeToUse.GetGenericTypeDefinition() == typeof(SubTypeOf<>))
            {
                // A missing value becomes a new SubTypeOf instance whose sub type is then read; if
                // GetSubType gives null, execution continues with the general path below.
                if (value == null || value == System.DBNull.Value)
                {
                    value = Activator.CreateInstance(TypeToUse);

                }

                if (value != null)
                {
                    Type SubTypeOfType = value.GetSubType(TypeToUse);

                    if (SubTypeOfType != null)
                    {
                        ObjText = SubTypeOfType.AssemblyQualifiedName;
                        LastHash = ObjText.GetHashCode();
                        return;
                    }
                }
            }
  
            // Setting null when the value already reads back as null changes nothing; this check
            // calls GetObject, which may load the cache first.
            if (value == null && GetObject() == null)
            {
                return;
            }

            // Any Unity object array, or any value for a Unity-object array type, is routed to
            // SetUObjectArray, so such a type expects null or a UnityEngine.Object[].
            if (value is UnityEngine.Object[] || (TypeToUse.IsArray &&
                    (
                        TypeToUse.GetElementType() == typeof(UnityEngine.Object) ||
                        TypeToUse.GetElementType().IsSubclassOf(typeof(UnityEngine.Object))
                    )))
            {
                SetUObjectArray((UnityEngine.Object[])value);
            }
            else if (value is UnityEngine.Object)
            {
                SetUObject((UnityEngine.Object)value);
            }
            else
            {
                // Check if we changed it
                bIsDifferent = false;

                // Change detection runs only outside play mode or when forced; in play mode
                // bIsDifferent stays false, so the value is cached but ObjText is left untouched.
                if (!Application.isPlaying || Force)
                {
                    // The same reference counts as unchanged and returns at once, so an object
                    // edited in place is not re-serialised here.
                    if (value != null && value == _Obj)
                    {
                        if (value.GetHashCode() == _Obj.GetHashCode())
                        {
                            _Obj = value;

                            return;
                        }
                        else
                        {
                            bIsDifferent = true;
                        }
                    }
                    else if (value != _Obj)
                    {
                        bIsDifferent = true;
                    }
                    // primitives are compared by value, when references are already true.
                    if (bIsDifferent && value != null && _Obj != null)
                    {
                        // For example, a boxed 5 and a cached boxed 5 are different references,
                        // but Equals makes them the same, so nothing is re-serialised.
                        bIsDifferent = !value.Equals(_Obj);
                    }
                }

                // The new value is cached even when unchanged or in play mode; only the XML write
                // below depends on bIsDifferent.
                _Obj = value;

                if (!bIsDifferent)
                {
                    return;
                }

                if (value != null)
                {
                    if (!Application.isPlaying || Force)
                    {
                        // A serialisation error is logged as a warning and leaves ObjText and
                        // LastHash at their previous values.
                        try
                        {
                            if (serializer == null)
                            {
                                serializer = new XmlSerializer(TypeToUse);
                            }

                            using (StringWriter textWriter = new StringWriter())
                            {
                                serializer.Serialize(textWriter, _Obj);
                                ObjText = textWriter.ToString();
                                LastHash = ObjText.GetHashCode();
                            }
                        }
                        catch
                        {
                            NDebug.LogWarning("The object you are trying to serialise may have a Unity based child variable, which will not be serialised\nYou can ignore this error if it's an 'Outer' pin causing the issue.");

                        }
                    }
                }
            }
        }


        /// <summary>
        /// Built lazily for TypeToUse and shared by reads and writes until ResetXML.
        /// </summary>
        [NonSerialized]
        private XmlSerializer serializer;

        [NonSerialized]
        private Type TypeToUse; // we save the type from GetObject()

        /// <summary>
        /// Reads the element through the array type's public GetValue(int) by reflection.
        /// IndexExists is false, and null is returned, for a null array, an index outside 0 to
        /// length-1 as given by Helper.GetArrayLength, or a type without that method; e.g. a
        /// length-3 array with Index 3 gives false.
        /// </summary>
        [NFUNCTION(Category = "Standard", DisplayName = "Get Array Element at Index", Summary = "Returns an object from an array at an index", MathType = MathType.N_Misc, BGDisplay = "Array")]
        public static object GetIndex(object Array, int Index, out bool IndexExists)
        {
            if (Array != null)
            {
                int MinIndex = 0;
                int MaxIndex = Helper.GetArrayLength(Array);
                MethodInfo GetValueInfo = Array.GetType().GetMethod("GetValue", new Type[] { typeof(int) });
                if (Index >= MinIndex && Index < MaxIndex && GetValueInfo != null)
                {
                    IndexExists = true;
                    return GetValueInfo.Invoke(Array, new object[] { Index });
                }
            }

            IndexExists = false;
            return null;
        }

        /// <summary>
        /// An out-of-range index is ignored and leaves the array unchanged; only elements of Target
        /// are written, never the reference itself.
        /// </summary>
        [NFUNCTION(Category = "Standard", DisplayName = "Set Array At Index", Summary = "Sets a variable in an array")]
        public static void Set(ref object[] Target, object input, int index)
        {
            if (index >= 0 && index < Target.Length)
            {
                Target[index] = input;
            }
        }

        /// <summary>
        /// Same bounds rule as the object[] overload.
        /// </summary>
        [NFUNCTION(Category = "Standard", DisplayName = "Set UObject Array At Index", Summary = "Sets a variable in an array")]
        public static void Set(ref UnityEngine.Object[] Target, UnityEngine.Object input, int index)
        {
            if (index >= 0 && index < Target.Length)
            {
                Target[index] = input;
            }
        }

        /// <summary>
        /// Compares exact runtime types, so a subclass instance gives false when checked against
        /// its base type.
        /// </summary>
        [NFUNCTION(Category = "Standard", DisplayName = "Is A", Summary = "Determines if two types match", MathType = MathType.N_Bool, BGDisplay="Equals")]
        public static bool IsA(object input, Type type)
        {
            return input.GetType() == type;
        }

        /// <summary>
        /// Any exception raised by the check, including the one for a null input, is caught and
        /// yields false.
        /// </summary>
        [NFUNCTION(Category = "Standard", DisplayName = "Exists Low Level", Summary = "Determines if an Object is null")]
        public static bool Exists(object input)
        {
            bool Result = false;
            try
            {
                // null == fine   =  false
                // UNull == null  = null
                // DBNull == ???  = error
                if (!input.Equals(null))
                {
                    Result = true;
                }
            }
            catch { }

            return Result;
        }

        /// <summary>
        /// Same rule as Connection.IsClassOrObjectOnly, applied to this variable's VarType.
        /// </summary>
        public bool IsClassOrObjectOnly()
        {
            Type TypeForPin = Type.GetType(VarType);
            if (!TypeForPin.IsPrimitive && !TypeForPin.IsEnum && !TypeForPin.IsGenericType && !TypeForPin.IsValueType
                        && TypeForPin != typeof(string))
            {
                return true;
            }

            return false;
        }
    }
}

/*
 * Describes one pin of a node: its type stored as an assembly-qualified name, a display name, the
 * linked node index, direction and optionality, plus a Variable that holds the pin's default
 * value. The constructor builds that Variable from the type and seeds it. DeepCopy clones every
 * field, including the Variable. GetRequiredType turns the stored name back into a Type, which
 * IsClassOrObjectOnly then inspects.
 */
using System;

using Object = System.Object;

namespace Nodus
{
    [Serializable]
    public sealed class Connection
    {
        public string VarType;
        public string VarName = string.Empty;
        public string VarTypeDisplayName = string.Empty;
        /// <summary>
        /// -1 means no link, and HasConnection tests exactly this value.
        /// </summary>
        public int Node = -1;
        public int OuterIndex;
        public bool IsOut;
        public bool IsOptional;
        public Variable SerialisedVar;

        /// <summary>
        /// Used by DeepCopy, which fills every field itself.
        /// </summary>
        private Connection() { }

        public Connection(Type pType, string Name, object DefaultValue = null, bool isout = false, bool isoptional = false)
        {
            VarType = pType.AssemblyQualifiedName;
            VarTypeDisplayName = pType.Name;
            VarName = Name;
            SerialisedVar = new Variable(pType, Name, pType.IsArray);
            IsOut = isout;
            IsOptional = isoptional;
            // A Type-typed pin keeps its value as a type name string, so it starts from an empty
            // name instead of any given default.
            if (pType == typeof(Type))
            {
                SerialisedVar.SetObject(string.Empty);
            }
            else if (DefaultValue != null)
            {
                SerialisedVar.SetObject(GetDefaultValue(pType, DefaultValue));
            }
        }

        public Connection DeepCopy()
        {
            return new Connection()
            {
                VarType = VarType,
                VarName = VarName,
                VarTypeDisplayName = VarTypeDisplayName,
                Node = Node,
                OuterIndex = OuterIndex,
                IsOut = IsOut,
                IsOptional = IsOptional,
                SerialisedVar = SerialisedVar.DeepCopy()
            };
        }

        public bool HasConnection()
        {
            return Node != -1;
        }

        public bool IsClassOrObjectOnly()
        {
            Type TypeForPin = GetRequiredType();
            // True only for reference types other than string that are not generic: a class or an
            // array type gives true, while int, an enum, a struct, string or List<int> give false.
            if (!TypeForPin.IsPrimitive && !TypeForPin.IsEnum && !TypeForPin.IsGenericType && !TypeForPin.IsValueType
                        && TypeForPin != typeof(string))
            {
                return true;
            }

            return false;
        }

        public object GetDefaultValue(Type pType, object obj)
        {

            if (obj == null)
            {
                obj = Activator.CreateInstance(pType);
            }

            if (obj == DBNull.Value)
            {
                obj = null;
            }
            return obj;
        }

        public Type GetRequiredType()
        {
            return Type.GetType(VarType);
        }
    }
}

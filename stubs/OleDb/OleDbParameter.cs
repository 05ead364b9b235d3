// Stands in for System.Data.OleDb.OleDbParameter, OleDbParameterCollection and OleDbType of the
// Jet 4.0 provider: parameters are bound by position, in the order they are added; only the
// members the code calls.
using System.Collections.Generic;

namespace System.Data.OleDb
{
    internal enum OleDbType
    {
        Boolean, Char, Date, Decimal, Double, Integer, LongVarChar, Single, SmallInt, TinyInt, UnsignedTinyInt
    }

    internal sealed class OleDbParameter
    {
        public OleDbParameter(string name, OleDbType type, int size = 0)
        {
            ParameterName = name;
            OleDbType = type;
            Size = size;
        }

        public string ParameterName { get; set; }
        public OleDbType OleDbType { get; set; }
        public int Size { get; set; }
        public object Value { get; set; }
    }

    internal sealed class OleDbParameterCollection : List<OleDbParameter>
    {
        public OleDbParameter Add(string name, OleDbType type, int size = 0)
        {
            OleDbParameter parameter = new OleDbParameter(name, type, size);
            Add(parameter);
            return parameter;
        }

        public OleDbParameter this[string name]
        {
            get { return Find(p => string.Equals(p.ParameterName, name, StringComparison.OrdinalIgnoreCase)); }
        }
    }
}

// Stand-in for the vendor raw camera-image SDK (P1.ImageSdk): the metadata database of TIFF-style
// tags. It holds the objects put into it; a read of another type than stored reports an error.
using System;
using System.Collections.Generic;

namespace PhaseOne
{
    /// <summary>TIFF field type codes.</summary>
    public enum ETYPE : uint
    {
        T_BYTE = 1, T_ASCII_STRING, T_SHORT, T_LONG, T_RATIONAL, T_SBYTE, T_UNDEF,
        T_SSHORT, T_SLONG, T_SRATIONAL, T_FLOAT, T_DOUBLE, T_IFD
    }
}

namespace P1.ImageSdk
{
    public partial struct URational { public uint nom; public uint denom; }
    public struct SRational { public int nom; public int denom; }

    public partial class MetaDataBase
    {
        private readonly Dictionary<string, MetaObject> _objects = new Dictionary<string, MetaObject>();

        public void Add(string name, MetaObject obj) => _objects[name] = obj;

        public bool Exist(string name) => _objects.ContainsKey(name);

        public MetaObject GetObject(string name) => _objects[name];
    }

    public partial class MetaObject
    {
        private PhaseOne.ETYPE _type;
        private object _value;
        private uint _count;

        public MetaObject(PhaseOne.ETYPE type, object value, uint count = 1)
        {
            _type = type;
            _value = value;
            _count = count;
        }

        public bool IsValid() => _value != null;

        public new uint GetType() => (uint)_type;

        public uint GetCount() => _count;

        private T Get<T>(ref bool error)
        {
            error = !(_value is T);
            return error ? default : (T)_value;
        }

        public byte GetUByte(ref bool error) => Get<byte>(ref error);
        public sbyte GetSByte(ref bool error) => Get<sbyte>(ref error);
        public ushort GetUWord(ref bool error) => Get<ushort>(ref error);
        public short GetSWord(ref bool error) => Get<short>(ref error);
        public uint GetULong(ref bool error) => Get<uint>(ref error);
        public int GetSLong(ref bool error) => Get<int>(ref error);
        public float GetFloat(ref bool error) => Get<float>(ref error);
        public double GetDouble(ref bool error) => Get<double>(ref error);
        public string GetString(ref bool error) => Get<string>(ref error);
        public byte[] GetUBytes(ref bool error) => Get<byte[]>(ref error);
        public URational GetURational(ref bool error) => Get<URational>(ref error);
        public SRational GetSRational(ref bool error) => Get<SRational>(ref error);
    }
}

// Stand-in for the vendor raw camera-image SDK (P1.ImageSdk, also imported as GARTARO.ImageSdk):
// walking a metadata tree (lists of lists and objects), the type codes of an object, XMP
// namespaces and set values.
using System.Collections.Generic;

namespace P1.ImageSdk
{
    public partial class MetaDataBase
    {
        private readonly Dictionary<string, string> _xmpNamespaces = new Dictionary<string, string>();

        /// <summary>Registers prefix → uri; false when the prefix is already taken.</summary>
        public bool CreateXmpNamespace(string prefix, string uri) => _xmpNamespaces.TryAdd(prefix, uri);

        /// <summary>Adds an empty object under the name (replacing one there) and returns it.</summary>
        public MetaObject CreateObject(string name)
        {
            var obj = new MetaObject(PhaseOne.ETYPE.T_UNDEF, null, 0);
            Add(name, obj);
            return obj;
        }
    }

    public partial struct URational
    {
        public URational(uint nom, uint denom)
        {
            this.nom = nom;
            this.denom = denom;
        }
    }

    public partial class MetaObject
    {
        /// <summary>The TIFF type codes that GetType returns.</summary>
        public static class DataType
        {
            public const uint UByte = 1, Ascii = 2, UWord = 3, ULong = 4, URational = 5, SByte = 6, Undef = 7,
                SWord = 8, SLong = 9, SRational = 10, Float = 11, Double = 12, IFD = 13;
        }

        public bool ReadOnly { get; set; }
        public bool Disabled { get; set; }
        public bool IsReadOnly() => ReadOnly;
        public bool IsDisabled() => Disabled;

        public ushort[] GetUWords(ref bool error) => Get<ushort[]>(ref error);

        public bool SetString(string value) => Set(PhaseOne.ETYPE.T_ASCII_STRING, value, (uint)(value?.Length ?? 0));
        public bool SetURational(URational value) => Set(PhaseOne.ETYPE.T_RATIONAL, value, 1);

        /// <summary>A read-only object keeps its value and reports false.</summary>
        private bool Set(PhaseOne.ETYPE type, object value, uint count)
        {
            if (ReadOnly) return false;
            (_type, _value, _count) = (type, value, count);
            return true;
        }
    }

    /// <summary>Steps through the named objects of one metadata list.</summary>
    public class MetaDataIterator
    {
        private readonly List<(string Name, MetaObject Object)> _objects;
        private int _index;

        public MetaDataIterator(List<(string Name, MetaObject Object)> objects) => _objects = objects;

        public void Begin() => _index = 0;
        public bool IsLast() => _index >= _objects.Count;
        public void Next() => _index++;
        public string GetName() => _objects[_index].Name;
        public MetaObject GetObject() => _objects[_index].Object;
    }

    /// <summary>Steps through named metadata lists; each has a sub-list iterator and objects of its own.</summary>
    public class MetaListIterator
    {
        private readonly List<(string Name, MetaListIterator SubLists, List<(string Name, MetaObject Object)> Objects)> _entries;
        private int _index;

        public MetaListIterator(List<(string Name, MetaListIterator SubLists, List<(string Name, MetaObject Object)> Objects)> entries) => _entries = entries;

        public void Begin() => _index = 0;
        public bool IsLast() => _index >= _entries.Count;
        public void Next() => _index++;
        public string GetName() => _entries[_index].Name;
        public MetaListIterator GetListIterator() =>
            _entries[_index].SubLists ?? new MetaListIterator(new List<(string, MetaListIterator, List<(string, MetaObject)>)>());
        public MetaDataIterator GetMetaDataIterator() => new MetaDataIterator(_entries[_index].Objects);
    }
}

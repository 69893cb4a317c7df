// Stand-in for the outside DvtkData library: only the members that the wrappers read.
namespace DvtkData.Dictionary
{
    // A namespace reaches another assembly only through a type in it.
    internal class DictionaryNamespace
    {
    }
}

namespace DvtkData.Dimse
{
    /// <summary>
    /// A data attribute: its tag, its VR (such as "OB" or "OW") and its value bytes.
    /// </summary>
    public class Attribute
    {
        public Attribute(uint tag, string vr, byte[] value)
        {
            Tag = tag;
            VR = vr;
            Value = value;
        }

        public uint Tag { get; }

        public string VR { get; }

        public byte[] Value { get; }
    }
}

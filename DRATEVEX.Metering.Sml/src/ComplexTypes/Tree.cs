using System.Collections.Generic;
using DRATEVEX.Metering.Sml.Streams;

namespace DRATEVEX.Metering.Sml.ComplexTypes
{
    /// <summary>
    /// SML_Tree: a parameter name, its SML_ProcParValue and the child trees. An absent tree reads
    /// with all fields null and writes back as absent.
    /// </summary>
    public class Tree : ISmlType
    {
        public byte[] NameAsBytes { get; set; }
        public object Value { get; set; }
        public List<Tree> Childs { get; set; }

        public void Read(SmlTypeReader reader)
        {
            var tree = reader.ReadTree();
            if (tree == null)
                return;

            NameAsBytes = tree.NameAsBytes;
            Value = tree.Value;
            Childs = tree.Childs;
        }

        public void Write(SmlTypeWriter writer)
        {
            if (NameAsBytes == null && Value == null && Childs == null)
            {
                writer.WriteVoid();
                return;
            }
            writer.WriteSequenceLength(3);
            writer.WriteOctetstring(NameAsBytes);
            writer.WriteProcParValue(Value);
            writer.WriteList(Childs);
        }
    }
}

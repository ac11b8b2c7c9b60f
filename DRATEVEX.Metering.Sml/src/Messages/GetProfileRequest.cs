/*
 * Encodes the request that SML_GetProfilePack.Req and SML_GetProfileList.Req share. The abstract
 * base does all the reading and writing of the nine fields, and the two subclasses only give the
 * same layout two distinct types.
 */
using System.Collections.Generic;
using DRATEVEX.Metering.Obis;
using DRATEVEX.Metering.Sml.ComplexTypes;
using DRATEVEX.Metering.Sml.Exceptions;
using DRATEVEX.Metering.Sml.Streams;

namespace DRATEVEX.Metering.Sml.Messages
{
    /// <summary>
    /// The nine fields SML_GetProfilePack.Req and SML_GetProfileList.Req share.
    /// </summary>
    public abstract class GetProfileRequest : ISmlType
    {
        public byte[] ServerId { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public bool? WithRawdata { get; set; }
        public Time BeginTime { get; set; }
        public Time EndTime { get; set; }
        public List<ObisId> ParameterTreePath { get; set; }
        public List<byte[]> ObjectList { get; set; }
        public Tree DasDetails { get; set; }

        public void Read(SmlTypeReader reader)
        {
            // GetType() yields the concrete subclass, so the error message names
            // GetProfilePackRequest or GetProfileListRequest rather than the base class.
            if (reader.ReadSequenceLength() != 9)
                throw new UnexpectedSmlType("Invalid sequence length: expected " + GetType().Name);

            ServerId = reader.ReadOctetstring();
            Username = reader.ReadString();
            Password = reader.ReadString();
            // On writing, a null WithRawdata becomes an absent element, and a value becomes a
            // boolean element.
            WithRawdata = reader.ReadOptionalBoolean();
            BeginTime = reader.ReadTime();
            EndTime = reader.ReadTime();
            ParameterTreePath = reader.ReadObisIdList();
            // ObjectList is a list of raw byte arrays, each written as an octet string, or as
            // absent when null. A null list is written as absent as a whole.
            ObjectList = reader.ReadByteArrayList();
            DasDetails = reader.ReadTree();
        }

        public void Write(SmlTypeWriter writer)
        {
            writer.WriteSequenceLength(9);
            writer.WriteOctetstring(ServerId);
            writer.WriteString(Username);
            writer.WriteString(Password);
            writer.WriteBoolean(WithRawdata);
            writer.WriteTime(BeginTime);
            writer.WriteTime(EndTime);
            writer.WriteObisIdList(ParameterTreePath);
            writer.WriteByteArrayList(ObjectList);
            writer.WriteTree(DasDetails);
        }
    }

    /// <summary>
    /// Adds nothing to the base, so Read and Write are identical for both request kinds.
    /// </summary>
    public class GetProfilePackRequest : GetProfileRequest
    {
    }

    public class GetProfileListRequest : GetProfileRequest
    {
    }
}

/*
 * Decodes the byte that opens an M-Bus data record, plus any extension bytes chained after it,
 * into a type/length code, a function, a storage number, a tariff and a device unit. Parse resets
 * all five values and Dif on every call and returns how many bytes it consumed, so the caller can
 * step to what follows.
 */
using System.Collections.Generic;
using System.Linq;



namespace DRATEVEX.Metering.MBus
{
  public class DataInfoField
  {
     // Data Information Field
      public DataInfoField()
      {
      }

      public byte[] Dif
      {
          get;
          private set;
      }

      /// <summary>
      /// length of data blocks
      /// </summary>
      public TypeLength TypeLength
      {
          get
          {
              return typeLength;
          }

          set
          {
              typeLength = value;
          }
      }

      /// <summary>
      /// Function field for data block
      /// </summary>
      public FunctionField FunctionField
      {
          get
          {
              return functionField;
          }

          set
          {
              functionField = value;
          }
      }

      public uint StorageNumber
      {
          get
          {
              return storageNumber;
          }

          set
          {
              storageNumber = value;
          }
      }

      public uint Tariff
      {
          get
          {
              return tariff;
          }

          set
          {
              tariff = value;
          }
      }

      public uint DeviceUnit
      {
          get
          {
              return deviceUnit;
          }

          set
          {
              deviceUnit = value;
          }
      }

      private TypeLength typeLength = TypeLength.NoData;
      private FunctionField functionField = FunctionField.InstantaneousValue;
      private uint storageNumber = 0;
      private uint tariff = 0;
      private uint deviceUnit = 0;

      public int Parse(IList<byte> input, int start)
      {
          // Bits 0-3 give the type/length code and bits 4-5 the function. Bit 6 is only the lowest
          // storage-number bit, which extension bytes widen upward.
          typeLength = (TypeLength)(input[start] & 0x0f);
          functionField = (FunctionField)(input[start] & 0x30);

          storageNumber = ((uint)(input[start] & 0x40)) >> 6;
          tariff = 0;
          deviceUnit = 0;
          int paramSize = 1; 

          // Bit 7 set means at least one extension byte follows. From here on, paramSize is the
          // offset of the extension byte being read.
          if ((input[start] & 0x80) != 0)
          {
              // param size is incremented here

              paramSize = 1;
              int shift = 1;
              int tarifShift = 0;
              do
              {
                  // Each extension byte adds four storage-number bits, starting at bit 1, and two
                  // tariff bits, starting at bit 0. For example, 0x84 0x10 yields type 4, storage
                  // 0 and tariff 1.
                  storageNumber |= ((uint)(input[start + paramSize] & 0x0f)) << shift;
                  shift += 4;

                  tariff |= (((uint)(input[start + paramSize] & 0x30)) >> 4) << tarifShift;
                  tarifShift += 2;

                  // The unit bit of the n-th extension byte is bit n-1 of the device unit.
                  deviceUnit |= ((((uint)(input[start + paramSize] & 0x40)) >> 6) << (paramSize - 1));
                  // paramSize grows before the loop test, so the test reads bit 7 of the byte just
                  // consumed. Every chained extension byte must lie inside input.
                  paramSize++;
              }
              while ((input[start + paramSize - 1 ] & 0x80) != 0);
          }


          // Dif holds a copy of exactly the consumed bytes, and the returned count equals its
          // length.
          Dif = input.Skip(start).Take(paramSize).ToArray();

          return paramSize;
      }
  }

}

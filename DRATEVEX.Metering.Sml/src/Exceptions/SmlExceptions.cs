/*
 * Defines the SML exception hierarchy. SmlException derives from Exception, and the three specific
 * types derive from it, so catching SmlException covers every type here. Each specific type
 * supplies a default message when none is given.
 */
using System;

namespace DRATEVEX.Metering.Sml.Exceptions
{
	public class UnexpectedSmlType : SmlException
	{
		public UnexpectedSmlType() : base("Unexpected SML type") { }
		public UnexpectedSmlType(string message) : base(message) { }
	}

	public class SmlException : Exception
	{
		public SmlException() { }
		public SmlException(string message) : base(message) { }
	}

	public class UnexpectedEndOfSmlStream : SmlException
	{
		public UnexpectedEndOfSmlStream() : base("Unexpected end of SML stream") { }
		public UnexpectedEndOfSmlStream(string message) : base(message) { }
	}

	public class UnsupportedTypeLength : SmlException
	{
		public UnsupportedTypeLength() : base("Unsupported type length") { }
		public UnsupportedTypeLength(string message) : base(message) { }
	}
}

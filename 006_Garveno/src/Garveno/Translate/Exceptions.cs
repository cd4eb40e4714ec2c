/*
 * Exception types for the translation job flow, each with a fixed default message.
 */
using System;

namespace Garveno.Translate
{
	public class OnlyPublishIfSourceContentPublishedException : Exception
	{
		public OnlyPublishIfSourceContentPublishedException() : base("Only publish content if source content is published.")
		{
		}
	}

	public class RejectDeliveryException : Exception
	{
		public RejectDeliveryException() : base("Reject delivery failed!!!")
		{
		}
		public RejectDeliveryException(string msg) : base(msg)
		{
		}
	}

	public class TestingException : Exception
	{
		public TestingException() : base("Throw testing error exception.")
		{
		}
	}

	public class UnauthorizedContentException : Exception
	{
		public UnauthorizedContentException() : base("The page(s) unauthorized user can not translate.")
		{
		}
	}

	public class WrongDtoException : Exception
	{
		readonly string MissingAction = "(Action is missing)";
		public WrongDtoException() : base("Something wrong with payload/dto") {}
		public WrongDtoException(string missingProp) : base("Something wrong with payload/dto" + missingProp) { }
		/// <summary>
		/// Never completes: it always throws a new WrongDtoException whose message names the
		/// problem, so `throw new WrongDtoException(dto)` surfaces that inner exception. A null dto
		/// gives "Something wrong with payload/dto(payload null)", an empty Action appends
		/// MissingAction, and anything else uses the plain message.
		/// </summary>
		public WrongDtoException(LionJobRequestDto jobDto)
		{
			if (jobDto == null)
			{
				throw new WrongDtoException("(payload null)");
			}
			else if (string.IsNullOrEmpty(jobDto.Action))
			{
				throw new WrongDtoException(MissingAction);
			}
			else
			{
				throw new WrongDtoException();
			}
		}
	}
}

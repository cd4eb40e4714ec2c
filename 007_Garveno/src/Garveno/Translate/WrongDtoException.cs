/*
 * Exception for a malformed request payload, with a default message about a missing Action or a
 * caller-given suffix. The constructor that takes a DTO never returns an instance; it throws a new
 * WrongDtoException chosen by the DTO's state.
 */
using System;

namespace Garveno.Translate
{
    public class WrongDtoException : Exception
    {

        public WrongDtoException() : base("Something wrong with payload/dto(Action is missing)")
        {
        }

        private readonly string MissingAction = "(Action is missing)";

        public WrongDtoException(string missingProp) : base("Something wrong with payload/dto"+missingProp)
        {
        }

        /// <summary>
        /// A null DTO throws with "(payload null)", an empty Action throws with "(Action is
        /// missing)", and any other DTO throws the default-message form.
        /// </summary>
        public WrongDtoException(LionJobRequestDto jobDto)
        {
            if (jobDto == null)
                throw new WrongDtoException("(payload null)");
            
            if (string.IsNullOrEmpty(jobDto.Action))
                throw new WrongDtoException(MissingAction);
            
            throw new WrongDtoException();
        }
    }
}

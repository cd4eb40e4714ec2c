/*
 * Shared base for stored entities, giving a Guid primary key plus creation and optional
 * modification times.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace FenbeRio.Common.Domain
{
	public class BaseModel : IServiceEntity
	{
		[Key]
		public Guid Id { get; set; }

		public DateTime Created { get; set; }
		public DateTime? Modified { get; set; }
	}
}

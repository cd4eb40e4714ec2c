/*
 * Contract every repository entity meets: a Guid identifier, a creation time and an optional
 * modification time.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace FenbeRio.Common.Domain
{
	public interface IServiceEntity
	{
		Guid Id { get; set; }

		[Column(TypeName = "datetime2")]
		DateTime Created { get; set; }

		DateTime? Modified { get; set; }
	}
}

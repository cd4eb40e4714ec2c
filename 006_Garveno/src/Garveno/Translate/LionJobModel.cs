/*
 * Wraps a job content item of any BasicContent type together with its asset list; the private
 * parameterless constructor forces callers to supply the job.
 */
using EPiServer.Core;
using FenbeRio.EPiServer.Workspace.Models;
using System.Collections.Generic;

namespace Garveno.Translate
{
	public class LionJobModel<T> where T : BasicContent
	{
		public readonly string SourceLanguage;
		public readonly string TargetLanguage;
		public readonly string SEOTranslation;
		public readonly string PoReference;
		public readonly string SpecialInstruction;
		public readonly string JobClient;

		private LionJobModel() { }
		public LionJobModel(T currentJob)
		{
			CurrentJob = currentJob;
		}
		public T CurrentJob { get; set; }

		/// <summary>
		/// Not initialised here; null until assigned.
		/// </summary>
		public List<SendProjectAssetModel> Assets { get; set; }
	}
}

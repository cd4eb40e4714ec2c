/*
 * Supplies the path in the QueueTargetAccountFile app setting; if that setting is missing, the
 * lookup gives null and ToString throws.
 */
using System;
using System.Configuration;

namespace com.garnonex.queue.provider
{
	/// <summary>
	/// Description of QueueAccountProviderTarget.
	/// </summary>
	public class QueueAccountProviderTarget : AbsQueueAccountProvider
	{
	
		protected override String getPath()
		{
			return ConfigurationManager.AppSettings["QueueTargetAccountFile"].ToString();
		}	
	}
}

/*
 * Supplies the path in the QueueSourceAccountFile app setting; if that setting is missing, the
 * lookup gives null and ToString throws.
 */
using System;
using System.Configuration;

namespace com.garnonex.queue.provider
{
	/// <summary>
	/// Description of QueueAccountProviderSource.
	/// </summary>
	public class QueueAccountProviderSource : AbsQueueAccountProvider
	{
		
		protected override String getPath()
		{
			return ConfigurationManager.AppSettings["QueueSourceAccountFile"].ToString();
		}
	}
}

/*
 * Loads a queue account lazily from an XML file whose path a subclass supplies. get calls refresh
 * on first use, and refresh reads the whole file and turns it into the cached account through
 * fromXml.
 */
using System;
using System.IO;

using com.garnonex.queue.model;

namespace com.garnonex.queue.provider {
	
	/// <summary>
	/// Description of AbsQueueAccountProvider.
	/// </summary>
	public abstract class AbsQueueAccountProvider
	{
	
		private  IQueueAccount account;
		
		protected abstract String getPath() ;
		
		
		public IQueueAccount get()  
		{
			if (account == null)
			{	
				refresh();
			}
			
			return account;
		}
		
		public void refresh()
		{
			 String filePath = getPath();
			 
			 try
			 {
				StreamReader accountXml = File.OpenText(filePath);
				String xml = accountXml.ReadToEnd();
				accountXml.Close();
		
				account = new QueueAccountSQS().fromXml( xml ); 
				
			}catch(QueueException e)
			{	
				throw;
			}   	
		}	
		
	}
}

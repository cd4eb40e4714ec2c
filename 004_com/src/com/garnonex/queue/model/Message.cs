/*
 * Holds one queue message: its body, the id the service assigns, and the receipt handle from a
 * receive. The subscriber fills all three from each received message, and deleteMessage relies on
 * the handle. The publisher sends only the body.
 */
using System;

namespace com.garnonex.queue.model {
	
	
	/// <summary>
	/// Description of Message.
	/// </summary>
	public class Message 
	{
		
		private String id = null;
		private String body = null;
		private String receiptHandle = null;
		
		public Message() : base() { }
		
		/// <summary>
		/// Id and receipt handle stay null.
		/// </summary>
		public Message(String body) : base() {
			
			this.body = body;
			
		}
		
	
		/// <summary>
		/// Leaves the receipt handle null, which is what deleteMessage would pass for a message
		/// built this way.
		/// </summary>
		public Message(String id, String body) : base() {  
		
			this.id = id;
			this.body = body;

		}
		
		public Message(String id, String body, String receiptHandle) : base() {  
		
			this.id = id;
			this.body = body;
			this.receiptHandle = receiptHandle;

		}
		
		#region property get/setters
	    public String getId()          {
	        return id;
	    }

	    public void  setId(String id) {
	        this.id = id;
	    }

	    public String getBody() {
	        return body;
	    }

	    public void  setBody(String body) {
	        this.body = body;
	    }
	    
	    public String getReceiptHandle() {
	    	return receiptHandle;
	    }
	    
	    public void setReceiptHandle(String receiptHandle) {
	    	this.receiptHandle = receiptHandle;
	    }
	       
		#endregion
		
		
	}
}

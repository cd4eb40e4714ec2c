/*
 * Base class for a queue account, holding an email, username, password and endpoint. It converts
 * accounts to and from XML with Xstream. Subclasses supply the queue operations declared abstract
 * at the end. The XML methods work on the account they are given or return, not on this instance's
 * fields.
 */
using System;
using System.Collections.Generic;

using com.garnonex.queue.model.enm;
using Xstream.Core;

namespace com.garnonex.queue.model {


	/// <summary>
	/// Description of AbsQueueAccount.
	/// </summary>
	public abstract class AbsQueueAccount : IQueueAccount
	{

		#region properties
		protected String email = null;
		protected String username = null;
		protected String password = null;
		protected String endpoint = null;
		
		#endregion
		

	    public String getEmail() {
	    	return email;
	    }

	    public void setEmail(String email) {
	    	this.email = email;
	    }

	    public String getUsername() {
	    	return username;
	    }

	    public void setUsername(String username) {
	    	this.username = username;
	    }
	    
	    /// <summary>
	    /// The password has a setter but no getter in this class.
	    /// </summary>
	    public void setPassword(String password) {
	    	this.password = password;
	    }

	    public String getEndpoint() {
	    	return endpoint;
	    }

	    public void  setEndpoint(String endpoint) {
	    	this.endpoint = endpoint;
	    }

	    public String toXml(IQueueAccount account) {
			
		    // Serializes the account passed in, not this one.
		    return new XStream().ToXml(account);
	    }
		public IQueueAccount fromXml(String xml) {
					
			// Returns a new object built from the XML and leaves this instance unchanged, so the
			// caller must use the return value; the account provider assigns it to its cache.
			return (IQueueAccount)new XStream().FromXml(xml);
		}
	    //My .net dependencies require virtualization
	    public abstract void createQueue();
	    public abstract void deleteQueue(bool force);
	    public abstract String[] listQueues(String prefix);
	    public abstract long getMessageCount();
	    public abstract void addGrant(String email, QueuePermission permission);
	    public abstract void changeVisibilityTimeout(int visibilityTimeout);
	    public abstract void sendMessage(Message message) ;
	    public abstract void sendMessages(List<Message> messages) ;
	    public abstract Message receiveMessage();
	    public abstract List<Message> receiveMessages(int maxMessages);
	    public abstract void deleteMessage(Message message);
	    public abstract void deleteMessages(List<Message> messages) ;

	}
	
	
}

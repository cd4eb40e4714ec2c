/*
 * Access levels passed to addGrant when sharing a queue with another account.
 */
namespace com.garnonex.queue.model.enm
{
	/// <summary>
	/// An Queue permission used when granting Queue security privileges to other users.
	/// </summary>
	public enum QueuePermission
	{
		ReceiveMessage,
		SendMessage,
		FullControl
	}
}

namespace com.garnonex.queue.service
{
	/// <summary>
	/// Queue generic service interface establishes all of the methods common to 
	/// all Queue services.
	/// </summary>
	public interface QueueGenericService
	{
		/// <summary>
		/// Sets the private key.
		/// </summary>
		/// <param name="privateKey">Private key.</param>
		void setPrivateKey(string privateKey);

		/// <summary>
		/// Sets the public key.
		/// </summary>
		/// <param name="publicKey">Public key.</param>
		void setPublicKey(string publicKey);
	}
}

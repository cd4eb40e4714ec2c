/*
 * Credential setup shared by the admin and client storage services, since both interfaces extend
 * this one. The tests call setPublicKey and setPrivateKey right after building a service, before
 * any storage call.
 */
using System;

namespace com.garnonex.storage.service
{
    public interface StorageGenericService
    {
        /// <summary>
        /// The method is to define a user's public key to a cloud storage type.
        /// </summary>
        /// <param name="publicKey"></param>
        void setPublicKey(String publicKey);

        /// <summary>
        /// The method is to define a user's private key to a cloud storage type.
        /// </summary>
        /// <param name="privateKey"></param>
        void setPrivateKey(String privateKey);

        /// <summary>
        /// The method to do in the first step of Service after setup up the credentials.
        /// </summary>
        void afterPropertiesSet();

        /// <summary>
        /// Has a void result, so a rejected name can only be reported by throwing.
        /// </summary>
        void validateStorageObject(String storageObject);
    }
}

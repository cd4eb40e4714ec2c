/*
 * Five permission levels accepted by the bucket and object grant methods; the tests use
 * FULL_CONTROL.
 */
namespace com.garnonex.storage.model.enm
{
    /// <summary>
    /// This enumeration consolidates the possible permission value for storage bucket.
    /// </summary>
    public enum StoragePermission
    {
        FULL_CONTROL,
        READ,
        WRITE,
        READ_ACP,
        WRITE_ACP
    }
}

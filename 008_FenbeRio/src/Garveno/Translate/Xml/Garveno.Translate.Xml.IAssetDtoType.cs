/*
 * Shape of an asset transfer object, covering its identity, page properties, internal URL and the
 * blocks it includes.
 */
namespace Garveno.Translate.Xml
{
	public interface IAssetDtoType
	{
		int Id { get; set; }
		string Name { get; set; }
		PageProperties Properties { get; set; }
		string InternalUrl { get; set; }
		Block[] IncludedBlocks { get; set; }
		string[] IncludedBlockIds { get; set; }
    }
}

/*
 * Declares the shape of one serialized asset: its id, name, properties, inline blocks, and the
 * blocks it includes, both by id and as full blocks.
 */
namespace Garveno.Translate.Xml;

/// <summary>
/// [xs:simpleType name="AssetType"]
/// </summary>
public interface IAssetDtoType
{
    int Id { get; set; }
    string Name { get; set; }
    PageProperties Properties { get; set; }
    LionInlineBlock[] LionInlineBlocks { get; set; }
    string[] IncludedBlockIds { get; set; }
    Block[] IncludedBlocks { get; set; }
    string InternalUrl { get; set; }
}

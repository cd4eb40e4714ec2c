/*
 * Turns content into asset DTOs for translation files and reads them back. Content can be
 * serialized alone, as a page with its nested contents, or as a block with its nested contents.
 * DeserializeLionFileXml parses XML into DTOs, and DeserializeAndUpdateProperties writes DTO
 * values into writable content and also receives the writable asset and job. SerializeToByteAsset
 * produces the bytes of an XML project.
 */
using System.Collections.Generic;
using EPiServer.Core;
using Garveno.Translate.Xml;

namespace Garveno.Translate;

public interface ILionSerializerService
{
    IAssetDtoType SerializeIContent(IContent latestVersionContent, TranslationProject job, Workspace workspace);
    /// <summary>
    /// The list is passed by ref, so the method can both change its contents and replace the
    /// caller's list.
    /// </summary>
    IAssetDtoType SerializePageWithNestedContents(IContent latestVersionContent, TranslationProject job, Workspace workspace, ref List<IContent> shouldOnlyBlocksBeChooseSpecific);
    IAssetDtoType SerializeBlockWithNestedContents(IContent latestVersionContent, TranslationProject job, Workspace workspace);
    List<IAssetDtoType> DeserializeLionFileXml(string xml);
    void DeserializeAndUpdateProperties(ContentData writeableData, ContentData sourceData, IAssetDtoType xmlContent, bool isIgnoreErrorProp, TranslationProjectAsset writeableAsset, TranslationProject writeableJob, Workspace workspace);
    byte[] SerializeToByteAsset(Garveno.Translate.Xml.TranslationProject xmlData);
}

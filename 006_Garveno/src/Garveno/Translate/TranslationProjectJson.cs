/*
 * Plain data shapes serialized to the client. A project view holds its asset lists, an edit flag
 * and the languages on offer; asset entries hold status, provider and name; language entries are
 * code–name pairs; tree nodes are built and filtered by the block tree store.
 */
using System.Collections.Generic;
using EPiServer;
using EPiServer.Core;
using FenbeRio.Workspace.Helpers;

namespace Garveno.Translate
{
    public class TranslationProjectJson
    {
        public int ID { get; set; }

        public string Status { get; set; }

        public List<TranslationProjectAssetJson> Assets { get; set; }
        
        public List<TranslationProjectAssetJson> BlockAssets { get; set; }
        
        public bool Editable { get; set; }
        
        public List<LanguageJson> AvailableLanguages { get; set; }

        /// <summary>
        /// Both asset lists start empty so the client gets empty arrays instead of nulls;
        /// AvailableLanguages stays null until EditorStore sets it.
        /// </summary>
        public TranslationProjectJson()
        {
            Assets = new List<TranslationProjectAssetJson>();
            BlockAssets = new List<TranslationProjectAssetJson>();
        }
    }

    public class TranslationProjectAssetJson
    {
        public string ID { get; set; }

        public string Status { get; set; }
        
        public string ProviderName { get; set; }
        
        public string Name { get; set; }
        
        public bool IsDeleted { get; set; }
    }

    public class LanguageJson
    {
        public string Code { get; set; }
        
        public string Name { get; set; }
    }

    /// <summary>
    /// BlockTreeStore keeps a node only when HasChildren or Selectable is true, and in
    /// GetBlockNodes it follows ReferencedBlocks to load further nodes.
    /// </summary>
    public class TreeNode
    {
        public string ID { get; set; }
        
        public string Name { get; set; }
        
        public string Type { get; set; }
        
        public bool HasChildren { get; set; }
        
        public bool Selected { get; set; }
        
        public bool Selectable { get; set; }
        
        public string[] MissingLanguages { get; set; }
        
        public string[] TranslatedLanguages { get; set; }
        
        /// <summary>
        /// Each entry is parsed with new ContentReference, and a null array is skipped.
        /// </summary>
        public string[] ReferencedBlocks { get; set; }
        
        /// <summary>
        /// Page IDs are held as plain integers, unlike the string references of ReferencedBlocks.
        /// </summary>
        public int[] ReferencedPages { get; set; }
    }
}

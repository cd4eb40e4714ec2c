/*
 * Maps an XML Languages root with repeated Language elements to objects for XmlSerializer, and
 * each element pairs an Optimizely language value with a CAPI value.
 */
using System.Xml.Serialization;

[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public class Languages {
  
  private LanguagesLanguage[] languageField;
  
  /// <summary>
  /// Each Language element directly under the root becomes one array entry, in document order.
  /// </summary>
  [System.Xml.Serialization.XmlElementAttribute("Language")]
  public LanguagesLanguage[] Language {
    get {
      return this.languageField;
    }
    set {
      this.languageField = value;
    }
  }
}

[System.SerializableAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public class LanguagesLanguage {
  
  private string optimizelyField;
  
  private string cAPIField;
  
  /// <summary>
  /// With no attribute mapping given, Optimizely and CAPI are read and written as child elements
  /// with these names.
  /// </summary>
  public string Optimizely {
    get {
      return this.optimizelyField;
    }
    set {
      this.optimizelyField = value;
    }
  }
  
  public string CAPI {
    get {
      return this.cAPIField;
    }
    set {
      this.cAPIField = value;
    }
  }
}

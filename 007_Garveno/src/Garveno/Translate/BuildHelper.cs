namespace Garveno.Translate
{
  using System.Globalization;
  using System.Web;

  using EPiServer;
  using EPiServer.Core;
  using EPiServer.DataAbstraction;
  using EPiServer.Globalization;
  using EPiServer.ServiceLocation;
  using EPiServer.Web;
  using EPiServer.Web.Routing;
  using FenbeRio.Common;

  /// <summary>
  /// The build helper.
  /// </summary>
  public class BuildHelper : IBuildHelpers
  {
    /// <summary>
    /// The get master language.
    /// </summary>
    /// <returns>
    /// The <see cref="CultureInfo"/>.
    /// </returns>
    public CultureInfo GetMasterLanguage()
    {
      return LanguageSelector.MasterLanguage().Language;
    }      
  }
}

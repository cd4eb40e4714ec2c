/*
 * Contract for looking up the culture used as the master language.
 */
using System.Globalization;

namespace FenbeRio.Common
{
   public interface IBuildHelpers
   {
      CultureInfo GetMasterLanguage();
   }
}

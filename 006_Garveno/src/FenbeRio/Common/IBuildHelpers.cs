/*
 * Declares a contract that returns the culture treated as the master language.
 */
using System.Globalization;

namespace FenbeRio.Common;

public interface IBuildHelpers
{
    CultureInfo GetMasterLanguage();
}

using System;
using System.Collections.Generic;

namespace Zensaro.AnalysisApplication.QCResults
{
  /// <summary>
  /// Static Utilities class for working with ResultFile data structures.
  /// </summary>
  public static class ResultFileUtils
  {
    private const string ArrayTypeHeader = "zensaro-array-type";
    private const string CalvinHGVersion = "zensaro-algorithm-param-genome-version";
    private const string HDF5HGVersion = "zensaro-CNReferenceHeader-algorithm-param-genome-version";

    /// <summary>
    /// Gets the genome version string from a list of key/value pairs.  This key can change between
    /// Calvin and HDF5 so this method handles those cases.
    /// </summary>
    public static string GetResultFileGenomeVersion(Dictionary<string, string> headerDictionary)
    {
      var genomVersion = string.Empty;
      // The HDF5 key wins when both are present, and only its value is lowercased; no key gives an
      // empty string.
      if (headerDictionary.ContainsKey(HDF5HGVersion))
      {
        genomVersion = headerDictionary[HDF5HGVersion].ToLower();
      }
      else if (headerDictionary.ContainsKey(CalvinHGVersion))
      {
        genomVersion = headerDictionary[CalvinHGVersion];
      }

      return genomVersion;
    }

    /// <summary>
    /// Throws if the array type key is missing; the value is lowercased.
    /// </summary>
    public static string GetResultFileArrayType(Dictionary<string, string> headerDictionary)
    {
      return headerDictionary[ArrayTypeHeader].ToLower();
    }
  }
}

/*
 * Holds two compile-time constants for the assembly: a version string and a long value.
 */
using System;

namespace EvmeVio {
  internal static class Build {
    public const string Version = "1.3.3";
    public const long AppBytes = 386839094;
  }
}

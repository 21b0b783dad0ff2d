/*
 * Carries a syringe size string as event data, set in the constructor and exposed read-only.
 */
using System;
using DRASAREX.Debugging;

namespace TELBEZO.SYTAREX.Overlap
{
  internal class SyringSizeEventArgs : EventArgs
  {
    private string localSyringeSize;

    public SyringSizeEventArgs(string syringeSize)
    {
      localSyringeSize = syringeSize;
    }

    public string SyringeSize { get { return localSyringeSize; } }
  }
}

/*
 * Carries a palError code and its description text as event data; both are set once at
 * construction and only read afterwards.
 */
using System;
using DRASAREX.Debugging;

namespace TELBEZO.SYTAREX.Overlap
{
  internal class ErrorEventArgs : EventArgs
  {
    private palError error;
    private string description;

    public ErrorEventArgs(palError error, string description)
    {
      this.error = error;
      this.description = description;
    }

    public palError Error { get { return error; } }
    public string Description { get { return description; } }
  }
}

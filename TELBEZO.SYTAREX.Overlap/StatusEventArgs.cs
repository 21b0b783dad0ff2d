/*
 * Carries a palStatus value and a description as event data; both are set once in the constructor
 * and only read afterwards.
 */
using System;
using DRASAREX.Debugging;

namespace TELBEZO.SYTAREX.Overlap
{
  internal class StatusEventArgs : EventArgs
  {
    private palStatus status;
    private string description;

    public StatusEventArgs(palStatus status, string description)
    {
      this.status = status;
      this.description = description;
    }

    public palStatus Status { get { return status; } }
    public string Description { get { return description; } }
  }
}

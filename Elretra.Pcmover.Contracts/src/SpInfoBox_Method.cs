/*
 * Bit flags for where a message goes; combine them with |, and SIBM_NONE selects none.
 */
using System;

namespace Elretra.Pcmover.Contracts
{
  [Flags]
  public enum SpInfoBox_Method
  {
    SIBM_NONE = 0,
    SIBM_POPUP = 1 << 0,
    SIBM_FILE = 1 << 1,
    SIBM_TRACE = 1 << 2,
    SIBM_EVENTLOG = 1 << 3,
    SIBM_CSV = 1 << 4,
    SIBM_THREAD = 1 << 5
  }
}

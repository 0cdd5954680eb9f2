/*
 * Bit flags for message kinds, held in a uint: the low four bits give the level (error, status,
 * verbose), bits 4 to 14 the subject, and bits 20 and up extra detail; each combined name joins
 * one level with one subject.
 */
using System;

namespace Elretra.Pcmover.Contracts
{
  [Flags]
  public enum SpInfoBox_Type : uint
  {
    //  all the following related masks must be kept in tandem
    SIBT_NONE = 0,
    SIBT_ERROR = (1 << 0),
    SIBT_STATUS = (1 << 1),
    SIBT_VERBOSE = (1 << 2),
    /// <summary>
    /// Masks the level bits; for SIBT_NETERROR, 0x11 &amp; 0xF leaves 0x1, the error level.
    /// </summary>
    SIBT_DETAIL_MASK = 0xF,

    SIBT_NETWORK = (1 << 4),
    SIBT_STARTUP = (1 << 5),
    SIBT_UNLOAD = (1 << 6),
    SIBT_FILL = (1 << 7),
    SIBT_BUILD = (1 << 8),
    SIBT_SNAPSHOT = (1 << 9),
    SIBT_PROGRESS = (1 << 10),
    SIBT_USERS = (1 << 11),
    SIBT_APPS = (1 << 12),
    SIBT_WIZARD = (1 << 13),
    SIBT_THREAD = (1 << 14),
    /// <summary>
    /// Every bit above the level bits, so it also takes in the extra-detail bits from 20 up.
    /// </summary>
    SIBT_WHAT_MASK = 0xFFFFFFF0,

    SIBT_EXTRADETAIL_MASK = 0xFFF00000,	//  different meaning than SIBT_DETAIL_MASK,
    SIBT_DISCOVERY_DETAIL = (1 << 20),	//  Used with SIBT_NETWORK
    SIBT_UDP_DETAIL = (1 << 21),	//  Used with SIBT_NETWORK

    SIBT_NETERROR = (SIBT_ERROR | SIBT_NETWORK),
    SIBT_NETSTATUS = (SIBT_STATUS | SIBT_NETWORK),
    SIBT_NETVERBOSE = (SIBT_VERBOSE | SIBT_NETWORK),
    /// <summary>
    /// Shares its value 0x14 with SIBT_NETVERBOSE, so the two cannot be told apart once set.
    /// </summary>
    SIBT_NETREADY = (SIBT_VERBOSE | SIBT_NETWORK),
    /// <summary>
    /// Worked: 0x4 | 0x10 | 0x100000 = 0x100014; the detail mask yields verbose, and the
    /// extra-detail mask yields 0x100000.
    /// </summary>
    SIBT_NETDISCOVERY = (SIBT_VERBOSE | SIBT_NETWORK | SIBT_DISCOVERY_DETAIL),
    SIBT_NETUDPPACKETS = (SIBT_VERBOSE | SIBT_NETWORK | SIBT_UDP_DETAIL),

    SIBT_STARTUPERROR = (SIBT_ERROR | SIBT_STARTUP),
    SIBT_STARTUPSTATUS = (SIBT_STATUS | SIBT_STARTUP),
    SIBT_STARTUPVERBOSE = (SIBT_VERBOSE | SIBT_STARTUP),
    SIBT_UNLOADERROR = (SIBT_ERROR | SIBT_UNLOAD),
    SIBT_UNLOADSTATUS = (SIBT_STATUS | SIBT_UNLOAD),
    SIBT_UNLOADVERBOSE = (SIBT_VERBOSE | SIBT_UNLOAD),
    SIBT_FILLERROR = (SIBT_ERROR | SIBT_FILL),
    SIBT_FILLSTATUS = (SIBT_STATUS | SIBT_FILL),
    SIBT_FILLVERBOSE = (SIBT_VERBOSE | SIBT_FILL),
    SIBT_BUILDERROR = (SIBT_ERROR | SIBT_BUILD),
    SIBT_BUILDSTATUS = (SIBT_STATUS | SIBT_BUILD),
    SIBT_BUILDVERBOSE = (SIBT_VERBOSE | SIBT_BUILD),
    SIBT_SNAPSHOTERROR = (SIBT_ERROR | SIBT_SNAPSHOT),
    SIBT_SNAPSHOTSTATUS = (SIBT_STATUS | SIBT_SNAPSHOT),
    SIBT_SNAPSHOTVERBOSE = (SIBT_VERBOSE | SIBT_SNAPSHOT),
    SIBT_PROGRESSSTATUS = (SIBT_STATUS | SIBT_PROGRESS),
    SIBT_PROGRESSVERBOSE = (SIBT_VERBOSE | SIBT_PROGRESS),
    SIBT_USERSERROR = (SIBT_ERROR | SIBT_USERS),
    SIBT_USERSSTATUS = (SIBT_STATUS | SIBT_USERS),
    SIBT_USERSVERBOSE = (SIBT_VERBOSE | SIBT_USERS),
    SIBT_APPSERROR = (SIBT_ERROR | SIBT_APPS),
    SIBT_APPSSTATUS = (SIBT_STATUS | SIBT_APPS),
    SIBT_APPSVERBOSE = (SIBT_VERBOSE | SIBT_APPS),
    SIBT_WIZARDERROR = (SIBT_ERROR | SIBT_WIZARD),
    SIBT_WIZARDSTATUS = (SIBT_STATUS | SIBT_WIZARD),
    SIBT_WIZARDVERBOSE = (SIBT_VERBOSE | SIBT_WIZARD),
    SIBT_THREADERROR = (SIBT_ERROR | SIBT_THREAD),
    SIBT_THREADSTATUS = (SIBT_STATUS | SIBT_THREAD),
    SIBT_THREADVERBOSE = (SIBT_VERBOSE | SIBT_THREAD)
  }
}

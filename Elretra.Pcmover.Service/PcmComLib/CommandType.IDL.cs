/*
 * Protocol commands as character codes, matched to the COM type by TypeIdentifier; a reply is the
 * lower-case letter of its request, as with Q and q or A and a.
 */
namespace PcmComLib {
    [System.Runtime.InteropServices.TypeIdentifier("014D1DE2-7A0B-457C-8B9C-A20AD2BF0977", "PcmComLib.CommandType")]
    public enum CommandType : int /*WORD*/ {
        CMD_QUERY = (int)'Q',
        CMD_QUERY_REPLY = (int)'q',
        CMD_PING = (int)'P',
        CMD_PING_REPLY = (int)'p',
        CMD_UNLOAD = (int)'U',
        CMD_TAKESNAPSHOT = (int)'T',
        CMD_ACCEPTJOURNAL = (int)'J',
        CMD_FILL = (int)'F',
        CMD_DONOTHING = (int)'0',
        CMD_END = (int)'E',
        CMD_ACK = (int)'Y',
        CMD_NACK = (int)'N',
        /// <summary>
        /// CMD_ERROR and CMD_NONE are both zero, so a zero command does not distinguish an error
        /// from no command.
        /// </summary>
        CMD_ERROR = (int)'\0',
        CMD_NONE  = (int)'\0',
        CMD_GETINFO = (int)'I',
        CMD_INFOREPLY = (int)'i',
        CMD_SENDPASSWORD = (int)'L',
        CMD_SYNC = (int)'C',
        CMD_TEST = (int)'S',
        CMD_OPTIONALDATA = (int)'O',
        CMD_AUTHORIZETRANSFER = (int)'A',
        CMD_AUTHORIZETRANSFER_REPLY = (int)'a',
        CMD_EXTENDED_DISCOVERY = (int)'X',
        CMD_EXTENDED_DISCOVERYREPLY = (int)'x',
        CMD_SWITCH_DIRECTION = (int)'W'
    };
}

/*
 * Result codes for data reads, writes and replies, numbered from NoError at 0 to IncompleteMessage
 * at 10.
 */
namespace SmartFrame.Modules.HW.CANRS232
{
	/// <summary>
	/// KVL definition
	/// </summary>
	internal enum CANRS232Errors
	{
		NoError = 0,
		NoValidDataRead = 1,
		WrongChecksumRead = 2,
		TargetModuloFailed = 3,
		WriteDataFailed = 4,
		NoReplyFound = 5,
		ReplyWrongID = 6,
		ReplyWrongCRC = 7,
		ReplyWrongNumberOfData = 8,
		ReplyOK = 9,
		IncompleteMessage = 10,
	}
}

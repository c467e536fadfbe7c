/*
 * Logs in to an IMAP server named on the command line and opens the given folder, or else the
 * inbox, for reading and writing. It then has a bounce detection print a line for each message and
 * move each hard bounce to Trash, and finally logs out.
 */
using MailBounceDetector;

using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;

using MimeKit;

using QuaraNo.Cms.Mailing.BounceDetect;

using System;

// The library's example, doing a caller's part: Example HOST PORT USER PASSWORD [FOLDER]
using var client = new ImapClient();
// Fewer than four arguments throw IndexOutOfRangeException here or on the next line, and a
// non-numeric port makes int.Parse throw FormatException.
client.Connect( args[0] , int.Parse( args[1] ) , SecureSocketOptions.None );
client.Authenticate( args[2] , args[3] );
var detection = new PrintingBounceDetection();
if ( args.Length > 4 )
{
	var folder = client.GetFolder( args[4] );
	// Opened read-write because hard bounces are moved out of this folder.
	folder.Open( FolderAccess.ReadWrite );
	detection.ValidateFolder( client , folder );
}
else
{
	client.Inbox.Open( FolderAccess.ReadWrite );
	detection.ValidateFolder( client );
}
client.Disconnect( true );

/// <summary>
/// Prints a line for each message it is handed, and moves each hard bounce to Trash.
/// </summary>
class PrintingBounceDetection : ImapBounceDetectionBase
{
	public override void HardBounce( ImapClient client , IMailFolder folder , UniqueId uid , MimeMessage message , BounceDetectResult bounceDetectResult )
	{
		Console.WriteLine( $"HardBounce {uid} {message.Subject}" );
		// Sends the message to Trash, as the tests expect of this base-class call.
		DeleteMessage( client , folder , uid );
	}
	public override void SoftBounce( ImapClient client , IMailFolder folder , UniqueId uid , MimeMessage message , BounceDetectResult bounceDetectResult ) => Console.WriteLine( $"SoftBounce {uid} {message.Subject}" );
	public override void AutoReply( ImapClient client , IMailFolder folder , UniqueId uid , MimeMessage message , BounceDetectResult bounceDetectResult ) => Console.WriteLine( $"AutoReply {uid} {message.Subject}" );
	public override void UnhandledMessage( ImapClient client , IMailFolder folder , UniqueId uid , MimeMessage message , BounceDetectResult bounceDetectResult ) => Console.WriteLine( $"UnhandledMessage {uid} {message.Subject}" );
}

using MimeKit;

using System.IO;
using System.Linq;
using System.Text;

namespace QuaraNo.Cms.Mailing.BounceDetect.Tests;

/// <summary>
/// Test messages from short raw MIME text.
/// </summary>
static class Messages
{
	public static MimeMessage Parse( string raw ) =>
		MimeMessage.Load( new MemoryStream( Encoding.ASCII.GetBytes( raw.ReplaceLineEndings( "\r\n" ) ) ) );

	/// <summary>
	/// A delivery report with one recipient for each status.
	/// </summary>
	public static MimeMessage DeliveryReport( params string[] statuses ) => Parse(
		"Subject: Undelivered\nContent-Type: multipart/report; report-type=delivery-status; boundary=b\n\n"
		+ "--b\nContent-Type: message/delivery-status\n\nReporting-MTA: dns; example.org\n"
		+ string.Concat( statuses.Select( status => $"\nFinal-Recipient: rfc822; to@example.org\nStatus: {status}\n" ) )
		+ "\n--b--\n" );
}

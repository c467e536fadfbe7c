// Stands in for the MailBounceDetector NuGet package, which no registry here serves: only the
// members this project calls, written from RFC 3464 (delivery status notifications) and RFC 3463
// (status codes).
using MimeKit;

using System.Linq;

namespace MailBounceDetector;

/// <summary>
/// What <see cref="BounceDetector.Detect"/> found in a message.
/// </summary>
public class BounceDetectResult
{
	/// <summary>Whether any recipient failed, permanently or for now.</summary>
	public bool IsBounce => IsHard || IsSoft;
	/// <summary>Whether a recipient's status is permanent (5.x.x).</summary>
	public bool IsHard { get; init; }
	/// <summary>Whether a recipient's status is transient (4.x.x).</summary>
	public bool IsSoft { get; init; }
}

/// <summary>
/// Reads the delivery status of a message.
/// </summary>
public static class BounceDetector
{
	/// <summary>
	/// Reads the Status field of each recipient in the message's message/delivery-status parts.
	/// </summary>
	/// <param name="message">The message.</param>
	/// <returns>No bounce when there is no such part or no 4.x.x or 5.x.x status.</returns>
	public static BounceDetectResult Detect( MimeMessage message )
	{
		// The first status group is the per-message one; each one after it is a recipient's.
		var statuses = message.BodyParts.OfType<MessageDeliveryStatus>()
			.SelectMany( part => part.StatusGroups.Skip( 1 ) )
			.Select( recipient => recipient["Status"]?.Trim() ?? "" )
			.ToList();
		return new BounceDetectResult
		{
			IsHard = statuses.Any( status => status.StartsWith( "5." ) ),
			IsSoft = statuses.Any( status => status.StartsWith( "4." ) ),
		};
	}
}

using MailBounceDetector;

using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;

using Microsoft.Extensions.Logging;

using MimeKit;

using System;

namespace QuaraNo.Cms.Mailing.BounceDetect;

/// <summary>
/// Subclasses must override all four handlers, because each base handler throws
/// NotImplementedException the moment a message is routed to it.
/// </summary>
public abstract class ImapBounceDetectionBase
{
	protected virtual ILogger Logger { get; set; }
	/// <summary>
	/// Validates the folder.
	/// </summary>
	/// <param name="client">The client.</param>
	public virtual void ValidateFolder(ImapClient client)
	{
		// Scans the inbox; use the other overload for any other folder.
		ValidateFolder( client, client.Inbox );
	}

	/// <summary>
	/// Detect a message.
	/// </summary>
	/// <param name="message"></param>
	/// <returns>A bounce detect result with delivery info and status</returns>
	public virtual BounceDetectResult BounceDetect( MimeMessage message )
	{
		// Exceptions from the detector are swallowed here so that one malformed message cannot
		// abort a whole folder scan; the caller gets null instead.
		try
		{
			return BounceDetector.Detect( message );
		}
		catch ( Exception ex )
		{
			Logger?.LogError( ex, ex.Message );
		}
		return null;
	}

	/// <summary>
	/// Validates the folder.
	/// </summary>
	/// <param name="client">The client.</param>
	/// <param name="folder">The folder.</param>
	public virtual void ValidateFolder( ImapClient client , IMailFolder folder )
	{
		// Only messages without the \Deleted flag are visited; each one is fetched and classified
		// in turn, and exactly one handler runs per message.
		foreach ( var uid in folder.Search( SearchQuery.NotDeleted ) )
		{
			var message		 = GetMessage( client , folder , uid );
			var detectResult = BounceDetect( message );
			// A null result means the detector threw and the error was logged, so the message is
			// passed on as unhandled rather than stopping the scan.
			if ( detectResult is null )
			{
				UnhandledMessage(client, folder, uid, message, detectResult);
				continue;
			}
			// Hard is tested before soft, so a result flagged as both hard and soft goes only to
			// HardBounce.
			if ( detectResult.IsBounce && detectResult.IsHard )
			{
				HardBounce( client , folder , uid , message , detectResult );
				continue;
			}
			if ( detectResult.IsBounce && detectResult.IsSoft )
			{
				SoftBounce( client , folder , uid , message , detectResult );
				continue;
			}
			// Auto-reply headers are checked only after the bounce checks, so a bounce that also
			// carries Auto-Submitted is still handled as a bounce.
			if ( message.IsAutoReply())
			{
				AutoReply( client , folder , uid , message , detectResult );
				continue;
			}
			UnhandledMessage(client, folder, uid, message, detectResult);
		}
	}

	/// <summary>
	/// Gets the message.
	/// </summary>
	/// <param name="client">The client.</param>
	/// <param name="folder">The folder.</param>
	/// <param name="uid">The uid.</param>
	/// <returns></returns>
	protected virtual MimeMessage GetMessage( ImapClient client , IMailFolder folder, UniqueId uid )
	{
		// A null folder falls back to the inbox, so callers may pass null to mean the inbox.
		folder ??= client.Inbox;
		return folder.GetMessage( uid );
	}
	/// <summary>
	/// Deletes the message.
	/// </summary>
	/// <param name="client">The client.</param>
	/// <param name="folder">The folder.</param>
	/// <param name="uid">The uid.</param>
	protected virtual void DeleteMessage( ImapClient client , IMailFolder folder , UniqueId uid )
	{
		// The message is moved to the server's Trash special folder rather than flagged as deleted
		// in place.
		var deletedFolder = client.GetFolder( SpecialFolder.Trash );
		folder.MoveTo( uid , deletedFolder );
	}
	/// <summary>
	/// Hard the bounce.
	/// </summary>
	/// <param name="client">The client.</param>
	/// <param name="folder">The folder.</param>
	/// <param name="uid">The uidm,</param>
	/// <param name="message"></param>
	/// <param name="bounceDetectResult"></param>
	/// <exception cref="System.NotImplementedException"></exception>
	public virtual void HardBounce( ImapClient client , IMailFolder folder , UniqueId uid, MimeMessage message, BounceDetectResult bounceDetectResult )
	{
		throw new NotImplementedException();
	}
	/// <summary>
	/// Soft the bounce.
	/// </summary>
	/// <param name="client">The client.</param>
	/// <param name="folder">The folder.</param>
	/// <param name="uid">The uidm,</param>
	/// <param name="message"></param>
	/// <param name="bounceDetectResult"></param>
	/// <exception cref="System.NotImplementedException"></exception>
	public virtual void SoftBounce( ImapClient client , IMailFolder folder , UniqueId uid, MimeMessage message, BounceDetectResult bounceDetectResult )
	{
		throw new NotImplementedException();
	}
	/// <summary>
	/// Auto the reply.
	/// </summary>
	/// <param name="client">The client.</param>
	/// <param name="folder">The folder.</param>
	/// <param name="uid">The uidm,</param>
	/// <param name="message"></param>
	/// <param name="bounceDetectResult"></param>
	/// <exception cref="System.NotImplementedException"></exception>
	public virtual void AutoReply( ImapClient client , IMailFolder folder , UniqueId uid, MimeMessage message, BounceDetectResult bounceDetectResult)
	{
		throw new NotImplementedException();
	}
	/// <summary>
	/// Unhandleds the message.
	/// </summary>
	/// <param name="client">The client.</param>
	/// <param name="folder">The folder.</param>
	/// <param name="uid">The uidm,</param>
	/// <param name="message"></param>
	/// <param name="bounceDetectResult"></param>
	/// <exception cref="System.NotImplementedException"></exception>
	public virtual void UnhandledMessage( ImapClient client , IMailFolder folder , UniqueId uid, MimeMessage message, BounceDetectResult bounceDetectResult )
	{
		throw new NotImplementedException();
	}
}

using MailBounceDetector;

using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;

using Microsoft.Extensions.Logging;

using MimeKit;

using System;
using System.Collections.Generic;

using Xunit;

namespace QuaraNo.Cms.Mailing.BounceDetect.Tests;

public class ImapBounceDetectionBaseTests
{
	/// <summary>
	/// Records the handlers it is handed messages in and what is logged; a hard bounce goes to Trash.
	/// </summary>
	class Detection : ImapBounceDetectionBase, ILogger
	{
		/// <summary>
		/// Pairs of handler name and UID in call order; the folder test compares the whole list, so
		/// the order matters.
		/// </summary>
		public readonly List<(string, UniqueId)> Handled = [];
		public readonly List<LogLevel> Logged = [];
		/// <summary>
		/// Points the base class's Logger at this instance, so anything BounceDetect logs lands in
		/// Logged.
		/// </summary>
		public Detection() => Logger = this;

		public override void HardBounce( ImapClient client , IMailFolder folder , UniqueId uid , MimeMessage message , BounceDetectResult bounceDetectResult )
		{
			Handled.Add( ("Hard", uid) );
			DeleteMessage( client , folder , uid );
		}
		public override void SoftBounce( ImapClient client , IMailFolder folder , UniqueId uid , MimeMessage message , BounceDetectResult bounceDetectResult ) => Handled.Add( ("Soft", uid) );
		public override void AutoReply( ImapClient client , IMailFolder folder , UniqueId uid , MimeMessage message , BounceDetectResult bounceDetectResult ) => Handled.Add( ("AutoReply", uid) );
		public override void UnhandledMessage( ImapClient client , IMailFolder folder , UniqueId uid , MimeMessage message , BounceDetectResult bounceDetectResult ) => Handled.Add( ("Unhandled", uid) );

		public IDisposable BeginScope<TState>( TState state ) where TState : notnull => null;
		public bool IsEnabled( LogLevel logLevel ) => true;
		public void Log<TState>( LogLevel logLevel , EventId eventId , TState state , Exception exception , Func<TState, Exception, string> formatter ) => Logged.Add( logLevel );
	}

	[Fact]
	public void BounceDetect_TellsHardSoftAndNoBounce_AndLogsAnError()
	{
		var detection = new Detection();
		var hard = detection.BounceDetect( Messages.DeliveryReport( "5.1.1" ) );
		Assert.True( hard.IsBounce && hard.IsHard && !hard.IsSoft );
		var soft = detection.BounceDetect( Messages.DeliveryReport( "4.2.2" ) );
		Assert.True( soft.IsBounce && soft.IsSoft && !soft.IsHard );
		var plain = detection.BounceDetect( Messages.Parse( "Subject: hello\n\nbody\n" ) );
		Assert.False( plain.IsBounce || plain.IsHard || plain.IsSoft );
		Assert.Empty( detection.Logged );
		// A null message is expected to yield null rather than throw, and to log exactly one
		// Error.
		Assert.Null( detection.BounceDetect( null ) );
		Assert.Equal( [LogLevel.Error] , detection.Logged );
	}

	[Fact]
	public void ValidateFolder_HandsEachMessageToOneHandler_AndMovesHardBouncesToTrash()
	{
		using var client = new ImapClient();
		client.Connect( "127.0.0.1" , 1143 , SecureSocketOptions.None );
		// The test server keeps each user's mail apart, so a new user starts with an empty inbox.
		client.Authenticate( "test" + Guid.NewGuid().ToString( "N" ) , "secret" );
		// A permanent bounce that also carries Auto-Submitted; the expected Hard result shows that
		// the bounce check wins over the auto-reply check.
		var autoSubmittedBounce = Messages.DeliveryReport( "5.1.1" );
		autoSubmittedBounce.Headers.Add( "Auto-Submitted" , "auto-replied" );
		var inbox = client.Inbox;
		inbox.Open( FolderAccess.ReadWrite );
		// Returns the UID the server gives the appended message; .Value throws if the server
		// reports none.
		UniqueId Append( MimeMessage message , MessageFlags flags = MessageFlags.None ) => inbox.Append( message , flags ).Value;
		var hard = Append( Messages.DeliveryReport( "5.1.1" ) );
		var soft = Append( Messages.DeliveryReport( "4.2.2" ) );
		// One permanent and one transient recipient, which is expected to count as Hard, not Soft.
		var both = Append( Messages.DeliveryReport( "5.1.1" , "4.2.2" ) );
		var autoSubmitted = Append( autoSubmittedBounce );
		var autoReply = Append( Messages.Parse( "Auto-Submitted: auto-replied\nSubject: Away\n\nbody\n" ) );
		var plain = Append( Messages.Parse( "Subject: hello\n\nbody\n" ) );
		// Flagged \Deleted on append, so it is expected to reach no handler and to stay in the
		// inbox.
		var deleted = Append( Messages.DeliveryReport( "5.1.1" ) , MessageFlags.Deleted );

		var detection = new Detection();
		detection.ValidateFolder( client );

		Assert.Equal( [("Hard", hard), ("Soft", soft), ("Hard", both), ("Hard", autoSubmitted), ("AutoReply", autoReply), ("Unhandled", plain)] , detection.Handled );
		// Hard, both and autoSubmitted are gone from the inbox, while the deleted-flagged message
		// is still listed.
		Assert.Equal( [soft, autoReply, plain, deleted] , inbox.Search( MailKit.Search.SearchQuery.All ) );
		var trash = client.GetFolder( SpecialFolder.Trash );
		trash.Open( FolderAccess.ReadOnly );
		// Three, the hard bounces, since a fresh user's Trash starts empty.
		Assert.Equal( 3 , trash.Count );
		client.Disconnect( true );
	}
}
